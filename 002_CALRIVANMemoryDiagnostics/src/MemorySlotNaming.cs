/*
 * Builds slot names from the raw locator and bank text, avoiding names already taken by earlier
 * slots. It also shortens locators for UI labels.
 */
namespace CALRIVAN.MemoryDiagnostics;

/// <summary>スロット表示名の組み立て。</summary>
public static class MemorySlotNaming
{
    /// <summary>WMI 原文を温存したスロット表示名を組み立てる。</summary>
    public static string BuildSlotDisplayName(
        string? deviceLocator,
        string? bankLabel,
        int index,
        IReadOnlyList<MemorySlotSnapshot> existing)
    {
        // A blank locator becomes a one-based index name. A bank label equal to the locator is not
        // appended, so "DIMM 0" with bank "BANK 0" becomes "DIMM 0 / BANK 0".
        var loc = string.IsNullOrWhiteSpace(deviceLocator) ? $"スロット {index + 1}" : deviceLocator.Trim();
        var bank = bankLabel?.Trim() ?? "";

        if (!string.IsNullOrEmpty(bank) && !string.Equals(bank, loc, StringComparison.OrdinalIgnoreCase))
            loc = $"{loc} / {bank}";

        // If the name clashes with any existing raw locator or display label, it falls back to the
        // one-based index with the trimmed locator in parentheses. For example, index 1 with
        // locator "DIMM 0" gives スロット 2（DIMM 0）.
        if (existing.Any(s => string.Equals(s.LocatorRaw, loc, StringComparison.OrdinalIgnoreCase)
                              || string.Equals(s.DisplayLabel, loc, StringComparison.OrdinalIgnoreCase)))
        {
            loc = $"スロット {index + 1}（{deviceLocator?.Trim()}）";
        }

        return loc;
    }

    public static string ShortSlotLocator(string locator, int index)
    {
        if (string.IsNullOrWhiteSpace(locator))
            return $"Slot {index + 1}";

        // Channel letters are checked from A to D by substring. Otherwise the last slash-separated
        // segment is kept, so "DIMM 0 / BANK 0" shortens to "BANK 0".
        if (locator.Contains("CHANNEL A", StringComparison.OrdinalIgnoreCase)) return "CH A";
        if (locator.Contains("CHANNEL B", StringComparison.OrdinalIgnoreCase)) return "CH B";
        if (locator.Contains("CHANNEL C", StringComparison.OrdinalIgnoreCase)) return "CH C";
        if (locator.Contains("CHANNEL D", StringComparison.OrdinalIgnoreCase)) return "CH D";

        var parts = locator.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length == 0 ? locator.Trim() : parts[^1];
    }

    public static string BuildUiSlotLabel(string locator, int index)
        => $"スロット{index + 1}（{ShortSlotLocator(locator, index)}）";
}
