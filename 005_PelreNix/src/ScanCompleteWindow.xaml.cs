/*
 * Shows the result of one finished PC scan. The constructor stores the scan data, profile,
 * rule-pack evaluation and assessment context, and ApplyResult then fills the window once from
 * those fields. ApplyResult writes the header and badges first and stops there when no SystemInfo
 * was given. Otherwise it asks AssessmentScanUiHelper for one per-category status and derives the
 * verdict banner, the category rows, the warning text and the drive panel from it. Click handlers
 * read the same stored fields to launch validator tools, open upgrade guides, hand everything to
 * the dashboard or export, with one flag blocking overlapping exports.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelreNix.Assessment;

namespace PelreNix;

public partial class ScanCompleteWindow : Window
{
    /// <summary>
    /// Each of the four scan inputs may be null; the methods below check _info explicitly and
    /// handle the others with null checks, null-conditional access or by passing them on.
    /// </summary>
    private SystemInfo?            _info;
    private DiagnosticProfile?     _profile;
    private RulePackEvaluation?    _eval;
    private Assessment.ScanAssessmentContext? _assessmentContext;
    /// <summary>
    /// Shared by BtnReport_Click and BtnFleaMarket_Click, so only one export of either kind runs at
    /// a time; it is cleared only by the onFailed callback or the catch blocks in those handlers.
    /// </summary>
    private bool                   _isExporting;

    public ScanCompleteWindow(
        SystemInfo? info = null,
        TimeSpan?   elapsed = null,
        DiagnosticProfile? profile = null,
        RulePackEvaluation? eval = null,
        Assessment.ScanAssessmentContext? assessmentContext = null)
    {
        // Must run before ApplyResult, because the named elements it writes to are created here.
        InitializeComponent();

        _info              = info;
        _profile           = profile;
        _eval              = eval;
        _assessmentContext = assessmentContext;

        // Called last, after all four fields are set, because ApplyResult and the methods it calls
        // read the fields; only elapsed is passed through.
        ApplyResult(elapsed);
    }

    /// <summary>
    /// Exposes the context this window was built with; it is assigned only in the constructor.
    /// </summary>
    internal Assessment.ScanAssessmentContext? AssessmentContext => _assessmentContext;

    private void ApplyResult(TimeSpan? elapsed)
    {
        string timeText;
        if (elapsed.HasValue)
        {
            var t = elapsed.Value;
            // Minutes and seconds are truncated, not rounded: 95.8 s has TotalMinutes 1.59 and
            // Seconds 35, giving 1 minute 35 seconds, while 42.7 s stays under a minute and shows
            // 42 seconds.
            timeText = t.TotalMinutes >= 1
                ? $"約 {(int)t.TotalMinutes} 分 {t.Seconds} 秒"
                : $"約 {(int)t.TotalSeconds} 秒";
        }
        else
        {
            timeText = "計測なし";
        }

        // The date is read when the window is built, not taken from the scan data.
        TxtScanDate.Text = DateTime.Now.ToString("yyyy年M月d日 HH:mm")
                         + "　／　所要時間 " + timeText;

        if (_profile != null)
        {
            TxtModeBadge.Text = _profile.ModeIcon + " " + _profile.ModeName;
            // The PC-type badge stays collapsed, as declared in XAML, when nothing was detected or
            // no profile was given.
            if (_profile.DetectedPcType != PcType.None)
            {
                PcTypeBadge.Visibility = Visibility.Visible;
                TxtPcType.Text         = _profile.PcTypeDisplay;
            }
        }

        // Runs before the _info check, so the rule badge can appear even when the rest of the
        // result is skipped.
        ApplyRuleBadge();

        // Without SystemInfo the verdict banner, category rows, warning panels and export-button
        // state are never set and keep their XAML defaults.
        if (_info == null) return;

        // The banner, the six category rows, the warning messages and the storage panel are all
        // derived from this one status object.
        var cs = Assessment.AssessmentScanUiHelper.ComputeCategoryStatus(
            _assessmentContext, _info, _eval, _profile);

        // Runs before the category rows: SetCategoryStatus later rewrites Text and Foreground of
        // TxtHwStatus, so of the helper's output only TxtHwStatusCounts and other TxtHwStatus
        // properties remain.
        ApplyHardwareAssessmentUi();

        // Each branch sets the icon fill, label colour and both border brushes, because the XAML
        // gives ResultBorder, the icon and the label no colours of their own.
        if (Assessment.AssessmentScanUiHelper.ShouldUseWarnBanner(cs))
        {
            TxtResultIcon.Fill        = Brush("#EF9F27");
            TxtResultLabel.Text       = "確認項目あり";
            TxtResultLabel.Foreground = Brush("#EF9F27");
            TxtResultSub.Text         = "確認をおすすめする項目があります";
            ResultBorder.Background   = Brush("#1A0F0A");
            ResultBorder.BorderBrush  = Brush("#854F0B");
        }
        else
        {
            TxtResultIcon.Fill        = Brush("#5DCAA5");
            TxtResultLabel.Text       = "重大警告なし";
            TxtResultLabel.Foreground = Brush("#5DCAA5");
            TxtResultSub.Text         = "今回取得できた情報では、重大な警告は検出されませんでした";
            ResultBorder.Background   = Brush("#0A1E16");
            ResultBorder.BorderBrush  = Brush("#0F6E56");
        }

        SetCategoryStatus(TxtHwStatus, cs.HardwareWarn,
            DiagnosticScanDisplayText.ScanCompleteCategory.Hardware);
        SetCategoryStatus(TxtWinStatus, cs.WindowsWarn,
            DiagnosticScanDisplayText.ScanCompleteCategory.Windows);
        SetCategoryStatus(TxtLicStatus, cs.LicenseWarn,
            DiagnosticScanDisplayText.ScanCompleteCategory.License);
        SetCategoryStatus(TxtSecStatus, cs.SecurityWarn,
            DiagnosticScanDisplayText.ScanCompleteCategory.Security);
        SetCategoryStatus(TxtNetStatus, cs.NetworkWarn,
            DiagnosticScanDisplayText.ScanCompleteCategory.Network);
        SetPerformanceStatus(cs.PerformanceWarn);

        // Same test as the banner above, so warning lines appear only together with the warning
        // verdict; the messages are joined one per line.
        if (Assessment.AssessmentScanUiHelper.ShouldUseWarnBanner(cs))
        {
            WarnBorder.Visibility       = Visibility.Visible;
            TxtWarnMessage.Text         = string.Join("\n",
                Assessment.AssessmentScanUiHelper.BuildWarnMessages(
                    _assessmentContext, cs, _eval, _info));
        }

        // The storage flag is passed in because the drive panel uses it only to decide whether its
        // rule-based fallbacks apply.
        ApplyDriveValidatorPanel(cs.StorageWarn);
        ApplyMemValidatorPanel();
        ApplyLicenseRepairPanel();
        UpdateReportButtonState();
    }

    // ───────────────────────────────────────────────
    // レポートボタン状態更新
    // ───────────────────────────────────────────────

    private void UpdateReportButtonState()
    {
        // Both export buttons follow this single check.
        bool canExport      = ReportExportHelper.CanExportLive(_assessmentContext);
        BtnReport.IsEnabled    = canExport;
        BtnFleaMarket.IsEnabled = canExport;
    }

    // ───────────────────────────────────────────────
    // ルールバッジ
    // ───────────────────────────────────────────────

    private void ApplyRuleBadge()
    {
        // When visible is false the badge is hidden and no colouring or text is applied.
        var (warn, info, ok, visible) =
            Assessment.AssessmentScanUiHelper.GetScanBadgeCounts(_assessmentContext, _eval, _info);
        if (!visible)
        {
            RuleBadge.Visibility = Visibility.Collapsed;
            return;
        }

        RuleBadge.Visibility = Visibility.Visible;
        bool usesV2 = Assessment.AssessmentScanUiHelper.UsesV2ScanUi(_assessmentContext);
        TxtRuleCount.Text = Assessment.AssessmentScanUiHelper.FormatScanBadgeText(
            warn, info, ok, usesV2);

        // Colour priority: any warning wins; under the V2 UI a nonzero info or ok count gives the
        // neutral style, and both of those branches set identical brushes; everything else gets
        // the last style. For example, warn 0, info 2, ok 5 with usesV2 false falls through to the
        // final branch.
        if (warn > 0)
        {
            RuleBadge.Background  = Brush("#1A0F0A");
            RuleBadge.BorderBrush = Brush("#854F0B");
            TxtRuleCount.Foreground = Brush("#EF9F27");
        }
        else if (usesV2 && info > 0)
        {
            RuleBadge.Background  = Brush("#0A1520");
            RuleBadge.BorderBrush = Brush("#2A4A6A");
            TxtRuleCount.Foreground = Brush("#7A9AAC");
        }
        else if (usesV2 && ok > 0)
        {
            RuleBadge.Background  = Brush("#0A1520");
            RuleBadge.BorderBrush = Brush("#2A4A6A");
            TxtRuleCount.Foreground = Brush("#7A9AAC");
        }
        else
        {
            RuleBadge.Background  = Brush("#0A2A1A");
            RuleBadge.BorderBrush = Brush("#0F6E56");
            TxtRuleCount.Foreground = Brush("#5DCAA5");
        }
    }

    // ───────────────────────────────────────────────
    // HGライセンス修復パネル
    // ───────────────────────────────────────────────

    private void ApplyLicenseRepairPanel()
    {
        if (_info == null) return;

        // The panel stays collapsed unless the launcher asks for an entry; the note panel is then
        // shown together with it.
        if (!HGLicenseRepairLauncher.ShouldShowLaunchEntry(_info))
            return;

        LicenseRepairPanel.Visibility    = Visibility.Visible;
        LicenseRepairWarnPanel.Visibility = Visibility.Visible;
        TxtLicenseRepairWarn.Text        = HGLicenseRepairLauncher.GetLaunchNote(_info);

        // When repair is unavailable the button stays visible but disabled and dimmed, its badge
        // is hidden and a tooltip gives the reason; the click handler repeats this check.
        bool repairAvailable = HGLicenseRepairLauncher.IsRepairAvailable(_info);
        BtnLicenseRepair.IsEnabled       = repairAvailable;
        LicenseRepairBadge.Visibility    = repairAvailable ? Visibility.Visible : Visibility.Collapsed;

        if (!repairAvailable)
        {
            BtnLicenseRepair.Opacity = 0.55;
            BtnLicenseRepair.ToolTip = "BIOSに正規キーが見つからないため、修復ツールでは復元できません。";
        }
    }

    // ───────────────────────────────────────────────
    // DriveValidator パネル
    // ───────────────────────────────────────────────

    private void ApplyDriveValidatorPanel(bool ssdWarn)
    {
        if (_info == null) return;

        // This is the primary source; the two fallbacks below add lines only while this list is
        // still empty and the storage status warns.
        var warnings = DiagnosticStatusHelper.GetDriveValidatorWarnings(_info);

        // フォールバック: DiagnosticStatusHelper が 0 件かつストレージ警告ありなら
        // RulePack の Storage カテゴリルールから補完
        if (warnings.Count == 0 && ssdWarn
            && Assessment.AssessmentScanUiHelper.ShouldShowDriveValidatorRuleFallback(
                _assessmentContext)
            && _eval != null)
        {
            // Uses the message of each rule's first "flag" action; a rule without one, or whose
            // normalised message is null or empty, adds nothing.
            foreach (var rr in _eval.ByCategory("Storage"))
            {
                var msg = Assessment.RulePackDisplayMessageNormalizer.Normalize(
                    rr.Actions.FirstOrDefault(a => a.Type == "flag")?.Message);
                if (!string.IsNullOrEmpty(msg))
                    warnings.Add(msg);
            }
        }

        // さらにフォールバック: 警告種別が未特定でも汎用メッセージで補完
        if (warnings.Count == 0 && ssdWarn
            && Assessment.AssessmentScanUiHelper.ShouldShowDriveValidatorRuleFallback(
                _assessmentContext))
        {
            // Does not need _eval: with ssdWarn true and _eval null, the block above is skipped
            // and this single generic line is used.
            warnings.Add("ストレージ関連のルールで確認推奨の項目があります");
        }

        // Nothing here collapses the badge or panel; they start collapsed in XAML and can only be
        // shown.
        if (warnings.Count > 0)
        {
            DriveValidatorBadge.Visibility   = Visibility.Visible;
            DriveValidatorWarnPanel.Visibility = Visibility.Visible;
            TxtDriveValidatorWarn.Text       = string.Join("\n", warnings);
        }
    }

    private void ApplyMemValidatorPanel()
    {
        if (_info == null) return;

        // Copies the launcher's warnings into a new list, and the panel text puts a fixed header
        // sentence before them; unlike the drive panel there is no fallback.
        var warnings = new System.Collections.Generic.List<string>(
            HGMemoryValidatorLauncher.GetLaunchWarnings(_info));

        if (warnings.Count > 0)
        {
            MemValidatorBadge.Visibility    = Visibility.Visible;
            MemValidatorWarnPanel.Visibility = Visibility.Visible;
            TxtMemValidatorWarn.Text =
                "メモリに確認推奨の項目があります。詳細検証をお勧めします。\n"
                + string.Join("\n", warnings);
        }
    }

    private void ApplyHardwareAssessmentUi()
    {
        // Passes null for the badge targets, which this window does not declare; only the count
        // and status text blocks are handed over.
        HardwareAssessmentWindowHelper.ApplyCompactHardwareUi(
            badge: null,
            badgeLabel: null,
            countsLine: TxtHwStatusCounts,
            categoryLine: TxtHwStatus,
            context: _assessmentContext,
            info: _info,
            eval: _eval,
            profile: _profile);
    }

    private void SetCategoryStatus(TextBlock txt, bool warn,
                                   DiagnosticScanDisplayText.ScanCompleteCategory category)
    {
        // A warning shows the same text for every category; only the OK case uses a per-category
        // label.
        txt.Text       = warn
            ? "● 確認項目あり"
            : "● " + DiagnosticScanDisplayText.GetScanCompleteCategoryOkLabel(category);
        txt.Foreground = warn ? Brush("#EF9F27") : Brush("#5DCAA5");
    }

    private void SetPerformanceStatus(bool warn)
    {
        if (warn)
        {
            TxtPerfStatus.Text       = "● 確認項目あり";
            TxtPerfStatus.Foreground = Brush("#EF9F27");
            return;
        }

        // Checked only when there is no warning. noData is true if the benchmark level was Skip or
        // the disk-write result equals either of two marker strings. A null profile or info makes
        // that part false, and both outcomes keep the OK colour.
        bool noData = _profile?.BenchLevel == BenchmarkLevel.Skip
                   || _info?.BenchDiskWriteReal == "未計測"
                   || _info?.BenchDiskWriteReal == "計測不可";

        TxtPerfStatus.Text       = noData ? "● 一部未測定あり" : "● 測定済み";
        TxtPerfStatus.Foreground = Brush("#5DCAA5");
    }

    // ───────────────────────────────────────────────
    // ボタンイベント
    // ───────────────────────────────────────────────

    private void BtnDriveValidator_Click(object sender, RoutedEventArgs e)
    {
        // Falls back to a fresh SystemInfo so the tool can still be launched when the window got
        // no scan data; the drive argument is fixed to "C".
        LaunchFeedback.ShowLaunching(
            BtnDriveValidator,
            () => HGDriveValidatorLauncher.Launch(_info ?? new SystemInfo(), "C"));
    }

    private void BtnMemValidator_Click(object sender, RoutedEventArgs e)
    {
        LaunchFeedback.ShowLaunching(
            BtnMemValidator,
            () => HGMemoryValidatorLauncher.Launch(_info ?? new SystemInfo()));
    }

    private void BtnCpuValidator_Click(object sender, RoutedEventArgs e)
    {
        LaunchFeedback.ShowLaunching(
            BtnCpuValidator,
            () => HGCpuValidatorLauncher.Launch(_info ?? new SystemInfo()));
    }

    private void BtnLicenseRepair_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null) return;

        // Repeats the check that disabled the button in ApplyLicenseRepairPanel, so the click does
        // nothing when repair is unavailable.
        if (!HGLicenseRepairLauncher.IsRepairAvailable(_info))
        {
            // BIOSに正規キーが見つからない場合は修復ツールでは復元できない
            return;
        }

        LaunchFeedback.ShowLaunching(
            BtnLicenseRepair,
            () => HGLicenseRepairLauncher.Launch(_info));
    }

    private void BtnMemGuide_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null) return;
        try
        {
            // Any exception is reported as a browser failure. The memory guide gets PcType.None
            // even when a type was detected, while the SSD guide below passes the detected one.
            UpgradeGuideHelper.OpenMemoryGuide(_info, null, PcType.None);
        }
        catch
        {
            MessageBox.Show("ブラウザを開けませんでした。", "CALRIVAN PC Inspector");
        }
    }

    private void BtnSsdGuide_Click(object sender, RoutedEventArgs e)
    {
        if (_info == null) return;
        try
        {
            var pcType = _profile?.DetectedPcType ?? PcType.None;
            UpgradeGuideHelper.OpenSsdGuide(_info, pcType, null);
        }
        catch
        {
            MessageBox.Show("ブラウザを開けませんでした。", "CALRIVAN PC Inspector");
        }
    }

    private void BtnDashboard_Click(object sender, RoutedEventArgs e)
    {
        // Hands the same four objects to the dashboard, then closes this window.
        new DashboardWindow(_info, _profile, _eval, _assessmentContext).Show();
        Close();
    }

    private void BtnReport_Click(object sender, RoutedEventArgs e)
    {
        // Returns early while any export is in progress, including one started by the flea-market
        // button.
        if (_isExporting) return;
        try
        {
            _isExporting = true;
            // The flag is cleared only through onFailed or an exception thrown synchronously here.
            ReportExportHelper.ExportLive(
                _info, _assessmentContext, owner: this, onFailed: () => _isExporting = false);
        }
        catch (Exception)
        {
            MessageBox.Show("予期しないエラーが発生しました。", "CALRIVAN PC Inspector");
            _isExporting = false;
        }
    }

    private void BtnFleaMarket_Click(object sender, RoutedEventArgs e)
    {
        if (_isExporting) return;
        try
        {
            _isExporting = true;
            // Unlike the report export, this one also receives the evaluation and the profile.
            FleaMarketExportHelper.ExportLive(
                _info, _assessmentContext, _eval, _profile, owner: this,
                onExportFinished: () => _isExporting = false);
        }
        catch (Exception)
        {
            MessageBox.Show("予期しないエラーが発生しました。", "CALRIVAN PC Inspector");
            _isExporting = false;
        }
    }

    // ───────────────────────────────────────────────
    // ユーティリティ
    // ───────────────────────────────────────────────

    private static System.Windows.Media.SolidColorBrush Brush(string hex) =>
        new(((System.Windows.Media.Color)System.Windows.Media.ColorConverter
            .ConvertFromString(hex)));
}
