/*
 * Fills the dashboard from one system snapshot, either passed in or collected on the spot,
 * together with an optional diagnostic profile, a rule evaluation and an assessment context.
 * ApplyInfo copies snapshot fields into the cards, then works out the warning badges from snapshot
 * flags, rule flags and helper presenters. It then draws the rule findings, the hardware summary
 * and the overall verdict. The four state fields are set before any drawing and are passed
 * unchanged to each detail window, which replaces this one. The report and resale-sheet exports
 * share one busy flag, so only one export runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using PelreNix.Assessment;

namespace PelreNix
{
    public partial class DashboardWindow : Window
    {
        /// <summary>
        /// Stays null until a snapshot is supplied or collected successfully; each method that
        /// reads it checks for null first.
        /// </summary>
        private SystemInfo? _info;
        private DiagnosticProfile? _profile;
        /// <summary>
        /// May be null; every rule-based check tests it before reading Results or Flags.
        /// </summary>
        private RulePackEvaluation? _eval;
        private ScanAssessmentContext? _assessmentContext;

        /// <summary>
        /// All arguments are optional; with no snapshot the window collects one itself.
        /// </summary>
        public DashboardWindow(SystemInfo? info = null, DiagnosticProfile? profile = null,
            RulePackEvaluation? eval = null, ScanAssessmentContext? assessmentContext = null)
        {
            InitializeComponent();
            _profile = profile;
            _eval = eval;
            _assessmentContext = assessmentContext;

            if (info != null)
            {
                _info = info;
                ApplyInfo();
                // The timestamp is the moment this window is built, in a Japanese date format
                // after a full-width space.
                TxtLastScan.Text = "　" + DateTime.Now.ToString("yyyy年M月d日 HH:mm");
                // A first snapshot is saved only when a snapshot was passed in and the V2 schema
                // flag is off; a snapshot collected by LoadAllInfo is not saved here.
                if (!SnapshotSchemaFeatureFlags.IsSnapshotSchemaV2Enabled)
                {
                    try
                    {
                        var engine = new SnapshotEngine(null);
                        // Any exception is discarded, so a failed save still leaves the dashboard
                        // usable.
                        engine.SaveFirstIfNotExists(info, _eval, _profile);
                    }
                    catch { }
                }
            }
            else
            {
                LoadAllInfo();
            }

            UpdateReportButtonAvailability();
        }

        /// <summary>
        /// Both export buttons always share one state: off with no snapshot, otherwise whatever
        /// CanExportLive returns for the current context.
        /// </summary>
        private void UpdateReportButtonAvailability()
        {
            if (_info == null)
            {
                BtnReport.IsEnabled = false;
                BtnFleaMarket.IsEnabled = false;
                return;
            }

            bool canExport = ReportExportHelper.CanExportLive(_assessmentContext);
            BtnReport.IsEnabled = canExport;
            BtnFleaMarket.IsEnabled = canExport;
        }

        internal ScanAssessmentContext? AssessmentContext => _assessmentContext;

        /// <summary>
        /// Used when the constructor receives no snapshot; runs a Standard-level collection
        /// synchronously.
        /// </summary>
        private void LoadAllInfo()
        {
            try
            {
                var absoluteEngine = new SystemInfoEngine();
                _info = absoluteEngine.Collect(BenchmarkLevel.Standard, null);
                // Runs before ApplyInfo, so the boost figure shown in the CPU card can use the
                // enriched data.
                _info.EnrichOfflineCpuBoost();
                ApplyInfo();
                TxtLastScan.Text = "　" + DateTime.Now.ToString("yyyy年M月d日 HH:mm");
            }
            catch (Exception ex)
            {
                // If Collect throws, _info stays null and the export buttons end up disabled. If a
                // later step throws, _info is already set. In both cases the last-scan text stays
                // empty.
                MessageBox.Show("情報取得中にエラーが発生しました\n" + ex.Message,
                    "CALRIVAN PC Inspector");
            }
        }

        private void ApplyInfo()
        {
            if (_info == null) return;

            TxtCpuName.Text = _info.CpuName;
            TxtCpuCores.Text = _info.CpuCores + " コア / " + _info.CpuThreads + " スレッド";
            TxtCpuClock.Text = _info.CpuClock;
            TxtCpuBoost.Text = CpuClockDisplayHelper.FormatOfficialBoostValue(_info);
            ApplyCpuOfficialSpecPanel();
            TxtRamTotal.Text = _info.RamTotal;
            TxtRamUsed.Text = _info.RamUsed;
            TxtRamFree.Text = _info.RamFree;

                        TxtDiskModel.Text = _info.DiskModel;
            TxtDiskTotal.Text = _info.DiskTotal;
            TxtDiskFree.Text = _info.DiskFree;
            TxtDiskUsed.Text = _info.DiskUsed;

            TxtOsName.Text = _info.OsName;
            TxtBuild.Text = _info.OsBuild;
            TxtUptime.Text = _info.Uptime;
            TxtLastBoot.Text = _info.LastBoot;
            TxtPcMaker.Text = PcIdentityHelper.DisplayPcMaker(_info);
            TxtPcModel.Text = PcIdentityHelper.DisplayPcModel(_info);
            TxtLicenseStatus.Text = _info.LicenseStatus;
            TxtLicenseType.Text = _info.LicenseType;
            TxtBiosVer.Text = _info.BiosVersion;

            // The licence card warns on the presenter's verdict, which can draw on both the
            // snapshot and the rule evaluation.
            bool licWarn = LicenseAssessmentPresenter.ShouldShowCardWarn(_info, _eval);
            bool netWarn = _info.NetworkWarn;
            bool startupWarn = _info.StartupWarn;
            bool certWarn = _info.CertWarn;

            if (licWarn)
            {
                // Amber is the warning palette and green the OK palette; SetHeaderBadge and the
                // overall badge use the same colour pairs.
                LicBadge.Background = Brush("#2A1A0A"); LicBadge.BorderBrush = Brush("#854F0B");
                TxtLicBadge.Text = "確認推奨"; TxtLicBadge.Foreground = Brush("#EF9F27");
                TxtLicenseType.Foreground = Brush("#EF9F27");
            }
            else
            {
                LicBadge.Background = Brush("#0A2A1A"); LicBadge.BorderBrush = Brush("#0F6E56");
                TxtLicBadge.Text = "認証済み"; TxtLicBadge.Foreground = Brush("#5DCAA5");
                TxtLicenseType.Foreground = Brush("#5DCAA5");
            }

            TxtDefender.Text = _info.DefenderStatus;
            TxtSecureBoot.Text = _info.SecureBoot;
            TxtTpm.Text = _info.TpmVersion;

            TxtNetConnections.Text = _info.ActiveConnections.ToString() + " 件";
            // The proxy address appears only when ProxyEnabled is exactly "有効"; any other value,
            // including empty, shows "なし".
            TxtNetProxy.Text = _info.ProxyEnabled == "有効" ? _info.ProxyAddress : "なし";
            TxtNetHosts.Text = _info.HostsStatus;
            TxtNetDns.Text = _info.DnsServer;

            // && binds tighter than ||, so this reads (eval present and some Network result has a
            // flag action) or the snapshot's own NetworkWarn. Example: eval null, NetworkWarn true
            // gives true.
            bool showNetWarn = _eval != null && _eval.Results.Any(r =>
                r.Category == "Network" && r.Actions.Any(a => a.Type == "flag")) || netWarn;

            if (NetWarnBadge != null)
            {
                // Collapsing on false clears any earlier warning. The message is only filled when
                // the badge is shown, so it may repeat text from a previous call.
                NetWarnBadge.Visibility = showNetWarn ? Visibility.Visible : Visibility.Collapsed;
                if (showNetWarn && TxtNetWarnMsg != null)
                    TxtNetWarnMsg.Text = _info.NetworkWarnReason;
            }

            // Also true when DefenderStatus is anything other than the exact text "有効", for
            // example an empty string. The first term needs eval to be present.
            bool showSecWarn = _eval != null && DiagnosticStatusHelper.HasFlag(_eval, "Security", "Startup")
                               || startupWarn || certWarn || _info.DefenderStatus != "有効";
            // Supplies the Windows and Storage warnings, which are decided by the helper rather
            // than here.
            var categoryStatus = AssessmentScanUiHelper.ComputeCategoryStatus(
                _assessmentContext, _info, _eval, _profile);
            SetHeaderBadge(SecHeaderBadge, TxtSecHeaderBadge, showSecWarn, "基本保護を確認済み");
            SetHeaderBadge(NetHeaderBadge, TxtNetHeaderBadge, showNetWarn, "基本設定を確認済み");
            SetHeaderBadge(WinHeaderBadge, TxtWinHeaderBadge, categoryStatus.WindowsWarn, "基本状態を確認済み");
            SetHeaderBadge(SsdHeaderBadge, TxtSsdHeaderBadge, categoryStatus.StorageWarn, "SMART重大警告なし");

            // Unlike the network badge, these two are only ever shown here; their collapsed
            // default comes from the WarnBadge style in the XAML.
            if (startupWarn && StartupWarnBadge != null)
            {
                StartupWarnBadge.Visibility = Visibility.Visible;
                if (TxtStartupWarnMsg != null) TxtStartupWarnMsg.Text = _info.StartupWarnReason;
            }
            if (certWarn && CertWarnBadge != null)
            {
                CertWarnBadge.Visibility = Visibility.Visible;
                if (TxtCertWarnMsg != null) TxtCertWarnMsg.Text = _info.CertWarnReason;
            }

            // These three read the same state fields, so they must run after the fields above are
            // final.
            ApplyRuleResults();
            ApplyHardwareAssessmentUi();
            ApplyOverallStatusBadge();

            // This badge sits inside RuleResultsPanel, so it can only be seen once the rule
            // section has made that panel visible.
            if (_profile != null && _profile.DetectedPcType != PcType.None)
            {
                PcTypeBadgeDash.Visibility = Visibility.Visible;
                TxtPcTypeDash.Text = _profile.PcTypeDisplay;
            }

            TxtDiagnosticMode.Text = DiagnosticScanDisplayText.FormatDashboardModeLine(_profile);
        }

        private void ApplyOverallStatusBadge()
        {
            if (_info == null) return;
            // The presenter returns both the verdict text and whether to show it in the warning
            // palette.
            var (decisionText, warn) = DiagnosticOverallStatusPresenter.Resolve(
                _assessmentContext, _info, _eval, _profile);
            TxtOverallStatus.Text = decisionText;
            if (warn)
            {
                OverallStatusBadge.Background = Brush("#2A1A0A");
                OverallStatusBadge.BorderBrush = Brush("#854F0B");
                TxtOverallStatus.Foreground = Brush("#EF9F27");
            }
            else
            {
                OverallStatusBadge.Background = Brush("#0A2A1A");
                OverallStatusBadge.BorderBrush = Brush("#0F6E56");
                TxtOverallStatus.Foreground = Brush("#5DCAA5");
            }
        }

        private void ApplyHardwareAssessmentUi()
        {
            HardwareAssessmentWindowHelper.ApplyCompactHardwareUi(
                HwHeaderBadge, TxtHwHeaderBadge, TxtHwStatusCounts, null,
                _assessmentContext, _info, _eval, _profile);
        }

        /// <summary>
        /// The warning text is fixed for every card; only the OK label differs per card. A missing
        /// element skips the update.
        /// </summary>
        private static void SetHeaderBadge(Border badge, TextBlock label, bool warn, string okLabel)
        {
            if (badge == null || label == null) return;
            if (warn)
            {
                badge.Background = Brush("#2A1A0A"); badge.BorderBrush = Brush("#854F0B");
                label.Text = "確認推奨"; label.Foreground = Brush("#EF9F27");
            }
            else
            {
                badge.Background = Brush("#0A2A1A"); badge.BorderBrush = Brush("#0F6E56");
                label.Text = okLabel; label.Foreground = Brush("#5DCAA5");
            }
        }

        /// <summary>
        /// Takes the V2 path only when the V2 UI flag is on and a live result exists; the early
        /// return keeps the legacy cards from being drawn as well.
        /// </summary>
        private void ApplyRuleResults()
        {
            if (HardwareAssessmentUiPresenter.IsV2UiEnabled
                && HardwareAssessmentUiPresenter.TryGetLiveResult(_assessmentContext, out var v2)
                && v2 != null)
            {
                AssessmentScanUiHelper.ApplyDashboardAssessmentSection(
                    TxtRuleSectionTitle, RuleResultsPanel, RuleCountBadge,
                    TxtRuleCountBadge, RuleItemsPanel, v2, _eval, _info);
                return;
            }

            ApplyLegacyRuleResults();
        }

        private void ApplyLegacyRuleResults()
        {
            // With no evaluation or no results, the section keeps the Collapsed visibility it has
            // in the XAML.
            if (_eval == null || _eval.Results.Count == 0) return;

            TxtRuleSectionTitle.Text = "ルール評価";
            TxtRuleSectionTitle.Visibility = Visibility.Visible;
            RuleResultsPanel.Visibility = Visibility.Visible;

            int flagCount = _eval.FlagCount;
            // With flags present, the badge keeps the amber colours set in the XAML; only the zero
            // case switches it to green.
            if (flagCount > 0)
            {
                TxtRuleCountBadge.Text = $"確認推奨 {flagCount} 件";
            }
            else
            {
                TxtRuleCountBadge.Text = "重大な警告：0件";
                RuleCountBadge.Background = Brush("#0A2A1A");
                RuleCountBadge.BorderBrush = Brush("#0F6E56");
                TxtRuleCountBadge.Foreground = Brush("#5DCAA5");
            }

            // Clearing first keeps a repeated call from stacking duplicate cards.
            RuleItemsPanel.Children.Clear();

            // Cards are deduplicated by message text, not by result.
            var added = new HashSet<string>();
            // Flagged results come first. A flagged result that also has an info action appears
            // again in the second sequence, but it yields the same flag message and is skipped at
            // the Add check below.
            var all = _eval.Flags
                .Concat(_eval.Results.Where(r => r.Actions.Any(a => a.Type == "info")));

            foreach (var r in all)
            {
                bool isFlag = r.Actions.Any(a => a.Type == "flag");
                string icon = isFlag ? "⚠" : "ℹ";
                string iconCol = isFlag ? "#EF9F27" : "#00E5FF";
                string border = isFlag ? "#854F0B" : "#1C2A3A";
                string bg = isFlag ? "#1A0F0A" : "#0D1117";

                // A flag message takes priority over an info message; a result with neither gives
                // an empty string.
                string msg = r.Actions.FirstOrDefault(a => a.Type == "flag")?.Message
                    ?? r.Actions.FirstOrDefault(a => a.Type == "info")?.Message
                    ?? "";

                // Skips results with no message and any message already shown by an earlier card.
                if (string.IsNullOrEmpty(msg) || !added.Add(msg)) continue;
                var note = r.Actions.FirstOrDefault(a => a.Type == "note")?.Message ?? "";

                var card = new Border
                {
                    Background = Brush(bg),
                    BorderBrush = Brush(border),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(12, 8, 12, 8),
                    Margin = new Thickness(0, 0, 0, 6)
                };

                var panel = new StackPanel();
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new TextBlock
                {
                    Text = icon,
                    FontSize = 13,
                    Foreground = Brush(iconCol),
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                row.Children.Add(new TextBlock
                {
                    Text = msg,
                    FontSize = 12,
                    FontWeight = FontWeights.Medium,
                    Foreground = Brush(isFlag ? "#EF9F27" : "#A0B8C8"),
                    TextWrapping = TextWrapping.Wrap
                });
                panel.Children.Add(row);

                // The 20-unit left margin indents the note past the icon column of the row above.
                if (!string.IsNullOrEmpty(note))
                    panel.Children.Add(new TextBlock
                    {
                        Text = note,
                        FontSize = 11,
                        Foreground = Brush("#4A6A7A"),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(20, 4, 0, 0)
                    });

                card.Child = panel;
                RuleItemsPanel.Children.Add(card);
            }
        }

        /// <summary>
        /// The advanced view gets all four state objects, and this window closes.
        /// </summary>
        private void BtnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            new AdvancedWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Modal, so the dashboard stays open and blocked until settings closes.
            new SettingsWindow().ShowDialog();
        }

        /// <summary>
        /// An unmatched TDP or launch value shows "未照合" in a dimmed colour; a matched value uses
        /// #C0D8E8, the same colour as the Value style.
        /// </summary>
        private void ApplyCpuOfficialSpecPanel()
        {
            if (_info == null) return;
            var tdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(_info);
            var launch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(_info);
            TxtCpuTdp.Text = tdp ?? "未照合";
            TxtCpuLaunch.Text = launch ?? "未照合";
            TxtCpuTdp.Foreground = tdp == null
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x6A, 0x8A, 0x9A))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC0, 0xD8, 0xE8));
            TxtCpuLaunch.Foreground = launch == null
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x6A, 0x8A, 0x9A))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC0, 0xD8, 0xE8));
        }

        private void BtnHardwareDetail_Click(object sender, RoutedEventArgs e)
        {
            // Every detail button passes all four state objects on and then closes the dashboard.
            new HardwareDetailWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnWindowsDetail_Click(object sender, RoutedEventArgs e)
        {
            new WindowsDetailWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnLicenseDetail_Click(object sender, RoutedEventArgs e)
        {
            new LicenseDetailWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnSecurityDetail_Click(object sender, RoutedEventArgs e)
        {
            new SecurityDetailWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnNetworkDetail_Click(object sender, RoutedEventArgs e)
        {
            new NetworkDetailWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnSnapshot_Click(object sender, RoutedEventArgs e)
        {
            new SnapshotWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }
        private void BtnSpecCompare_Click(object sender, RoutedEventArgs e)
        {
            new SpecCompareWindow(_info, _profile, _eval, _assessmentContext).Show();
            Close();
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while either export is running.
            if (_isExporting) return;
            try
            {
                _isExporting = true;
                // The flag is cleared only by the completion callback given here or by the catch
                // below when ExportLive throws synchronously.
                ReportExportHelper.ExportLive(
                    _info, _assessmentContext, this, null,
                    () => _isExporting = false);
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
                // Same guard pattern as the report export, but this export also receives the rule
                // evaluation and profile.
                FleaMarketExportHelper.ExportLive(
                    _info, _assessmentContext, _eval, _profile, this, null,
                    () => _isExporting = false);
            }
            catch (Exception)
            {
                MessageBox.Show("予期しないエラーが発生しました。", "CALRIVAN PC Inspector");
                _isExporting = false;
            }
        }

        /// <summary>
        /// Shared by both export handlers, so a running report export also blocks the resale-sheet
        /// export and the reverse.
        /// </summary>
        private bool _isExporting = false;

        /// <summary>
        /// Parses a "#RRGGBB" string and builds a new brush on every call.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush Brush(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
    }
}
