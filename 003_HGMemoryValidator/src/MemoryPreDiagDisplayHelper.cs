/*
 * Converts pre-check slots into the lists used for display and for the speed check. Memory counts
 * as onboard when the pre-check flags it or when its slots match the channel-split layout. Onboard
 * memory collapses to one summary entry for display and to only the first slot for the speed
 * check.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.MemoryDiagnostics;
namespace HG_Memory_Validator;

/// <summary>オンボードメモリ時の表示用スロット変換。</summary>
internal static class MemoryPreDiagDisplayHelper
{
    internal static bool ShouldUseOnboardSummary(MemoryPreDiag diag) =>
        diag.IsOnboardMemory || MemorySpeedHelper.IsOnboardChannelSplitLayout(diag.Slots);

    internal static string GetSlotSectionLabel(MemoryPreDiag diag) =>
        ShouldUseOnboardSummary(diag) ? "搭載情報" : "スロット別情報";

    internal static IReadOnlyList<MemorySlotInfo> GetDisplaySlots(MemoryPreDiag diag)
    {
        // An empty slot list is returned unchanged even when the memory is onboard.
        if (!ShouldUseOnboardSummary(diag) || diag.Slots.Count == 0)
            return diag.Slots;

        var first = diag.Slots[0];
        // Prefers the SPD total and falls back to the installed total when SPD is not positive;
        // for example, SPD 0 with 16 GiB installed gives 16 GiB.
        var capacity = diag.TotalSpdDeclaredBytes > 0
            ? diag.TotalSpdDeclaredBytes
            : diag.TotalInstalledBytes;

        // Every field except the slot name and the capacity is copied from the first slot.
        return new[]
        {
            new MemorySlotInfo
            {
                Slot            = "搭載（基板実装）",
                Manufacturer    = first.Manufacturer,
                PartNumber      = first.PartNumber,
                MemoryType      = first.MemoryType,
                CapacityBytes   = capacity,
                Speed           = first.Speed,
                ConfiguredSpeedMts = first.ConfiguredSpeedMts,
                RatedSpeedMts      = first.RatedSpeedMts,
                Voltage         = first.Voltage,
                SerialNumber    = first.SerialNumber,
                FormFactor      = first.FormFactor
            }
        };
    }

    /// <summary>速度整合性チェック用（オンボードは 1 スロット想定）。</summary>
    internal static IEnumerable<MemorySlotInfo> GetSpecCheckSlots(MemoryPreDiag diag)
    {
        if (!ShouldUseOnboardSummary(diag))
            return diag.Slots;
        // For onboard memory, only the first slot is offered to the speed check.
        return diag.Slots.Take(1);
    }
}
