/*
 * Runs the flea-market export from the live window. It checks that diagnosis data and an
 * exportable assessment session exist, resolves the output folder and prepares an export copy of
 * SystemInfo. It then queues the image and text generation on the owner's dispatcher and reports
 * the saved paths. The finished callback runs after an export completes or fails, and also when
 * ExportLive stops before starting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CALRIVAN.MemoryDiagnostics;
using PelreNix.Assessment;
using PelreNix.FleaMarket;

namespace PelreNix
{
    /// <summary>ライブ UI セッションからフリマ用画像・説明文を書き出す。</summary>
    public static class FleaMarketExportHelper
    {
        /// <summary>
        /// Delegates to the report export's live check, so this export accepts exactly the sessions
        /// that check accepts.
        /// </summary>
        public static bool CanExport(ScanAssessmentContext? assessmentContext)
            => ReportExportHelper.CanExportLive(assessmentContext);

        public static void ExportLive(
            SystemInfo? info,
            ScanAssessmentContext? assessmentContext,
            RulePackEvaluation? eval,
            DiagnosticProfile? profile,
            Window owner,
            Action? onExportStarted = null,
            Action? onExportFinished = null)
        {
            // Records whether the queued work has taken over onExportFinished. Until then the
            // outer finally calls it, so early returns invoke it even though onExportStarted never
            // ran.
            bool exporting = false;
            try
            {
                if (info is null)
                {
                    MessageBox.Show(owner, "診断情報がありません", "HG PC Inspector");
                    return;
                }

                if (!CanExport(assessmentContext))
                {
                    MessageBox.Show(owner,
                        "診断セッションがないため、フリマ用出力はできません。",
                        "HG PC Inspector");
                    return;
                }

                var settings = AppSettings.Load();
                // A false result ends the export without any message from here.
                if (!ReportExportHelper.TryResolveOutputDirectory(settings, owner, out var outputDirectory))
                    return;

                exporting = true;
                onExportStarted?.Invoke();

                var exportInfo = CloneForExport(info, settings);
                // The timestamp is taken before queuing, so it marks the request rather than the
                // moment the dispatcher runs the export.
                var diagnosedAt = DateTimeOffset.Now;

                // InvokeAsync is not awaited, so ExportLive returns before the export runs. Errors
                // inside are handled only by this lambda's own catch.
                owner.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        var result = FleaMarketListingPackExporter.Export(
                            exportInfo,
                            assessmentContext,
                            eval,
                            profile,
                            outputDirectory,
                            diagnosedAt);

                        if (!result.IsSuccess)
                        {
                            MessageBox.Show(owner, result.ErrorMessage ?? "フリマ用ファイルの作成に失敗しました。",
                                "HG PC Inspector", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // When the exporter made a second image, the message lists both image
                        // paths. Otherwise it lists one.
                        string message = result.ImagePathSecondary is not null
                            ? $"フリマ用ファイルを保存しました。\n\n" +
                              $"画像1（スペック）: {result.ImagePath}\n" +
                              $"画像2（ストレージ等）: {result.ImagePathSecondary}\n" +
                              $"説明文: {result.TextPath}\n\n" +
                              "画像1・2を商品写真の2枚目以降に掲載することをおすすめします。"
                            : $"フリマ用ファイルを保存しました。\n\n" +
                              $"画像: {result.ImagePath}\n" +
                              $"説明文: {result.TextPath}\n\n" +
                              "画像を商品写真の2枚目以降に掲載することをおすすめします。";

                        // The image's folder is opened only on Yes and with a non-null image path.
                        // Any failure to open it is ignored.
                        if (MessageBox.Show(owner, message + "\n\nフォルダを開きますか？", "HG PC Inspector",
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes && result.ImagePath is not null)
                        {
                            try
                            {
                                var dir = Path.GetDirectoryName(result.ImagePath);
                                if (!string.IsNullOrEmpty(dir))
                                    Process.Start(new ProcessStartInfo(dir) { UseShellExecute = true });
                            }
                            catch { /* ignore */ }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(owner,
                            "予期しないエラーが発生しました。",
                            "HG PC Inspector");
                    }
                    finally
                    {
                        // Runs after success, failure or a caught exception, and pairs with the
                        // onExportStarted call made before queuing.
                        onExportFinished?.Invoke();
                    }
                });
            }
            finally
            {
                if (!exporting)
                    onExportFinished?.Invoke();
            }
        }

        private static SystemInfo CloneForExport(SystemInfo source, AppSettings settings)
            => ReportExportHelper.CloneForExport(source, settings);
    }
}
