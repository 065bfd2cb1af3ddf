/*
 * Tests the memory validator's handoff loader, the summary its HTML report chooses, and the spec
 * check in BuildSummary. The loader test writes a v2 payload built from an inventory to a temp
 * file, reads it back, then points at a path that does not exist. The report tests feed summaries
 * and cell lists straight to the generator and check which summary sentence appears.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CALRIVAN.MemoryDiagnostics;
using HG_Memory_Validator;
using Xunit;

namespace PelreNix.Tests.Part003;

public class MemoryValidatorTests
{
    [Fact]
    public void HandoffLoader_ReadsV2PayloadAndRejectsMissingFile()
    {
        // GetTempFileName creates the file on disk, so the finally block deletes it even when an
        // assert fails.
        var path = Path.GetTempFileName();
        try
        {
            var payload = MemoryHandoffPayload.FromInventory(new MemoryInventorySnapshot
            {
                AggregatedSpec = "DDR4-3200",
                Slots = [new MemorySlotSnapshot { MemoryType = "DDR4", ConfiguredSpeedMts = 3200, CapacityBytes = 8L << 30 }]
            });
            File.WriteAllText(path, JsonSerializer.Serialize(payload));

            var loaded = MemoryHandoffLoader.TryLoad(path, out var error);

            Assert.Null(error);
            Assert.NotNull(loaded);
            // The test never sets SchemaVersion, so the value 2 is what FromInventory writes.
            Assert.Equal(2, loaded!.SchemaVersion);
            Assert.Single(loaded.Inventory.Slots);
            // A missing file returns null and sets the error rather than throwing; the out
            // variable was null after the good load, so a non-null value here comes from this
            // call.
            Assert.Null(MemoryHandoffLoader.TryLoad(path + ".none", out error));
            Assert.NotNull(error);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ReportGenerator_ShowsFailSummaryAndSpeedNote()
    {
        var preDiag = new MemoryPreDiag { SpeedInterpretationNote = "3200 MT/s（ConfiguredClockSpeed）" };
        var summary = new MemoryValidationSummary { TotalCells = 2, PassCells = 1, FailCells = 1 };
        var cells = new List<MemoryCellResult>
        {
            new() { CellIndex = 0, State = CellState.Pass, PassCount = 1 },
            new() { CellIndex = 1, State = CellState.Fail, FailCount = 1 },
        };

        // One failing cell of two is enough to pick the review sentence over the all-clear one,
        // and a non-empty speed note adds the speed interpretation section.
        var html = MemoryReportGenerator.Generate(preDiag, summary, cells, "クイックチェック");

        Assert.Contains("参考：照合で確認したい項目があります", html);
        Assert.DoesNotContain("照合上、大きなずれは見つかりませんでした", html);
        Assert.Contains("速度の解釈", html);
    }

    [Fact]
    public void ReportGenerator_SpecMismatchAlone_GivesAmberSummary()
    {
        // Every cell passes here, so only the linked flag together with SpecFraud moves the
        // summary off the all-clear, to the amber sentence.
        var summary = new MemoryValidationSummary { TotalCells = 1, PassCells = 1, IsInspectorLinked = true, SpecFraud = true };
        var cells = new List<MemoryCellResult> { new() { CellIndex = 0, State = CellState.Pass, PassCount = 1 } };

        var html = MemoryReportGenerator.Generate(new MemoryPreDiag(), summary, cells, "クイックチェック");

        Assert.Contains("参考：念のため確認したい項目があります", html);
        Assert.DoesNotContain("照合上、大きなずれは見つかりませんでした", html);
    }

    [Fact]
    public void BuildSummary_LinkedLpddr5At8533_HasNoSpecMismatch()
    {
        var preDiag = new MemoryPreDiag { Slots = [new MemorySlotInfo { MemoryType = "LPDDR5" }] };
        var handoff = new MemoryHandoffPayload { MemoryType = "LPDDR5", ClockMHz = 8533 };

        // Passing a handoff marks the summary as linked. LPDDR5 at 8533 must count as within spec,
        // and SpecFraudReason is shown as the message if it does not.
        var summary = new MemoryValidator().BuildSummary(preDiag, new List<MemoryCellResult>(), handoff: handoff);

        Assert.True(summary.IsInspectorLinked);
        Assert.False(summary.SpecFraud, summary.SpecFraudReason);
    }
}
