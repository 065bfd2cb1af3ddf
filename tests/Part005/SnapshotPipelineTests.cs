/*
 * Tests the snapshot pipeline that runs after an assessment. Each scan saves a document into the
 * given folder and compares it with the previous one there. The SnapshotEngine list, working on
 * the same folder, reads back only its own saved file. Scan needs TryRunAssessment to succeed
 * before the pipeline call, and takes the result from the context afterwards.
 */
using PelreNix;
using PelreNix.Assessment;
using Xunit;

namespace PelreNix.Tests.Part005;

public class SnapshotPipelineTests
{
    /// <summary>
    /// Every field but the power-on hours is fixed, so two machines from this helper differ only in
    /// that SMART value.
    /// </summary>
    private static SystemInfo Machine(string powerOnHours) => new()
    {
        SystemUuid = "4C4C4544-0042-3510-8051-B3C04F4A3732",
        BaseBoardSerial = "BSN12345",
        PcMaker = "Dell Inc.",
        PcModel = "OptiPlex 7070",
        DiskModel = "Samsung SSD 970 EVO Plus 500GB",
        DiskSerial = "S4EVNX0N123456",
        SmartPowerOnHours = powerOnHours,
        SmartPowerCycles = "40",
        SmartPercentageUsed = 2
    };

    private static SnapshotV2PipelineResult Scan(SystemInfo info, string dir, DateTimeOffset at)
    {
        var profile = DiagnosticProfileBuilder.Build(DiagnosticMode.Standard);
        var context = new ScanAssessmentContext();
        Assert.True(context.TryRunAssessment(info, null, null, profile), context.AssessmentFailureReason);
        context.TryRunSnapshotV2LivePipeline(info, null, profile, "診断", at, dir, "1.0");
        return context.SnapshotPipelineResult!;
    }

    [Fact]
    public void SecondScan_IsSavedAndComparedWithTheFirst()
    {
        var dir = Path.Combine(Path.GetTempPath(), "snap-" + Guid.NewGuid().ToString("N"));
        // The second scan gets a later timestamp, so it is compared with the first; 100 hours then
        // 130 hours gives a signed delta of 30.
        var first = Scan(Machine("100"), dir, new DateTimeOffset(2026, 1, 1, 10, 0, 0, TimeSpan.Zero));
        Assert.True(first.IsSaveSuccess, first.SaveStatus + " " + first.CreationErrorCode);

        var second = Scan(Machine("130"), dir, new DateTimeOffset(2026, 2, 1, 10, 0, 0, TimeSpan.Zero));
        Assert.True(second.IsSaveSuccess);
        Assert.Equal(SnapshotComparisonStatus.Success, second.ComparisonStatus);
        var hours = second.DiagnosticComparison!.ComparisonResult!.FieldComparisons
            .Single(f => f.FieldKind == SnapshotComparableFieldKind.SmartPowerOnHours);
        Assert.Equal(30, hours.SignedDelta);
        // Each scan writes one JSON file, so two scans leave exactly two.
        Assert.Equal(2, Directory.GetFiles(dir, "*.json").Length);
    }

    [Fact]
    public void SnapshotList_HoldsTheLegacyFile_NotTheScansV2Document()
    {
        var dir = Path.Combine(Path.GetTempPath(), "snap-" + Guid.NewGuid().ToString("N"));
        Assert.True(Scan(Machine("100"), dir, new DateTimeOffset(2026, 1, 1, 10, 0, 0, TimeSpan.Zero)).IsSaveSuccess);
        var engine = new SnapshotEngine(dir);
        var saved = engine.FromSystemInfo(Machine("100"));
        engine.Save(saved);

        // The folder now holds the pipeline's document and the engine's own save, but LoadAll
        // returns only the engine's file.
        var listed = Assert.Single(engine.LoadAll());
        Assert.Equal(saved.Id, listed.Id);
        // Snapshots of two identical machines compare with no differences.
        Assert.Empty(engine.Compare(listed, engine.FromSystemInfo(Machine("100"))));
        // A single legacy snapshot leaves nothing earlier to compare with, so the state is
        // NoPreviousSnapshot.
        Assert.Equal(SnapshotComparisonState.NoPreviousSnapshot, engine.ResolveComparisonState());
    }
}
