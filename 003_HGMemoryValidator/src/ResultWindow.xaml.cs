/*
 * Shows the outcome of a memory validation run in a WPF results window and can export it as an
 * HTML report. ResultWindow receives a pre-diagnosis, the per-cell results and a summary. When it
 * loads, it fills the summary banner, the slot table, the check items, the cell grid and the
 * benchmark text. Each section picks a red, amber or green tier from the summary and pre-diagnosis
 * flags, and its icon comes from ResultStatusVisuals, which draws a colored circle with an
 * optional check mark. SlotViewModel and CellViewModel are plain binding rows, and CellViewModel
 * maps a cell state to one of four shared brushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace HG_Memory_Validator
{
    /// <summary>
    /// Holds the tier colors as "#RRGGBB" strings and builds the vector icons that the window
    /// places into its ContentControl hosts.
    /// </summary>
    internal static class ResultStatusVisuals
    {
        internal const string GreenHex = "#00E676";
        internal const string AmberHex = "#FFC107";
        internal const string RedHex = "#FF5252";
        internal const string CyanHex = "#00E5FF";

        /// <summary>
        /// Draws a circle of diameter size−2 placed at (1,1), so it sits inside a size×size canvas
        /// with a 1-unit margin; for example, size 22 gives a 20-unit circle. The canvas is wrapped
        /// in a uniform Viewbox of the same size, and a new tree is built on every call, because a
        /// WPF element can have only one parent.
        /// </summary>
        internal static System.Windows.FrameworkElement CreateIcon(string colorHex, double size, bool withCheck = false)
        {
            var circleSize = size - 2;

            var circle = new System.Windows.Shapes.Ellipse
            {
                Width = circleSize,
                Height = circleSize,
                Fill = new SolidColorBrush(ParseColor(colorHex))
            };
            System.Windows.Controls.Canvas.SetLeft(circle, 1);
            System.Windows.Controls.Canvas.SetTop(circle, 1);

            var canvas = new System.Windows.Controls.Canvas { Width = size, Height = size };
            canvas.Children.Add(circle);

            if (withCheck)
            {
                // The stroke scales with the icon: size 22 gives about 2.4 units and size 15 gives
                // 1.65.
                var stroke = size * 0.11;
                var check = new System.Windows.Shapes.Path
                {
                    Stroke = new SolidColorBrush(Color.FromRgb(0x0D, 0x0D, 0x0D)),
                    StrokeThickness = stroke,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round
                };

                // The mark runs from the middle left down to the lower vertex, then up to the
                // upper right; at size 15 the points are (3.9,7.8), (6.3,10.2) and (11.1,4.8).
                var figure = new PathFigure { StartPoint = new Point(size * 0.26, size * 0.52) };
                figure.Segments.Add(new LineSegment(new Point(size * 0.42, size * 0.68), true));
                figure.Segments.Add(new LineSegment(new Point(size * 0.74, size * 0.32), true));

                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                check.Data = geometry;

                canvas.Children.Add(check);
            }

            return new System.Windows.Controls.Viewbox { Width = size, Height = size, Stretch = Stretch.Uniform, Child = canvas };
        }

        /// <summary>
        /// Accepts "RRGGBB" with or without a leading '#' and reads exactly six hex digits. A
        /// shorter string throws from Substring, a non-hex digit throws from Convert.ToByte, and
        /// any characters after the sixth are ignored. The result is always fully opaque.
        /// </summary>
        private static Color ParseColor(string hex)
        {
            if (hex.StartsWith('#')) hex = hex.Substring(1);
            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
            return Color.FromRgb(r, g, b);
        }
    }

    /// <summary>
    /// A display-only row for the slot list; every value is a preformatted string that defaults to
    /// empty rather than null.
    /// </summary>
    public class SlotViewModel
    {
        public string SlotName    { get; set; } = "";
        public string Capacity    { get; set; } = "";
        public string MemType     { get; set; } = "";
        public string Manufacturer{ get; set; } = "";
        public string Speed       { get; set; } = "";
        public string PartNumber  { get; set; } = "";
    }

    public partial class ResultWindow : Window
    {
        /// <summary>
        /// These are set once in the constructor and read by the Display methods and by the HTML
        /// export.
        /// </summary>
        private readonly MemoryPreDiag            _preDiag;
        private readonly MemoryValidationSummary  _summary;
        private readonly List<MemoryCellResult>   _cells;
        private readonly string                   _testModeName;
        private readonly string                   _benchDescription;

        /// <summary>
        /// The constructor reads summary at once, so summary must be non-null; preDiag and cells
        /// are not touched until Loaded. The mode name uses the summary's label when it is
        /// non-empty, otherwise a name built from mode and pass count, and only the HTML export
        /// uses it.
        /// </summary>
        public ResultWindow(
            MemoryPreDiag preDiag,
            List<MemoryCellResult> cells,
            MemoryValidationSummary summary,
            string benchDescription = "")
        {
            InitializeComponent();
            _preDiag          = preDiag;
            _summary          = summary;
            _cells            = cells;
            _testModeName     = !string.IsNullOrEmpty(summary.TestModeLabel)
                               ? summary.TestModeLabel
                               : MemoryValidator.ModeDisplayNameWithPasses(summary.TestMode, summary.PassCount);
            _benchDescription = benchDescription;

            // All rendering waits for Loaded. The Display methods write to separate controls, so
            // their order does not change the result.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DisplaySummary();
            DisplayPreDiag();
            DisplayCheckItems();
            DisplayCellGrid();
            DisplayBench();
        }

        // ── サマリー ──────────────────────────────────────────
        private void DisplaySummary()
        {
            // isWarning collects every condition that rules out the green banner: either
            // pre-diagnosis mismatch, failed or flaky cells, the recheck hint, allocation failure,
            // capacity or type fraud, and spec fraud only when linked. For example, FlakyCells = 2
            // with FailCells = 0 gives amber.
            bool isWarning = _preDiag.CapacityMismatch || _preDiag.TypeMismatch || _summary.FailCells > 0 || _summary.PatternRecheckSuggested || _summary.TestAllocationFailed
                || _summary.CapacityFraud || _summary.TypeFraud || _summary.FlakyCells > 0 || (_summary.IsInspectorLinked && _summary.SpecFraud);

            // Only failed cells make the banner red; allocation failure or fraud flags without
            // failed cells fall to amber here, even though the pattern section shows an allocation
            // failure in red.
            if (_summary.FailCells > 0)
            {
                SummaryIconHost.Content = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.RedHex, 22, false);
                TxtSummaryTitle.Text    = "参考：照合で確認したい項目があります";
                TxtSummaryBody.Text     = "メモリの容量・規格・パターンテストのいずれかで、\n"
                                        + "照合結果にずれが見つかりました。\n"
                                        + "詳細は下記の検証項目をご確認ください。\n\n"
                                        + "※本結果は参考情報です。誤検知があり得ます。"
                                        + "結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。";
                BorderSummary.Background  = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x22, 0x00, 0x00));
                BorderSummary.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xFF, 0x52, 0x52));
            }
            else if (isWarning || _summary.PatternRecheckSuggested)
            {
                // This branch is reached whenever isWarning holds, because PatternRecheckSuggested
                // is already part of it.
                SummaryIconHost.Content = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.AmberHex, 22, false);
                TxtSummaryTitle.Text    = "参考：念のため確認したい項目があります";
                TxtSummaryBody.Text     = "一部の項目で確認を推奨する内容が見つかりました。\n"
                                        + "詳細をご確認ください。\n\n"
                                        + "※本結果は参考情報です。";
                BorderSummary.Background  = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x1A, 0x14, 0x00));
                BorderSummary.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xFF, 0xC1, 0x07));
            }
            else
            {
                // Green is used only when no warning condition holds, and it is the only tier that
                // gets a check mark.
                SummaryIconHost.Content = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.GreenHex, 22, true);
                TxtSummaryTitle.Text    = "照合上、大きなずれは見つかりませんでした";
                TxtSummaryBody.Text     = "すべての検証項目で大きなずれは検出されませんでした。\n\n"
                                        + "※本結果は参考情報です。";
                BorderSummary.Background  = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x00, 0x22, 0x0F));
                BorderSummary.BorderBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x00, 0xE6, 0x76));
            }

            // Every tier uses the same 1-pixel border, so the thickness is set once after the
            // branches.
            BorderSummary.BorderThickness = new Thickness(1);
        }

        // ── 事前診断 ──────────────────────────────────────────
        private void DisplayPreDiag()
        {
            // The Windows figure is shown as given. A declared SPD total of zero or less is
            // treated as unavailable and replaced by a "could not be obtained" message.
            TxtWinCapacity.Text = _preDiag.WindowsRecognized;
            TxtSpdCapacity.Text = _preDiag.TotalSpdDeclaredBytes > 0
                ? MemoryValidator.FormatGiB(_preDiag.TotalSpdDeclaredBytes)
                : "取得できませんでした";
            TxtSlotCount.Text   = _preDiag.PhysicalLayoutSummary;

            var slotVms = new List<SlotViewModel>();
            // Builds one row per slot, in the order preDiag.Slots yields them.
            foreach (var slot in _preDiag.Slots)
            {
                // Speed gets " MHz" appended unless it equals the unknown marker, which is shown
                // unchanged; for example, "3200" becomes "3200 MHz".
                slotVms.Add(new SlotViewModel
                {
                    SlotName     = slot.Slot,
                    Capacity     = slot.CapacityDisplay,
                    MemType      = MemoryValidator.FormatMemoryTypeForDisplay(slot),
                    Manufacturer = slot.Manufacturer,
                    Speed        = slot.Speed != "不明" ? slot.Speed + " MHz" : "不明",
                    PartNumber   = slot.PartNumber
                });
            }
            // The list is a plain List, so the binding sees its contents only as they are at this
            // assignment.
            ItemsSlots.ItemsSource = slotVms;
        }

        // ── 検証項目（容量・規格・速度・パターンテスト） ──
        private void DisplayCheckItems()
        {
            // A capacity issue is raised by either the summary fraud flag or the pre-diagnosis
            // mismatch. The text is the summary's reason if it is non-empty, else the
            // pre-diagnosis reason; without an issue, the pre-diagnosis assessment text is shown
            // with a note that it is for reference only.
            bool capIssue  = _summary.CapacityFraud || _preDiag.CapacityMismatch;
            string capDesc = capIssue
                ? (!string.IsNullOrEmpty(_summary.CapacityReason)
                    ? _summary.CapacityReason
                    : _preDiag.CapacityMismatchReason)
                : _preDiag.CapacityAssessmentInfo + "\n\n※参考情報です。";
            // Only the issue text is prefixed with the Windows-usable and firmware-reported totals
            // in GiB, so both numbers appear above the reason.
            if (capIssue)
                capDesc = $"Windows使用可能：{MemoryValidator.FormatGiB(_summary.WindowsBytes)}　"
                        + $"ファームウェア報告：{MemoryValidator.FormatGiB(_summary.SpdDeclaredBytes)}\n"
                        + capDesc;
            SetCheckItem(CapIconHost, TxtCapTitle, TxtCapDesc, "容量照合", capIssue, capDesc);

            // Uses the same order as capacity: the summary's type reason first, then the
            // pre-diagnosis reason, and a fixed no-mismatch sentence when there is no issue.
            bool typeIssue  = _summary.TypeFraud || _preDiag.TypeMismatch;
            string typeDesc = typeIssue
                ? (!string.IsNullOrEmpty(_summary.TypeReason)
                    ? _summary.TypeReason
                    : _preDiag.TypeMismatchReason)
                : "メモリ規格（DDR世代）に大きなずれは検出されませんでした。";
            // These two additions apply whatever the issue state is: the detected type goes first
            // and the certainty note is added last.
            if (!string.IsNullOrEmpty(_summary.DetectedType))
                typeDesc = "検出規格：" + _summary.DetectedType + "\n" + typeDesc;
            if (!string.IsNullOrEmpty(_summary.TypeCertaintyNote))
                typeDesc = typeDesc + "\n\n【規格確定に関する重要な注記】\n" + _summary.TypeCertaintyNote;
            SetCheckItem(TypeIconHost, TxtTypeTitle, TxtTypeDesc, "規格照合（DDR世代）", typeIssue, typeDesc);

            // ---- 仕様整合性検証（速度を含む） ----
            if (!_summary.IsInspectorLinked)
            {
                // 未連携
                BwIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.CyanHex, 15, false);
                // The spec-consistency row has three states: not linked shows cyan with fixed
                // instructions, linked with SpecFraud shows red with its reason, and linked
                // without fraud shows green. Unlike SetCheckItem, a mismatch here is red rather
                // than amber. FindResource throws if a brush key is missing from the resources.
                TxtBwTitle.Text       = "仕様整合性検証：CALRIVAN PC Inspector との連携が必要です";
                TxtBwTitle.Foreground = (System.Windows.Media.Brush)FindResource("CyanBrush");
                TxtBwDesc.Text        = "この検証は CALRIVAN PC Inspector から起動した場合のみ実施されます。\n\n"
                                      + "単体起動では Inspector が取得したメモリ規格・クロック・電圧・FormFactor の\n"
                                      + "情報が得られないため、仕様整合性の検証を実施できません。\n\n"
                                      + "CALRIVAN PC Inspector のハードウェア詳細画面またはスキャン完了画面から\n"
                                      + "このアプリを起動してください。";
            }
            else if (_summary.SpecFraud)
            {
                // 不一致
                BwIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.RedHex, 15, false);
                TxtBwTitle.Text       = "仕様整合性検証：不一致が検出されました";
                TxtBwTitle.Foreground = (System.Windows.Media.Brush)FindResource("RedBrush");
                TxtBwDesc.Text        = _summary.SpecFraudReason;
            }
            else
            {
                // 問題なし
                BwIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.GreenHex, 15, true);
                TxtBwTitle.Text       = "仕様整合性検証：問題なし";
                TxtBwTitle.Foreground = (System.Windows.Media.Brush)FindResource("GreenBrush");
                // The bandwidth note is appended only when it is non-empty; otherwise the text
                // ends with the two line breaks.
                TxtBwDesc.Text        = "Inspector が報告した規格・クロック・電圧・FormFactor のすべてが\n"
                                      + "ファームウェア報告値と整合しています。\n\n"
                                      + (!string.IsNullOrEmpty(_summary.BandwidthNote) ? "【帯域参考値】\n" + _summary.BandwidthNote : "");
            }

            // ---- パターンテスト結果 ----
            bool patFail           = _summary.FailCells > 0;
            // These flags are computed once and then used by the branch chain below.
            bool patFlaky          = _summary.FlakyCells > 0;
            bool allocFailed       = _summary.TestAllocationFailed;
            // This holds a percentage of installed memory, capped at 100. Example: 12 GiB
            // tested of 16 GiB installed gives 75. It stays 0 when either byte count is 0, which
            // avoids dividing by zero.
            double coveragePctOfInstalled = _preDiag.TotalInstalledBytes > 0 && _summary.TestedBytes > 0
                ? Math.Min(100.0, _summary.TestedBytes / (double)_preDiag.TotalInstalledBytes * 100.0)
                : 0.0;
            // The coverage prefix appears only when CoveragePercent > 0. It gives the
            // installed-memory share computed above, the summary's free-memory share, the window
            // size in GiB to one decimal, and the band count.
            string coverageLine = _summary.CoveragePercent > 0
                ? $"検査範囲：搭載メモリの約 {coveragePctOfInstalled:F0}%／空きメモリの約 {_summary.CoveragePercent:F0}%（{_summary.TestWindowGiB:F1} GiB・{_summary.BandCount} 検査領域）\n"
                : "";
            // The counts line is always written, even when allocation failed, so zero counts still
            // appear.
            string stats = $"{coverageLine}テスト単位数：{_summary.TotalCells}　"
                         + $"正常：{_summary.PassCells}　"
                         + $"エラー：{_summary.FailCells}　"
                         + $"散発的：{_summary.FlakyCells}　"
                         + $"パス数：{_summary.PassCount}";
            TxtPatStats.Text = stats;

            // Allocation failure wins over failed cells, which win over the recheck hint, which
            // wins over plain flaky cells; for example, an allocation failure with FailCells = 3
            // still shows "could not be run".
            if (allocFailed)
            {
                PatIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.RedHex, 15, false);
                TxtPatTitle.Text       = "パターンテスト結果：実行できませんでした";
                TxtPatTitle.Foreground = (System.Windows.Media.Brush)FindResource("RedBrush");
                TxtPatDesc.Text        = !string.IsNullOrEmpty(_summary.TestAllocationReason)
                    ? _summary.TestAllocationReason
                    : "メモリ領域の確保に失敗したため、パターンテストを完了できませんでした。\n他のアプリを閉じてから再試行してください。";
            }
            else if (patFail)
            {
                // Shows PatternReason when it is non-empty; otherwise it builds a message that
                // includes the count of failed cells.
                PatIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.RedHex, 15, false);
                TxtPatTitle.Text       = "パターンテスト結果：エラーあり";
                TxtPatTitle.Foreground = (System.Windows.Media.Brush)FindResource("RedBrush");
                TxtPatDesc.Text        = !string.IsNullOrEmpty(_summary.PatternReason)
                    ? _summary.PatternReason
                    : $"照合に失敗したテスト単位が {_summary.FailCells} 件ありました。※参考情報です。再実行で結果が変わる場合があります。";
            }
            else if (_summary.PatternRecheckSuggested)
            {
                // Uses PatternReason when it is non-empty; otherwise the explanation is built from
                // the flaky, passed and total cell counts.
                PatIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.AmberHex, 15, false);
                TxtPatTitle.Text       = "パターンテスト結果：散発的エラー（再確認推奨）";
                TxtPatTitle.Foreground = (System.Windows.Media.Brush)FindResource("AmberBrush");
                TxtPatDesc.Text        = !string.IsNullOrEmpty(_summary.PatternReason)
                    ? _summary.PatternReason
                    : MemoryValidator.BuildPatternRecheckExplanation(_summary.FlakyCells, _summary.PassCells, _summary.TotalCells);
            }
            else if (patFlaky)
            {
                // Flaky cells without a recheck hint get a fixed amber message that includes the
                // flaky count.
                PatIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.AmberHex, 15, false);
                TxtPatTitle.Text       = "パターンテスト結果：散発的エラーあり";
                TxtPatTitle.Foreground = (System.Windows.Media.Brush)FindResource("AmberBrush");
                TxtPatDesc.Text        = $"散発的エラーが {_summary.FlakyCells} 件検出されました。\n"
                                       + "特定の条件（温度・負荷）でエラーが出る可能性があります。";
            }
            else
            {
                // The green detail repeats the coverage figures only when CoveragePercent > 0,
                // reusing the same installed-memory percentage.
                PatIconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.GreenHex, 15, true);
                TxtPatTitle.Text       = "パターンテスト結果：正常";
                TxtPatTitle.Foreground = (System.Windows.Media.Brush)FindResource("GreenBrush");
                TxtPatDesc.Text        = "すべてのパターンテストが正常に完了しました。"
                    + (_summary.CoveragePercent > 0
                        ? $"\n\n搭載メモリの約 {coveragePctOfInstalled:F0}%（空きの約 {_summary.CoveragePercent:F0}%）を {_summary.BandCount} 検査領域に分けて検査しました（各領域は最大 {_summary.TotalCells} テスト単位）。"
                        : "");
            }
        }

        /// <summary>
        /// The shared two-state renderer for the capacity and type rows: amber with "check
        /// recommended", or green with a check mark and "no problem". In both cases desc is written
        /// unchanged.
        /// </summary>
        private void SetCheckItem(
            System.Windows.Controls.ContentControl iconHost,
            System.Windows.Controls.TextBlock titleCtrl,
            System.Windows.Controls.TextBlock descCtrl,
            string title, bool isIssue, string desc)
        {
            if (isIssue)
            {
                // Resolving the amber brush with FindResource throws if the key is missing.
                iconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.AmberHex, 15, false);
                titleCtrl.Text       = title + "：確認推奨";
                titleCtrl.Foreground = (System.Windows.Media.Brush)FindResource("AmberBrush");
            }
            else
            {
                iconHost.Content            = ResultStatusVisuals.CreateIcon(ResultStatusVisuals.GreenHex, 15, true);
                titleCtrl.Text       = title + "：問題なし";
                titleCtrl.Foreground = (System.Windows.Media.Brush)FindResource("GreenBrush");
            }
            descCtrl.Text = desc;
        }

        // ── セルグリッド ──────────────────────────────────────
        private void DisplayCellGrid()
        {
            // Copies only the index and state of each cell result; the color is worked out from
            // the state when the binding reads it.
            var cellVms = new List<CellViewModel>();
            foreach (var c in _cells)
                cellVms.Add(new CellViewModel { CellIndex = c.CellIndex, State = c.State });
            CellGrid.ItemsSource = cellVms;
        }

        // ── ベンチマーク ──────────────────────────────────────
        private void DisplayBench()
        {
            // A null or empty description is replaced by a "measurement was not performed"
            // message.
            TxtBench.Text = string.IsNullOrEmpty(_benchDescription)
                ? "性能測定は実施されませんでした。"
                : _benchDescription;
        }

        // ── HTML保存 ──────────────────────────────────────────
        private void BtnSaveHtml_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name carries a local timestamp to the second, and the dialog
            // opens on the user's desktop.
            var dlg = new SaveFileDialog
            {
                Title      = "HTML レポートの保存先を選択してください",
                Filter     = "HTML ファイル (*.html)|*.html",
                FileName   = $"HG_Memory_Report_{DateTime.Now:yyyyMMdd_HHmmss}.html",
                DefaultExt = ".html",
                InitialDirectory = Environment.GetFolderPath(
                    Environment.SpecialFolder.Desktop)
            };

            // ShowDialog returns bool?, so a cancel or a dialog closed without choosing returns
            // here without writing anything.
            if (dlg.ShowDialog() != true) return;

            try
            {
                // Building and writing the report share one try block, so an exception from either
                // is shown as an error dialog with its message instead of escaping the click
                // handler.
                var html = MemoryReportGenerator.Generate(
                    _preDiag, _summary, _cells, _testModeName, _benchDescription);
                // Encoding.UTF8 writes a byte order mark before the HTML.
                File.WriteAllText(dlg.FileName, html, System.Text.Encoding.UTF8);
                MessageBox.Show(
                    $"レポートを保存しました。\n\n{dlg.FileName}",
                    "保存完了", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"保存に失敗しました。\n{ex.Message}",
                    "保存エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── ボタン ────────────────────────────────────────────
        private void BtnRerun_Click(object sender, RoutedEventArgs e)
        {
            // The new MainWindow is shown before this window closes, so under WPF's default
            // last-window shutdown mode the application keeps running.
            new MainWindow().Show();
            Close();
        }

        /// <summary>
        /// Closes only this window and starts no new run.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }

    /// <summary>
    /// One square of the cell grid. The class raises no change notifications, so CellIndex and
    /// State must be set before the list is bound.
    /// </summary>
    public class CellViewModel
    {
        public int       CellIndex { get; set; }
        public CellState State     { get; set; }

        /// <summary>
        /// Computed on every read from State; it holds no value of its own.
        /// </summary>
        public Brush CellColor => FromState(State);

        /// <summary>
        /// The four brushes are static, so all cells share one instance of each.
        /// </summary>
        private static readonly Brush BrushUntested = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2A3A4A"));
        private static readonly Brush BrushPass     = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5DCAA5"));
        private static readonly Brush BrushFail     = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF4444"));
        private static readonly Brush BrushFlaky    = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF9F27"));

        /// <summary>
        /// Pass, Fail and Flaky map to their own brushes; any other value, including an untested
        /// state, gets the dark untested brush.
        /// </summary>
        public static Brush FromState(CellState state) => state switch
        {
            CellState.Pass   => BrushPass,
            CellState.Fail   => BrushFail,
            CellState.Flaky  => BrushFlaky,
            _                => BrushUntested
        };
    }

    /// <summary>
    /// A row for pattern progress. Status starts as the waiting label, and each instance creates
    /// its own muted blue-gray status brush.
    /// </summary>
    public class PatternRowViewModel
    {
        public string PatternName { get; set; } = "";
        public string Status      { get; set; } = "待機中";
        public System.Windows.Media.Brush StatusColor { get; set; } =
            new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#4A6A7A"));
    }
}
