/*
 * Runs a standard assessment on a minimal SystemInfo, builds the live report model from it, and
 * exports HTML, JSON and PDF into a temp folder. It checks that each file succeeds and carries the
 * worn-SSD finding. The assessment must succeed before CreateLiveModel, and the same timestamp is
 * passed to model creation and to export.
 */
using PelreNix;
using PelreNix.Assessment;
using Xunit;

namespace PelreNix.Tests.Part005;

public class ReportExportTests
{
    [Fact]
    public void LiveScan_IsExportedAsHtmlJsonAndPdf()
    {
        var info = new SystemInfo { CpuName = "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz", SsdHealthTier = "consider" };
        var context = new ScanAssessmentContext();
        Assert.True(context.TryRunAssessment(info, null, null, DiagnosticProfileBuilder.Build(DiagnosticMode.Standard)));
        var now = DateTimeOffset.Now;
        var creation = DiagnosticReportExportOrchestrator.CreateLiveModel(context, info, "1.0", now);
        Assert.NotNull(creation.Model);

        var dir = Directory.CreateTempSubdirectory("report-").FullName;
        var result = DiagnosticReportExportOrchestrator.ExportDiagnosticReport(
            creation.Model!, dir, new[] { ReportFormatKind.Html, ReportFormatKind.Json, ReportFormatKind.Pdf }, now);

        // The overall status, error code and user message form the failure text, so a run that
        // writes no file shows why.
        Assert.True(result.Files.Count > 0, result.OverallStatus + " " + result.ErrorCode + " " + result.UserMessage);
        Assert.All(result.Files, f => Assert.True(f.Status == ReportFileStatus.Success, f.FormatKind + ": " + f.ErrorCode + " " + f.ErrorDetail));
        Assert.Contains("ssd.health.consider", File.ReadAllText(result.Files.Single(f => f.FormatKind == ReportFormatKind.Json).OutputPath!));
        Assert.Contains("SSD健康状態に注意", File.ReadAllText(result.Files.Single(f => f.FormatKind == ReportFormatKind.Html).OutputPath!));
        var pdf = File.ReadAllBytes(result.Files.Single(f => f.FormatKind == ReportFormatKind.Pdf).OutputPath!);
        // A PDF file begins with the ASCII bytes %PDF-, so its first five bytes show that the
        // export produced a PDF and not error text.
        Assert.Equal("%PDF-", System.Text.Encoding.ASCII.GetString(pdf, 0, 5));
    }
}
