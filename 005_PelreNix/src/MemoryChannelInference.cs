/*
 * Guesses the memory channel count from a CPU name: model codes like N100 (N, three to five
 * digits, optional letter) give 1, while anything else gives null.
 */
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// Intel Nモデルで "シングルチャネル" I/F がある場合の安全な推論。
/// </summary>
internal static class MemoryChannelInference
{
    public static int? InferCpuMemoryChannels(string? cpuName)
    {
        if (!CpuBoostDatabaseLookup.TryExtractModelCode(cpuName, out var modelCode))
            return null;

        // The code is upper-cased first, so "n100" also matches.
        if (Regex.IsMatch(modelCode!.ToUpperInvariant(), @"^N\d{3,5}[A-Z]?$"))
            return 1;

        return null;
    }
}
