/*
 * Classifies memory layouts from slot names, memory types and form-factor text, and builds the
 * Japanese labels shown for slots, channels and onboard RAM. LPDDR reported per controller
 * channel, or LPDDR whose form factor reads as onboard, is treated as soldered memory rather than
 * as separate physical slots. FormatPhysicalSlotSummary hands all other layouts to
 * MemoryInventorySnapshotFactory and MemoryLayoutRules for the slot-count text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix;

/// <summary>オンボード RAM・チャンネル分割の表示・判定。</summary>
internal static class MemoryLayoutHelper
{
    /// <summary>
    /// True only for an LPDDR type whose slot name holds both "Controller" and "Channel", for
    /// example "Controller0-ChannelA" with "LPDDR5".
    /// </summary>
    internal static bool IsControllerChannelSplitSlot(string slotName, string memoryType)
    {
        if (!memoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase))
            return false;
        return slotName.Contains("Controller", StringComparison.OrdinalIgnoreCase)
               && slotName.Contains("Channel", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Broader than IsControllerChannelSplitSlot because it skips the memory-type check. A name
    /// matches on "Controller" plus "Channel", on a word such as "CH A" or "CHB", or on any
    /// "CHANNEL" in any case.
    /// </summary>
    internal static bool IsFirmwareChannelSplitSlotName(string slotName)
    {
        if (string.IsNullOrWhiteSpace(slotName))
            return false;
        if (slotName.Contains("Controller", StringComparison.OrdinalIgnoreCase)
            && slotName.Contains("Channel", StringComparison.OrdinalIgnoreCase))
            return true;
        return Regex.IsMatch(slotName, @"\bCH(ANNEL)?\s*[A-D]\b", RegexOptions.IgnoreCase)
               || slotName.Contains("CHANNEL", StringComparison.OrdinalIgnoreCase);
    }

    internal static bool HasFirmwareChannelSplitNaming(SystemInfo info) =>
        info.MemorySlots.Any(s => IsFirmwareChannelSplitSlotName(s.Slot));

    /// <summary>
    /// Needs at least two slots, all of them controller-channel LPDDR; zero or one slot gives
    /// false.
    /// </summary>
    internal static bool IsOnboardChannelSplitLayout(IReadOnlyList<MemorySlot> slots)
    {
        if (slots.Count < 2)
            return false;
        return slots.All(s => IsControllerChannelSplitSlot(s.Slot, s.MemoryType));
    }

    /// <summary>
    /// Looks for the Japanese onboard or soldered wording in the form-factor text; blank text gives
    /// false.
    /// </summary>
    internal static bool IsOnboardFormFactor(string? formFactor)
    {
        if (string.IsNullOrWhiteSpace(formFactor))
            return false;
        return formFactor.Contains("オンボード", StringComparison.Ordinal)
               || formFactor.Contains("はんだ", StringComparison.Ordinal);
    }

    /// <summary>WMI がチャンネル別行でも LPDDR は基板上のため物理増設スロットとして報告しない。</summary>
    internal static bool IsOnboardLpddrConsolidatedLayout(SystemInfo info)
    {
        // A single reported slot is never treated as consolidated.
        if (info.MemorySlots.Count < 2)
            return false;
        if (!info.MemorySlots.All(s => s.MemoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase)))
            return false;
        // An onboard aggregate form factor is enough on its own; otherwise every slot's own form
        // factor must read as onboard.
        if (IsOnboardFormFactor(info.RamFormFactor))
            return true;
        return info.MemorySlots.All(s => IsOnboardFormFactor(s.FormFactor));
    }

    internal static bool ShouldUseOnboardMemorySummary(SystemInfo info) =>
        IsOnboardChannelSplitLayout(info.MemorySlots) || IsOnboardLpddrConsolidatedLayout(info);

    internal static string BuildSlotDisplayName(string? deviceLocator, string? bankLabel,
        int index, IReadOnlyList<MemorySlot> existing)
    {
        // With locator "DIMM 0", bank "BANK 0" and index 0 the name is "DIMM 0 / BANK 0". A blank
        // locator becomes the 1-based "スロット 1", and a bank equal to the locator is not appended.
        var locator = string.IsNullOrWhiteSpace(deviceLocator) ? $"スロット {index + 1}" : deviceLocator.Trim();
        var bank = bankLabel?.Trim() ?? "";
        if (!string.IsNullOrEmpty(bank) && !string.Equals(bank, locator, StringComparison.OrdinalIgnoreCase))
            locator = locator + " / " + bank;
        // If another slot already has this name, the 1-based index is used with the raw locator in
        // brackets; that fallback name is not checked again.
        if (existing.Any(s => string.Equals(s.Slot, locator, StringComparison.OrdinalIgnoreCase)))
            locator = $"スロット {index + 1}（{deviceLocator?.Trim()}）";
        return locator;
    }

    internal static string ResolveRamChannelLabel(int populatedSlots, bool isOnboardChannelSplit)
    {
        // Two or more populated slots give a dual label, one gives single, and zero or a negative
        // count gives "未取得".
        if (populatedSlots >= 2)
        {
            return isOnboardChannelSplit
                ? "デュアルチャンネル（オンボード・チャンネル分割報告）"
                : "デュアルチャンネル";
        }
        if (populatedSlots == 1) return "シングルチャンネル";
        return "未取得";
    }

    internal static string BuildOnboardChannelSplitSummary(SystemInfo info)
    {
        // Two "8 GB" slots, with a RamChannel lacking "シングル", give "16 GB オンボード（デュアルチャネル相当）". When
        // no slot capacity parses, the RamTotal text is used instead.
        var physicalGb = SummarizeInstalledCapacityGb(info.MemorySlots);
        var capacity = physicalGb > 0 ? $"{physicalGb} GB" : info.RamTotal;
        var channel = (info.RamChannel ?? "").Contains("シングル", StringComparison.Ordinal)
            ? "シングルチャネル相当" : "デュアルチャネル相当";
        return $"{capacity} オンボード（{channel}）";
    }

    /// <summary>ハードウェア詳細「物理スロット」表示文字列。</summary>
    internal static string FormatPhysicalSlotSummary(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        // A max-capacity text containing "増設不可" also counts as non-expandable, in addition to the
        // onboard checks.
        if (ShouldUseOnboardMemorySummary(info) || IsOnboardFormFactor(info.RamFormFactor)
            || (info.RamMaxCapacity ?? "").Contains("増設不可", StringComparison.Ordinal))
        {
            return "物理スロット: なし（基板実装・交換不可）";
        }

        // Reaching this point means every onboard check failed, so the snapshot keeps the real
        // slot counts.
        var snapshot = MemoryInventorySnapshotFactory.FromSystemInfo(info);
        return MemoryLayoutRules.FormatPhysicalSlotSummary(snapshot);
    }

    internal static int SummarizeInstalledCapacityGb(IReadOnlyList<MemorySlot> slots)
    {
        long totalMb = 0;
        foreach (var slot in slots)
        {
            if (!TryParseCapacityMb(slot.Capacity, out var mb))
                continue;
            totalMb += mb;
        }
        // Unparsed slots are skipped and the MB total is rounded away from zero, so 1536 MB gives
        // 2 GB and 16384 MB gives 16.
        return totalMb <= 0 ? 0 : (int)Math.Round(totalMb / 1024.0, MidpointRounding.AwayFromZero);
    }

    private static bool TryParseCapacityMb(string? capacity, out long mb)
    {
        mb = 0;
        if (string.IsNullOrWhiteSpace(capacity))
            return false;
        // Only GB and MB suffixes are matched here. GB values are multiplied by 1024 and rounded,
        // and a zero result returns false.
        var match = Regex.Match(capacity, @"([\d,.]+)\s*(GB|MB)", RegexOptions.IgnoreCase);
        if (!match.Success || !double.TryParse(match.Groups[1].Value,
                System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.CultureInfo.InvariantCulture, out var value))
        {
            return false;
        }

        mb = match.Groups[2].Value.Equals("GB", StringComparison.OrdinalIgnoreCase)
            ? (long)Math.Round(value * 1024)
            : (long)Math.Round(value);
        return mb > 0;
    }
}
