/*
 * Queries WMI three times: total physical memory, one record per memory module, and the memory
 * array's device count. Each query sits in its own try block, so a failing query leaves its
 * defaults and the others still run. Each module becomes a MemorySlotSnapshot with decoded type,
 * speeds, voltage and form factor, and module capacities are summed. The slots are then checked
 * for soldered memory; if found, slot counts are zeroed and the affected slots relabelled before
 * the snapshot is built.
 */
using System.Management;

namespace CALRIVAN.MemoryDiagnostics;

public static class MemoryInventoryCollector
{
    public static MemoryInventorySnapshot Collect()
    {
        long windowsBytes = 0;
        var slots = new List<MemorySlotSnapshot>();
        long spdDeclaredBytes = 0;
        var physicalArrayDevices = 0;

        try
        {
            using var cs = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
            foreach (ManagementObject mo in cs.Get())
            {
                windowsBytes = Convert.ToInt64(mo["TotalPhysicalMemory"]);
                // Only the first returned instance is used.
                break;
            }
        }
        catch
        {
        }

        try
        {
            // If enumeration throws partway, the slot list and the capacity total keep whatever
            // was added before the failure.
            using var pm = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
            foreach (ManagementObject mo in pm.Get())
            {
                // The position among modules read so far; it is also passed to the display-name
                // builder.
                var index = slots.Count;
                var locator = mo["DeviceLocator"]?.ToString() ?? "";
                var bankLabel = mo["BankLabel"]?.ToString() ?? "";
                // A null capacity counts as 0, which also keeps it out of the summed total.
                var capacity = Convert.ToInt64(mo["Capacity"] ?? 0L);
                uint configured = 0;
                uint rated = 0;
                // Absent or unparsable speeds leave 0, which the formatters treat as unknown.
                uint.TryParse(mo["ConfiguredClockSpeed"]?.ToString(), out configured);
                uint.TryParse(mo["Speed"]?.ToString(), out rated);
                var formFactorCode = Convert.ToUInt32(mo["FormFactor"] ?? 0);
                var voltageMv = Convert.ToUInt32(mo["ConfiguredVoltage"] ?? 0);
                // When the configured voltage is 0, MinVoltage is tried instead; values are
                // millivolts, e.g. 1200 becomes 1.2 V below.
                if (voltageMv == 0)
                {
                    uint.TryParse(mo["MinVoltage"]?.ToString(), out voltageMv);
                }

                var smbiosTypeText = mo["SMBIOSMemoryType"]?.ToString() ?? "";
                var memoryTypeCode = Convert.ToUInt32(mo["MemoryType"] ?? 0);
                var memoryType = MemoryWmiDecoder.DecodeMemoryType(smbiosTypeText, 0u, memoryTypeCode);
                // If decoding yields 不明, the type is inferred from the configured speed (or the
                // rated speed when that is 0), whether the form-factor code equals 12, and the
                // voltage.
                if (memoryType == "不明")
                {
                    memoryType = MemoryWmiDecoder.InferDdrTypeEx(
                        configured > 0 ? configured : rated,
                        formFactorCode == 12,
                        voltageMv);
                }

                var formFactor = MemoryWmiDecoder.DecodeFormFactor(formFactorCode, memoryType, inspectorStyle: true);
                // An LPDDR module with no decoded form factor gets a provisional onboard label
                // instead of the placeholder.
                if (formFactor == "未取得" && memoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase))
                {
                    formFactor = "オンボード（確認中）";
                }

                var info = new MemorySlotSnapshot
                {
                    Index = index,
                    LocatorRaw = locator,
                    BankLabel = bankLabel,
                    CapacityBytes = capacity,
                    MemoryType = memoryType,
                    ConfiguredSpeedMts = (int)configured,
                    RatedSpeedMts = (int)rated,
                    VoltageV = voltageMv > 0 ? voltageMv / 1000.0 : 0,
                    Manufacturer = NormalizeManufacturer(mo["Manufacturer"]?.ToString()),
                    PartNumber = NormalizeOptional(mo["PartNumber"]?.ToString()),
                    FormFactor = formFactor
                };

                // The name builder receives only the slots added before this one, because the add
                // follows.
                var displayName = MemorySlotNaming.BuildSlotDisplayName(locator, bankLabel, index, slots);
                slots.Add(info with { DisplayLabel = displayName });
                spdDeclaredBytes += capacity;
            }
        }
        catch
        {
        }

        try
        {
            using var pma = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemoryArray");
            foreach (ManagementObject mo in pma.Get())
            {
                // Only the first array is read; an unparsable count leaves 0, and the free-slot
                // count is then reported as 0.
                if (!uint.TryParse(mo["MemoryDevices"]?.ToString(), out var devices))
                {
                    break;
                }

                physicalArrayDevices = (int)devices;
                break;
            }
        }
        catch
        {
        }

        // Memory counts as onboard when every slot has an onboard form factor or the layout rules
        // see a channel-split layout; an empty list is never onboard.
        var onboardMemory = slots.Count > 0 &&
            (slots.All(s => MemoryLayoutRules.IsOnboardFormFactor(s.FormFactor)) ||
             MemoryLayoutRules.IsOnboardChannelSplitLayout(slots));

        if (onboardMemory)
        {
            // The array count is discarded, and slots that match are relabelled as soldered.
            physicalArrayDevices = 0;
            for (var i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                if (MemoryLayoutRules.IsOnboardFormFactor(slot.FormFactor) ||
                    MemoryLayoutRules.IsControllerChannelSplitSlot(slot.DisplayLabel, slot.MemoryType))
                {
                    slots[i] = slot with { FormFactor = "オンボード（はんだ付け）" };
                }
            }
        }

        var slotUsed = slots.Count;
        // Free slots are array devices minus modules, floored at 0, e.g. 4 devices with 2 modules
        // give 2; an unknown count of 0 gives 0.
        var slotFree = physicalArrayDevices > 0 ? Math.Max(0, physicalArrayDevices - slotUsed) : 0;
        var aggregatedSpec = BuildAggregatedSpec(slots);
        var firstFormFactor = slots.FirstOrDefault()?.FormFactor ?? "未取得";
        var channelLayoutOnboard = MemoryLayoutRules.IsOnboardChannelSplitLayout(slots);
        var channelMode = MemoryLayoutRules.ResolveRamChannelLabel(slotUsed, channelLayoutOnboard);

        return new MemoryInventorySnapshot
        {
            CapturedAtUtc = DateTimeOffset.UtcNow,
            WindowsRecognizedBytes = windowsBytes,
            SpdDeclaredBytes = spdDeclaredBytes,
            AggregatedSpec = aggregatedSpec,
            FormFactor = firstFormFactor,
            ChannelMode = channelMode,
            SlotTotal = onboardMemory ? 0 : physicalArrayDevices,
            SlotUsed = onboardMemory ? 0 : slotUsed,
            SlotFree = onboardMemory ? 0 : slotFree,
            IsOnboardMemory = onboardMemory,
            Slots = slots
        };
    }

    /// <summary>
    /// Joins the first slot's type and operational speed with a dash, e.g. "DDR5-5600", or returns
    /// the type alone when the speed is not positive; ExtractMemoryType later splits on that dash.
    /// </summary>
    private static string BuildAggregatedSpec(IReadOnlyList<MemorySlotSnapshot> slots)
    {
        if (slots.Count == 0)
        {
            return "未取得";
        }

        var first = slots[0];
        var mts = first.OperationalSpeedMts;
        if (mts <= 0)
        {
            return first.MemoryType;
        }

        return $"{first.MemoryType}-{mts}";
    }

    private static string NormalizeManufacturer(string? raw)
    {
        return NormalizeOptional(raw);
    }

    /// <summary>
    /// Trims the value and maps null, empty or whitespace input to 未取得.
    /// </summary>
    private static string NormalizeOptional(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "未取得";
        }

        var value = raw.Trim();
        return value.Length == 0 ? "未取得" : value;
    }
}
