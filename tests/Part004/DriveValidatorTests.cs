/*
 * Tests the drive validator's spot check, its summary thresholds and its HTML report, plus the
 * launcher's handoff. The quick spot check runs against a fresh temp folder used as the drive
 * root. The other tests build 1000 spot results or 10 block results by hand, pass them to
 * BuildSummary, and read the verdict flags or the report that ResultWindow renders from the
 * summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HG_Drive_Validator;
using Xunit;

namespace PelreNix.Tests.Part004;

public class DriveValidatorTests
{
    [Fact]
    public async Task QuickSpotCheck_WritesAndReadsBackProbesInTempFolder_AndCleansUp()
    {
        // A unique folder per run keeps this test's probe files apart from anything else in the
        // temp folder, so the empty-folder check after the run means something.
        string root = Path.Combine(Path.GetTempPath(), "hgdv_test_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            var drive = new DriveCandidate { DriveLetter = "T", DriveRoot = root };
            var validator = new DriveValidator();

            // Quick mode yields exactly 1000 results here. Each probe must read back what it
            // wrote, and the folder must be empty afterwards, so the check removes its own files.
            var results = await validator.RunSpotCheckAsync(drive, SpotCheckMode.Quick, CancellationToken.None);

            Assert.Equal(1000, results.Count);
            Assert.All(results, r => Assert.Equal(CellState.Pass, r.State));
            Assert.Empty(Directory.GetFileSystemEntries(root));

            // Null block results mean no full scan ran, so the summary rests on the spot results
            // alone.
            var summary = validator.BuildSummary(drive, results, null);
            Assert.Equal(1000, summary.SpotPass);
            Assert.False(summary.SpotFraud);
            Assert.False(summary.SpotRecheckSuggested);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// Builds 1000 results in which the first `fails` cells fail; Spots(2) fails cells 0 and 1 and
    /// passes the other 998.
    /// </summary>
    private static List<SpotResult> Spots(int fails) =>
        Enumerable.Range(0, 1000)
            .Select(i => new SpotResult { CellIndex = i, State = i < fails ? CellState.Fail : CellState.Pass })
            .ToList();

    [Fact]
    public void OneSpotFail_SuggestsRecheck_TwoMakeItAMismatch()
    {
        var drive = new DriveCandidate { DriveRoot = Path.GetTempPath(), TotalBytes = 500_107_862_016 };
        var validator = new DriveValidator();

        // One failure in 1000 only suggests a recheck and sets no fraud flag; the banner line gets
        // fail 1, pass 999 and total 1000.
        var one = validator.BuildSummary(drive, Spots(1), null);
        Assert.True(one.SpotRecheckSuggested);
        Assert.False(one.AnyFraud);
        // The line the result window and its HTML report show for this case.
        Assert.StartsWith("1000か所中999か所は正常です。1か所の再確認が必要",
            DriveValidator.BuildSpotRecheckBannerLine(one.SpotFail, one.SpotPass, one.SpotPass + one.SpotFail));

        // Two failures cross the threshold, setting both SpotFraud and the serious flag.
        var two = validator.BuildSummary(drive, Spots(2), null);
        Assert.True(two.SpotFraud);
        Assert.True(two.AnySeriousFraud);
    }

    [Fact]
    public void HtmlReport_ShowsTheVerdictOfTheSummary()
    {
        var drive = new DriveCandidate { DriveLetter = "T", DriveRoot = Path.GetTempPath(), TotalBytes = 500_107_862_016 };
        var validator = new DriveValidator();

        // The report for two failures contains the recommendation phrase and the report for zero
        // failures does not, so the phrase follows the summary.
        var bad = new ResultWindow(validator.BuildSummary(drive, Spots(2), null)).Html;
        Assert.StartsWith("<!DOCTYPE html>", bad.TrimStart(), StringComparison.OrdinalIgnoreCase);
        Assert.Contains("詳細確認推奨", bad);
        Assert.DoesNotContain("詳細確認推奨", new ResultWindow(validator.BuildSummary(drive, Spots(0), null)).Html);
    }

    [Fact]
    public void HtmlReport_AgreesWithTheWindowOnSkippedPointsAndSmartHistory()
    {
        // SMART hours and cycles are set so the history part of the report has values; the
        // reference-info sentence is then expected.
        var drive = new DriveCandidate
        {
            DriveLetter = "T", DriveRoot = Path.GetTempPath(), TotalBytes = 500_107_862_016,
            SmartPowerHours = 1200, SmartPowerCycles = 300
        };
        // 900 passes and 100 NoSpace results. i % 1024 equals i for 0 to 999, so every CellIndex
        // is unique. The report must count only the 900 points that ran and must not claim that
        // all points passed.
        var spots = Enumerable.Range(0, 1000)
            .Select(i => new SpotResult { CellIndex = i % 1024, State = i < 900 ? CellState.Pass : CellState.NoSpace })
            .ToList();

        var html = new ResultWindow(new DriveValidator().BuildSummary(drive, spots, null)).Html;

        Assert.Contains("実施した 900 か所は正常です", html);
        Assert.DoesNotContain("全テスト点で正常に読み書きできました", html);
        Assert.Contains("参考情報として、大きな不自然さは見つかりませんでした。", html);
    }

    [Fact]
    public void BadFullScanBlock_MarksFullScanMismatch()
    {
        var drive = new DriveCandidate { DriveRoot = Path.GetTempPath(), TotalBytes = 500_107_862_016 };
        // Ten blocks, with block 3 failing; with the full-scan flag set, that one bad block sets
        // FullScanFraud, the tested size comes out as 2 GB, and no further full scan is
        // recommended.
        var blocks = Enumerable.Range(0, 10)
            .Select(i => new BlockResult { BlockIndex = i, State = i == 3 ? CellState.Fail : CellState.Pass })
            .ToList();

        // An empty spot list keeps the spot thresholds out of the result, so each flag comes from
        // the blocks.
        var summary = new DriveValidator().BuildSummary(drive, new List<SpotResult>(), blocks, true);

        Assert.True(summary.FullScanFraud);
        Assert.True(summary.AnySeriousFraud);
        Assert.Equal(2, summary.FullScanTestedGB);
        Assert.False(summary.RecommendFullScan);
    }
}

public class DriveHandoffTests
{
    [Fact]
    public void LauncherHandoff_IsReadByTheToolsHandoffType()
    {
        // A plain file stands in for the tool, so PelreNix's launcher writes the handoff; starting it then fails quietly.
        var tool = Path.Combine(AppContext.BaseDirectory, "HG_Drive_Validator.exe");
        // The empty file sits in the test output folder, the same folder the handoff is read from
        // below. The finally block deletes it, so a later run starts without it.
        File.WriteAllText(tool, "");
        try
        {
            PelreNix.HGDriveValidatorLauncher.Launch(new PelreNix.SystemInfo { DiskModel = "Test SSD 512GB", SmartPowerOnHours = "1234" }, "D");
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hgdv_handoff.json"));
            var handoff = System.Text.Json.JsonSerializer.Deserialize<HGDVHandoff>(json)!;
            // The power-on hours text "1234" must arrive as the long 1234, so the launcher
            // converts the string before writing.
            Assert.Equal(("D", "Test SSD 512GB", 1234L), (handoff.DriveLetter, handoff.Model, handoff.SmartPowerHours));
        }
        finally
        {
            File.Delete(tool);
        }
    }
}
