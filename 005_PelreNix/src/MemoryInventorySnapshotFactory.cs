/*
 * Builds a MemoryInventorySnapshot from the engine's SystemInfo by turning each memory slot's
 * display text into numbers, summing the slot capacities and deciding whether slot counts are
 * reported. The parsers read display strings, and a blank value or the placeholder "未取得" gives 0.
 * Text fields that stay text go through Normalize, which turns blank into "未取得". When
 * MemoryLayoutHelper classes the memory as onboard, the slot totals are zeroed and IsOnboardMemory
 * is set instead.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix;

/// <summary>計測エンジンの SystemInfo から正規スナップショットへ変換（Validator 連携用）。</summary>
internal static class MemoryInventorySnapshotFactory
{
    public static MemoryInventorySnapshot FromSystemInfo(SystemInfo info, double benchReadMBs = 0, double benchWriteMBs = 0)
    {
        ArgumentNullException.ThrowIfNull(info);

        // Slots keep their source order, so each snapshot slot's Index is its position in
        // info.MemorySlots.
        var slots = new List<MemorySlotSnapshot>();
        for (var i = 0; i < info.MemorySlots.Count; i++)
        {
            var slot = info.MemorySlots[i];
            slots.Add(MapSlot(slot, i));
        }

        // WindowsRecognizedBytes comes from the RamTotal text, while SpdDeclaredBytes sums the
        // per-slot capacities, so the two are derived independently and can differ.
        var windowsBytes = ParseWindowsBytes(info.RamTotal);
        var spdSum = slots.Sum(s => s.CapacityBytes);
        // Either the layout-based onboard verdict or an onboard aggregate form factor is enough to
        // zero the physical slot counts below.
        var useOnboardSummary = MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info)
            || MemoryLayoutHelper.IsOnboardFormFactor(info.RamFormFactor);
            // An existing channel label is kept; only a blank or "未取得" label is replaced by one
            // derived from the mapped slot count and the layout.
            var channelMode = !string.IsNullOrEmpty(info.RamChannel) && info.RamChannel != "未取得"
                ? info.RamChannel
                : MemoryLayoutRules.ResolveRamChannelLabel(
                    slots.Count,
                    MemoryLayoutRules.IsOnboardChannelSplitLayout(slots));

        return new MemoryInventorySnapshot
        {
            CapturedAtUtc = DateTimeOffset.UtcNow,
            WindowsRecognizedBytes = windowsBytes,
            SpdDeclaredBytes = spdSum,
            AggregatedSpec = Normalize(info.RamSpec),
            FormFactor = Normalize(info.RamFormFactor),
            ChannelMode = channelMode,
            SlotTotal = useOnboardSummary ? 0 : info.RamSlotTotal,
            SlotUsed = useOnboardSummary ? 0 : info.RamSlotUsed,
            SlotFree = useOnboardSummary ? 0 : info.RamSlotFree,
            IsOnboardMemory = useOnboardSummary,
            BenchReadMBs = benchReadMBs,
            BenchWriteMBs = benchWriteMBs,
            Slots = slots
        };
    }

    /// <summary>
    /// LocatorRaw and DisplayLabel both take the slot name unchanged, and PartNumber is always the
    /// placeholder. ParseSpeed sets both outputs to the same number, so RatedSpeedMts ends up equal
    /// to ConfiguredSpeedMts.
    /// </summary>
    private static MemorySlotSnapshot MapSlot(MemorySlot slot, int index)
    {
        ParseSpeed(slot.Speed, out var configured, out var rated);
        ParseVoltage(slot.Voltage, out var volts);
        return new MemorySlotSnapshot
        {
            Index = index,
            LocatorRaw = slot.Slot,
            DisplayLabel = slot.Slot,
            CapacityBytes = ParseCapacityBytes(slot.Capacity),
            MemoryType = Normalize(slot.MemoryType),
            ConfiguredSpeedMts = configured,
            RatedSpeedMts = rated > 0 ? rated : configured,
            VoltageV = volts,
            Manufacturer = Normalize(slot.Manufacturer),
            PartNumber = "未取得",
            FormFactor = Normalize(slot.FormFactor)
        };
    }

    /// <summary>
    /// Units are binary, and with no unit the value is taken as GB: "16 GB" and "16" both give
    /// 17179869184 bytes, and "8192 MB" gives 8589934592. Commas are removed before matching.
    /// </summary>
    private static long ParseWindowsBytes(string ramTotal)
    {
        if (string.IsNullOrWhiteSpace(ramTotal) || ramTotal == "未取得")
            return 0;
        var m = Regex.Match(ramTotal.Replace(",", ""), @"([\d.]+)\s*(GB|GiB|MB|MiB)?", RegexOptions.IgnoreCase);
        if (!m.Success || !double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var val))
            return 0;
        var unit = m.Groups[2].Value.ToUpperInvariant();
        if (unit == "MB" || unit == "MIB")
            return (long)(val * 1024 * 1024);
        return (long)(val * 1024L * 1024 * 1024);
    }

    /// <summary>
    /// Unlike ParseWindowsBytes, a unit is required here: "512 MB" gives 536870912, and text with
    /// no unit gives 0.
    /// </summary>
    private static long ParseCapacityBytes(string capacity)
    {
        if (string.IsNullOrWhiteSpace(capacity) || capacity == "未取得")
            return 0;
        var m = Regex.Match(capacity, @"([\d,.]+)\s*(GB|MB|GiB|MiB)", RegexOptions.IgnoreCase);
        if (!m.Success || !double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.CultureInfo.InvariantCulture, out var val))
            return 0;
        var unit = m.Groups[2].Value.ToUpperInvariant();
        if (unit is "GB" or "GIB")
            return (long)(val * 1024 * 1024 * 1024);
        return (long)(val * 1024 * 1024);
    }

    /// <summary>
    /// Only the first run of digits is read, so "4800 MT/s" gives 4800 for both outputs; text with
    /// no digits leaves both at 0.
    /// </summary>
    private static void ParseSpeed(string speed, out int configured, out int rated)
    {
        configured = 0;
        rated = 0;
        if (string.IsNullOrWhiteSpace(speed) || speed == "未取得")
            return;
        var m = Regex.Match(speed, @"(\d+)");
        if (m.Success && int.TryParse(m.Value, out var v))
        {
            configured = v;
            rated = v;
        }
    }

    private static void ParseVoltage(string voltage, out double volts)
    {
        volts = 0;
        if (string.IsNullOrWhiteSpace(voltage) || voltage == "未取得")
            return;
        // Reads the first run of digits and dots, so "1.1 V" gives 1.1; a failed parse leaves
        // volts at 0.
        var m = Regex.Match(voltage, @"[\d.]+");
        if (m.Success)
            double.TryParse(m.Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out volts);
    }

    private static string Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "未取得" : value.Trim();
}
