/*
 * Compares a baseline inventory reading with a fresh one and turns the differences into a single
 * summary line. Total capacities and the aggregated spec string are compared first. The slot list
 * is then checked either by its first slot alone or slot by slot, depending on
 * MemoryLayoutRules.ShouldUseOnboardMemorySummary. At most two of the collected reasons reach the
 * summary.
 */
namespace CALRIVAN.MemoryDiagnostics;

/// <summary>Inspector 診断時と検証実行直前のメモリ報告差分。</summary>
public static class MemoryInventoryDiff
{
    public static MemoryInventoryDiffResult Compare(MemoryInventorySnapshot? baseline, MemoryInventorySnapshot fresh)
    {
        ArgumentNullException.ThrowIfNull(fresh);

        // With no baseline there is nothing to compare, so a default-constructed result is
        // returned. This is the same result as when no difference is found.
        if (baseline is null)
            return new MemoryInventoryDiffResult();

        var reasons = new List<string>();

        if (baseline.WindowsRecognizedBytes != fresh.WindowsRecognizedBytes)
        {
            reasons.Add(
                $"Windows認識容量 {MemoryDisplayFormatter.FormatCapacityGiB(baseline.WindowsRecognizedBytes)} → " +
                $"{MemoryDisplayFormatter.FormatCapacityGiB(fresh.WindowsRecognizedBytes)}");
        }

        if (baseline.SpdDeclaredBytes != fresh.SpdDeclaredBytes)
        {
            reasons.Add(
                $"SPD合計 {MemoryDisplayFormatter.FormatCapacityGiB(baseline.SpdDeclaredBytes)} → " +
                $"{MemoryDisplayFormatter.FormatCapacityGiB(fresh.SpdDeclaredBytes)}");
        }

        // The spec strings are compared case-insensitively, so "ddr5" and "DDR5" count as
        // unchanged.
        if (!string.Equals(baseline.AggregatedSpec, fresh.AggregatedSpec, StringComparison.OrdinalIgnoreCase))
            reasons.Add($"規格 {baseline.AggregatedSpec} → {fresh.AggregatedSpec}");

        var baselineOnboard = MemoryLayoutRules.ShouldUseOnboardMemorySummary(baseline);
        var freshOnboard = MemoryLayoutRules.ShouldUseOnboardMemorySummary(fresh);
        // The first-slot comparison runs only when both readings count as onboard. If only one of
        // them does, the code falls through to the slot-count check.
        if (baselineOnboard && freshOnboard)
        {
            var a0 = baseline.Slots.FirstOrDefault();
            var b0 = fresh.Slots.FirstOrDefault();
            if (a0 != null && b0 != null
                && (a0.CapacityBytes != b0.CapacityBytes
                    || !string.Equals(a0.MemoryType, b0.MemoryType, StringComparison.OrdinalIgnoreCase)
                    || a0.OperationalSpeedMts != b0.OperationalSpeedMts))
            {
                reasons.Add("搭載メモリの報告が変わりました");
            }
        }
        else if (baseline.Slots.Count != fresh.Slots.Count)
        {
            reasons.Add($"スロット数 {baseline.Slots.Count} → {fresh.Slots.Count}");
        }
        else
        {
            // This loop is reached only when the counts match, so index i exists in both lists. It
            // stops at the first differing slot, so at most one slot reason is added.
            for (var i = 0; i < baseline.Slots.Count; i++)
            {
                var a = baseline.Slots[i];
                var b = fresh.Slots[i];
                if (a.CapacityBytes != b.CapacityBytes
                    || !string.Equals(a.MemoryType, b.MemoryType, StringComparison.OrdinalIgnoreCase)
                    || a.OperationalSpeedMts != b.OperationalSpeedMts)
                {
                    reasons.Add($"スロット{i + 1}の報告が変わりました");
                    break;
                }
            }
        }

        if (reasons.Count == 0)
            return new MemoryInventoryDiffResult();

        // The baseline capture time is shown in the machine's local time as hours and minutes.
        var inspectorTime = baseline.CapturedAtUtc.ToLocalTime().ToString("HH:mm");
        // Only the first two reasons are joined. For example, if capacity, SPD and spec all
        // changed, only the capacity and SPD reasons appear.
        return new MemoryInventoryDiffResult
        {
            HasChanges = true,
            SummaryLine =
                $"Inspector 診断時（{inspectorTime}）からメモリ構成の報告が変わっています。" +
                $"検証は最新の取得結果で実行します。（{string.Join("、", reasons.Take(2))}）"
        };
    }
}
