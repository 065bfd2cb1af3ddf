/*
 * Rewrites the RAM spec label and channel label on a SystemInfo, first copying the raw WMI values
 * into RamChannelWmiReport and RamSpecWmiReport when those are blank. The copies must come before
 * the rewrites, which overwrite RamSpec and RamChannel in place.
 */
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix;

public static class MemorySpecEnricher
{
    /// <summary>
    /// Stored in RamChannelSourceKind to record whether the channel label is WMI's own or was
    /// corrected from the CPU's inferred channel count.
    /// </summary>
    public const string ChannelSourceWmi = "wmi";
    public const string ChannelSourceCpuCorrected = "cpu_spec_corrected";

    public static void Enrich(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);

        if (string.IsNullOrWhiteSpace(info.RamChannelWmiReport))
            info.RamChannelWmiReport = info.RamChannel;

        ApplySpecLabel(info);
        ApplyChannelCorrection(info);
    }

    private static void ApplySpecLabel(SystemInfo info)
    {
        if (info.MemorySlots.Count == 0)
            return;

        // Only the first slot decides the spec label; if its speed does not parse, 0 is passed to
        // the formatter.
        const int slotIndex = 0;
        var slot = info.MemorySlots[slotIndex];

        if (string.IsNullOrWhiteSpace(info.RamSpecWmiReport) && !string.IsNullOrWhiteSpace(info.RamSpec))
            info.RamSpecWmiReport = info.RamSpec;

        MemorySpecDisplayHelper.TryParseSlotSpeedMts(slot.Speed, out var rated);
        info.RamSpec = MemorySpecDisplayHelper.FormatSpecLabel(slot.MemoryType, rated);
    }

    private static void ApplyChannelCorrection(SystemInfo info)
    {
        var cpuChannels = MemoryChannelInference.InferCpuMemoryChannels(info.CpuName);
        // Only a CPU inferred to have exactly one memory channel can trigger a correction.
        if (cpuChannels != 1)
        {
            info.RamChannelSourceKind = ChannelSourceWmi;
            return;
        }

        var populatedFromSpd = info.RamSlotUsed >= 2;
        var wmiAlreadyDual = (info.RamChannel ?? "").Contains("デュアル", StringComparison.Ordinal)
                             || (info.RamChannel ?? "").Contains("チャネル分割", StringComparison.Ordinal);

        // The label is corrected when WMI already claims dual or channel split, or when at least
        // two slots are used. For example, such a CPU with RamSlotUsed 2 gets the single-channel
        // CPU-spec label, with the BIOS-split note when the layout is onboard.
        if (!wmiAlreadyDual && !populatedFromSpd)
        {
            info.RamChannelSourceKind = ChannelSourceWmi;
            return;
        }

        var onboardChannelSplit = MemoryLayoutHelper.IsOnboardChannelSplitLayout(info.MemorySlots)
                                  || MemoryLayoutHelper.IsOnboardLpddrConsolidatedLayout(info);

        info.RamChannel = onboardChannelSplit
            ? "シングルチャネル（CPU仕様・BIOSチャネル分割報告）"
            : "シングルチャネル（CPU仕様）";
        info.RamChannelSourceKind = ChannelSourceCpuCorrected;
    }
}
