/*
 * Classifies the Windows licence from the status, type, channel and description strings on
 * SystemInfo, and turns the result into listing text or a reason to block export. Classify and
 * TryGetBlockReason both check the activated status first and the volume test second, so a volume
 * licence is never reported as OEM or Retail. The three formatters switch on Classify to produce
 * one image line, bullet lines or sentences. The status must equal the activated string exactly;
 * every other check is a substring test.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.FleaMarket;

internal static class FleaMarketLicenseFormatter
{
    /// <summary>
    /// ActivatedVolume and NotActivated have no arm of their own in the formatter switches below
    /// and fall to the default arm.
    /// </summary>
    internal enum LicenseKind
    {
        ActivatedOem,
        ActivatedRetail,
        ActivatedVolume,
        Unknown,
        NotActivated,
    }

    /// <summary>
    /// Status is checked before the volume test, so an unactivated volume licence gets the
    /// not-confirmed reason. When nothing blocks, reason is an empty string and the method returns
    /// false.
    /// </summary>
    public static bool TryGetBlockReason(SystemInfo info, out string reason)
    {
        if (!string.Equals(info.LicenseStatus, "認証済み", StringComparison.Ordinal))
        {
            reason = "ライセンスが認証済みとして確認できないため、出品用出力を停止しました。";
            return true;
        }

        if (IsVolumeLicense(info))
        {
            reason = "ボリュームライセンスが検出されたため、中古出品用の出力は作成できません。ライセンス状況をご確認ください。";
            return true;
        }

        reason = "";
        return false;
    }

    /// <summary>
    /// Returns null for a blank OS name. Unknown gets a needs-checking note in place of an
    /// activated tag.
    /// </summary>
    public static string? FormatImageOsLicenseLine(SystemInfo info, string osShort)
    {
        if (string.IsNullOrWhiteSpace(osShort))
            return null;
        return Classify(info) switch
        {
            LicenseKind.ActivatedOem => $"{osShort}・認証済み（OEM）",
            LicenseKind.ActivatedRetail => $"{osShort}・認証済み（Retail）",
            LicenseKind.Unknown => $"{osShort}（ライセンス種別は要確認）",
            _ => $"{osShort}・認証済み",
        };
    }

    /// <summary>
    /// Returns an empty array for a blank OS name and a single bullet in every other case. A status
    /// that is not exactly the activated string gets the could-not-confirm bullet before Classify
    /// runs.
    /// </summary>
    public static IReadOnlyList<string> FormatTxtLicenseBullets(SystemInfo info, string osShort)
    {
        if (string.IsNullOrWhiteSpace(osShort))
            return Array.Empty<string>();

        if (!string.Equals(info.LicenseStatus, "認証済み", StringComparison.Ordinal))
            return new[] { $"・OS: {osShort}（ライセンス認証状態は確認できませんでした）" };

        return Classify(info) switch
        {
            LicenseKind.ActivatedOem => new[] { $"・OS: {osShort}（ライセンス認証済み・OEM）" },
            LicenseKind.ActivatedRetail => new[] { $"・OS: {osShort}（ライセンス認証済み・Retail）" },
            LicenseKind.Unknown => new[] { $"・OS: {osShort}（ライセンス認証済み・種別要確認）" },
            _ => new[] { $"・OS: {osShort}（ライセンス認証済み）" },
        };
    }

    /// <summary>
    /// Checks run in the same order as for the bullets. OEM, Retail and Unknown each return two
    /// sentences: the activated sentence plus one about the licence type.
    /// </summary>
    public static IReadOnlyList<string> FormatTxtLicenseSentences(SystemInfo info, string osShort)
    {
        if (string.IsNullOrWhiteSpace(osShort))
            return Array.Empty<string>();

        if (!string.Equals(info.LicenseStatus, "認証済み", StringComparison.Ordinal))
            return new[] { $"OSは{osShort}ですが、ライセンス認証状態は確認できませんでした。" };

        return Classify(info) switch
        {
            LicenseKind.ActivatedOem => new[]
            {
                $"OSは{osShort}で、ライセンス認証済みです。",
                "取得情報ではOEMライセンスとして確認されています。",
            },
            LicenseKind.ActivatedRetail => new[]
            {
                $"OSは{osShort}で、ライセンス認証済みです。",
                "取得情報ではリテールライセンスとして確認されています。",
            },
            LicenseKind.Unknown => new[]
            {
                $"OSは{osShort}で、ライセンス認証済みです。",
                "ライセンス種別は確認できませんでした。",
            },
            _ => new[] { $"OSは{osShort}で、ライセンス認証済みです。" },
        };
    }

    /// <summary>
    /// Null type or channel is treated as empty. Retail is tested before OEM, so type "OEM" with
    /// channel "Retail" classifies as ActivatedRetail. A value matching neither gives Unknown.
    /// </summary>
    public static LicenseKind Classify(SystemInfo info)
    {
        if (!string.Equals(info.LicenseStatus, "認証済み", StringComparison.Ordinal))
            return LicenseKind.NotActivated;
        if (IsVolumeLicense(info))
            return LicenseKind.ActivatedVolume;

        var type = info.LicenseType ?? "";
        var ch = info.LicenseChannel ?? "";
        if (type.Contains("Retail", StringComparison.OrdinalIgnoreCase) ||
            ch.Contains("RETAIL", StringComparison.OrdinalIgnoreCase))
            return LicenseKind.ActivatedRetail;
        if (type.Contains("OEM", StringComparison.OrdinalIgnoreCase) ||
            ch.Contains("OEM", StringComparison.OrdinalIgnoreCase))
            return LicenseKind.ActivatedOem;
        return LicenseKind.Unknown;
    }

    /// <summary>
    /// Any of five case-insensitive substrings marks a volume licence: Volume, KMS or MAK in the
    /// type, or VOLUME in the channel or description. Null fields count as empty and never match.
    /// </summary>
    public static bool IsVolumeLicense(SystemInfo info)
    {
        var type = info.LicenseType ?? "";
        var ch = info.LicenseChannel ?? "";
        var desc = info.LicenseDesc ?? "";
        return type.Contains("Volume", StringComparison.OrdinalIgnoreCase) ||
               type.Contains("KMS", StringComparison.OrdinalIgnoreCase) ||
               type.Contains("MAK", StringComparison.OrdinalIgnoreCase) ||
               ch.Contains("VOLUME", StringComparison.OrdinalIgnoreCase) ||
               desc.Contains("VOLUME", StringComparison.OrdinalIgnoreCase);
    }
}
