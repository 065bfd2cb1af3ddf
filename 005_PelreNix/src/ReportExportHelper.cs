/*
 * Runs the diagnostic report export from the live windows. It checks for diagnosis data and a
 * succeeded assessment session, resolves the output folder from the settings or a folder dialog,
 * and exports a masked copy of SystemInfo through DiagnosticReportExportOrchestrator in the formats
 * and language the settings name. The outcome is shown with ReportGenerationResultPresenter's
 * texts, with an offer to open the folder. onFailed runs whenever ExportLive returns, saved or
 * not, so the caller's busy flag is always cleared.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using PelreNix.Assessment;

namespace PelreNix;

public static class ReportExportHelper
{
    private const string Title = "CALRIVAN PC Inspector";

    /// <summary>Same condition under which a live report model can be built.</summary>
    public static bool CanExportLive(ScanAssessmentContext? assessmentContext)
        => assessmentContext is { AssessmentSucceeded: true, AssessmentSession: not null };

    public static void ExportLive(
        SystemInfo? info,
        ScanAssessmentContext? assessmentContext,
        Window owner,
        Action? onExportStarted = null,
        Action? onFailed = null)
    {
        try
        {
            var settings = AppSettings.Load();
            var language = settings.GetReportLanguage();
            var resolver = DiagnosticReportTextResolverFactory.Create(language);
            if (info is null || !CanExportLive(assessmentContext))
            {
                MessageBox.Show(owner, ReportGenerationResultPresenter.GetMissingLiveSessionMessage(resolver), Title);
                return;
            }

            if (!TryResolveOutputDirectory(settings, owner, out var outputDirectory))
                return;

            onExportStarted?.Invoke();
            var requestedAt = DateTimeOffset.Now;
            var appVersion = typeof(ReportExportHelper).Assembly.GetName().Version?.ToString();
            var creation = DiagnosticReportExportOrchestrator.CreateLiveModel(
                assessmentContext!, CloneForExport(info, settings), appVersion, requestedAt);
            if (creation.Model is null)
            {
                MessageBox.Show(owner, ReportGenerationResultPresenter.GetMissingLiveSessionMessage(resolver), Title);
                return;
            }

            var result = DiagnosticReportExportOrchestrator.ExportDiagnosticReport(
                creation.Model, outputDirectory, ReportFormatResolver.FromSettings(settings), requestedAt, language);
            var message = ReportGenerationResultPresenter.BuildFullMessage(result, ReportExportUiKind.Live, resolver);
            var folder = ReportGenerationResultPresenter.GetPrimaryOutputDirectory(result);
            if (folder is null)
            {
                MessageBox.Show(owner, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var prompt = ReportGenerationResultPresenter.GetOpenFolderPrompt(result, resolver);
            if (MessageBox.Show(owner, message + "\n\n" + prompt, Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
                }
                catch { /* ignore */ }
            }
        }
        finally
        {
            onFailed?.Invoke();
        }
    }

    /// <summary>
    /// Uses the configured report folder when it exists; otherwise, as for an empty setting, asks
    /// with a folder dialog. Cancelling returns false.
    /// </summary>
    public static bool TryResolveOutputDirectory(AppSettings settings, Window owner, out string outputDirectory)
    {
        if (!string.IsNullOrWhiteSpace(settings.ReportFolder) && Directory.Exists(settings.ReportFolder))
        {
            outputDirectory = Path.GetFullPath(settings.ReportFolder);
            return true;
        }

        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "レポート保存先フォルダを選択" };
        outputDirectory = dialog.ShowDialog(owner) == true ? dialog.FolderName : string.Empty;
        return outputDirectory.Length > 0;
    }

    /// <summary>
    /// A deep copy with the settings' masking applied, so exporting neither changes the live
    /// SystemInfo nor carries values the user chose to hide.
    /// </summary>
    public static SystemInfo CloneForExport(SystemInfo source, AppSettings settings)
    {
        var copy = JsonSerializer.Deserialize<SystemInfo>(JsonSerializer.Serialize(source))!;
        settings.ApplyMask(copy);
        return copy;
    }
}
