/*
 * Runs a memory pattern test in a WPF window, shows its live progress, and then passes the results
 * to a result window. The constructor builds a 1024-cell grid and one row per pattern, then starts
 * an elapsed-time clock. The test itself starts on Loaded. The validator's events are marshalled
 * to the UI thread to update the grid, the counts, the progress bar and the pattern dots. One
 * CancellationTokenSource is shared by the cancel button and by closing the window. When the run
 * finishes, a summary is built, ResultWindow opens and this window closes. On cancellation the
 * button becomes a close button instead.
 */
using Microsoft.Win32;
using System;
using CALRIVAN.MemoryDiagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HG_Memory_Validator
{
    public partial class ValidationWindow : Window
    {
        /// <summary>
        /// StartTestAsync subscribes to CellUpdated, StatusChanged and ProgressChanged on this
        /// object before calling RunPatternTestAsync.
        /// </summary>
        private readonly MemoryValidator _validator = new MemoryValidator();
        private readonly MemoryPreDiag _preDiag;
        private readonly MemoryTestMode _mode;
        private readonly string _inspectorMemType;
        private readonly MemoryHandoffPayload? _handoff;
        /// <summary>
        /// Its token goes to RunPatternTestAsync, so both BtnCancel_Click and OnClosed end a
        /// running test through the OperationCanceledException branch.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private List<MemoryCellResult> _cellResults = new List<MemoryCellResult>();
        /// <summary>
        /// Bound to GridMap, and element i mirrors element i of the validator's cell list.
        /// </summary>
        private ObservableCollection<CellViewModel> _cellVMs = new ObservableCollection<CellViewModel>();
        private List<PatternRowViewModel> _patternRows = new List<PatternRowViewModel>();
        private DateTime _startTime;
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        private int _passCount;

        public ValidationWindow(MemoryPreDiag preDiag, MemoryTestMode mode, string inspectorMemType, MemoryHandoffPayload? handoff = null)
        {
            InitializeComponent();
            _preDiag = preDiag;
            _mode = mode;
            _inspectorMemType = inspectorMemType;
            _handoff = handoff;
            // Detail shows five passes and every other mode shows one. The count only feeds the
            // header text and the pass label; it is not passed to RunPatternTestAsync.
            _passCount = mode == MemoryTestMode.Detail ? 5 : 1;

            InitGrid();
            InitPatternRows();
            SetupTimer();

            TxtHeaderMode.Text = MemoryValidator.ModeDisplayNameWithPasses(mode, _passCount);

            // Starting on Loaded rather than in the constructor means the grid and pattern rows
            // already exist when the first event arrives.
            Loaded += async (_, _) => await StartTestAsync();
        }

        private void InitGrid()
        {
            _cellVMs.Clear();
            // The grid size is fixed at 1024, and OnCellUpdated and its "/ 1024" label assume this
            // count.
            for (int c = 0; c < 1024; c++)
                _cellVMs.Add(new CellViewModel { CellIndex = c, State = CellState.Untested });
            GridMap.ItemsSource = _cellVMs;
        }

        private void InitPatternRows()
        {
            _patternRows = GetPatterns().Select(p => new PatternRowViewModel
            {
                PatternName = PatternDisplayName(p),
                Status = "待機中"
            }).ToList();

            // The order of the StackPanels matches GetPatterns, because UpdatePatternHighlight
            // finds each row by its index.
            PatternProgress.Children.Clear();
            foreach (var row in _patternRows)
            {
                var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                // The dot must stay the first child, since UpdatePatternHighlight recolours
                // Children[0].
                var dot = new TextBlock { Text = "●  ", Foreground = row.StatusColor, FontSize = 11 };
                var name = new TextBlock { Text = row.PatternName, Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4A6A7A")), FontSize = 11 };
                sp.Children.Add(dot);
                sp.Children.Add(name);
                PatternProgress.Children.Add(sp);
            }
        }

        private void SetupTimer()
        {
            // The start time is taken in the constructor, so the elapsed time also counts the wait
            // before Loaded.
            _startTime = DateTime.Now;
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += (_, _) =>
            {
                var elapsed = DateTime.Now - _startTime;
                // Minutes are not wrapped at 60. For example, 125 seconds gives TotalMinutes 2.08
                // and shows "2:05".
                TxtElapsed.Text = $"経過時間：{(int)elapsed.TotalMinutes}:{elapsed.Seconds:D2}";
            };
            _timer.Start();
        }

        /// <summary>
        /// Quick and Wide get the same four patterns, Detail adds SlidingDiag, and any other value
        /// falls back to the four.
        /// </summary>
        private IEnumerable<TestPattern> GetPatterns() => _mode switch
        {
            MemoryTestMode.Quick  => new[] { TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC },
            MemoryTestMode.Wide   => new[] { TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC },
            MemoryTestMode.Detail => new[] { TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC, TestPattern.SlidingDiag },
            _ => new[] { TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC }
        };

        private async Task StartTestAsync()
        {
            _validator.CellUpdated += OnCellUpdated;
            // The handlers touch WPF controls, so they run through Dispatcher.Invoke, which blocks
            // the raising thread until the UI update is done.
            _validator.StatusChanged += msg => Dispatcher.Invoke(() =>
            {
                TxtStatus.Text = msg;
                UpdatePatternHighlight(msg);
            });
            _validator.ProgressChanged += p => Dispatcher.Invoke(() =>
            {
                // The value is clamped to the range 0 to 1, so an out-of-range report cannot give
                // a negative or overlong bar.
                double value = Math.Max(0, Math.Min(1, p));
                // The width falls back to 700 px while GridMap has not been measured yet.
                double barW = value * (GridMap.ActualWidth > 0 ? GridMap.ActualWidth : 700);
                ProgressBar.Width = barW;
                // For example, with 5 passes, p = 0.45 gives (int)2.25 + 1 = 3, shown as "3 / 5".
                // At p = 1.0 the result is 6, which Math.Min caps at 5.
                int passNum = (int)(p * _passCount) + 1;
                TxtPassLabel.Text = $"{Math.Min(passNum, _passCount)} / {_passCount} パス";
            });

            try
            {
                _cellResults = await _validator.RunPatternTestAsync(_mode, _cts.Token);

                _timer.Stop();
                // _handoff may be null and is passed on as it is to both BuildSummary and
                // BuildInspectorBenchNote.
                var summary = _validator.BuildSummary(_preDiag, _cellResults, _inspectorMemType, _handoff);
                string inspectorBenchNote = MemoryValidator.BuildInspectorBenchNote(_handoff);
                // ResultWindow へ遷移
                var result = new ResultWindow(_preDiag, _cellResults, summary, inspectorBenchNote);
                result.Show();
                // Close runs OnClosed, which cancels _cts and stops the timer after the run has
                // already finished.
                Close();
            }
            catch (OperationCanceledException)
            {
                _timer.Stop();
                TxtStatus.Text = "テストを中止しました。";
                TxtCurrentJudge.Text = "中止";
                TxtHeaderStatus.Text = "中止";
                BtnCancel.Content = "閉じる";
                // The cancel handler is swapped for one that closes the window, so a second click
                // closes instead of cancelling an already cancelled source.
                BtnCancel.Click -= BtnCancel_Click;
                BtnCancel.Click += (_, _) => Close();
            }
            catch (Exception ex)
            {
                _timer.Stop();
                // For other errors only the message is shown; the window stays open and the button
                // still cancels.
                TxtStatus.Text = "エラー：" + ex.Message;
            }
        }

        /// <summary>
        /// The full cell list arrives on each call, so all counts are rebuilt from scratch rather
        /// than updated incrementally.
        /// </summary>
        private void OnCellUpdated(List<MemoryCellResult> cells)
        {
            Dispatcher.Invoke(() =>
            {
                int pass = 0, fail = 0, flaky = 0;
                // Both bounds apply: cells beyond 1024 are ignored, and a shorter list leaves the
                // remaining view models unchanged.
                for (int i = 0; i < cells.Count && i < _cellVMs.Count; i++)
                {
                    var state = cells[i].State;
                    if (_cellVMs[i].State != state)
                        _cellVMs[i] = new CellViewModel { CellIndex = i, State = state };
                    if (state == CellState.Pass) pass++;
                    else if (state == CellState.Fail) fail++;
                    else if (state == CellState.Flaky) flaky++;
                }

                // Untested cells are not counted. For example, 600 pass, 2 fail and 1 flaky gives
                // "603 / 1024".
                int tested = pass + fail + flaky;
                TxtStatTested.Text = $"{tested} / 1024";
                TxtStatPass.Text = pass.ToString();
                TxtStatFail.Text = fail.ToString();
                TxtStatFlaky.Text = flaky.ToString();

                // Fail outranks flaky, which outranks normal. For example, 3 fail and 2 flaky
                // shows the fail message with 3.
                if (fail > 0)
                {
                    TxtCurrentJudge.Text = $"エラー検出（{fail} か所）";
                    TxtCurrentJudge.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF4444"));
                }
                else if (flaky > 0)
                {
                    TxtCurrentJudge.Text = $"散発的エラー（{flaky} か所）";
                    TxtCurrentJudge.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF9F27"));
                }
                else
                {
                    TxtCurrentJudge.Text = $"正常（{tested} か所確認済み）";
                    TxtCurrentJudge.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5"));
                }
            });
        }

        private void UpdatePatternHighlight(string status)
        {
            var patterns = GetPatterns().ToList();
            // Patterns and dots are paired by position, and the loop stops at the shorter of the
            // two lists.
            for (int i = 0; i < patterns.Count && i < PatternProgress.Children.Count; i++)
            {
                if (PatternProgress.Children[i] is StackPanel sp && sp.Children.Count >= 1)
                {
                    if (sp.Children[0] is TextBlock tb)
                    {
                        string patName = PatternDisplayName(patterns[i]);
                        // This is a substring match on the display name. A status naming one
                        // pattern turns its dot purple, and a status containing "完了" turns every
                        // other dot green. A status matching neither leaves the colours as they
                        // are.
                        if (status.Contains(patName))
                            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7C5CBF")); // 実行中：紫
                        else if (status.Contains("完了"))
                            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5")); // 完了：緑
                    }
                }
            }
        }

        /// <summary>
        /// The same names label the rows and are searched for in status text, so renaming one here
        /// changes which dot gets highlighted.
        /// </summary>
        private static string PatternDisplayName(TestPattern p) => p switch
        {
            TestPattern.WalkingBit   => "Walking Bit",
            TestPattern.Checkerboard => "Checkerboard",
            TestPattern.Random       => "Random",
            TestPattern.MarchC       => "March C-",
            TestPattern.SlidingDiag  => "Sliding Diagonal",
            _ => p.ToString()
        };

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // This only signals cancellation; the catch in StartTestAsync then updates the UI.
            _cts.Cancel();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Closing the window during a run cancels the test along with stopping the clock.
            _cts.Cancel();
            _timer.Stop();
            base.OnClosed(e);
        }
    }
}
