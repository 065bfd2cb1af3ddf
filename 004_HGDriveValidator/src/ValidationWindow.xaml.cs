/*
 * Runs drive validation for one DriveCandidate and shows live progress. After the window loads, it
 * measures speed unless a reading already exists, optionally runs the spot check and then the full
 * scan, and finally opens a ResultWindow with the summary and closes itself. Validator events
 * arrive through handlers that record results in live lists and push batched updates to the UI
 * thread with Dispatcher.Invoke. Spot results colour a fixed grid of 1024 cell view models, while
 * full-scan blocks only update counters and the progress bar. One CancellationTokenSource is
 * shared by every stage and is cancelled by the cancel button or by closing the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace HG_Drive_Validator;

public partial class ValidationWindow : Window
{
    private readonly DriveValidator _validator = new();
    /// <summary>
    /// Passed to the benchmark, spot check and full scan alike, so cancelling it ends whichever
    /// stage is running.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Every spot result seen so far feeds the running totals here; _spotResults receives the
    /// validator's returned list only when the stage ends.
    /// </summary>
    private readonly List<SpotResult> _liveSpot = new();
    private readonly List<BlockResult> _liveFull = new();
    private readonly List<SpotResult> _pendingSpotCells = new();
    private int _spotEventCount;
    private int _fullEventCount;
    private bool _spotWideMode;
    /// <summary>
    /// Used as the denominator for the spot counters, and as the event count from which every
    /// further event forces a flush.
    /// </summary>
    private const int SPOT_TOTAL = 1000;
    /// <summary>
    /// Gigabytes credited per full-scan block in the approximate totals; for example, 8 blocks show
    /// as 1.6 GB.
    /// </summary>
    private const double FULL_BLOCK_GB_APPROX = 0.1953125;
    /// <summary>
    /// Spot events are painted in groups of this size to limit Dispatcher.Invoke calls.
    /// </summary>
    private const int SPOT_UI_BATCH = 16;
    private const int FULL_UI_BATCH = 4;
    private List<SpotResult> _spotResults = new();
    private List<BlockResult> _fullResults = new();
    private readonly ObservableCollection<DriveCellViewModel> _cellVMs = new();

    private readonly DriveCandidate _drive;
    private readonly bool _doSpot, _doFull;
    private readonly SpotCheckMode _spotMode;

    private static readonly Brush BrushJudgeOk   = (Brush)new BrushConverter().ConvertFrom("#4A8AAA")!;
    private static readonly Brush BrushJudgeFail = (Brush)new BrushConverter().ConvertFrom("#E05555")!;

    private readonly System.Windows.Threading.DispatcherTimer _timer = new();
    private DateTime _startTime;

    public ValidationWindow(DriveCandidate drive, bool doSpot, SpotCheckMode spotMode, bool doFull)
    {
        InitializeComponent();
        _drive = drive; _doSpot = doSpot; _spotMode = spotMode; _doFull = doFull;
        TxtDriveLabel.Text = drive.DriveRoot + "  " + drive.Model;

        InitGrid();
        SetupTimer();
        // Validation starts from Loaded, so the grid and labels exist before the first progress
        // event arrives.
        Loaded += async (_, _) => await RunValidationAsync();
    }

    /// <summary>1024 セルを事前生成する（進捗中も座席が増えない）。</summary>
    private void InitGrid()
    {
        _cellVMs.Clear();
        // This count must cover every CellIndex the validator reports, because FlushSpotUi skips
        // indexes outside 0 to 1023.
        for (int c = 0; c < 1024; c++)
            _cellVMs.Add(new DriveCellViewModel { CellIndex = c });
        GridMap.ItemsSource = _cellVMs;
    }

    private void SetupTimer()
    {
        _startTime = DateTime.Now;
        _timer.Interval = TimeSpan.FromSeconds(1);
        // DispatcherTimer ticks on the UI thread, so the label can be set directly; 125 seconds
        // shows as 2:05.
        _timer.Tick += (_, _) =>
        {
            var elapsed = DateTime.Now - _startTime;
            TxtElapsed.Text = $"経過時間：{(int)elapsed.TotalMinutes}:{elapsed.Seconds:D2}";
        };
        _timer.Start();
    }

    private async Task RunValidationAsync()
    {
        _validator.StatusChanged += OnStatusChanged;
        try
        {
            // A positive read speed means a measurement already exists, so the benchmark is
            // skipped and the flag is carried into the summary.
            bool speedFromInspector = _drive.BenchReadMBs > 0;
            if (speedFromInspector)
            {
                TxtStage.Text = "速度情報を確認中...";
                TxtStatus.Text = "CALRIVAN PC Inspector の実測値を使用します（再計測をスキップ）";
            }
            else
            {
                TxtStage.Text = "速度ベンチマーク測定中...";
                var (readMBs, writeMBs) = await _validator.RunSequentialBenchmarkAsync(_drive, _cts.Token);
                // Stored on the shared drive object, which is later passed to BuildSummary.
                _drive.BenchReadMBs = readMBs;
                _drive.BenchWriteMBs = writeMBs;
            }

            if (_doSpot)
            {
                var stageName = _spotMode == SpotCheckMode.Wide ? "ワイドスポット" : "クイックチェック";
                TxtStage.Text = stageName;
                // Set before subscribing so that the first phase event already uses the right
                // weighting.
                _spotWideMode = _spotMode == SpotCheckMode.Wide;
                _validator.SpotPhaseProgress += OnSpotPhaseProgress;
                _validator.SpotProgress += OnSpotProgress;
                _spotResults = await _validator.RunSpotCheckAsync(_drive, _spotMode, _cts.Token);
                _validator.SpotProgress -= OnSpotProgress;
                _validator.SpotPhaseProgress -= OnSpotPhaseProgress;
                // Painting in groups of 16 can leave a remainder (990 events leave 14 cells
                // unpainted), so those are flushed here.
                if (_pendingSpotCells.Count > 0) FlushSpotUi();
            }

            if (_doFull)
            {
                TxtStage.Text = "フルスキャン（最終確認）";
                PanelFullStats.Visibility = Visibility.Visible;
                _validator.FullScanProgress += OnFullScanProgress;
                // Bar progress arrives through the callback and block results through
                // FullScanProgress.
                _fullResults = await _validator.RunFullScanAsync(_drive, _cts.Token,
                    fraction => OnFullScanFraction(fraction));
                _validator.FullScanProgress -= OnFullScanProgress;
            }

            _timer.Stop();
            // Full results are passed only when the full scan ran; otherwise null goes in.
            var summary = _validator.BuildSummary(_drive, _spotResults, _doFull ? _fullResults : null, _doFull);
            summary.SpeedFromInspector = speedFromInspector;
            var result = new ResultWindow(summary);
            result.Show();
            Close();
        }
        catch (OperationCanceledException)
        {
            _timer.Stop();
            TxtStatus.Text = "検証を中止しました。";
            TxtLiveJudge.Text = "中止";
            BtnCancel.Content = "閉じる";
            // The cancel handler is swapped out, so the same button now closes the window instead
            // of cancelling.
            BtnCancel.Click -= BtnCancel_Click;
            BtnCancel.Click += (_, _) => Close();
        }
        catch (Exception ex)
        {
            _timer.Stop();
            TxtStatus.Text = "エラー：" + ex.Message;
        }
        finally
        {
            // Runs on every path, so that StatusChanged no longer reaches this window.
            _validator.StatusChanged -= OnStatusChanged;
        }
    }

    /// <summary>
    /// Invoke marshals to the UI thread and blocks the raising thread until the text is set.
    /// </summary>
    private void OnStatusChanged(string msg) =>
        Dispatcher.Invoke(() => TxtStatus.Text = msg);

    /// <summary>スポット段中だけ進捗バー／文言を fill / 書き込み / 照合 で切り替える。</summary>
    private void OnSpotPhaseProgress(string phase, int current, int total) =>
        Dispatcher.Invoke(() => ApplySpotPhaseProgressUi(phase, current, total));

    private void ApplySpotPhaseProgressUi(string phase, int current, int total)
    {
        // Guards the divisions below against a zero or negative total.
        if (total <= 0) return;

        var phaseName = phase switch
        {
            "fill" => "エリア準備",
            "write" => "書き込み",
            "verify" => "照合",
            _ => "検査中",
        };
        TxtProgress.Text = $"{phaseName} {current} / {total}";

        // Maps phase progress to an overall fraction. Wide gives fill 0 to 0.45, write 0.45 to
        // 0.55 and verify 0.55 to 1, while Quick keeps fill at 0, write 0 to 0.35 and verify 0.35
        // to 1. For example, Quick verify at 50 of 100 gives 0.35 + 0.5 × 0.65 = 0.675.
        double fraction = phase switch
        {
            "fill" when _spotWideMode => (double)current / total * 0.45,
            "write" when _spotWideMode => 0.45 + (double)current / total * 0.10,
            "verify" when _spotWideMode => 0.55 + (double)current / total * 0.45,
            "fill" => 0.0,
            "write" => (double)current / total * 0.35,
            "verify" => 0.35 + (double)current / total * 0.65,
            _ => (double)current / total,
        };

        // Width falls back to 700 before the grid is measured, so a fraction of 0.675 then gives
        // 472.5.
        double barWidth = Math.Min(1.0, fraction) * (GridMap.ActualWidth > 0 ? GridMap.ActualWidth : 700);
        ProgressBar.Width = barWidth;
    }

    /// <summary>
    /// Runs on the thread that raises the event; only FlushSpotUi touches the UI, and it does so
    /// through Invoke.
    /// </summary>
    private void OnSpotProgress(SpotResult result)
    {
        _liveSpot.Add(result);
        _pendingSpotCells.Add(result);
        _spotEventCount++;
        // From event 1000 on, every event flushes; event 1000 itself paints the 8 results left
        // over since event 992.
        bool flush = _spotEventCount >= SPOT_TOTAL;
        if (_spotEventCount % SPOT_UI_BATCH != 0 && !flush) return;
        FlushSpotUi();
    }

    private void FlushSpotUi()
    {
        // Copied and cleared first, so the lambda works on a fixed batch and the pending list
        // starts empty for the next group.
        var batch = new List<SpotResult>(_pendingSpotCells);
        _pendingSpotCells.Clear();
        Dispatcher.Invoke(() =>
        {
            foreach (var r in batch)
            {
                if (r.CellIndex >= 0 && r.CellIndex < _cellVMs.Count)
                {
                    _cellVMs[r.CellIndex].Color = DriveCellViewModel.FromState(r.State);
                    // The offset is shown in units of 1,000,000 bytes, so 2,500,000,000 appears as
                    // 2500 MB.
                    _cellVMs[r.CellIndex].Tooltip = $"位置：{r.ByteOffset / 1_000_000} MB付近";
                }
            }

            // Counts span all spot results so far, not just this batch.
            int pass  = _liveSpot.Count(x => x.State == CellState.Pass);
            int fail  = _liveSpot.Count(x => x.State == CellState.Fail);
            int slow  = _liveSpot.Count(x => x.State == CellState.Slow);
            int total = _liveSpot.Count;

            TxtSpotTested.Text = $"{total} / {SPOT_TOTAL}";
            TxtSpotPass.Text   = pass.ToString();
            TxtSpotFail.Text   = fail.ToString();
            TxtSpotSlow.Text   = slow.ToString();
            TxtProgress.Text   = $"{total} / {SPOT_TOTAL}";

            double barWidth = Math.Min(1.0, total / 1000.0) * (GridMap.ActualWidth > 0 ? GridMap.ActualWidth : 700);
            ProgressBar.Width = barWidth;
            UpdateLiveJudge();
            // The view models raise no change notifications, so the items are refreshed to show
            // the new colours and tooltips.
            GridMap.Items.Refresh();
        });
    }

    /// <summary>フルスキャン：1024件 Invoke で GUI が詰まるため 4件まとめて更新。</summary>
    private void OnFullScanProgress(BlockResult block)
    {
        _liveFull.Add(block);
        _fullEventCount++;
        // Only every fourth block updates the UI; the counts below are taken on the raising thread
        // before Invoke.
        if (_fullEventCount % FULL_UI_BATCH != 0) return;

        int fail = _liveFull.Count(r => r.State == CellState.Fail);
        int total = _liveFull.Count;
        double approxGb = total * FULL_BLOCK_GB_APPROX;
        Dispatcher.Invoke(() =>
        {
            TxtFullTested.Text = $"{approxGb:F1} GB（概算）";
            // Failed size is the number of failed blocks times the block size; for example, 3
            // blocks show as 0.6 GB.
            TxtFullFail.Text   = fail > 0 ? $"{fail * FULL_BLOCK_GB_APPROX:F1} GB" : "0 GB";
            UpdateLiveJudge();
        });
    }

    private void OnFullScanFraction(double fraction)
    {
        Dispatcher.Invoke(() =>
        {
            // The fraction is clamped to 0 to 1 for the width, but the text shows it unclamped, so
            // 0.426 appears as 43%.
            double barWidth = Math.Max(0, Math.Min(1.0, fraction)) * (GridMap.ActualWidth > 0 ? GridMap.ActualWidth : 700);
            ProgressBar.Width = barWidth;
            TxtProgress.Text = $"{fraction * 100:F0}%";
        });
    }

    private void UpdateLiveJudge()
    {
        // A single failure in either list switches the banner to the failure text and brush.
        int failSpot = _liveSpot.Count(r => r.State == CellState.Fail);
        int failFull = _liveFull.Count(r => r.State == CellState.Fail);
        if (failSpot > 0 || failFull > 0)
        {
            TxtLiveJudge.Text = $"異常を検出（スポット {failSpot} 件 / フルスキャン {failFull} 件）";
            TxtLiveJudge.Foreground = BrushJudgeFail;
        }
        else
        {
            TxtLiveJudge.Text = "検証中... 現時点で異常は見つかっていません";
            TxtLiveJudge.Foreground = BrushJudgeOk;
        }
    }

    /// <summary>
    /// If the running stage then throws OperationCanceledException, RunValidationAsync turns this
    /// button into a close button.
    /// </summary>
    private void BtnCancel_Click(object sender, RoutedEventArgs e) => _cts.Cancel();

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Closing mid-run cancels the running stage and stops the elapsed-time clock.
        _cts.Cancel();
        _timer.Stop();
    }
}
