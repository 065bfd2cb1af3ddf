/*
 * Reads an optional handoff JSON named by the "--handoff-mem" command-line argument, runs a
 * background pre-diagnosis of the installed memory, fills the summary fields and lets the user
 * choose a test mode before it opens a ValidationWindow. The constructor loads the handoff first,
 * then starts the pre-diagnosis without awaiting it. The handoff, its load error, the
 * pre-diagnosis result and the available test byte count are shared fields that the labels, the
 * time estimates and the start handler read. The start button stays disabled until a pre-diagnosis
 * succeeds, and the option and start handlers do nothing while _preDiag is null.
 */
using HG_Legal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;

namespace HG_Memory_Validator
{
    // ---- CALRIVAN-PC-Inspector連携用データ構造 ----
    public class HGMVHandoff
    {
        /// <summary>
        /// JsonSerializer fills these with default options, so JSON names must match the property
        /// names exactly, including case. A missing string stays empty and a missing number stays
        /// zero, and the summary shows zero as not measured.
        /// </summary>
        public string MemoryType { get; set; } = "";
        public string MemorySpec { get; set; } = "";
        public int ClockMHz { get; set; }
        public double VoltageV { get; set; }
        public string FormFactor { get; set; } = "";
        /// <summary>
        /// A value above zero switches the time estimates to be based on this measured read speed
        /// instead of on free memory alone.
        /// </summary>
        public double BenchReadMBs { get; set; }
        public double BenchWriteMBs { get; set; }
    }
    // ------------------------------------------

    public partial class MainWindow : Window
    {
        private readonly MemoryValidator _validator = new MemoryValidator();
        private MemoryPreDiag? _preDiag;
        private HGMVHandoff? _handoff;
        /// <summary>
        /// Set as soon as the argument is seen, even if loading then fails, so that the
        /// pre-diagnosis can warn that the linked start did not work.
        /// </summary>
        private bool _hadHandoffArg;
        private string? _handoffLoadError;
        /// <summary>
        /// Written inside Task.Run and read only after the await, when the UI labels are built.
        /// </summary>
        private long _availableTestBytes;

        public MainWindow()
        {
            InitializeComponent();
            TryLoadHandoff();
            // The task is discarded, so RunPreDiagAsync catches its own exceptions and reports
            // them in the status text.
            _ = RunPreDiagAsync();
        }

        private void TryLoadHandoff()
        {
            try
            {
                var args = Environment.GetCommandLineArgs();
                // The loop stops one short of the end, so args[i + 1] always exists. A trailing
                // "--handoff-mem" with no path is ignored and leaves _hadHandoffArg false.
                for (int i = 0; i < args.Length - 1; i++)
                {
                    if (args[i] == "--handoff-mem")
                    {
                        _hadHandoffArg = true;
                        if (!File.Exists(args[i + 1]))
                            throw new FileNotFoundException("引き渡しファイルが見つかりません。");
                        string json = File.ReadAllText(args[i + 1], Encoding.UTF8);
                        _handoff = JsonSerializer.Deserialize<HGMVHandoff>(json);
                        if (_handoff is null)
                            throw new InvalidDataException("引き渡しデータを読み取れませんでした。");
                        // The file is deleted only after it has parsed into a non-null object, and
                        // a failed delete is ignored so that it cannot discard good data.
                        try
                        {
                            File.Delete(args[i + 1]);
                        }
                        catch
                        {
                        }

                        // Only the first "--handoff-mem" is used.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing file, a read failure or a JsonException all end here with _handoff
                // left null. The message is kept for the warning dialog.
                _handoffLoadError = ex.Message;
            }

            // Linked mode is decided by IsValidInspectorHandoff, not by a non-null result, so a
            // parsed but rejected handoff still shows the standalone panel.
            bool linked = MemoryValidator.IsValidInspectorHandoff(_handoff);
            PanelNoHandoff.Visibility = linked ? Visibility.Collapsed : Visibility.Visible;
            PanelInspectorLinked.Visibility = linked ? Visibility.Visible : Visibility.Collapsed;

            if (linked && _handoff is not null)
                UpdateInspectorSummary(_handoff);
        }

        private void UpdateInspectorSummary(HGMVHandoff h)
        {
            // Falls back to MemoryType when MemorySpec is empty.
            string spec = !string.IsNullOrEmpty(h.MemorySpec)
                ? h.MemorySpec
                : h.MemoryType;

            string clk = h.ClockMHz > 0 ? $"{h.ClockMHz} MHz" : "—";
            // Write speed is added only when read speed is positive. For example, read 12000.4
            // with write 0 gives "読み込み 12000 MB/s", because F0 rounds to whole numbers.
            string bench = h.BenchReadMBs > 0
                ? $"読み込み {h.BenchReadMBs:F0} MB/s" +
                  (h.BenchWriteMBs > 0
                      ? $" / 書き込み {h.BenchWriteMBs:F0} MB/s"
                      : "")
                : "ベンチ未計測";

            string ff = string.IsNullOrEmpty(h.FormFactor) ? "—" : h.FormFactor;

            TxtInspectorSummary.Text =
                $"CALRIVAN PC Inspector 連携：{spec} ／ {clk} ／ {ff} ／ {bench}";
        }

        private async Task RunPreDiagAsync()
        {
            TxtPreDiagStatus.Text = "事前診断中...";
            BtnStart.IsEnabled = false;

            try
            {
                // Warns only when the argument was given, so a normal standalone launch shows no
                // dialog.
                if (_hadHandoffArg && !MemoryValidator.IsValidInspectorHandoff(_handoff))
                {
                    var detail = string.IsNullOrWhiteSpace(_handoffLoadError)
                        ? "JSON ファイルが見つからないか、規格情報が空です。"
                        : _handoffLoadError;
                    MessageBox.Show(
                        "CALRIVAN PC Inspector からの連携データを読み込めませんでした。\n" +
                        "単体モードで起動します。\n\n" + detail,
                        "CALRIVAN Memory Validator",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                string? inspectorType = MemoryValidator.IsValidInspectorHandoff(_handoff)
                    ? _handoff!.MemoryType
                    : null;

                // The slot scan and the free-memory query both run off the UI thread. The
                // continuation after the await resumes on the UI thread, where the controls below
                // can be set.
                _preDiag = await Task.Run(() =>
                {
                    var diag = _validator.RunPreDiag(inspectorType);
                    _availableTestBytes = MemoryValidator.QueryAvailableTestBytes();
                    return diag;
                });

                // Windows認識値
                TxtWindowsRam.Text = _preDiag.WindowsRecognized;

                // SPD宣言容量
                TxtSpdRam.Text = _preDiag.TotalSpdDeclaredBytes > 0
                    ? MemoryValidator.FormatGiB(_preDiag.TotalSpdDeclaredBytes)
                    : "未取得";

                // メモリ種別（合算）
                if (_preDiag.Slots.Count > 0)
                {
                    // One entry per slot, in slot order. For example, two DDR4 modules give "DDR4
                    // + DDR4".
                    var typeLine = string.Join(" + ",
                        _preDiag.Slots.ConvertAll(s => s.MemoryType));
                    var makerLine = string.Join(" / ",
                        _preDiag.Slots.ConvertAll(s =>
                            (s.Manufacturer + " " + s.PartNumber).Trim()));
                    TxtMemType.Text = typeLine;
                    TxtMemMaker.Text = makerLine;
                    TxtMemSpeed.Text = string.Join(" / ",
                        _preDiag.Slots.ConvertAll(s => s.Speed + " MHz  " + s.Voltage));
                }
                else
                {
                    TxtMemType.Text = TxtMemMaker.Text = TxtMemSpeed.Text = "未取得";
                }

                // スロット別一覧
                SlotList.ItemsSource = _preDiag.Slots;

                // 警告（容量不一致 / 種別不一致）
                var warnings = new List<string>();
                // Warnings are listed in a fixed order: capacity, type, then slot speed, separated
                // by blank lines.
                if (_preDiag.CapacityMismatch)   warnings.Add(_preDiag.CapacityMismatchReason);
                if (_preDiag.TypeMismatch)       warnings.Add(_preDiag.TypeMismatchReason);
                if (_preDiag.SlotSpeedMismatch)  warnings.Add(_preDiag.SlotSpeedMismatchReason);

                if (warnings.Count > 0)
                {
                    PreDiagWarnPanel.Visibility = Visibility.Visible;
                    TxtPreDiagWarn.Text = string.Join("\n\n", warnings);
                    // Only a capacity or type mismatch counts as serious. A slot speed mismatch on
                    // its own gives the informational status and colour.
                    bool serious = _preDiag.CapacityMismatch || _preDiag.TypeMismatch;
                    TxtPreDiagStatus.Text = serious
                        ? "⚠ 事前診断：確認推奨の項目があります"
                        : "ℹ 事前診断：参考情報があります";
                    TxtPreDiagStatus.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(serious ? "#EF9F27" : "#7C5CBF"));
                }
                else
                {
                    TxtPreDiagStatus.Text = "簡易チェック：異常なし（詳細な仕様整合性検証は検証完了後に表示されます）";
                    TxtPreDiagStatus.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#5DCAA5"));
                }

                // These labels need _availableTestBytes, which is only set by the Task.Run above.
                UpdateScanTimeLabels();
                UpdateSelectedPlanSummary();
                // Reached only on success. After an exception the start button stays disabled.
                BtnStart.IsEnabled = true;
            }
            catch (Exception ex)
            {
                TxtPreDiagStatus.Text = "事前診断エラー：" + ex.Message;
            }
        }

        // --------------------------------------------------------
        // テスト方式セレクター
        // --------------------------------------------------------

        private MemoryTestMode GetSelectedMode()
        {
            // Detail is checked before Wide, and Quick is the result when neither is checked.
            if (RadioDetail.IsChecked == true) return MemoryTestMode.Detail;
            if (RadioWide.IsChecked == true) return MemoryTestMode.Wide;
            return MemoryTestMode.Quick;
        }

        private void ScanOption_Changed(object sender, RoutedEventArgs e)
        {
            // Radio button events can fire during InitializeComponent, before the window loads and
            // before the pre-diagnosis result exists.
            if (!IsLoaded || _preDiag is null)
                return;
            UpdateSelectedPlanSummary();
        }

        private void UpdateScanTimeLabels()
        {
            string quickEst = MemoryValidator.EstimateQuickCheckDuration(_availableTestBytes, _handoff);
            string wideEst = MemoryValidator.EstimateWideDuration(_availableTestBytes, _handoff);
            string detailEst = MemoryValidator.EstimateDetailDuration(_availableTestBytes, _handoff);

            RunQuickTitle.Text = "クイックチェック（推奨・" + quickEst + "）";
            RunWideTitle.Text = "ワイドスポット（" + wideEst + "）";
            RunDetailTitle.Text = "詳細テスト（" + detailEst + "）";

            // The note names its basis with the same rule the estimators use, a positive
            // BenchReadMBs.
            string basis = _handoff != null && _handoff.BenchReadMBs > 0
                ? $"Inspector実測 {_handoff.BenchReadMBs:F0} MB/s をもとに見積もっています"
                : "空きメモリ量から見積もっています";
            TxtScanTimeNote.Text = "所要時間の目安はテスト領域の大きさにより変わります（" + basis + "）。";
        }

        /// <summary>
        /// Any mode other than Wide or Detail falls to the quick check label.
        /// </summary>
        private static string PlanLabel(MemoryTestMode mode, long availableBytes,
            HGMVHandoff? handoff) => mode switch
            {
                MemoryTestMode.Wide => "ワイドスポット（" + MemoryValidator.EstimateWideDuration(availableBytes, handoff) + "）",
                MemoryTestMode.Detail => "詳細テスト（" + MemoryValidator.EstimateDetailDuration(availableBytes, handoff) + "）",
                _ => "クイックチェック（" + MemoryValidator.EstimateQuickCheckDuration(availableBytes, handoff) + "）",
            };

        private void UpdateSelectedPlanSummary()
        {
            if (_preDiag is null)
                return;
            // The plan summary and the footer share one label string, so they always agree.
            string plan = PlanLabel(GetSelectedMode(), _availableTestBytes, _handoff);
            TxtSelectedPlan.Text = plan;
            TxtFooterPlan.Text = "選択中：" + plan;
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            if (_preDiag is null)
                return;

            MemoryTestMode mode = GetSelectedMode();
            // Built the same way as the on-screen summary, so the confirmation names the plan the
            // user saw.
            string plan = PlanLabel(mode, _availableTestBytes, _handoff);

            var confirm = MessageBox.Show(
                "次の内容で検証を開始します。\n\n" + plan + "\n\nよろしいですか？",
                "CALRIVAN Memory Validator — 検証内容の確認",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (confirm != MessageBoxResult.Yes)
                return;

            // Recomputed here so that the new window gets the memory type only for a valid
            // handoff, and null otherwise.
            string? inspectorType = MemoryValidator.IsValidInspectorHandoff(_handoff)
                ? _handoff!.MemoryType
                : null;

            // The new window is shown before this one closes, so a window stays open throughout.
            var vw = new ValidationWindow(_preDiag!, mode, inspectorType, _handoff);
            vw.Show();
            Close();
        }

        private void BtnLegal_Click(object sender, RoutedEventArgs e)
            => LegalDialog.Show(this, LegalApp.MemoryValidator);
    }
}
