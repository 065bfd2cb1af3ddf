/*
 * Shows a finished drive validation result in this window and can save the same findings as a
 * standalone HTML page. The constructor keeps the summary and fills the named XAML elements in a
 * single ApplySummary pass. That pass first picks one banner by priority, then for each section
 * shows a reason box, a confirmation line or a grey note. BuildHtmlReport reads the same summary
 * again and builds the page text through a local helper that writes into its StringBuilder. The
 * save handler writes that text to disk and can open it. Retry replaces this window with a new
 * main window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace HG_Drive_Validator;

public partial class ResultWindow : Window
{
    /// <summary>
    /// Read-only input for both the on-screen view and the HTML report. It is never changed after
    /// construction, so a saved report describes the same result the window shows.
    /// </summary>
    private readonly ValidationSummary _summary;

    /// <summary>
    /// Shared across instances and reused as text colours in several sections. The banner
    /// backgrounds and borders, and the section-specific shades, are created inline where they are
    /// set.
    /// </summary>
    private static readonly Brush BrushGood    = new SolidColorBrush(Color.FromRgb(93,  202, 165));
    private static readonly Brush BrushWarn    = new SolidColorBrush(Color.FromRgb(239, 159,  39));
    private static readonly Brush BrushFail    = new SolidColorBrush(Color.FromRgb(224,  85,  85));
    private static readonly Brush BrushNeutral = new SolidColorBrush(Color.FromRgb( 74, 106, 122));

    /// <summary>
    /// InitializeComponent must run before ApplySummary, because the named elements that
    /// ApplySummary writes to are created only by that call.
    /// </summary>
    public ResultWindow(ValidationSummary summary)
    {
        InitializeComponent();
        _summary = summary;
        ApplySummary();
    }

    /// <summary>
    /// The reason boxes and OK lines start collapsed through their XAML styles, so each section
    /// only needs to make visible the one element that applies. Branches that reuse an element for
    /// another message also set its text and colour.
    /// </summary>
    private void ApplySummary()
    {
        // A positive point count is the test for whether a spot check ran at all. It decides the
        // spot section texts and the wording of the good-case banner.
        var showSpot = _summary.SpotTotal > 0;

        // The banner branches are checked in priority order: serious mismatch, then suspicious
        // SMART history, then a suggested spot recheck, then the good case. Only the first flag
        // that is true affects the banner.
        if (_summary.AnySeriousFraud)
        {
            BannerBorder.Background     = new SolidColorBrush(Color.FromRgb(42,  8,  8));
            BannerBorder.BorderBrush    = new SolidColorBrush(Color.FromRgb(138, 32, 32));
            BannerBorder.BorderThickness = new Thickness(1);
            TxtBannerTitle.Text         = "参考：詳細の確認を推奨";
            TxtBannerTitle.Foreground   = BrushFail;
            TxtBannerSub.Text           = "照合結果にずれがある項目があります。下記の詳細をご確認ください。※本結果は参考情報です。";
            TxtBannerSub.Foreground     = new SolidColorBrush(Color.FromRgb(170, 112, 112));
            TxtBannerIcon.Text          = "\uE814";
            TxtBannerIcon.Foreground    = BrushFail;
        }
        else if (_summary.SmartSuspicious)
        {
            BannerBorder.Background     = new SolidColorBrush(Color.FromRgb(26,  16, 0));
            BannerBorder.BorderBrush    = new SolidColorBrush(Color.FromRgb(90,  58, 0));
            BannerBorder.BorderThickness = new Thickness(1);
            TxtBannerTitle.Text         = "参考：詳細の確認を推奨";
            TxtBannerTitle.Foreground   = BrushWarn;
            TxtBannerSub.Text           = "SMART履歴の組み合わせなど、参考上確認したい項目があります。下記の詳細をご確認ください。※本結果は参考情報です。";
            TxtBannerSub.Foreground     = new SolidColorBrush(Color.FromRgb(138, 106, 58));
            TxtBannerIcon.Text          = "\uE7BA";
            TxtBannerIcon.Foreground    = BrushWarn;
        }
        else if (_summary.SpotRecheckSuggested)
        {
            BannerBorder.Background     = new SolidColorBrush(Color.FromRgb(26,  16, 0));
            BannerBorder.BorderBrush    = new SolidColorBrush(Color.FromRgb(90,  58, 0));
            BannerBorder.BorderThickness = new Thickness(1);
            TxtBannerTitle.Text         = "念のため再確認（問題の可能性は低い）";
            TxtBannerTitle.Foreground   = BrushWarn;
            // The tested count leaves out points that were skipped for lack of space. For example,
            // 997 passed plus 3 failed gives 1000 even if 40 more points could not be run.
            int tested = _summary.SpotPass + _summary.SpotFail;
            TxtBannerSub.Text           = DriveValidator.BuildSpotRecheckBannerLine(
                _summary.SpotFail, _summary.SpotPass, tested);
            TxtBannerSub.Foreground     = new SolidColorBrush(Color.FromRgb(138, 106, 58));
            TxtBannerIcon.Text          = "\uE7BA";
            TxtBannerIcon.Foreground    = BrushWarn;
        }
        else
        {
            BannerBorder.Background      = new SolidColorBrush(Color.FromRgb(5,  26, 16));
            BannerBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(15, 110, 86));
            BannerBorder.BorderThickness = new Thickness(1);
            TxtBannerTitle.Text          = showSpot ? "サンプル検査：参考上問題なし" : "検証完了";
            TxtBannerTitle.Foreground    = BrushGood;
            // A full-scan recommendation takes precedence over the spot wording here. The optional
            // flag only softens the sentence, and a run with no spot check and no recommendation
            // gets the plain message.
            TxtBannerSub.Text            = _summary.RecommendFullScan
                ? (_summary.FullScanRecommendOptional
                    ? "検証した項目に大きなずれは見つかりませんでした。お時間があれば追加確認もできます。"
                    : "検証した項目に大きなずれは見つかりませんでしたが、追加のフルスキャンをお勧めします。")
                : showSpot
                    ? "サンプル検査の範囲では問題は見つかりませんでした。※ドライブ全体の断定ではありません。"
                    : "検証した項目に大きなずれは見つかりませんでした。";
            TxtBannerSub.Foreground      = new SolidColorBrush(Color.FromRgb(93, 170, 138));
            TxtBannerIcon.Text           = "\uE73E";
            TxtBannerIcon.Foreground     = BrushGood;
        }

        // A positive GB figure taken from the model name is the test for whether a declared
        // capacity exists to compare against. When it is missing, a neutral note replaces the OK
        // line.
        var hasGb = _summary.DeclaredGbFromModel > 0;
        TxtCapDeclared.Text = hasGb
            ? DriveValidator.FormatDeclaredCapacityLabel(_summary.DeclaredGbFromModel, _summary.DeclaredCapacitySource)
            : "取得できませんでした";
        // Converts the reported byte count to binary gibibytes and rounds to the nearest whole
        // one. For example, 500,107,862,016 bytes / 1,073,741,824 ≈ 465.76, which shows as 466
        // GiB.
        var reportedGib = (long)Math.Round(_summary.DeclaredBytes / 1073741824.0);
        TxtCapActual.Text = $"{reportedGib} GiB";
        // The mismatch branch is checked before hasGb, so a capacity flag shows its reason even
        // when no model-derived figure was found.
        if (_summary.CapacityFraud)
        {
            BorderCapacity.BorderBrush     = new SolidColorBrush(Color.FromRgb(90, 32, 32));
            BorderCapReason.Visibility     = Visibility.Visible;
            TxtCapReason.Text              = _summary.CapacityReason;
        }
        else if (hasGb)
            TxtCapOk.Visibility = Visibility.Visible;
        else
        {
            TxtCapOk.Text       = "型番から容量を読み取れなかったため、容量の照合は行っていません。";
            TxtCapOk.Foreground = BrushNeutral;
            TxtCapOk.Visibility = Visibility.Visible;
        }

        TxtSpdInterface.Text = _summary.Interface;
        // The reference band depends only on the interface text, so it is shown even when no speed
        // was measured.
        TxtSpdExpected.Text  = DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface);
        // A positive read speed is the test for whether a benchmark ran. Without one, the speed
        // verdict is replaced by a neutral note instead of a pass.
        var measured = _summary.ActualSpeedMBs > 0;
        TxtSpdActual.Text    = measured
            ? DriveValidator.FormatBenchSpeedDisplay(
                _summary.ActualSpeedMBs, _summary.BenchWriteMBs, _summary.SpeedFromInspector)
            : "未計測";
        if (_summary.SpeedFraud)
        {
            TxtSpdActual.Foreground = BrushFail;
            BorderSpdReason.Visibility = Visibility.Visible;
            TxtSpdReason.Text          = _summary.SpeedReason;
        }
        else if (measured)
            TxtSpdOk.Visibility = Visibility.Visible;
        else
        {
            TxtSpdOk.Text       = "速度が計測できなかったため、速度の判定は行っていません。";
            TxtSpdOk.Foreground = BrushNeutral;
            TxtSpdOk.Visibility = Visibility.Visible;
        }

        // History counts as measured when both hours and written data are positive, or when any
        // power-cycle count exists. For example, 1200 hours with 0 GB written and 0 cycles does
        // not count, and the section then depends only on whether a status text exists.
        var smartMeasured = (_summary.SmartPowerHours > 0 && _summary.SmartTotalWriteGB > 0)
            || _summary.SmartPowerCycles > 0;
        var smartHasText  = !string.IsNullOrWhiteSpace(_summary.SmartStatus);
        TxtSmartStatus.Text  = smartHasText ? _summary.SmartStatus : "未取得";
        TxtSmartHours.Text   = _summary.SmartPowerHours > 0 ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得";
        TxtSmartWrite.Text   = DriveValidator.FormatSmartWriteGbDisplay(_summary.SmartTotalWriteGB);
TxtSmartWear.Text    = !string.IsNullOrWhiteSpace(_summary.SsdHealthHeadline)
            ? _summary.SsdHealthHeadline : "未取得";
        if (_summary.SmartSuspicious)
        {
            // The status value turns amber only when the shared helper classes it as a warning.
            // Hours and total writes are always tinted when the history is flagged.
            if (DriveValidator.IsSmartStatusWarning(_summary.SmartStatus))
            {
                TxtSmartStatus.Foreground = BrushWarn;
            }
            TxtSmartHours.Foreground   = BrushWarn;
            TxtSmartWrite.Foreground   = BrushWarn;
            BorderSmartReason.Visibility = Visibility.Visible;
            TxtSmartReason.Text          = _summary.SmartReason;
        }
        else if (smartMeasured || smartHasText)
        {
            TxtSmartOk.Text       = "参考情報として、大きな不自然さは見つかりませんでした。";
            TxtSmartOk.Visibility = Visibility.Visible;
        }
        else
        {
            // This message applies only when no history figure and no status text arrived.
            TxtSmartOk.Text       = "CALRIVAN PC Inspector との連携時のみ確認できます（単体起動では未取得）。";
            TxtSmartOk.Foreground = BrushNeutral;
            TxtSmartOk.Visibility = Visibility.Visible;
        }

        // Once a spot check has run, its own mode label becomes the section title, so the title
        // matches the mode that was used.
        TxtSpotSectionTitle.Text = showSpot
            ? $"④ {_summary.SpotModeLabel}結果"
            : "④ サンプル検査結果";
        TxtSpotMode.Text = showSpot ? _summary.SpotModeLabel : "—";
        // Coverage uses F0 and the window size uses F1, so 12.6% of a 93.27 GiB window reads as "約
        // 13%（93.3 GiB）". A zero percentage shows a dash even when points were tested.
        TxtSpotCoverage.Text = showSpot && _summary.SpotCoveragePercent > 0
            ? $"約 {_summary.SpotCoveragePercent:F0}%（{_summary.SpotWindowGiB:F1} GiB）"
            : "—";
        // The area count is shown only for the wide mode when it actually used more than one area.
        // Otherwise the row is explicitly collapsed.
        if (showSpot && _summary.SpotMode == SpotCheckMode.Wide && _summary.SpotBandCount > 1)
        {
            RowSpotBands.Visibility = Visibility.Visible;
            TxtSpotBands.Text       = $"{_summary.SpotBandCount} エリア";
        }
        else
            RowSpotBands.Visibility = Visibility.Collapsed;

        TxtSpotWritten.Text  = showSpot
            ? DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)
            : "—";
        // These counters are filled even when no spot check ran, so they then read "0 か所" rather
        // than a dash.
        TxtSpotTotal.Text    = $"{_summary.SpotTotal} か所";
        TxtSpotRange.Text    = _summary.SpotWindowGiB > 0 ? $"{_summary.SpotWindowGiB:F1} GiB" : "—";
        TxtSpotPass.Text     = $"{_summary.SpotPass} か所";
        TxtSpotNoSpace.Text  = $"{_summary.SpotNoSpace} か所";
        TxtSpotFail.Text     = $"{_summary.SpotFail} か所";
        // The mismatch and recheck branches share one reason box, so each sets the header text,
        // background and text colour itself rather than relying on the XAML defaults.
        if (_summary.SpotFraud)
        {
            TxtSpotFailLabel.Text  = "照合不一致";
            TxtSpotFail.Foreground = BrushFail;
            BorderSpotReason.Background     = new SolidColorBrush(Color.FromRgb(26, 10, 10));
            TxtSpotReasonHeader.Text        = "なぜ分かるか";
            TxtSpotReasonHeader.Foreground  = new SolidColorBrush(Color.FromRgb(138, 74, 74));
            BorderSpotReason.Visibility     = Visibility.Visible;
            TxtSpotReason.Text              = _summary.SpotReason;
            TxtSpotReason.Foreground        = new SolidColorBrush(Color.FromRgb(170, 112, 112));
        }
        else if (_summary.SpotRecheckSuggested)
        {
            TxtSpotFailLabel.Text  = "読み戻し失敗（要再確認）";
            TxtSpotFail.Foreground = BrushWarn;
            // The denominator is passed plus failed, the same tested count used for the banner.
            TxtSpotOk.Text        = $"✔ {_summary.SpotPass} / {_summary.SpotPass + _summary.SpotFail} か所は正常に読み書きできました";
            TxtSpotOk.Foreground  = BrushGood;
            TxtSpotOk.Visibility  = Visibility.Visible;
            BorderSpotReason.Background    = new SolidColorBrush(Color.FromRgb(26, 21, 0));
            TxtSpotReasonHeader.Text       = "わかりやすい説明";
            TxtSpotReasonHeader.Foreground = new SolidColorBrush(Color.FromRgb(138, 106, 58));
            BorderSpotReason.Visibility    = Visibility.Visible;
            TxtSpotReason.Text             = _summary.SpotRecheckReason;
            TxtSpotReason.Foreground       = new SolidColorBrush(Color.FromRgb(192, 168, 112));
        }
        else if (showSpot)
        {
            var coverage = _summary.SpotCoveragePercent > 0
                ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                : "";
            // When some chosen points were skipped for lack of space, the line claims success only
            // for the points that were performed.
            TxtSpotOk.Text       = _summary.SpotNoSpace > 0
                ? $"✔ 実施した {_summary.SpotPass} か所は正常です{coverage}"
                : $"✔ 全テスト点で正常に読み書きできました{coverage}";
            TxtSpotOk.Visibility = Visibility.Visible;
        }
        else
        {
            TxtSpotOk.Text       = "サンプル検査は実施されませんでした。";
            TxtSpotOk.Foreground = BrushNeutral;
            TxtSpotOk.Visibility = Visibility.Visible;
        }

        // The full-scan panel appears only after a scan reported a positive tested size. A zero or
        // negative failure size shows as "0 GB".
        if (_summary.FullScanTestedGB > 0)
        {
            PanelFullResult.Visibility = Visibility.Visible;
            TxtFullTested.Text = $"{_summary.FullScanTestedGB} GB";
            TxtFullFail.Text   = _summary.FullScanFailGB > 0
                ? $"{_summary.FullScanFailGB} GB"
                : "0 GB";
            if (_summary.FullScanFraud)
            {
                TxtFullFail.Foreground      = BrushFail;
                BorderFullReason.Visibility = Visibility.Visible;
                TxtFullReason.Text          = _summary.FullScanReason;
            }
            else
                TxtFullOk.Visibility = Visibility.Visible;
        }

        // The suggestion is shown only when one exists and no full scan has been done in this run.
        // The optional flag picks grey text instead of amber.
        if (_summary.RecommendFullScan && !_summary.FullScanPerformed)
        {
            PanelFullRecommend.Visibility = Visibility.Visible;
            TxtFullRecommendTitle.Text    = FullScanRecommendSectionTitle(_summary);
            TxtFullRecommend.Foreground   = _summary.FullScanRecommendOptional
                ? BrushNeutral
                : new SolidColorBrush(Color.FromRgb(138, 106, 58));
            TxtFullRecommend.Text         = _summary.FullScanRecommendReason;
        }
    }

    /// <summary>
    /// The title is the same text in every case. The window and the HTML report both use it so
    /// their headings match.
    /// </summary>
    private static string FullScanRecommendSectionTitle(ValidationSummary s) =>
        "⑤ 次のステップ（任意）";

    /// <summary>
    /// The default file name is stamped with the local time to the second, so repeated saves
    /// suggest different names.
    /// </summary>
    private void BtnSaveHtml_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog
        {
            Title      = "レポートの保存先を選択",
            FileName   = $"DriveValidation_{DateTime.Now:yyyyMMdd_HHmmss}",
            Filter     = "HTML ファイル|*.html",
            DefaultExt = "html"
        };

        // ShowDialog returns a nullable bool, so this check treats both cancel and a null result
        // as no save.
        if (dlg.ShowDialog() != true) return;

        // Building, writing and opening the report share one try block, so a failure at any of
        // those steps ends in the same error box instead of an unhandled exception.
        try
        {
            var html = BuildHtmlReport();
            File.WriteAllText(dlg.FileName, html, Encoding.UTF8);
            var result = MessageBox.Show(
                $"レポートを保存しました。\n\n{dlg.FileName}\n\nブラウザで開きますか？",
                "保存完了 — CALRIVAN Drive Validator",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);
            // UseShellExecute lets the shell open the file with its associated program, normally
            // the default browser, rather than trying to run the .html path as an executable.
            if (result == MessageBoxResult.Yes)
                Process.Start(new ProcessStartInfo
                {
                    FileName        = dlg.FileName,
                    UseShellExecute = true
                });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"保存に失敗しました。\n\n{ex.Message}",
                "エラー — CALRIVAN Drive Validator",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Builds a self-contained page with inline CSS that mirrors the window's sections in the same
    /// order. The drive line, the row values and the reason texts are HTML-encoded; the other
    /// summary strings are written into the markup as they are.
    /// </summary>
    private string BuildHtmlReport()
    {
        var sb = new StringBuilder();
        // Mismatch and suspicious history share one title here. The accent colour below is what
        // tells them apart: red for a mismatch and amber for history.
        var overallTitle = _summary.AnySeriousFraud || _summary.SmartSuspicious
            ? "詳細確認推奨"
            : _summary.SpotRecheckSuggested
                ? "念のため再確認（問題の可能性は低い）"
                : _summary.SpotTotal > 0
                    ? "サンプル検査：参考上問題なし"
                    : "検証完了";
        var accentColor = _summary.AnySeriousFraud ? "#E05555"
            : _summary.SmartSuspicious ? "#EF9F27"
            : _summary.SpotRecheckSuggested ? "#EF9F27" : "#5DCAA5";
        bool capMeasured  = _summary.DeclaredGbFromModel > 0;
        bool speedMeasured = _summary.ActualSpeedMBs > 0;
        // This measured test matches the window's version: both hours and written data, or any
        // power-cycle figure.
        bool smartMeasured = (_summary.SmartPowerHours > 0 && _summary.SmartTotalWriteGB > 0)
            || _summary.SmartPowerCycles > 0;
        bool smartHasText  = !string.IsNullOrWhiteSpace(_summary.SmartStatus);
        bool showReport    = _summary.SpotTotal > 0;

        sb.AppendLine("<!DOCTYPE html><html lang='ja'><head>");
        sb.AppendLine("<meta charset='UTF-8'>");
        sb.AppendLine("<title>CALRIVAN Drive Validator レポート</title>");
        sb.AppendLine("<style>");
        sb.AppendLine("body{background:#0D1117;color:#C0D8E8;font-family:sans-serif;padding:32px;max-width:800px;margin:auto;}");
        sb.AppendLine("h1{color:#00E5FF;} h2{color:#4A6A7A;font-size:14px;margin:24px 0 8px;}");
        sb.AppendLine(".card{background:#111820;border:1px solid #1C2A3A;border-radius:10px;padding:16px;margin-bottom:12px;}");
        sb.AppendLine(".row{display:flex;justify-content:space-between;margin-bottom:6px;}");
        sb.AppendLine(".label{color:#4A6A7A;} .val{font-weight:500;}");
        sb.AppendLine(".reason{background:#1A0A0A;border-radius:6px;padding:12px;margin-top:10px;color:#AA7070;font-size:13px;}");
        sb.AppendLine(".note{background:#1A1500;border-radius:6px;padding:12px;margin-top:10px;color:#C0A870;font-size:13px;line-height:1.6;}");
        sb.AppendLine(".ok{color:#5DCAA5;} .warn{color:#EF9F27;} .fail{color:#E05555;} .neutral{color:#4A6A7A;}");
        sb.AppendLine($".verdict{{font-size:24px;font-weight:bold;color:{accentColor};}}");
        sb.AppendLine("</style></head><body>");
        sb.AppendLine("<h1>CALRIVAN Drive Validator — 検証レポート</h1>");
        sb.AppendLine($"<p>検証日時：{DateTime.Now:yyyy年MM月dd日 HH:mm:ss}</p>");
        // The drive line is written when at least one of model, letter or interface exists, with a
        // dash for each missing part.
        if (!string.IsNullOrWhiteSpace(_summary.Model) || !string.IsNullOrWhiteSpace(_summary.DriveLetter)
            || !string.IsNullOrWhiteSpace(_summary.Interface))
        {
            var drive = string.IsNullOrWhiteSpace(_summary.DriveLetter) ? "—" : _summary.DriveLetter + ":";
            var model = string.IsNullOrWhiteSpace(_summary.Model) ? "—" : _summary.Model;
            var iface = string.IsNullOrWhiteSpace(_summary.Interface) ? "—" : _summary.Interface;
            sb.AppendLine($"<p>対象ドライブ：{WebUtility.HtmlEncode(drive)}　型番：{WebUtility.HtmlEncode(model)}　接続：{WebUtility.HtmlEncode(iface)}</p>");
        }
        sb.AppendLine($"<div class='verdict'>{overallTitle}</div>");
        // The recheck sentence is added only when the summary's AnyFraud flag is false. It uses
        // the same pass-plus-fail count as the window banner.
        if (_summary.SpotRecheckSuggested && !_summary.AnyFraud)
        {
            var tested = _summary.SpotPass + _summary.SpotFail;
            sb.AppendLine($"<p class='warn'>{DriveValidator.BuildSpotRecheckBannerLine(_summary.SpotFail, _summary.SpotPass, tested)}</p>");
        }
        sb.AppendLine($"<br>");

        var reportedGib = (long)Math.Round(_summary.DeclaredBytes / 1073741824.0);
        AppendSection("① 容量チェック",
            _summary.CapacityFraud, capMeasured,
            "✔ 容量は正常範囲内です", _summary.CapacityReason,
            "容量の照合は行っていません（宣言容量を特定できませんでした）。",
            new[]
            {
                ("宣言容量", capMeasured
                ? DriveValidator.FormatDeclaredCapacityLabel(_summary.DeclaredGbFromModel, _summary.DeclaredCapacitySource)
                : "不明"),
                ("実容量",   $"{reportedGib} GiB（Windows認識）")
            });
        // The conversion footnote appears only when a declared GB figure exists, since the helper
        // needs both that figure and the rounded GiB value.
        if (capMeasured)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine(DriveValidator.FormatCapacityConversionFootnote(_summary.DeclaredGbFromModel, reportedGib));
            sb.AppendLine("</p>");
        }
        AppendSection("② 速度チェック",
            _summary.SpeedFraud, speedMeasured,
            "✔ 速度は正常範囲内です", _summary.SpeedReason,
            "速度が計測できなかったため、速度の判定は行っていません。",
            new[]
            {
                ("接続方式", _summary.Interface),
                ("参考帯", DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface)),
                ("実測速度", speedMeasured
                    ? DriveValidator.FormatBenchSpeedDisplay(
                        _summary.ActualSpeedMBs, _summary.BenchWriteMBs, _summary.SpeedFromInspector)
                    : "未計測")
            });

        // The SMART section always passes false for the mismatch flag, so its reason never appears
        // in the red box. A suspicious history instead shows the OK-styled line followed by the
        // explanatory note.
        AppendSection("③ 使用履歴（SMART）",
            false, smartMeasured || smartHasText,
            _summary.SmartSuspicious
                ? "参考情報として記録しました。"
                : "参考情報として、大きな不自然さは見つかりませんでした。",
            _summary.SmartReason,
            "CALRIVAN PC Inspector との連携時のみ確認できます（単体起動では未取得）。",
            new[]
            {
                ("健康状態",   smartHasText ? _summary.SmartStatus : "未取得"),
                ("使用時間",   _summary.SmartPowerHours > 0 ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得"),
                ("電源投入回数", _summary.SmartPowerCycles > 0 ? $"{_summary.SmartPowerCycles:N0} 回" : "未取得"),
                ("総書き込み量", DriveValidator.FormatSmartWriteGbDisplay(_summary.SmartTotalWriteGB)),
                ("寿命目安（参考）", !string.IsNullOrWhiteSpace(_summary.SsdHealthHeadline)
                    ? _summary.SsdHealthHeadline : "未取得"),
            }, recheckSuggested: _summary.SmartSuspicious);

        // Operator precedence matters in the OK text: the + binds tighter than ?:, so the coverage
        // suffix is appended only to the non-recheck wording, never to the pass/tested wording.
        AppendSection($"④ {_summary.SpotModeLabel}",
            _summary.SpotFraud, showReport,
            _summary.SpotRecheckSuggested
                ? $"✔ {_summary.SpotPass} / {_summary.SpotPass + _summary.SpotFail} か所は正常に読み書きできました"
                : (_summary.SpotNoSpace > 0
                    ? $"✔ 実施した {_summary.SpotPass} か所は正常です"
                    : "✔ 全テスト点で正常に読み書きできました") +
                    (_summary.SpotCoveragePercent > 0
                        ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                        : ""),
            _summary.SpotFraud ? _summary.SpotReason : _summary.SpotRecheckReason,
            "サンプル検査は実施されませんでした。",
            new[]
            {
                ("検査モード", showReport ? _summary.SpotModeLabel : "—"),
                ("空きに対する検査率", showReport && _summary.SpotCoveragePercent > 0
                    ? $"約 {_summary.SpotCoveragePercent:F0}%" : "—"),
                ("検査エリア数", _summary.SpotMode == SpotCheckMode.Wide && _summary.SpotBandCount > 1
                    ? $"{_summary.SpotBandCount} エリア" : "—"),
                ("実際の書き込み量", showReport ? DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB) : "—"),
                ("テスト点数", $"{_summary.SpotTotal} か所"),
                ("検査範囲",   _summary.SpotWindowGiB > 0
                    ? $"{_summary.SpotWindowGiB:F1} GiB" : "—"),
                ("正常",     $"{_summary.SpotPass} か所"),
                ("選定点内未実施", $"{_summary.SpotNoSpace} か所"),
                (_summary.SpotRecheckSuggested ? "読み戻し失敗（要再確認）" : "異常", $"{_summary.SpotFail} か所"),
            }, recheckSuggested: _summary.SpotRecheckSuggested);

        // The wide-mode footnote explains why bytes written look small next to the window size.
        // For example, a 93.3 GiB window can show far fewer GiB actually written.
        if (showReport && _summary.SpotMode == SpotCheckMode.Wide)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine("※ ワイドスポットは「エリア準備 → 1000点の書き込み → 読み戻し照合」の3段階です。");
            sb.AppendLine("エリア準備中は進捗がゆっくり見えますが、検査は完了しています。");
            sb.AppendLine(
                $"検査範囲 {_summary.SpotWindowGiB:F1} GiB に対し、実際の書き込みは " +
                $"{DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)} です" +
                "（スパースサンプリングのため少なく見えます）。</p>");
        }

        if (_summary.FullScanTestedGB > 0)
        {
            AppendSection("⑤ フルスキャン",
                _summary.FullScanFraud, true,
                "✔ スキャンした全領域が正常です", _summary.FullScanReason, "",
                new[]
                {
                    ("検証済み容量", $"{_summary.FullScanTestedGB} GB"),
                    ("異常領域",     $"{_summary.FullScanFailGB} GB")
                });
        }

        // Line endings are normalised before conversion: CRLF becomes LF, stray CRs are dropped,
        // and each LF becomes a break, so "a\r\nb" renders as "a<br>b".
        if (_summary.RecommendFullScan && !_summary.FullScanPerformed)
        {
            sb.AppendLine($"<h2>{FullScanRecommendSectionTitle(_summary)}</h2><div class='card'>");
            sb.AppendLine(
                $"<div class='note'><b>わかりやすい説明</b><br>" +
                $"{_summary.FullScanRecommendReason.Replace("\r\n", "\n").Replace("\r", "").Replace("\n", "<br>")}</div>");
            sb.AppendLine("</div>");
        }

        sb.AppendLine("<p style='color:#2A4A5A;margin-top:32px;font-size:12px;'>Generated by CALRIVAN Drive Validator</p>");
        sb.AppendLine("</body></html>");
        return sb.ToString();

        // A local function that writes into the enclosing StringBuilder. It always writes the rows
        // first, then exactly one closing message.
        void AppendSection(string title, bool fraud, bool measured,
            string ok, string reason, string unmeasuredNote,
            (string, string)[] rows, bool recheckSuggested = false)
        {
            sb.AppendLine($"<h2>{title}</h2><div class='card'>");
            foreach (var (label, value) in rows)
                sb.AppendLine($"<div class='row'><span class='label'>{label}</span><span class='val'>{WebUtility.HtmlEncode(value)}</span></div>");

            // The not-measured case is checked first, so a section with no data shows its note
            // even if its mismatch flag is set. The full-scan section passes true because it is
            // only called when a size was tested.
            if (!measured)
                sb.AppendLine($"<p class='neutral'>{unmeasuredNote}</p>");
            else if (fraud)
                sb.AppendLine($"<div class='reason'><b>なぜ分かるか</b><br>{WebUtility.HtmlEncode(reason).Replace("\n", "<br>")}</div>");
            else if (recheckSuggested)
            {
                sb.AppendLine($"<p class='ok'>{ok}</p>");
                sb.AppendLine($"<div class='note'><b>わかりやすい説明</b><br>{WebUtility.HtmlEncode(reason).Replace("\n", "<br>")}</div>");
            }
            else
                sb.AppendLine($"<p class='ok'>{ok}</p>");

            sb.AppendLine("</div>");
        }
    }

    /// <summary>
    /// The new main window opens before this one closes, so one window stays open throughout and
    /// WPF's default shutdown on last window close does not end the application. No state from this
    /// result is passed along.
    /// </summary>
    private void BtnRetry_Click(object sender, RoutedEventArgs e)
    {
        var main = new MainWindow();
        main.Show();
        Close();
    }
}
