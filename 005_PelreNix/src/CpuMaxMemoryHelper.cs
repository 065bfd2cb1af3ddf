/*
 * Stores and formats the CPU's specified maximum memory together with its source. ApplyLookup and
 * Clear write three SystemInfo fields: size, source kind and source URL. The formatters read these
 * fields, treat any positive size as present, and map the source-kind codes to labels and report
 * suffixes.
 */
using System;
using System.Globalization;

namespace PelreNix;

/// <summary>CPU 仕様上の最大メモリ（公式検索由来）の表示・集計用。</summary>
public static class CpuMaxMemoryHelper
{
	public const string LabelCpuSpecMaxMemory = "CPU仕様上の最大メモリ";

	public static bool IsVerified(SystemInfo? info)
		=> info != null && info.CpuOfficialMaxMemoryGb > 0;

	/// <summary>一覧・詳細用（例: 64）。</summary>
	public static string? FormatDisplayValue(SystemInfo info)
	{
		if (!IsVerified(info)) return null;
		return info.CpuOfficialMaxMemoryGb.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// 集計・PDF・Web 用の値（GB 単位・出典付き）。
	/// 例: "64 GB（公称）" / "16 GB（参考・公称・要実機確認）"
	/// 未登録なら null。
	/// </summary>
	public static string? FormatReportValue(SystemInfo info)
	{
		if (!IsVerified(info)) return null;

		// An unrecognised source kind gives a bare "64 GB". The two online kinds get a suffix
		// asking for confirmation on the real machine, and the offline kinds get the plain nominal
		// suffix.
		if (GetSourceLabel(info) == null)
			return $"{info.CpuOfficialMaxMemoryGb} GB";

		string suffix = info.CpuMaxMemorySourceKind == "online_amd"
		                || info.CpuMaxMemorySourceKind == "online_intel"
			? "（参考・公称・要実機確認）"
			: "（公称）";

		return $"{info.CpuOfficialMaxMemoryGb} GB{suffix}";
	}

	/// <summary>出典種別の日本語ラベル。</summary>
	public static string? GetSourceLabel(SystemInfo info)
		=> info.CpuMaxMemorySourceKind switch
		{
			"offline_db" => "オフラインDB",
			"offline_inference" => "オフライン推定",
			"online_amd" => "AMD公式",
			"online_intel" => "Intel ARK",
			_ => null
		};

	public static string? GetSourceNote(SystemInfo info)
	{
		if (string.IsNullOrWhiteSpace(info.CpuMaxMemorySourceUrl))
			return null;

		string? label = GetSourceLabel(info);
		if (label == null)
			return info.CpuMaxMemorySourceUrl;

		return $"{label}：{info.CpuMaxMemorySourceUrl}";
	}

	public static void ApplyLookup(SystemInfo info, int maxMemoryGb, string sourceKind, string? sourceUrl = null)
	{
		ArgumentNullException.ThrowIfNull(info);

		// A non-positive size leaves the earlier values untouched. A blank URL keeps any earlier
		// URL, which may then sit beside a different source kind.
		if (maxMemoryGb <= 0)
			return;

		info.CpuOfficialMaxMemoryGb = maxMemoryGb;
		info.CpuMaxMemorySourceKind = sourceKind;
		if (!string.IsNullOrWhiteSpace(sourceUrl))
			info.CpuMaxMemorySourceUrl = sourceUrl;
	}

	public static void Clear(SystemInfo info)
	{
		ArgumentNullException.ThrowIfNull(info);
		info.CpuOfficialMaxMemoryGb = 0;
		info.CpuMaxMemorySourceKind = "";
		info.CpuMaxMemorySourceUrl = "";
	}
}
