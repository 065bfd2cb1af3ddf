/*
 * Decides whether memory is fixed to the board and builds the channel and physical-slot summary
 * lines. A snapshot counts as onboard when its flag is set, when every reported slot looks like an
 * LPDDR controller-channel entry, or when its form factor names board mounting. An onboard result
 * cuts the slot summary short. Otherwise the slot kind comes from the snapshot's form factor, then
 * from the first slot's.
 */
namespace CALRIVAN.MemoryDiagnostics;

/// <summary>メモリ構成の状態判定と表記。</summary>
public static class MemoryLayoutRules
{
    /// <summary>
    /// Returns true only for LPDDR types whose slot name contains both "Controller" and "Channel",
    /// in any letter case.
    /// </summary>
    public static bool IsControllerChannelSplitSlot(string slotName, string memoryType)
    {
        if (!memoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase))
            return false;

        return slotName.Contains("Controller", StringComparison.OrdinalIgnoreCase)
            && slotName.Contains("Channel", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>オンボード LPDDR がコントローラーチャンネル単位で 2 件報告されるレイアウトか。</summary>
    public static bool IsOnboardChannelSplitLayout(IReadOnlyList<MemorySlotSnapshot> slots)
    {
        // A single entry cannot be a split, so at least two are required. Each slot may match on
        // either its display label or its raw locator.
        if (slots.Count < 2)
            return false;

        return slots.All(s =>
            IsControllerChannelSplitSlot(s.DisplayLabel, s.MemoryType)
            || IsControllerChannelSplitSlot(s.LocatorRaw, s.MemoryType));
    }

    public static bool IsOnboardFormFactor(string formFactor)
    {
        if (string.IsNullOrWhiteSpace(formFactor))
            return false;

        // The Japanese keywords are matched exactly, while the English one ignores case.
        return formFactor.Contains("オンボード", StringComparison.Ordinal)
            || formFactor.Contains("はんだ", StringComparison.Ordinal)
            || formFactor.Contains("Row of Chips", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>搭載モジュール一覧ではなくオンボード要約で表示すべきか。</summary>
    public static bool ShouldUseOnboardMemorySummary(MemoryInventorySnapshot inventory)
        => inventory.IsOnboardMemory
           || IsOnboardChannelSplitLayout(inventory.Slots)
           || IsOnboardFormFactor(inventory.FormFactor);

    public static string ResolveRamChannelLabel(int populatedSlots, bool isOnboardChannelSplit)
    {
        // Counts of two or more map to dual channel, and zero or negative counts give the
        // placeholder.
        if (populatedSlots >= 2)
            return isOnboardChannelSplit ? "デュアルチャンネル（オンボード・チャンネル分割報告）" : "デュアルチャンネル";
        if (populatedSlots == 1)
            return "シングルチャンネル";
        return "未取得";
    }

    /// <summary>
    /// 物理スロット行（スロット N / N 使用中 空き M）。
    /// 交換可能なら DIMM / SO-DIMM、固定実装なら スロットなし。
    /// </summary>
    public static string FormatPhysicalSlotSummary(MemoryInventorySnapshot inventory)
    {
        ArgumentNullException.ThrowIfNull(inventory);

        if (ShouldUseOnboardMemorySummary(inventory))
            return "物理スロット: なし（基板実装・交換不可）";

        var total = inventory.SlotTotal;
        var used = inventory.SlotUsed;
        var free = inventory.SlotFree;
        // When the total is missing but slots were listed, every listed slot is assumed populated.
        // For example, SlotTotal 0 with two slots gives 2 / 2 used and 0 free.
        if (total <= 0 && inventory.Slots.Count > 0)
        {
            used = inventory.Slots.Count;
            total = used;
            free = 0;
        }

        if (total <= 0)
            return "物理スロット: 取得できませんでした";

        var kind = ResolvePhysicalSlotKindLabel(inventory.FormFactor, inventory.Slots);
        return $"物理スロット（{kind}）: {used} / {total} 使用中\u3000空き {free}";
    }

    private static string ResolvePhysicalSlotKindLabel(string formFactor, IReadOnlyList<MemorySlotSnapshot> slots)
    {
        // The snapshot-wide form factor wins, and the first slot's form factor is the fallback.
        if (TryExtractSlotKindLabel(formFactor, out var kind))
            return kind;

        if (slots.Count > 0 && TryExtractSlotKindLabel(slots[0].FormFactor, out kind))
            return kind;

        // フォームファクターから種別を判別できない場合の既定
        return "交換可能";
    }

    private static bool TryExtractSlotKindLabel(string formFactor, out string label)
    {
        label = "";
        if (string.IsNullOrWhiteSpace(formFactor))
            return false;

        // SO-DIMM must be tested first because its text also contains DIMM.
        if (formFactor.Contains("SO-DIMM", StringComparison.OrdinalIgnoreCase))
        {
            label = "SO-DIMM";
            return true;
        }

        if (formFactor.Contains("DIMM", StringComparison.OrdinalIgnoreCase)
            && !formFactor.Contains("SO-DIMM", StringComparison.OrdinalIgnoreCase))
        {
            label = "DIMM";
            return true;
        }

        return false;
    }

}
