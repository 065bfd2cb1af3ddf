/*
 * Holds the labels and formatters for the official TDP and launch period stored on SystemInfo,
 * plus the methods that copy them from a CpuBoostLookupResult or reset them. A TDP counts as
 * present when positive and a launch when non-blank. Otherwise the formatters return null.
 */
using System;
using System.Collections.Generic;

namespace PelreNix;

/// <summary>
/// 公式仕様（Intel ARK / AMD 公式）から取得した TDP と発売時期のラベル・集計用。
/// </summary>
public static class CpuOfficialSpecHelper
{
	public const string LabelOfficialTdp = "公称TDP";
	public const string LabelLaunchPeriod = "発売時期（公称）";

	public static bool HasOfficialTdp(SystemInfo info)
		=> info.CpuOfficialDefaultTdpW > 0;

	public static bool HasOfficialLaunch(SystemInfo info)
		=> !string.IsNullOrWhiteSpace(info.CpuOfficialLaunchDisplay);

	/// <summary>例: "65W"</summary>
	public static string? FormatOfficialTdpValue(SystemInfo info)
		=> HasOfficialTdp(info) ? $"{info.CpuOfficialDefaultTdpW}W" : null;

	/// <summary>例: "Q1 2024"</summary>
	public static string? FormatOfficialLaunchValue(SystemInfo info)
		=> HasOfficialLaunch(info) ? info.CpuOfficialLaunchDisplay!.Trim() : null;

	/// <summary>リストの補足行（公称TDP・発売時期）。</summary>
	public static string? FormatFleaMarketMetaLine(SystemInfo info)
	{
		// Joins the TDP and launch parts with " / ". Either part may be missing, and the method
		// returns null when both are.
		var parts = new List<string>();

		if (FormatOfficialTdpValue(info) is { } tdp)
			parts.Add("公称TDP " + tdp);

		if (FormatOfficialLaunchValue(info) is { } launch)
			parts.Add("発売 " + launch);

		return parts.Count > 0 ? string.Join(" / ", parts) : null;
	}

	public static void ApplyLookupTo(SystemInfo info, CpuBoostLookupResult lookup)
	{
		ArgumentNullException.ThrowIfNull(info);
		ArgumentNullException.ThrowIfNull(lookup);

		// Copies all four values unconditionally, so an empty lookup erases earlier data. A null
		// launch is stored as empty text.
		info.CpuOfficialDefaultTdpW = lookup.DefaultTdpW;
		info.CpuOfficialTdpMinW = lookup.CTdpMinW;
		info.CpuOfficialTdpMaxW = lookup.CTdpMaxW;
		info.CpuOfficialLaunchDisplay = lookup.LaunchDisplay ?? "";
	}

	public static void ClearOfficialSpec(SystemInfo info)
	{
		ArgumentNullException.ThrowIfNull(info);
		info.CpuOfficialDefaultTdpW = 0;
		info.CpuOfficialTdpMinW = 0;
		info.CpuOfficialTdpMaxW = 0;
		info.CpuOfficialLaunchDisplay = "";
	}
}
