/*
 * Shows the outcome of one drive validation run, taken from a single ValidationSummary. The
 * constructor stores the summary and calls ApplySummary once. ApplySummary fills, in turn, the top
 * banner, capacity, speed, SMART, sample-check and full-scan sections, and the full-scan
 * recommendation. The banner picks the first matching case in a fixed order: serious mismatch,
 * then SMART concern, then spot recheck, then the normal result. The save button writes the HTML
 * from BuildHtmlReport to a file the user picks, and retry opens a fresh MainWindow and closes
 * this one.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace HG_Drive_Validator;

public partial class ResultWindow : Window
{
    /// <summary>
    /// Set once in the constructor and only read after that. Every section takes its text and its
    /// flags from it.
    /// </summary>
    private readonly ValidationSummary _summary;

    /// <summary>
    /// Shared by every instance so that all sections use the same colour for each status.
    /// ApplySummary only assigns these brushes and never changes them.
    /// </summary>
    private static readonly Brush BrushGood    = new SolidColorBrush(Color.FromRgb(0x5D, 0xCA, 0xA5));
    private static readonly Brush BrushWarn    = new SolidColorBrush(Color.FromRgb(0xEF, 0x9F, 0x27));
    private static readonly Brush BrushFail    = new SolidColorBrush(Color.FromRgb(0xE0, 0x55, 0x55));
    private static readonly Brush BrushNeutral = new SolidColorBrush(Color.FromRgb(0x4A, 0x6A, 0x7A));

    public ResultWindow(ValidationSummary summary)
    {
        // Must run before ApplySummary, because the named elements used there (BannerBorder,
        // TxtCapOk and so on) only exist after the XAML is loaded.
        InitializeComponent();
        _summary = summary;

        ApplySummary();
    }

    /// <summary>
    /// Mostly switches elements to visible and rarely hides them (only RowSpotBands is collapsed),
    /// so it relies on the XAML defaults and is meant to run once per window.
    /// </summary>
    private void ApplySummary()
    {
        // SpotTotal of zero means no sample check took place. The banner title then becomes the
        // plain completion text, and the spot fields show dashes.
        bool spotMeasured = _summary.SpotTotal > 0;

        // 上部バナー
        if (_summary.AnySeriousFraud)
        {
            // This branch wins even when SmartSuspicious or SpotRecheckSuggested is also set,
            // because the else-if chain stops at the first true flag.
            BannerBorder.Background      = new SolidColorBrush(Color.FromRgb(0x2A, 0x08, 0x08));
            BannerBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(0x8A, 0x20, 0x20));
            BannerBorder.BorderThickness  = new Thickness(1);

            TxtBannerTitle.Text = "参考：詳細の確認を推奨";
            TxtBannerTitle.Foreground = BrushFail;
            TxtBannerSub.Text       = "照合結果にずれがある項目があります。下記の詳細をご確認ください。※本結果は参考情報です。";
            TxtBannerSub.Foreground = new SolidColorBrush(Color.FromRgb(0xAA, 0x70, 0x70));
            TxtBannerIcon.Text       = "\uE814"; // Alert
            TxtBannerIcon.Foreground = BrushFail;
        }
        else if (_summary.SmartSuspicious)
        {
            BannerBorder.Background      = new SolidColorBrush(Color.FromRgb(0x1A, 0x10, 0x00));
            BannerBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(0x5A, 0x3A, 0x00));
            BannerBorder.BorderThickness = new Thickness(1);

            TxtBannerTitle.Text = "参考：詳細の確認を推奨";
            TxtBannerTitle.Foreground = BrushWarn;
            TxtBannerSub.Text       = "SMART履歴の組み合わせなど、参考上確認したい項目があります。下記の詳細をご確認ください。※本結果は参考情報です。";
            TxtBannerSub.Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            TxtBannerIcon.Text       = "\uE7BA"; // Info
            TxtBannerIcon.Foreground = BrushWarn;
        }
        else if (_summary.SpotRecheckSuggested)
        {
            BannerBorder.Background      = new SolidColorBrush(Color.FromRgb(0x1A, 0x10, 0x00));
            BannerBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(0x5A, 0x3A, 0x00));
            BannerBorder.BorderThickness = new Thickness(1);

            TxtBannerTitle.Text = "念のため再確認（問題の可能性は低い）";
            TxtBannerTitle.Foreground = BrushWarn;
            // Points skipped for lack of space are left out. For example, 18 passed, 2 failed and
            // 4 with no space give total 20, not SpotTotal.
            int total = _summary.SpotPass + _summary.SpotFail;
            TxtBannerSub.Text       = DriveValidator.BuildSpotRecheckBannerLine(
                _summary.SpotFail, _summary.SpotPass, total);
            TxtBannerSub.Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            TxtBannerIcon.Text       = "\uE7BA";
            TxtBannerIcon.Foreground = BrushWarn;
        }
        else
        {
            // A full-scan recommendation keeps the normal banner and only changes its subtitle
            // text.
            bool recommendFull = _summary.RecommendFullScan;

            BannerBorder.Background = new SolidColorBrush(Color.FromRgb(0x05, 0x1A, 0x10));
            BannerBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x6E, 0x56));
            BannerBorder.BorderThickness = new Thickness(1);

            TxtBannerTitle.Text = spotMeasured
                ? "サンプル検査：参考上問題なし"
                : "検証完了";

            TxtBannerTitle.Foreground = BrushGood;


            // There are four outcomes. A recommendation that is optional gets the soft suggestion
            // and a firm one gets the full-scan advice. With no recommendation, the wording
            // depends on whether a sample check was measured.
            TxtBannerSub.Text = recommendFull
                ? (_summary.FullScanRecommendOptional
                    ? "検証した項目に大きなずれは見つかりませんでした。お時間があれば追加確認もできます。"
                    : "検証した項目に大きなずれは見つかりませんでしたが、追加のフルスキャンをお勧めします。")
                : (spotMeasured
                    ? "サンプル検査の範囲では問題は見つかりませんでした。※ドライブ全体の断定ではありません。"
                    : "検証した項目に大きなずれは見つかりませんでした。");
            TxtBannerSub.Foreground = new SolidColorBrush(
                Color.FromRgb(0x5D, 0xAA, 0x8A));
            TxtBannerIcon.Text       = "\uE73E";
            TxtBannerIcon.Foreground = BrushGood;
        }

        // 容量
        bool hasDeclared = _summary.DeclaredGbFromModel > 0;
        // Zero means no size could be read from the model number. The capacity comparison is then
        // reported as not done instead of passed.
        TxtCapDeclared.Text = hasDeclared
            ? $"{_summary.DeclaredGbFromModel} GB（型番表記）"
            : "型番から取得できませんでした";
        // Shown in binary units while the declared size is in decimal GB. For example,
        // 500,107,862,016 bytes / 1,073,741,824 ≈ 465.76, which rounds to 466 GiB next to a
        // declared 500 GB.
        long actualGiB = (long)Math.Round(_summary.DeclaredBytes / (1024.0 * 1024.0 * 1024.0));
        TxtCapActual.Text = $"{actualGiB} GiB";

        // A capacity mismatch takes precedence. Otherwise TxtCapOk is reused, either with its XAML
        // text or with the neutral "not compared" text.
        if (_summary.CapacityFraud)
        {
            BorderCapacity.BorderBrush = new SolidColorBrush(Color.FromRgb(0x5A, 0x20, 0x20));
            BorderCapReason.Visibility = Visibility.Visible;
            TxtCapReason.Text = _summary.CapacityReason;
        }
        else if (hasDeclared)
        {
            TxtCapOk.Visibility = Visibility.Visible;
        }
        else
        {
            TxtCapOk.Text       = "型番から容量を読み取れなかったため、容量の照合は行っていません。";
            TxtCapOk.Foreground = BrushNeutral;
            TxtCapOk.Visibility = Visibility.Visible;
        }

        // 速度
        bool hasSpeed = _summary.ActualSpeedMBs > 0;
        TxtSpdInterface.Text = _summary.Interface;
        // The expected band comes only from the interface string, so an empty or unknown interface
        // flows straight into the formatter.
        TxtSpdExpected.Text  = DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface);
        // F0 rounds to whole MB/s. The suffix records whether the figure came from the linked
        // inspector or from this app's own measurement.
        TxtSpdActual.Text = hasSpeed
            ? $"{_summary.ActualSpeedMBs:F0} MB/s" +
              (_summary.SpeedFromInspector ? "（CALRIVAN PC Inspector 実測）" : "（本アプリで実測）")
            : "未計測";

        // Same three-way pattern as capacity: the mismatch reason, then the OK text, then the
        // neutral "not measured" note.
        if (_summary.SpeedFraud)
        {
            TxtSpdActual.Foreground = BrushFail;
            BorderSpdReason.Visibility = Visibility.Visible;
            TxtSpdReason.Text = _summary.SpeedReason;
        }
        else if (hasSpeed)
        {
            TxtSpdOk.Visibility = Visibility.Visible;
        }
        else
        {
            TxtSpdOk.Text       = "速度が計測できなかったため、速度の判定は行っていません。";
            TxtSpdOk.Foreground = BrushNeutral;
            TxtSpdOk.Visibility = Visibility.Visible;
        }

        // SMART
        bool hasHours = _summary.SmartPowerHours > 0 && _summary.SmartTotalWriteGB > 0;
        // These three flags only choose between the "nothing unusual" text and the "only available
        // when linked" text. Hours count only when total writes are also above zero, and power
        // cycles are never displayed.
        bool hasCycles = _summary.SmartPowerCycles > 0;
        bool hasStatus = !string.IsNullOrWhiteSpace(_summary.SmartStatus);

        TxtSmartStatus.Text = hasStatus ? _summary.SmartStatus : "未取得";
        // N0 adds group separators with no decimals, so 12345 hours shows as "12,345" under a
        // comma-grouping culture.
        TxtSmartHours.Text  = _summary.SmartPowerHours > 0
            ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得";
        TxtSmartWrite.Text  = _summary.SmartTotalWriteGB > 0
            ? $"{_summary.SmartTotalWriteGB:N0} GB" : "未取得";

        if (_summary.SmartSuspicious)
        {
            // Status gets the warning colour only when the status itself is a warning. Hours and
            // writes are always coloured while SmartSuspicious is set.
            if (DriveValidator.IsSmartStatusWarning(_summary.SmartStatus))
            {
                TxtSmartStatus.Foreground = BrushWarn;
            }

            TxtSmartHours.Foreground = BrushWarn;
            TxtSmartWrite.Foreground = BrushWarn;
            BorderSmartReason.Visibility = Visibility.Visible;
            TxtSmartReason.Text = _summary.SmartReason;
        }
        else if (hasHours || hasCycles || hasStatus)
        {
            TxtSmartOk.Text = "参考情報として、大きな不自然さは見つかりませんでした。";
            TxtSmartOk.Visibility = Visibility.Visible;
        }
        else
        {
            TxtSmartOk.Text       = "CALRIVAN PC Inspector との連携時のみ確認できます（単体起動では未取得）。";
            TxtSmartOk.Foreground = BrushNeutral;
            TxtSmartOk.Visibility = Visibility.Visible;
        }

        // サンプル検査結果
        // 検査率を示す場合はフルスキャンではない旨を併記する
        TxtSpotSectionTitle.Text = spotMeasured
            ? $"④ {_summary.SpotModeLabel}結果"
            : "④ サンプル検査結果";

        TxtSpotMode.Text = spotMeasured ? _summary.SpotModeLabel : "—";
        // Coverage appears only when a check ran and the percentage is above zero. For example,
        // 12.4% with 55.26 GiB shows as "約 12%（55.3 GiB）".
        TxtSpotCoverage.Text = spotMeasured && _summary.SpotCoveragePercent > 0
            ? $"約 {_summary.SpotCoveragePercent:F0}%（{_summary.SpotWindowGiB:F1} GiB）"
            : "—";

        // The area count only matters for Wide mode spread over more than one band. The row is
        // explicitly collapsed otherwise, because it may be visible in the XAML.
        if (spotMeasured && _summary.SpotMode == SpotCheckMode.Wide && _summary.SpotBandCount > 1)
        {
            RowSpotBands.Visibility = Visibility.Visible;
            TxtSpotBands.Text = $"{_summary.SpotBandCount} エリア";
        }
        else
        {
            RowSpotBands.Visibility = Visibility.Collapsed;
        }

        TxtSpotWritten.Text = spotMeasured
            ? DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)
            : "—";

        // The counts are written even without a sample check, so they then read as zero.
        TxtSpotTotal.Text = $"{_summary.SpotTotal} か所";
        // Depends only on SpotWindowGiB, not on spotMeasured.
        TxtSpotRange.Text = _summary.SpotWindowGiB > 0
            ? $"{_summary.SpotWindowGiB:F1} GiB"
            : "—";
        TxtSpotPass.Text  = $"{_summary.SpotPass} か所";
        TxtSpotNoSpace.Text = $"{_summary.SpotNoSpace} か所";
        TxtSpotFail.Text  = $"{_summary.SpotFail} か所";

        // Precedence: mismatch, then recheck, then a normal measured result, then "not run". The
        // same reason panel is restyled for the first two cases.
        if (_summary.SpotFraud)
        {
            // 本格異常
            TxtSpotFailLabel.Text       = "照合不一致";
            TxtSpotFail.Foreground      = BrushFail;
            BorderSpotReason.Background = new SolidColorBrush(Color.FromRgb(0x1A, 0x0A, 0x0A));
            TxtSpotReasonHeader.Text    = "なぜ分かるか";
            TxtSpotReasonHeader.Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x4A, 0x4A));
            BorderSpotReason.Visibility = Visibility.Visible;
            TxtSpotReason.Text          = _summary.SpotReason;
            TxtSpotReason.Foreground    = new SolidColorBrush(Color.FromRgb(0xAA, 0x70, 0x70));
        }
        else if (_summary.SpotRecheckSuggested)
        {
            TxtSpotFailLabel.Text       = "読み戻し失敗（要再確認）";
            TxtSpotFail.Foreground      = BrushWarn;
            // The denominator again leaves out no-space points, for example "18 / 20".
            TxtSpotOk.Text = $"✔ {_summary.SpotPass} / {_summary.SpotPass + _summary.SpotFail} か所は正常に読み書きできました";
            TxtSpotOk.Foreground = BrushGood;
            TxtSpotOk.Visibility = Visibility.Visible;
            BorderSpotReason.Background = new SolidColorBrush(Color.FromRgb(0x1A, 0x15, 0x00));
            TxtSpotReasonHeader.Text    = "わかりやすい説明";
            TxtSpotReasonHeader.Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            BorderSpotReason.Visibility = Visibility.Visible;
            TxtSpotReason.Text          = _summary.SpotRecheckReason;
            TxtSpotReason.Foreground    = new SolidColorBrush(Color.FromRgb(0xC0, 0xA8, 0x70));
        }
        else if (spotMeasured)
        {
            // Empty when coverage is unknown, so the OK text then carries no coverage note.
            string gentleNote = _summary.SpotCoveragePercent > 0
                ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                : "";
            // If some points were skipped for space, the text speaks only of the points actually
            // tested instead of "all test points".
            TxtSpotOk.Text = _summary.SpotNoSpace > 0
                ? $"✔ 実施した {_summary.SpotPass} か所は正常です{gentleNote}"
                : "✔ 全テスト点で正常に読み書きできました" + gentleNote;
            TxtSpotOk.Visibility = Visibility.Visible;
        }
        else
        {
            TxtSpotOk.Text       = "サンプル検査は実施されませんでした。";
            TxtSpotOk.Foreground = BrushNeutral;
            TxtSpotOk.Visibility = Visibility.Visible;
        }

        // フルスキャン結果
        if (_summary.FullScanTestedGB > 0)
        {
            // The result panel appears only when some gigabytes were tested.
            PanelFullResult.Visibility = Visibility.Visible;
            TxtFullTested.Text           = $"{_summary.FullScanTestedGB} GB";
            // Any value of zero or below shows as "0 GB".
            TxtFullFail.Text             = _summary.FullScanFailGB > 0
                ? $"{_summary.FullScanFailGB} GB"
                : "0 GB";

            if (_summary.FullScanFraud)
            {
                TxtFullFail.Foreground     = BrushFail;
                BorderFullReason.Visibility = Visibility.Visible;
                TxtFullReason.Text          = _summary.FullScanReason;
            }
            else
            {
                TxtFullOk.Visibility = Visibility.Visible;
            }
        }

        // ⑤ 次のステップ（フルスキャン推奨）
        if (_summary.RecommendFullScan && !_summary.FullScanPerformed)
        {
            // Shown only while a full scan is recommended and has not already been done. An
            // optional recommendation uses the neutral colour.
            PanelFullRecommend.Visibility = Visibility.Visible;
            TxtFullRecommendTitle.Text = FullScanRecommendSectionTitle(_summary);
            TxtFullRecommend.Foreground = _summary.FullScanRecommendOptional
                ? BrushNeutral
                : new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            TxtFullRecommend.Text       = _summary.FullScanRecommendReason;
        }
    }

    private void BtnSaveHtml_Click(object sender, RoutedEventArgs e)
    {
        // The default file name carries the local time down to the second, so repeated saves do
        // not collide.
        var dlg = new SaveFileDialog
        {
            Title      = "レポートの保存先を選択",
            FileName   = $"DriveValidation_{DateTime.Now:yyyyMMdd_HHmmss}",
            Filter     = "HTML ファイル|*.html",
            DefaultExt = "html"
        };
        // ShowDialog returns a nullable bool, so a cancelled dialog and a null result both leave
        // without saving.
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The report is built only after a path is chosen. Encoding.UTF8 writes a byte-order
            // mark at the start of the file.
            File.WriteAllText(dlg.FileName, BuildHtmlReport(), Encoding.UTF8);

            // An exception from opening the browser lands in the same catch as a write failure, so
            // it is reported as a save error although the file already exists.
            if (MessageBox.Show(
                    $"レポートを保存しました。\n\n{dlg.FileName}\n\nブラウザで開きますか？",
                    "保存完了 — CALRIVAN Drive Validator",
                    MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // UseShellExecute lets the shell open the .html file with its associated program.
                // Without it the file would be started as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName        = dlg.FileName,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"保存に失敗しました。\n\n{ex.Message}",
                "エラー — CALRIVAN Drive Validator",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnRetry_Click(object sender, RoutedEventArgs e)
    {
        // The new window is shown before this one closes, so under the default shutdown mode the
        // application never drops to zero open windows.
        new MainWindow().Show();
        Close();
    }
}
