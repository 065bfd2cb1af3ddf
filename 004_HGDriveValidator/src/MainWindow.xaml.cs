/*
 * Lets the user pick a drive, review details and warnings about it, choose what to check, and then
 * start a validation window. At startup it may read a JSON handoff file named by a "--handoff
 * <path>" argument. It then lays that file's measured values over the drive list from
 * DriveValidator. Selecting a drive in ComboDrive fills the info panel, pre-diagnosis warnings,
 * time estimates and plan summary; the start button confirms the plan, opens ValidationWindow and
 * closes this window. _drives and ComboDrive.Items are built in the same order, so the combo's
 * SelectedIndex indexes straight into _drives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace HG_Drive_Validator
{
    /// <summary>
    /// Maps true to full opacity (1.0) and every other value, including null or a non-bool, to 0.4.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// The converter keeps no state, so one shared instance can serve every binding.
        /// </summary>
        public static readonly BoolToOpacityConverter Instance = new();
        public object Convert(object value, Type t, object p, CultureInfo c)
            => value is bool b && b ? 1.0 : 0.4;
        /// <summary>
        /// Only one-way use is supported; any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type t, object p, CultureInfo c)
            => throw new NotSupportedException();
    }

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilt by LoadDrives; its order must stay in step with ComboDrive.Items.
        /// </summary>
        private List<DriveCandidate> _drives = new();
        private DriveValidator _validator = new();
        /// <summary>
        /// Stays null when no handoff was requested, the file was missing, or reading it failed.
        /// </summary>
        private HGDVHandoff? _handoff;
        /// <summary>
        /// Separates "no handoff requested" from "requested but not loaded", so the warning dialog
        /// appears only in the second case.
        /// </summary>
        private bool _hadHandoffArg;
        private string _handoffLoadError = "";

        public MainWindow()
        {
            InitializeComponent();
            // TryLoadHandoff must run first, because LoadDrives reads _handoff and _hadHandoffArg
            // to decide on the warning and the overlay.
            TryLoadHandoff();
            LoadDrives();
        }

        private void TryLoadHandoff()
        {
            var args = Environment.GetCommandLineArgs();
            _hadHandoffArg = false;
            // The loop stops one short of the end, so a trailing "--handoff" with no path after it
            // does not count as a handoff request.
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--handoff") { _hadHandoffArg = true; break; }
            try
            {
                for (int i = 0; i < args.Length - 1; i++)
                {
                    // A path that does not exist raises no error, so _handoffLoadError stays empty
                    // and LoadDrives falls back to its generic message.
                    if (args[i] == "--handoff" && File.Exists(args[i + 1]))
                    {
                        var json = File.ReadAllText(args[i + 1], System.Text.Encoding.UTF8);
                        _handoff = JsonSerializer.Deserialize<HGDVHandoff>(json);
                        // Deserializing the JSON literal null gives null, so throwing here routes
                        // that case into the error message.
                        if (_handoff == null)
                            throw new InvalidDataException("引き渡しデータを読み取れませんでした。");
                        // The handoff file is deleted only after a successful read, and a failed
                        // delete is ignored; if parsing throws, the file is left in place.
                        try { File.Delete(args[i + 1]); } catch { }
                        // Only the first "--handoff" whose file exists is used.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure path ends with _handoff null, so LoadDrives treats this as a
                // requested-but-failed handoff.
                _handoffLoadError = ex.Message;
            }
        }

        private void LoadDrives()
        {
            // Warns, then carries on in standalone mode with locally detected drives.
            if (_hadHandoffArg && _handoff == null)
            {
                var detail = string.IsNullOrWhiteSpace(_handoffLoadError)
                    ? "JSON ファイルが見つからないか、形式が不正です。"
                    : _handoffLoadError;
                MessageBox.Show(
                    "CALRIVAN PC Inspector からの連携データを読み込めませんでした。\n" +
                    "単体モードで起動します。\n\n" + detail,
                    "CALRIVAN Drive Validator", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            _drives = _validator.GetDriveCandidates();
            if (_handoff != null)
            {
                foreach (var d in _drives)
                {
                    // The drive letter is matched case-insensitively, and only the first matching
                    // drive gets the overlay.
                    if (!d.DriveLetter.Equals(_handoff.DriveLetter, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // A handoff value replaces the detected one only if it is non-empty or
                    // positive, so a zero or blank field keeps the local value.
                    if (!string.IsNullOrEmpty(_handoff.Model))
                        d.Model = _handoff.Model;
                    if (!string.IsNullOrEmpty(_handoff.Interface))
                        d.Interface = DriveValidator.NormalizeInterface(_handoff.Interface);
                    if (_handoff.TotalBytes > 0) d.TotalBytes = _handoff.TotalBytes;
                    if (_handoff.FreeBytes > 0) d.FreeBytes = _handoff.FreeBytes;
                    if (_handoff.BenchReadMBs > 0) d.BenchReadMBs = _handoff.BenchReadMBs;
                    if (_handoff.BenchWriteMBs > 0) d.BenchWriteMBs = _handoff.BenchWriteMBs;
                    if (_handoff.SmartPowerHours > 0) d.SmartPowerHours = _handoff.SmartPowerHours;
                    if (_handoff.SmartPowerCycles > 0) d.SmartPowerCycles = _handoff.SmartPowerCycles;
                    if (_handoff.SmartWriteGB > 0) d.SmartWriteGB = _handoff.SmartWriteGB;
                    if (!string.IsNullOrWhiteSpace(_handoff.SmartStatus))
                        d.SmartStatus = _handoff.SmartStatus;

                    // Recomputed after the overlay, because Model and TotalBytes may have just
                    // changed.
                    d.DeclaredGbFromModel =
                        DriveValidator.ResolveDeclaredCapacityGb(d.Model, d.TotalBytes);
                    break;
                }
            }
            // The items are added in _drives order so that SelectedIndex lines up with the list.
            ComboDrive.Items.Clear();
            foreach (var d in _drives)
                ComboDrive.Items.Add(
                    $"{d.DriveRoot}  {d.Model}  {d.TotalDisplay}  （空き {d.FreeDisplay}）");

            // Preselects the handoff drive and returns to skip the default; if no drive matches,
            // the first drive is selected instead.
            if (_handoff != null)
                for (int i = 0; i < _drives.Count; i++)
                    if (_drives[i].DriveLetter.Equals(_handoff.DriveLetter, StringComparison.OrdinalIgnoreCase))
                    { ComboDrive.SelectedIndex = i; return; }

            // With no drives, nothing is selected and BtnStart is never enabled by the selection
            // handler.
            if (ComboDrive.Items.Count > 0) ComboDrive.SelectedIndex = 0;
        }

        private void ShowDrivePanel(bool hasHandoff)
        {
            PanelDriveInfo.Visibility = hasHandoff ? Visibility.Visible : Visibility.Collapsed;
            PanelNoHandoff.Visibility = hasHandoff ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ComboDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = ComboDrive.SelectedIndex;
            // Guards against the -1 index that comes from clearing the items or having no
            // selection.
            if (idx < 0 || idx >= _drives.Count) return;
            var d = _drives[idx];
            // Normalizes the interface in place, so the labels and the time estimators below all
            // see the same form.
            d.Interface = DriveValidator.NormalizeInterface(d.Interface);
            ShowDrivePanel(_handoff != null);

            // Detail fields are filled only in handoff mode; in standalone mode PanelNoHandoff is
            // shown instead.
            if (_handoff != null)
            {
                TxtModel.Text = string.IsNullOrEmpty(d.Model) ? "（取得できませんでした）" : d.Model;
                TxtInterface.Text = string.IsNullOrEmpty(d.Interface) ? "不明" : d.Interface;
                TxtActual.Text = d.TotalDisplay;
                TxtFree.Text = d.FreeDisplay;
                TxtBenchRead.Text = d.BenchReadMBs > 0
                    ? $"{d.BenchReadMBs:F0} MB/s（CALRIVAN PC Inspector 実測）"
                    : "未計測";
                TxtSmartHours.Text = d.SmartPowerHours > 0
                    ? $"{d.SmartPowerHours:N0} 時間"
                    : "未取得";
                TxtSmartWrite.Text = d.SmartWriteGB > 0
                    ? $"{d.SmartWriteGB:N0} GB"
                    : "未取得";
                // Must run before UpdateDriveSummary, which parses TxtPreDiag.Text.
                TxtPreDiag.Text = BuildPreDiagnosisText(d, out var preDiagBrush);
                TxtPreDiag.Foreground = preDiagBrush;
            }

            UpdateDriveSummary(d, _handoff != null);
            // May tick ChkFull, so the plan summary is built after it to reflect the new state.
            ApplyFullScanRecommendation(d);
            UpdateScanTimeLabels(d);
            UpdateSelectedPlanSummary(d);
            BtnStart.IsEnabled = true;
        }

        private void ScanOption_Changed(object sender, RoutedEventArgs e)
        {
            int idx = ComboDrive.SelectedIndex;
            if (idx < 0 || idx >= _drives.Count) return;
            // Refreshes only the plan text; the time labels depend on the drive, not on the
            // options.
            UpdateSelectedPlanSummary(_drives[idx]);
        }

        /// <summary>
        /// 選択中のドライブ・オプションに応じた「これから行う内容」の要約を表示する。
        /// </summary>
        private void UpdateSelectedPlanSummary(DriveCandidate d)
        {
            string quickDuration = DriveValidator.EstimateQuickCheckDuration(d);
            string wideDuration = DriveValidator.EstimateWideSpotDuration(d);
            string fullDuration = DriveValidator.EstimateFullScanDuration(d);

            // Any state other than the wide option is described as a quick check.
            bool wide = RbWide.IsChecked == true;
            bool full = ChkFull.IsChecked == true;

            string spotText = wide
                ? $"ワイドスポット（{wideDuration}）"
                : $"クイックチェック（{quickDuration}）";

            string planText = full
                ? $"{spotText} ＋ フルスキャン（{fullDuration}）"
                : spotText;

            // 目安所要時間のカード直下とフッター行の両方に同じ要約を出す
            TxtSelectedPlan.Text = planText;
            TxtFooterPlan.Text = planText;
        }

        private void UpdateDriveSummary(DriveCandidate d, bool hasHandoff)
        {
            if (!hasHandoff)
            {
                PanelDriveSummary.Visibility = Visibility.Collapsed;
                return;
            }

            string bench = d.BenchReadMBs > 0 ? $"{d.BenchReadMBs:F0} MB/s" : "速度未計測";
            // A clean result reads "事前診断：異常なし" and becomes "異常なし" once the prefix is stripped;
            // warning text starts with ⚠, so "—" is shown instead.
            string preText = TxtPreDiag.Text.StartsWith("事前診断")
                ? TxtPreDiag.Text.Replace("事前診断：", "")
                : "—";

            TxtDriveSummary.Text =
                $"{d.Model} ／ {d.Interface} ／ 空き {d.FreeDisplay} ／ {bench} ／ 事前診断：{preText}";
            PanelDriveSummary.Visibility = Visibility.Visible;
        }

        private void UpdateScanTimeLabels(DriveCandidate d)
        {
            string quickDuration = DriveValidator.EstimateQuickCheckDuration(d);
            string wideDuration = DriveValidator.EstimateWideSpotDuration(d);
            string fullDuration = DriveValidator.EstimateFullScanDuration(d);

            RunQuickTitle.Text = $"クイックチェック（推奨・{quickDuration}）";
            RunWideTitle.Text = $"ワイドスポット（{wideDuration}）";
            RunFullTitle.Text = $"フルスキャン（最終確認・{fullDuration}）";

            // The note states whether the estimates come from a measured read speed or from a
            // speed guessed from the interface.
            string mbSource = d.BenchReadMBs > 0
                ? $"読み込み実測 {d.BenchReadMBs:F0} MB/s をもとに見積もっています"
                : $"接続方式（{d.Interface}）から速度を推定して見積もっています";
            TxtScanTimeNote.Text =
                $"所要時間の目安はドライブ速度により変わります（{mbSource}）。";
        }

        /// <summary>
        /// Collects warnings for capacity, speed and SMART data. If there are any, it joins them
        /// with newlines and returns an orange brush; otherwise it returns the clean message and a
        /// green brush.
        /// </summary>
        private static string BuildPreDiagnosisText(DriveCandidate d, out System.Windows.Media.SolidColorBrush brush)
        {
            var warnings = new List<string>();

            long declared = DriveValidator.ResolveDeclaredCapacityGb(d.Model, d.TotalBytes);
            if (declared > 0)
            {
                // Example: a 500 GB model gives declaredGib ≈ 465.66. A drive of 400 GiB gives
                // diff ≈ 65.66/465.66 ≈ 0.14, which is above 0.08, so a 14% warning is added.
                long actualGb = (long)Math.Round(d.TotalBytes / (1024.0 * 1024 * 1024));
                double declaredGib = declared * 1e9 / (1024.0 * 1024 * 1024);
                double diff = Math.Abs(declaredGib - actualGb) / declaredGib;
                if (diff > 0.08)
                    warnings.Add($"⚠ 容量の乖離が大きい（型番表記 {declared}GB に対し実容量 {actualGb}GiB、差異 {diff * 100:F0}%）");
            }

            if (d.BenchReadMBs > 0)
            {
                double expected = DriveValidator.ExpectedSpeed(d.Interface);
                // Example: with an expected 500 MB/s, a measured speed below 165 MB/s triggers the
                // warning.
                if (d.BenchReadMBs < expected * 0.33)
                    warnings.Add($"⚠ 速度が規格を大幅に下回る（{d.BenchReadMBs:F0} MB/s、{d.Interface} の期待値 {expected:F0} MB/s 以上）");
            }

            // SMART書込量が異常かどうかの判定は、検証本体（DriveValidator.IsSuspiciousSmartWriteRate）と
            // 共通の関数を呼び出す。
            if (d.SmartPowerHours > 0 && d.SmartWriteGB > 0 &&
                DriveValidator.IsSuspiciousSmartWriteRate(d.SmartPowerHours, d.SmartWriteGB))
            {
                // Example: 50,000 GB written over 1,000 hours is reported as 50 GB per hour.
                double writeRatePerHour = d.SmartWriteGB / (double)d.SmartPowerHours;
                warnings.Add($"⚠ SMART書込量が参考上多い（{d.SmartPowerHours}時間で{d.SmartWriteGB}GB・1時間あたり{writeRatePerHour:F0}GB）");
            }

            if (d.SmartPowerHours > 0 || d.SmartPowerCycles > 0)
            {
                // 書込量の警告がすでに出ている場合は、履歴の組み合わせの警告を重ねて出さない。
                bool suppressPseudoUptimeBlock =
                    DriveValidator.IsSuspiciousSmartHistory(d.SmartPowerHours, d.SmartPowerCycles, d.SmartWriteGB) &&
                    d.SmartPowerHours > 0 &&
                    d.SmartWriteGB > 0 &&
                    DriveValidator.IsSuspiciousSmartWriteRate(d.SmartPowerHours, d.SmartWriteGB);

                if (!suppressPseudoUptimeBlock &&
                    DriveValidator.IsSuspiciousSmartHistory(d.SmartPowerHours, d.SmartPowerCycles, d.SmartWriteGB) &&
                    d.SmartPowerHours > 0 && d.SmartPowerCycles > 0)
                {
                    // Example: 300 power cycles over 100 hours is shown as 3.0 per hour.
                    double cyclesPerHour = d.SmartPowerCycles / (double)d.SmartPowerHours;
                    warnings.Add(
                        $"⚠ SMART履歴の組み合わせが参考上気になる（投入{cyclesPerHour:F1}回/時・{d.SmartPowerCycles}回／{d.SmartPowerHours}時間）");
                }
            }

            if (DriveValidator.IsSmartStatusWarning(d.SmartStatus))
                warnings.Add($"⚠ SMART 健康状態が「{d.SmartStatus}」です");

            if (warnings.Count > 0)
            {
                brush = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF9F27"));
                return string.Join("\n", warnings);
            }
            brush = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5DCAA5"));
            return "事前診断：異常なし";
        }

        private void ApplyFullScanRecommendation(DriveCandidate d)
        {
            // Returns whether a full scan is recommended, the reason to show, and whether that
            // recommendation is only optional.
            var (recommend, reason, optional) =
                DriveValidator.EvaluateFullScanRecommendation(d);

            if (recommend)
            {
                PanelFullRecommend.Visibility = Visibility.Visible;
                TxtFullRecommend.Text = reason;
                // If the recommendation is optional or the box is already ticked, ChkFull is left
                // alone. A box the user unticked gets re-ticked here only on the next drive
                // selection.
                if (!optional && ChkFull.IsChecked != true)
                {
                    // Example of the capacity test: a 256 GB model read as 240e9 bytes differs by
                    // 16e9/256e9 = 6.25%, which is above 5%, so the box is ticked. This test uses
                    // decimal bytes, unlike the GiB comparison in the pre-diagnosis.
                    bool usbOrCap =
                        DriveValidator.NormalizeInterface(d.Interface) == "USB" ||
                        (d.DeclaredGbFromModel > 0 &&
                         Math.Abs(d.DeclaredGbFromModel * 1e9 - d.TotalBytes) / (d.DeclaredGbFromModel * 1e9) > 0.05);
                    if (usbOrCap)
                    {
                        ChkFull.IsChecked = true;
                        return;
                    }
                }
            }
            else
            {
                // When no full scan is recommended, the panel is hidden but ChkFull is left as it
                // is.
                PanelFullRecommend.Visibility = Visibility.Collapsed;
                TxtFullRecommend.Text = "";
            }
        }

        /// <summary>
        /// 検証画面を開始する前に、選んでいる内容と所要時間を確認ダイアログで念押しする
        /// クイック／ワイドスポットのどちらも選んでいない状態でも開始できてしまうのを防ぐのも兼ねる
        /// </summary>
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            int idx = ComboDrive.SelectedIndex;
            if (idx < 0 || idx >= _drives.Count) return;
            var drive = _drives[idx];

            bool doFullScan = ChkFull.IsChecked == true;
            bool doSpotCheck = (RbQuick.IsChecked == true) || (RbWide.IsChecked == true);
            // Defaults to Quick when neither option is checked; the mode only matters when
            // doSpotCheck is true.
            SpotCheckMode spotMode = (RbWide.IsChecked == true)
                ? SpotCheckMode.Wide
                : SpotCheckMode.Quick;

            if (!doSpotCheck && !doFullScan)
            {
                MessageBox.Show("クイックチェック／ワイドスポット／フルスキャンのいずれかを選択してください。",
                    "CALRIVAN Drive Validator", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Reuses the summary label, which UpdateSelectedPlanSummary keeps in step with the
            // current options, so the dialog shows exactly what the screen shows.
            string planText = TxtSelectedPlan.Text;
            var confirm = MessageBox.Show(
                $"次の内容で検証を開始します。\n\n{planText}\n\nよろしいですか？",
                "CALRIVAN Drive Validator — 検証内容の確認",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            // The window is shown before this one closes, so the handoff of the selected drive and
            // options is complete before the main window goes away.
            var vw = new ValidationWindow(drive, doSpotCheck, spotMode, doFullScan);
            vw.Show();
            Close();
        }

        /// <summary>
        /// 正式名称・著作権ライセンス（共通ライブラリ HG_Legal）を別窓で表示する。
        /// </summary>
        private void BtnLegal_Click(object sender, RoutedEventArgs e)
        {
            // Passes this window as the owner of the dialog.
            HG_Legal.LegalDialog.Show(this, HG_Legal.LegalApp.DriveValidator);
        }
    }
}
