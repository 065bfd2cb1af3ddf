/*
 * Checks the memory inventory comparison, the onboard-layout rules and the DDR type inference,
 * each through its static entry point with hand-built snapshots.
 */
using CALRIVAN.MemoryDiagnostics;
using Xunit;

namespace PelreNix.Tests.Part002;

public class MemoryInventoryDiffTests
{
    [Fact]
    public void Compare_ReportsCapacityChange()
    {
        var baseline = new MemoryInventorySnapshot { WindowsRecognizedBytes = 16L << 30, SpdDeclaredBytes = 16L << 30, AggregatedSpec = "DDR4-3200" };
        // The with-expression keeps the baseline and changes only the Windows-recognized capacity,
        // from 16 GiB (16L << 30) to 8 GiB, so the reported change can come only from that field.
        var fresh = baseline with { WindowsRecognizedBytes = 8L << 30 };

        var result = MemoryInventoryDiff.Compare(baseline, fresh);

        Assert.True(result.HasChanges);
        Assert.Contains("Windows認識容量", result.SummaryLine);
        // A spec string that differs only in letter case must not count as a change.
        Assert.False(MemoryInventoryDiff.Compare(baseline, baseline with { AggregatedSpec = "ddr4-3200" }).HasChanges);
    }

    [Fact]
    public void LayoutRules_DetectOnboardChannelSplit()
    {
        // Two LPDDR5 slots on different controllers, both on channel A, form the layout that
        // counts as an onboard channel split.
        var slots = new[]
        {
            new MemorySlotSnapshot { LocatorRaw = "Controller0-ChannelA", MemoryType = "LPDDR5" },
            new MemorySlotSnapshot { LocatorRaw = "Controller1-ChannelA", MemoryType = "LPDDR5" },
        };

        Assert.True(MemoryLayoutRules.IsOnboardChannelSplitLayout(slots));
        Assert.True(MemoryLayoutRules.ShouldUseOnboardMemorySummary(new MemoryInventorySnapshot { Slots = slots }));
        Assert.Equal("デュアルチャンネル（オンボード・チャンネル分割報告）", MemoryLayoutRules.ResolveRamChannelLabel(2, true));
        // A channel count of 0 with no split gives the not-acquired label rather than a channel
        // name.
        Assert.Equal("未取得", MemoryLayoutRules.ResolveRamChannelLabel(0, false));
    }

    [Fact]
    public void InferDdrType_TellsStandardVoltagesFromLpddr()
    {
        // The same 3200 speed gives DDR4 with voltage argument 1200 but LPDDR4 with 1100, while
        // 1100 at 5600 gives DDR5, so speed and voltage together pick the type.
        Assert.Equal("DDR4", MemoryWmiDecoder.InferDdrTypeEx(3200, false, 1200));
        Assert.Equal("DDR5", MemoryWmiDecoder.InferDdrTypeEx(5600, false, 1100));
        Assert.Equal("LPDDR4", MemoryWmiDecoder.InferDdrTypeEx(3200, false, 1100));
        Assert.Equal("LPDDR5", MemoryWmiDecoder.InferDdrTypeEx(6400, false, 1050));
    }
}
