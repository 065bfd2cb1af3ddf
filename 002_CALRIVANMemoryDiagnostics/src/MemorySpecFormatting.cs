/*
 * Formats and parses memory speed grades and derives a minimum pass line for the simple read
 * benchmark from theoretical bandwidth. It also flags LPDDR grades that read as twice the
 * operating speed.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CALRIVAN.MemoryDiagnostics;

/// <summary>JEDEC 規格名・SPD クロック文字列の補正。</summary>
public static class MemorySpecFormatting
{
    public static string FormatSpeedGradeLabel(string memoryType, int operationalMts)
    {
        if (string.IsNullOrWhiteSpace(memoryType) || memoryType == "未取得")
            return "未取得";
        // A known type with no speed is returned bare. With a speed, "LPDDR5" and 6400 give
        // "LPDDR5-6400".
        if (operationalMts <= 0)
            return memoryType;

        return $"{memoryType}-{operationalMts}";
    }

    public static int ResolveOperationalMts(int configuredMts, int ratedMts)
        => configuredMts > 0 ? configuredMts : ratedMts;

    public static bool TryParseSpeedMts(string? text, out int mts)
    {
        mts = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        // A type-and-speed pattern such as "DDR5-5600" is tried first. Failing that, the first run
        // of digits anywhere in the text is taken, and either result must be positive.
        var m = Regex.Match(text, @"(?:LPDDR\d+|DDR\d+)-(\d+)", RegexOptions.IgnoreCase);
        if (m.Success && int.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out mts) && mts > 0)
            return true;

        var n = Regex.Match(text, @"(\d+)");
        return n.Success && int.TryParse(n.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out mts) && mts > 0;
    }

    /// <summary>参考実測（簡易）の最小合否ラインのみ。</summary>
    public static double GetMinimumSimpleBenchReadMbps(
        string memType,
        int operationalMts,
        double channelFactor,
        bool isLpddr)
    {
        if (operationalMts <= 0 || string.IsNullOrWhiteSpace(memType))
            return 0;

        // A non-positive channel factor counts as one. The result is scaled by 1000, then kept at
        // 22% for LPDDR or 33% otherwise, so a bandwidth value of 51.2 with factor 1 gives 16896
        // for non-LPDDR.
        var theoryTotalMbps = MemorySpeedFormatting.TheoryBandwidthGBs(memType, operationalMts) * 1000.0
                              * (channelFactor > 0 ? channelFactor : 1.0);

        var ratioFloor = isLpddr ? 0.22 : 0.33;
        return theoryTotalMbps * ratioFloor;
    }

    /// <summary>2 倍値と推測できるグレードか（実測と無関係）。</summary>
    public static bool IsSuspiciousDoubledSpeedGrade(string? memoryType, int operationalMts, string? specLabel)
    {
        if (operationalMts <= 0 || string.IsNullOrWhiteSpace(specLabel))
            return false;
        // A null or non-LPDDR type always returns false.
        if (memoryType?.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase) != true)
            return false;
        // For example, memory operating at 3200 with the label "LPDDR5-6400" is flagged, because
        // 6400 is exactly twice 3200.
        return TryParseSpeedMts(specLabel, out var spec) && spec == operationalMts * 2;
    }
}
