/*
 * Domain rules for whether a collected hardware value counts as acquired and whether a CPU name
 * identifies a specific processor rather than just a vendor.
 */
using System.Management;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

/// <summary>
/// ハードウェア情報の取得有無と品質のドメインルール。
/// </summary>
internal static class SystemInfoFieldRules
{
    public const string NotAcquired = "未取得";

    /// <summary>
    /// After trimming, blank text, whitespace or the NotAcquired marker all count as not acquired.
    /// </summary>
    public static bool IsAcquiredString(string? value) =>
        !string.IsNullOrWhiteSpace(value) && value.Trim() != NotAcquired;

    /// <summary>
    /// CPU 名が個別の製品を示す値か（「Intel」単独や WMI のベンダー文字列を除外）。
    /// </summary>
    public static bool IsMeaningfulCpuIdentity(string? cpuName)
    {
        if (!IsAcquiredString(cpuName))
        {
            return false;
        }

        var normalized = cpuName!.Trim();
        // Bare vendor names are rejected in any letter case before the looser checks below.
        if (normalized.Equals("Intel", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("AMD", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("AuthenticAMD", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("GenuineIntel", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // 型番・数字を含む個別表示（Ryzen / Core i / Xeon 等）
        if (Regex.IsMatch(normalized, @"\d"))
        {
            return true;
        }

        if (normalized.Contains("Ryzen", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Core i", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Core Ultra", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Xeon", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Athlon", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Pentium", StringComparison.OrdinalIgnoreCase)
            || normalized.Contains("Celeron", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Fallback when the name has no digit and no known family name: a name of 12 or more
        // characters after trimming is accepted, and a shorter one is not.
        return normalized.Length >= 12;
    }
}
