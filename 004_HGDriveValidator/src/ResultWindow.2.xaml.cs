using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace HG_Drive_Validator;

public partial class ResultWindow : Window
{
    private readonly ValidationSummary _summary;

    private static readonly Brush BrushGood    = new SolidColorBrush(Color.FromRgb(0x5D, 0xCA, 0xA5));
    private static readonly Brush BrushWarn    = new SolidColorBrush(Color.FromRgb(0xEF, 0x9F, 0x27));
    private static readonly Brush BrushFail    = new SolidColorBrush(Color.FromRgb(0xE0, 0x55, 0x55));
    private static readonly Brush BrushNeutral = new SolidColorBrush(Color.FromRgb(0x4A, 0x6A, 0x7A));

    /// <summary>
    /// The window is filled once, from the summary given here; nothing later updates it if the
    /// summary changes.
    /// </summary>
    public ResultWindow(ValidationSummary summary)
    {
        // InitializeComponent must run before ApplySummary, because the named elements from the
        // XAML are only assigned during it.
        InitializeComponent();
        _summary = summary;

        ApplySummary();
    }

    /// <summary>
    /// Fills every section from the summary. Each section uses the same order: the fault state
    /// wins, then the measured/OK state, then a neutral "not checked" note. Nothing is reset first,
    /// so this is meant to run only once, on a freshly built window.
    /// </summary>
    private void ApplySummary()
    {
        // Spot results count as measured only when at least one test point exists. The same
        // SpotTotal > 0 rule decides the banner text, the section title and the HTML verdict, so
        // all of them agree.
        bool spotMeasured = _summary.SpotTotal > 0;

        // 上部バナー
        if (_summary.AnySeriousFraud)
        {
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
            // The total counts only points that were actually written and read back. Points
            // skipped for lack of space (SpotNoSpace) are left out, e.g. 980 pass + 2 fail = 982
            // even when 1000 points were selected.
            int total = _summary.SpotPass + _summary.SpotFail;
            TxtBannerSub.Text       = DriveValidator.BuildSpotRecheckBannerLine(
                _summary.SpotFail, _summary.SpotPass, total);
            TxtBannerSub.Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            TxtBannerIcon.Text       = "\uE7BA";
            TxtBannerIcon.Foreground = BrushWarn;
        }
        else
        {
            bool recommendFull = _summary.RecommendFullScan;

            BannerBorder.Background = new SolidColorBrush(Color.FromRgb(0x05, 0x1A, 0x10));
            BannerBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x6E, 0x56));
            BannerBorder.BorderThickness = new Thickness(1);

            TxtBannerTitle.Text = spotMeasured
                ? "サンプル検査：参考上問題なし"
                : "検証完了";

            TxtBannerTitle.Foreground = BrushGood;


            // The sub-line depends first on whether a full scan is recommended, and only then on
            // whether spot points were measured. So a recommendation replaces the "sample only,
            // not the whole drive" wording.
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
        TxtCapDeclared.Text = hasDeclared
            ? $"{_summary.DeclaredGbFromModel} GB（型番表記）"
            : "型番から取得できませんでした";
        // Converts the byte count to binary GiB and rounds to the nearest whole number. For
        // example, 512,000,000,000 bytes / 1,073,741,824 = 476.84, shown as 477 GiB. The declared
        // figure above is decimal GB from the model name, so the two numbers are expected to
        // differ.
        long actualGiB = (long)Math.Round(_summary.DeclaredBytes / (1024.0 * 1024.0 * 1024.0));
        TxtCapActual.Text = $"{actualGiB} GiB";

        // A capacity mismatch takes precedence. The OK line is shown only when a declared size
        // could be read from the model name, because otherwise there was nothing to compare
        // against.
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
        // The reference band is derived from the interface text alone, so it is shown even when no
        // speed was measured.
        TxtSpdExpected.Text  = DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface);
        TxtSpdActual.Text = hasSpeed
            ? $"{_summary.ActualSpeedMBs:F0} MB/s" +
              (_summary.SpeedFromInspector ? "（CALRIVAN PC Inspector 実測）" : "（本アプリで実測）")
            : "未計測";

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
        bool hasCycles = _summary.SmartPowerCycles > 0;
        bool hasStatus = !string.IsNullOrWhiteSpace(_summary.SmartStatus);

        TxtSmartStatus.Text = hasStatus ? _summary.SmartStatus : "未取得";
        TxtSmartHours.Text  = _summary.SmartPowerHours > 0
            ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得";
        TxtSmartWrite.Text  = _summary.SmartTotalWriteGB > 0
            ? $"{_summary.SmartTotalWriteGB:N0} GB" : "未取得";

        if (_summary.SmartSuspicious)
        {
            // The status text turns amber only when it is a warning status itself. Hours and
            // written amount are always highlighted in the suspicious case.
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
        // Coverage is shown only when it was measured and is above zero. A zero percentage
        // displays as a dash rather than "0%".
        TxtSpotCoverage.Text = spotMeasured && _summary.SpotCoveragePercent > 0
            ? $"約 {_summary.SpotCoveragePercent:F0}%（{_summary.SpotWindowGiB:F1} GiB）"
            : "—";

        // The area count is shown only for Wide mode with more than one band. A single band adds
        // nothing beyond the range row.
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

        TxtSpotTotal.Text = $"{_summary.SpotTotal} か所";
        TxtSpotRange.Text = _summary.SpotWindowGiB > 0
            ? $"{_summary.SpotWindowGiB:F1} GiB"
            : "—";
        TxtSpotPass.Text  = $"{_summary.SpotPass} か所";
        TxtSpotNoSpace.Text = $"{_summary.SpotNoSpace} か所";
        TxtSpotFail.Text  = $"{_summary.SpotFail} か所";

        // A mismatch outranks a recheck suggestion. The reason box is restyled in every branch
        // because the same border and header are shared by the red and the amber variants.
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
            // The denominator again leaves out skipped points, matching the banner total.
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
            string gentleNote = _summary.SpotCoveragePercent > 0
                ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                : "";
            // When some selected points were skipped for lack of space, the text claims only the
            // points that were actually run, not "all test points".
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
            PanelFullResult.Visibility = Visibility.Visible;
            TxtFullTested.Text           = $"{_summary.FullScanTestedGB} GB";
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
            PanelFullRecommend.Visibility = Visibility.Visible;
            TxtFullRecommendTitle.Text = FullScanRecommendSectionTitle(_summary);
            // An optional recommendation is shown in the neutral colour; otherwise it uses amber.
            TxtFullRecommend.Foreground = _summary.FullScanRecommendOptional
                ? BrushNeutral
                : new SolidColorBrush(Color.FromRgb(0x8A, 0x6A, 0x3A));
            TxtFullRecommend.Text       = _summary.FullScanRecommendReason;
        }
    }

    private static string FullScanRecommendSectionTitle(ValidationSummary s) =>
        "⑤ 次のステップ（任意）";

    private void BtnSaveHtml_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog
        {
            Title      = "レポートの保存先を選択",
            FileName   = $"DriveValidation_{DateTime.Now:yyyyMMdd_HHmmss}",
            Filter     = "HTML ファイル|*.html",
            DefaultExt = "html"
        };
        // ShowDialog returns bool?, so comparing with true treats both cancel (false) and null as
        // "do not save".
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Encoding.UTF8 writes a byte-order mark. Together with the meta charset, this lets
            // browsers decode the Japanese text.
            File.WriteAllText(dlg.FileName, BuildHtmlReport(), Encoding.UTF8);

            if (MessageBox.Show(
                    $"レポートを保存しました。\n\n{dlg.FileName}\n\nブラウザで開きますか？",
                    "保存完了 — CALRIVAN Drive Validator",
                    MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // UseShellExecute must be true so that the .html path opens in the default browser
                // instead of being started as an executable.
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

    /// <summary>
    /// Builds a self-contained HTML page with inline CSS. The verdict chain mirrors the banner
    /// priority in ApplySummary.
    /// </summary>
    private string BuildHtmlReport()
    {
        var sb = new StringBuilder();
        string verdict;
        string color;

        if (_summary.AnySeriousFraud)
        {
            verdict = "詳細確認推奨";
            color   = "#E05555";
        }
        else if (_summary.SmartSuspicious)
        {
            verdict = "詳細確認推奨";
            color   = "#EF9F27";
        }
        else if (_summary.SpotRecheckSuggested)
        {
            verdict = "念のため再確認（問題の可能性は低い）";
            color   = "#EF9F27";
        }
        else if (_summary.SpotTotal > 0)
        {
            verdict = "サンプル検査：参考上問題なし";
            color   = "#5DCAA5";
        }
        else
        {
            verdict = "検証完了";
            color   = "#5DCAA5";
        }

        bool hasDeclared = _summary.DeclaredGbFromModel > 0;
        bool hasSpeed    = _summary.ActualSpeedMBs > 0;
        // In the report, SMART counts as measured from hours+writes or from status; power cycles
        // alone do not count. The window also accepts cycles alone.
        bool hasSmart    = _summary.SmartPowerHours > 0 && _summary.SmartTotalWriteGB > 0;
        bool hasStatus   = !string.IsNullOrWhiteSpace(_summary.SmartStatus);
        bool spotMeasured = _summary.SpotTotal > 0;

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
        sb.AppendLine($".verdict{{font-size:24px;font-weight:bold;color:{color};}}");
        sb.AppendLine("</style></head><body>");
        sb.AppendLine("<h1>CALRIVAN Drive Validator — 検証レポート</h1>");
        sb.AppendLine($"<p>検証日時：{DateTime.Now:yyyy年MM月dd日 HH:mm:ss}</p>");
        sb.AppendLine($"<div class='verdict'>{verdict}</div>");

        // The recheck line is added only when no mismatch of any kind is flagged. Otherwise the
        // verdict above already says more.
        if (_summary.SpotRecheckSuggested && !_summary.AnyFraud)
        {
            int total = _summary.SpotPass + _summary.SpotFail;
            sb.AppendLine($"<p class='warn'>{DriveValidator.BuildSpotRecheckBannerLine(_summary.SpotFail, _summary.SpotPass, total)}</p>");
        }

        sb.AppendLine("<br>");

        // ① 容量
        AppendCheckSection(sb,
            title: "① 容量チェック",
            fraud: _summary.CapacityFraud,
            measured: hasDeclared,
            okText: "✔ 容量は正常範囲内です",
            reason: _summary.CapacityReason,
            unmeasuredNote: "型番から容量を読み取れなかったため、容量の照合は行っていません。",
            rows: new[]
            {
                ("宣言容量", hasDeclared
                    ? $"{_summary.DeclaredGbFromModel} GB（メーカー表記）"
                    : "不明"),
                ("実容量",   $"{Math.Round(_summary.DeclaredBytes / (1024.0*1024.0*1024.0))} GiB（Windows認識）")
            });

        // The decimal/binary note is printed only when a declared GB value exists to compare
        // against.
        if (hasDeclared)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine("※ GB はメーカー表記（10進）、GiB は Windows が認識する実容量（2進）です。");
            sb.AppendLine("512 GB SSD が約 476 GiB と表示されるのは正常です。</p>");
        }

        // ② 速度
        AppendCheckSection(sb,
            title: "② 速度チェック",
            fraud: _summary.SpeedFraud,
            measured: hasSpeed,
            okText: "✔ 速度は正常範囲内です",
            reason: _summary.SpeedReason,
            unmeasuredNote: "速度が計測できなかったため、速度の判定は行っていません。",
            rows: new[]
            {
                ("接続方式", _summary.Interface),
                ("参考帯",   DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface)),
                ("実測速度", hasSpeed
                    ? $"{_summary.ActualSpeedMBs:F0} MB/s" +
                      (_summary.SpeedFromInspector ? "（CALRIVAN PC Inspector 実測）" : "（本アプリで実測）")
                    : "未計測")
            });

        // ③ SMART
        AppendCheckSection(sb,
            title: "③ 使用履歴（SMART）",
            fraud: false, // SMART自体は詐欺判定にしない
            measured: hasSmart || hasStatus,
            okText: _summary.SmartSuspicious ? "参考情報として記録しました。" : "参考情報として、大きな不自然さは見つかりませんでした。",
            reason: _summary.SmartReason,
            unmeasuredNote: "CALRIVAN PC Inspector との連携時のみ確認できます（単体起動では未取得）。",
            recheckSuggested: _summary.SmartSuspicious,
            rows: new[]
            {
                ("健康状態", hasStatus ? _summary.SmartStatus : "未取得"),
                ("使用時間", _summary.SmartPowerHours > 0
                    ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得"),
                ("電源投入回数", _summary.SmartPowerCycles > 0
                    ? $"{_summary.SmartPowerCycles:N0} 回" : "未取得"),
                ("総書き込み量", _summary.SmartTotalWriteGB > 0
                    ? $"{_summary.SmartTotalWriteGB:N0} GB（SMART・10進）" : "未取得")
            });

        // ④ サンプル検査
        string spotSectionTitle = $"④ {_summary.SpotModeLabel}";

        // In the recheck case the OK text reports pass out of pass+fail. Otherwise it claims all
        // test points, with the coverage note appended when coverage is above zero.
        AppendCheckSection(sb,
            title: spotSectionTitle,
            fraud: _summary.SpotFraud,
            measured: spotMeasured,
            okText: _summary.SpotRecheckSuggested
                ? $"✔ {_summary.SpotPass} / {_summary.SpotPass + _summary.SpotFail} か所は正常に読み書きできました"
                : "✔ 全テスト点で正常に読み書きできました" +
                  (_summary.SpotCoveragePercent > 0
                      ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                      : ""),
            reason: _summary.SpotFraud ? _summary.SpotReason : _summary.SpotRecheckReason,
            unmeasuredNote: "サンプル検査は実施されませんでした。",
            recheckSuggested: _summary.SpotRecheckSuggested,
            rows: new[]
            {
                ("検査モード",
                    spotMeasured ? _summary.SpotModeLabel : "—"),
                ("空きに対する検査率",
                    spotMeasured && _summary.SpotCoveragePercent > 0
                        ? $"約 {_summary.SpotCoveragePercent:F0}%" : "—"),
                ("検査エリア数",
                    _summary.SpotMode == SpotCheckMode.Wide && _summary.SpotBandCount > 1
                        ? $"{_summary.SpotBandCount} エリア" : "—"),
                ("実際の書き込み量",
                    spotMeasured
                        ? DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)
                        : "—"),
                ("テスト点数",       $"{_summary.SpotTotal} か所"),
                ("検査範囲",
                    _summary.SpotWindowGiB > 0
                        ? $"{_summary.SpotWindowGiB:F1} GiB"
                        : "—"),
                ("正常",            $"{_summary.SpotPass} か所"),
                ("選定点内未実施",   $"{_summary.SpotNoSpace} か所"),
                (_summary.SpotRecheckSuggested ? "読み戻し失敗（要再確認）" : "異常", $"{_summary.SpotFail} か所")
            });

        // The three-stage explanation is written only for a measured Wide run, because it
        // describes why the bytes written are far fewer than the window size.
        if (spotMeasured && _summary.SpotMode == SpotCheckMode.Wide)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine("※ ワイドスポットは「エリア準備 → 1000点の書き込み → 読み戻し照合」の3段階です。");
            sb.AppendLine("エリア準備中は進捗がゆっくり見えますが、検査は完了しています。");
            sb.AppendLine($"検査範囲 {_summary.SpotWindowGiB:F1} GiB に対し、実際の書き込みは " +
                          $"{DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)} です（スパースサンプリングのため少なく見えます）。</p>");
        }

        // ⑤ フルスキャン（実施済みのみ）
        if (_summary.FullScanTestedGB > 0)
        {
            // An unmeasured note is never needed here, since the section is written only when
            // something was tested.
            AppendCheckSection(sb,
                title: "⑤ フルスキャン",
                fraud: _summary.FullScanFraud,
                measured: true,
                okText: "✔ スキャンした全領域が正常です",
                reason: _summary.FullScanReason,
                unmeasuredNote: "",
                rows: new[]
                {
                    ("検証済み容量", $"{_summary.FullScanTestedGB} GB"),
                    ("異常領域", $"{_summary.FullScanFailGB} GB")
                });
        }

        // フルスキャン未実施で推奨しているとき
        if (_summary.RecommendFullScan && !_summary.FullScanPerformed)
        {
            string headline = FullScanRecommendSectionTitle(_summary);

            sb.AppendLine($"<h2>{headline}</h2><div class='card'>");
            // Line endings are made uniform before the line breaks are converted. CRLF becomes LF
            // and stray CR characters are dropped, so each line break yields exactly one <br>.
            sb.AppendLine($"<div class='note'><b>わかりやすい説明</b><br>{_summary.FullScanRecommendReason.Replace("\r\n", "\n").Replace("\r", "").Replace("\n", "<br>")}</div>");
            sb.AppendLine("</div>");
        }

        sb.AppendLine("<p style='color:#2A4A5A;margin-top:32px;font-size:12px;'>Generated by CALRIVAN Drive Validator</p>");
        sb.AppendLine("</body></html>");

        return sb.ToString();
    }

    /// <summary>
    /// Writes one report card: the rows first, then exactly one status block. The precedence is not
    /// measured, then fault, then recheck, then OK. The reason text is used only in the fault and
    /// recheck states and is split on LF only.
    /// </summary>
    private static void AppendCheckSection(StringBuilder sb,
        string title, bool fraud, bool measured, string okText, string reason,
        string unmeasuredNote,
        (string, string)[] rows,
        bool recheckSuggested = false)
    {
        sb.AppendLine($"<h2>{title}</h2><div class='card'>");

        foreach (var (label, value) in rows)
        {
            sb.AppendLine($"<div class='row'><span class='label'>{label}</span><span class='val'>{value}</span></div>");
        }

        if (!measured)
        {
            sb.AppendLine($"<p class='neutral'>{unmeasuredNote}</p>");
        }
        else if (fraud)
        {
            sb.AppendLine($"<div class='reason'><b>なぜ分かるか</b><br>{reason.Replace("\n", "<br>")}</div>");
        }
        else if (recheckSuggested)
        {
            sb.AppendLine($"<p class='ok'>{okText}</p>");
            sb.AppendLine($"<div class='note'><b>わかりやすい説明</b><br>{reason.Replace("\n", "<br>")}</div>");
        }
        else
        {
            sb.AppendLine($"<p class='ok'>{okText}</p>");
        }

        sb.AppendLine("</div>");
    }

    private void BtnRetry_Click(object sender, RoutedEventArgs e)
    {
        // The new main window is shown before this one closes. Under WPF's default
        // OnLastWindowClose shutdown mode, closing first could end the application.
        new MainWindow().Show();
        Close();
    }
}
