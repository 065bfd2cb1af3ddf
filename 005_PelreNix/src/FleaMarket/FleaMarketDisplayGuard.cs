/*
 * Provides validation and parsing helpers that keep placeholder or out-of-range values out of
 * listing text. The numeric checks reject NaN, infinity and values outside fixed ranges.
 * SanitizeDisplayValue trims text and turns blank input or a known placeholder token into null.
 * The capacity parsers sanitize first, then read the digits and scale them by a unit suffix.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PelreNix.FleaMarket;

internal static class FleaMarketDisplayGuard
{
    public static bool IsValidChargePercent(int value) => value is >= 0 and <= 100;

    /// <summary>
    /// Retention must be above 0 and at most 150, so 0 and 151 are rejected while 120 is accepted.
    /// </summary>
    public static bool IsValidRetentionPercent(double value) =>
        !double.IsNaN(value) && !double.IsInfinity(value) && value > 0 && value <= 150;

    public static bool IsValidNonNegative(double value) =>
        !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0;

    public static string? SanitizeDisplayValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        var t = value.Trim();
        return IsSentinelToken(t) ? null : t;
    }

    /// <summary>
    /// Null or blank input counts as a sentinel. Matching is exact after trimming and
    /// case-sensitive, so "UNKNOWN" or "None" are kept as real values.
    /// </summary>
    public static bool IsSentinelToken(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return true;
        var t = value.Trim();
        return t switch
        {
            "未取得" or "NaN" or "未計測" or "null" or "NULL" or "取得不可" or "unknown" or "Unknown" or "-1" or "-" or "—" =>
                true,
            _ => false,
        };
    }

    /// <summary>
    /// Unlike IsSentinelToken, this searches inside the text. The "null" test ignores case, so any
    /// text containing those four letters in any case counts.
    /// </summary>
    public static bool ContainsForbiddenSentinel(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        return text.Contains("-1%", StringComparison.Ordinal) ||
               text.Contains("診断時充電-1", StringComparison.Ordinal) ||
               text.Contains("null", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("NaN", StringComparison.Ordinal);
    }

    /// <summary>
    /// Keeps only digits and dots and parses them with the invariant culture, then scales by unit:
    /// text containing TB is multiplied by 1024, and text with MB but no GB is divided by 1024. For
    /// example, "1 TB" gives 1024, "512 MB" gives 0.5 and "16GB" gives 16. A zero or unparsable
    /// number returns false.
    /// </summary>
    public static bool TryParseGiB(string? text, out double gib)
    {
        gib = 0;
        var t = SanitizeDisplayValue(text);
        if (t == null)
            return false;
        if (!double.TryParse(
                new string(t.Where(c => char.IsDigit(c) || c == '.').ToArray()),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out gib) || gib <= 0)
            return false;
        if (t.Contains("TB", StringComparison.OrdinalIgnoreCase))
            gib *= 1024;
        else if (t.Contains("MB", StringComparison.OrdinalIgnoreCase) &&
                 !t.Contains("GB", StringComparison.OrdinalIgnoreCase))
            gib /= 1024;
        return gib > 0;
    }

    /// <summary>
    /// Returns exactly what TryParseGiB computes, with 1024 as the unit step; gb is 0 when parsing
    /// fails.
    /// </summary>
    public static bool TryParseCapacityGb(string? text, out double gb)
    {
        if (TryParseGiB(text, out var gib))
        {
            gb = gib;
            return true;
        }

        gb = 0;
        return false;
    }

    /// <summary>メモリ装着容量（GB/MB 混在想定）を MB に換算する。</summary>
    public static bool TryParseCapacityMb(string? text, out int mb)
    {
        mb = 0;
        var t = SanitizeDisplayValue(text);
        if (t == null)
            return false;
        // Every digit is concatenated; text containing GB is multiplied by 1024 and anything else
        // is taken as MB. For example, "8 GB" gives 8192 and "4096 MB" stays 4096.
        if (!int.TryParse(new string(t.Where(char.IsDigit).ToArray()), out var n) || n <= 0)
            return false;
        if (t.Contains("GB", StringComparison.OrdinalIgnoreCase))
            mb = n * 1024;
        else
            mb = n;
        return mb > 0;
    }
}
