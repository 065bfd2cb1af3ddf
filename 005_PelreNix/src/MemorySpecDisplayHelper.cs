/*
 * Thin adapters over MemorySpecFormatting that convert speeds between its int values and the uint
 * values used here. Both parse methods call the same parser and put 0 in mts whenever parsing
 * fails, so callers can pass the value on without checking.
 */
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix;

/// <summary>
/// メモリ規格表記の補正（Validator 連携向け）。
/// </summary>
internal static class MemorySpecDisplayHelper
{
    public static string FormatSpecLabel(string memoryType, uint speedMts)
    {
        return MemorySpecFormatting.FormatSpeedGradeLabel(memoryType, (int)speedMts);
    }

    internal static bool TryParseSlotSpeedMts(string? speedText, out uint mts)
    {
        var ok = MemorySpecFormatting.TryParseSpeedMts(speedText, out var parsed);
        mts = ok ? (uint)parsed : 0;
        return ok;
    }

    internal static bool TryParseSpeedMtsFromRamSpec(string? ramSpec, out uint mts)
    {
        var ok = MemorySpecFormatting.TryParseSpeedMts(ramSpec, out var parsed);
        mts = ok ? (uint)parsed : 0;
        return ok;
    }
}
