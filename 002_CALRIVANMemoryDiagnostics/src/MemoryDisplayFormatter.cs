/*
 * Turns a memory inventory snapshot into Japanese display strings and table rows, writing the
 * placeholder 未取得 wherever a value is absent. Most formatters first ask MemoryLayoutRules whether
 * the onboard summary applies. If it does, GetSummarySlots narrows the view to the first slot;
 * otherwise every slot is listed. Absent values are recognised through
 * MemoryHandoffPayload.IsMissing, so the placeholders it accepts and the ones written here must
 * stay in step. Speeds and voltages go through MemorySpeedFormatting, and the detail-line helpers
 * compare its output with 未取得 to drop unknown speeds.
 */
using System.Linq;

namespace CALRIVAN.MemoryDiagnostics;

/// <summary>
/// One row of the RAM table; every text property defaults to an empty string rather than null.
/// </summary>
public sealed class MemoryDisplayRow
{
    public string Label { get; init; } = "";
    public string Detail { get; init; } = "";
    public string CapacityText { get; init; } = "";
    public string TypeText { get; init; } = "";
    public string ManufacturerText { get; init; } = "";
}

/// <summary>Single source of truth for Inspector RAM text shown in Validator.</summary>
public static class MemoryDisplayFormatter
{
    /// <summary>
    /// Converts bytes to binary gibibytes with one decimal, e.g. 17179869184 gives "16.0 GiB" and
    /// 12884901888 gives "12.0 GiB"; zero or negative gives 未取得. The decimal separator follows the
    /// current culture.
    /// </summary>
    public static string FormatCapacityGiB(long bytes) =>
        bytes <= 0 ? "未取得" : $"{bytes / (1024.0 * 1024 * 1024):F1} GiB";

    /// <summary>
    /// Appends the first slot's operational speed in full-width parentheses when it is positive,
    /// e.g. "DDR5-5600" with 5600 MT/s becomes "DDR5-5600（動作 5600 MT/s）".
    /// FormatInspectorLinkSummary looks for that parenthesised marker, so the two texts must change
    /// together.
    /// </summary>
    public static string FormatAggregatedSpec(MemoryInventorySnapshot inventory)
    {
        if (MemoryHandoffPayload.IsMissing(inventory.AggregatedSpec))
        {
            return "未取得";
        }

        var first = inventory.Slots.FirstOrDefault();
        if (first is not null && first.OperationalSpeedMts > 0)
        {
            return $"{inventory.AggregatedSpec}（動作 {first.OperationalSpeedMts} MT/s）";
        }

        return inventory.AggregatedSpec;
    }

    /// <summary>
    /// Joins the types of the summary slots with " + ", e.g. two DDR4 modules give "DDR4 + DDR4";
    /// in the onboard case only the first slot's type appears.
    /// </summary>
    public static string FormatPerSlotTypes(MemoryInventorySnapshot inventory)
    {
        var slots = GetSummarySlots(inventory);
        if (slots.Count == 0)
        {
            return "未取得";
        }

        return string.Join(" + ", slots.Select(s => s.MemoryType));
    }

    public static string FormatManufacturersWithPartNumbers(MemoryInventorySnapshot inventory)
    {
        var slots = GetSummarySlots(inventory);
        if (slots.Count == 0)
        {
            return "未取得";
        }

        return string.Join(" / ", slots.Select(FormatManufacturerPart));
    }

    /// <summary>
    /// Each slot contributes its compact speed and its voltage separated by two spaces, and slots
    /// are joined with " / ".
    /// </summary>
    public static string FormatSpeedVoltageLine(MemoryInventorySnapshot inventory)
    {
        var slots = GetSummarySlots(inventory);
        if (slots.Count == 0)
        {
            return "未取得";
        }

        return string.Join(" / ", slots.Select(s =>
            $"{MemorySpeedFormatting.FormatCompactSpeed(s.ConfiguredSpeedMts, s.RatedSpeedMts)}  {MemorySpeedFormatting.FormatVoltage(s.VoltageV)}"));
    }

    /// <summary>
    /// Uses the slot heading only when there is more than one slot outside the onboard case; a
    /// single module or soldered memory gets the mounted-info heading.
    /// </summary>
    public static string FormatSlotSectionHeader(MemoryInventorySnapshot inventory)
    {
        if (MemoryLayoutRules.ShouldUseOnboardMemorySummary(inventory))
        {
            return "搭載情報";
        }

        return inventory.Slots.Count > 1 ? "スロット情報" : "搭載情報";
    }

    /// <summary>
    /// When the spec already carries the operational-speed suffix, the separate MT/s field is left
    /// out so the speed is not shown twice; otherwise it is inserted, or a dash when unknown. Bench
    /// figures are rounded to whole MB/s, e.g. read 12345.6 with write 0 gives "読み込み 12346 MB/s"
    /// and no write part, while a non-positive read hides both figures.
    /// </summary>
    public static string FormatInspectorLinkSummary(MemoryInventorySnapshot inventory)
    {
        var spec = FormatAggregatedSpec(inventory);
        var layout = MemoryHandoffPayload.IsMissing(inventory.FormFactor) ? "—" : inventory.FormFactor;
        var speedLine = inventory.BenchReadMBs > 0
            ? $"読み込み {inventory.BenchReadMBs:F0} MB/s" +
              (inventory.BenchWriteMBs > 0 ? $" / 書き込み {inventory.BenchWriteMBs:F0} MB/s" : "")
            : "ベンチ未計測";

        if (spec.Contains("（動作 ", StringComparison.Ordinal))
        {
            return $"CALRIVAN PC Inspector 連携：{spec} ／ {layout} ／ {speedLine}";
        }

        var mts = inventory.Slots.FirstOrDefault()?.OperationalSpeedMts ?? 0;
        var mtsText = mts > 0 ? $"{mts} MT/s" : "—";
        return $"CALRIVAN PC Inspector 連携：{spec} ／ {mtsText} ／ {layout} ／ {speedLine}";
    }

    /// <summary>
    /// Returns no rows for an empty inventory. In the onboard case a single row stands for all
    /// memory, with its capacity taken from SpdDeclaredBytes and its type and maker from the first
    /// slot. Otherwise there is one row per slot, labelled with help from its position index.
    /// </summary>
    public static IReadOnlyList<MemoryDisplayRow> BuildInstallRows(MemoryInventorySnapshot inventory)
    {
        ArgumentNullException.ThrowIfNull(inventory);

        if (inventory.Slots.Count == 0)
        {
            return Array.Empty<MemoryDisplayRow>();
        }

        if (MemoryLayoutRules.ShouldUseOnboardMemorySummary(inventory))
        {
            var slot = inventory.Slots[0];
            return
            [
                new MemoryDisplayRow
                {
                    Label = "搭載",
                    Detail = BuildOnboardDetailLine(inventory),
                    CapacityText = FormatCapacityGiB(inventory.SpdDeclaredBytes),
                    TypeText = slot.MemoryType,
                    ManufacturerText = FormatVisibleManufacturer(slot.Manufacturer)
                }
            ];
        }

        return inventory.Slots.Select((slot, index) => new MemoryDisplayRow
        {
            Label = MemorySlotNaming.BuildUiSlotLabel(slot.DisplayLabel, index),
            Detail = FormatSlotDetailLine(slot),
            CapacityText = FormatCapacityGiB(slot.CapacityBytes),
            TypeText = slot.MemoryType,
            ManufacturerText = FormatVisibleManufacturer(slot.Manufacturer)
        }).ToArray();
    }

    /// <summary>Validator との一致用。<see cref="BuildInstallRows"/> と同じロジック。</summary>
    public static IReadOnlyList<MemoryDisplayRow> BuildValidatorSlotRows(MemoryInventorySnapshot inventory)
    {
        // The per-slot projection below repeats the one in BuildInstallRows, so both must change
        // together for the two outputs to stay identical.
        if (MemoryLayoutRules.ShouldUseOnboardMemorySummary(inventory))
        {
            return BuildInstallRows(inventory);
        }

        return inventory.Slots.Select((slot, index) => new MemoryDisplayRow
        {
            Label = MemorySlotNaming.BuildUiSlotLabel(slot.DisplayLabel, index),
            Detail = FormatSlotDetailLine(slot),
            CapacityText = FormatCapacityGiB(slot.CapacityBytes),
            TypeText = slot.MemoryType,
            ManufacturerText = FormatVisibleManufacturer(slot.Manufacturer)
        }).ToArray();
    }

    /// <summary>
    /// Prefers the module-reported total and falls back to the Windows-recognised total, leaving
    /// capacity out when both are zero. Type and speed are added only when known, and the soldered
    /// marker always comes last, e.g. with nothing known the line is just "基板実装".
    /// </summary>
    private static string BuildOnboardDetailLine(MemoryInventorySnapshot inventory)
    {
        var slot = inventory.Slots[0];
        var parts = new List<string>();
        if (inventory.SpdDeclaredBytes > 0)
        {
            parts.Add(FormatCapacityGiB(inventory.SpdDeclaredBytes));
        }
        else if (inventory.WindowsRecognizedBytes > 0)
        {
            parts.Add(FormatCapacityGiB(inventory.WindowsRecognizedBytes));
        }

        if (!MemoryHandoffPayload.IsMissing(slot.MemoryType))
        {
            parts.Add(slot.MemoryType);
        }

        var speed = MemorySpeedFormatting.FormatCompactSpeed(slot.ConfiguredSpeedMts, slot.RatedSpeedMts);
        if (speed != "未取得")
        {
            parts.Add(speed);
        }

        parts.Add("基板実装");
        return string.Join(" / ", parts);
    }

    /// <summary>
    /// Joins the known fields with " / " in the order capacity, type, speed, maker; a slot with
    /// none of them yields 未取得.
    /// </summary>
    private static string FormatSlotDetailLine(MemorySlotSnapshot slot)
    {
        var parts = new List<string>();
        if (slot.CapacityBytes > 0)
        {
            parts.Add(FormatCapacityGiB(slot.CapacityBytes));
        }

        if (!MemoryHandoffPayload.IsMissing(slot.MemoryType))
        {
            parts.Add(slot.MemoryType);
        }

        var speed = MemorySpeedFormatting.FormatCompactSpeed(slot.ConfiguredSpeedMts, slot.RatedSpeedMts);
        if (speed != "未取得")
        {
            parts.Add(speed);
        }

        var manufacturer = FormatVisibleManufacturer(slot.Manufacturer);
        if (!string.IsNullOrEmpty(manufacturer))
        {
            parts.Add(manufacturer);
        }

        return parts.Count > 0 ? string.Join(" / ", parts) : "未取得";
    }

    /// <summary>
    /// In the onboard case the first slot stands for all of them, so summaries show a single entry.
    /// </summary>
    private static IReadOnlyList<MemorySlotSnapshot> GetSummarySlots(MemoryInventorySnapshot inventory)
    {
        if (MemoryLayoutRules.ShouldUseOnboardMemorySummary(inventory))
        {
            return inventory.Slots.Count > 0
                ? [inventory.Slots[0]]
                : Array.Empty<MemorySlotSnapshot>();
        }

        return inventory.Slots;
    }

    /// <summary>
    /// Falls back to whichever of maker and part number is present, e.g. a missing maker with part
    /// "ABC123" gives "ABC123"; if both are missing the result is 未取得.
    /// </summary>
    private static string FormatManufacturerPart(MemorySlotSnapshot slot)
    {
        var manufacturer = slot.Manufacturer;
        var part = slot.PartNumber;
        if (MemoryHandoffPayload.IsMissing(manufacturer) && MemoryHandoffPayload.IsMissing(part))
        {
            return "未取得";
        }

        if (MemoryHandoffPayload.IsMissing(part))
        {
            return manufacturer;
        }

        if (MemoryHandoffPayload.IsMissing(manufacturer))
        {
            return part;
        }

        return $"{manufacturer} {part}".Trim();
    }

    /// <summary>
    /// Blanks out placeholders and the literal Unknown or 不明, so rows show an empty cell instead.
    /// </summary>
    private static string FormatVisibleManufacturer(string manufacturer)
    {
        if (MemoryHandoffPayload.IsMissing(manufacturer) ||
            manufacturer is "Unknown" or "不明")
        {
            return "";
        }

        return manufacturer;
    }

    /// <summary>
    /// Rounds the summed total, not each slot, to whole GiB away from zero, e.g. 8 GiB plus 4.5 GiB
    /// gives 13.
    /// </summary>
    private static int SummarizeInstalledCapacityGb(IReadOnlyList<MemorySlotSnapshot> slots)
    {
        var bytes = slots.Sum(s => s.CapacityBytes);
        if (bytes <= 0)
        {
            return 0;
        }

        return (int)Math.Round(bytes / (1024.0 * 1024 * 1024), MidpointRounding.AwayFromZero);
    }
}
