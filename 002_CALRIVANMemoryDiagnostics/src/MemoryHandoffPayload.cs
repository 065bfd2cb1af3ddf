/*
 * Defines the record handed to the validation tool, which FromInventory builds from an inventory
 * snapshot. Its flat fields are derived: the memory type is cut from the aggregated spec or taken
 * from the first slot, and the clock comes from the first slot's speed or from the first number in
 * the spec. IsValid accepts a payload only when it exists, its schema version is at least 1 and a
 * memory type was found. IsMissing is the shared test for absent text that the formatter and the
 * payload both call.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace CALRIVAN.MemoryDiagnostics;

/// <summary>Typed payload for Inspector → Validator handoff (schema v2).</summary>
public sealed record MemoryHandoffPayload
{
    public const int CurrentSchemaVersion = 2;

    public int SchemaVersion { get; init; } = CurrentSchemaVersion;
    public string Source { get; init; } = MemoryHandoffStore.DefaultSourceName;
    /// <summary>
    /// Defaults to the time of construction, but FromInventory overwrites it with the snapshot's
    /// capture time.
    /// </summary>
    public DateTimeOffset CapturedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    public MemoryInventorySnapshot Inventory { get; init; } = new();

    public string MemoryType { get; init; } = "";
    public string MemorySpec { get; init; } = "";
    public string FormFactor { get; init; } = "";
    public int ClockMHz { get; init; }
    public double VoltageV { get; init; }
    public double BenchReadMBs { get; init; }
    public double BenchWriteMBs { get; init; }

    public static MemoryHandoffPayload FromInventory(MemoryInventorySnapshot inventory)
    {
        var memoryType = ExtractMemoryType(inventory.AggregatedSpec, inventory.Slots);
        var clockMHz = ExtractClockMHz(inventory);
        return new MemoryHandoffPayload
        {
            CapturedAtUtc = inventory.CapturedAtUtc,
            Inventory = inventory,
            MemoryType = memoryType,
            MemorySpec = inventory.AggregatedSpec,
            FormFactor = inventory.FormFactor,
            ClockMHz = clockMHz,
            VoltageV = inventory.Slots.FirstOrDefault()?.VoltageV ?? 0,
            BenchReadMBs = inventory.BenchReadMBs,
            BenchWriteMBs = inventory.BenchWriteMBs
        };
    }

    public static bool IsValid(MemoryHandoffPayload? payload) =>
        payload is not null && payload.SchemaVersion >= 1 && !IsMissing(payload.MemoryType);

    /// <summary>
    /// Takes the text before the first dash, or else before the first '@', e.g. "DDR4-3200" gives
    /// "DDR4"; a separator at position 0 is ignored. Without either separator it falls back to the
    /// first slot's type, and returns "" when that is missing too.
    /// </summary>
    internal static string ExtractMemoryType(
        string aggregatedSpec,
        IReadOnlyList<MemorySlotSnapshot> slots)
    {
        if (!IsMissing(aggregatedSpec))
        {
            var dash = aggregatedSpec.IndexOf('-');
            if (dash > 0)
            {
                return aggregatedSpec[..dash].Trim();
            }

            var at = aggregatedSpec.IndexOf('@');
            if (at > 0)
            {
                return aggregatedSpec[..at].Trim();
            }
        }

        var fromSlot = slots.FirstOrDefault()?.MemoryType;
        return !IsMissing(fromSlot) ? fromSlot! : "";
    }

    /// <summary>動作クロック [MT/s]。</summary>
    internal static int ExtractClockMHz(MemoryInventorySnapshot inventory)
    {
        var mts = inventory.Slots.FirstOrDefault()?.OperationalSpeedMts ?? 0;
        if (mts > 0)
        {
            return mts;
        }

        if (IsMissing(inventory.AggregatedSpec))
        {
            return 0;
        }

        // The first run of three to five digits wins, so "DDR4-3200" yields 3200 because the lone
        // 4 is too short; a longer run yields only its first five digits.
        var match = Regex.Match(inventory.AggregatedSpec, @"(\d{3,5})");
        return match.Success && int.TryParse(match.Value, out var parsed) ? parsed : 0;
    }

    /// <summary>
    /// Treats null, whitespace and the four placeholder strings as absent; the placeholder matches
    /// are exact and case-sensitive.
    /// </summary>
    internal static bool IsMissing(string? value) =>
        string.IsNullOrWhiteSpace(value) ||
        value is "未取得" or "未計測" or "計測不可" or "不明";
}
