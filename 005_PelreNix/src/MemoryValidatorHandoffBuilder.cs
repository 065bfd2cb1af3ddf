/*
 * Builds the payload for the external memory checker from an inventory snapshot, with the read and
 * write benchmark speeds parsed from the SystemInfo text.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix;

/// <summary>
/// Validator ランチャー呼び出し用の引数・環境変数生成。
/// </summary>
internal static class MemoryValidatorHandoffBuilder
{
    internal static MemoryHandoffPayload Build(SystemInfo info)
    {
        return MemoryHandoffPayload.FromInventory(
            MemoryInventorySnapshotFactory.FromSystemInfo(
                info,
                ParseSpeed(info.BenchRamRead),
                ParseSpeed(info.BenchRamWrite)));
    }

    private static double ParseSpeed(string? s)
    {
        if (IsMissing(s)) return 0;
        // ASCII and full-width commas are removed and the first number is read, so "12,345.6 MB/s"
        // gives 12345.6. Missing markers or unparsable text give 0.
        s = s!.Replace(",", "").Replace("，", "");
        var m = System.Text.RegularExpressions.Regex.Match(s, @"[\d\.]+");
        return m.Success && double.TryParse(m.Value, System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? v
            : 0;
    }

    private static bool IsMissing(string? s) =>
        string.IsNullOrWhiteSpace(s) || s == "未取得" || s == "未計測" || s == "計測不可";
}
