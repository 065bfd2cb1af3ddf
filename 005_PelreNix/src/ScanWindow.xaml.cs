/*
 * Runs a visible scan sequence. It starts system-information collection on a worker thread and
 * meanwhile animates a ten-item checklist at 300 ms per item, then waits for the collection to
 * finish. When the profile's benchmark level is not Skip, SSD and memory benchmarks follow as two
 * extra checklist steps; otherwise those rows are greyed out and the benchmark fields get a skip
 * label. The collected info then goes, in order, through rule-pack evaluation, spec fetching,
 * assessment, an optional snapshot pipeline and settings masking. The results land in the public
 * properties, which feed the ScanCompleteWindow that replaces this window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelreNix.Assessment;

namespace PelreNix {

    public partial class ScanWindow {

        /// <summary>
        /// Stays null if collection produced nothing; every later stage checks it before running.
        /// </summary>
        public SystemInfo CollectedInfo { get; private set; }

        public DiagnosticProfile Profile { get; private set; }

        public RulePackEvaluation Evaluation { get; private set; }

        /// <summary>
        /// Starts as an empty context so the AssessmentSucceeded check after the assessment stage
        /// can read it even when no assessment ran.
        /// </summary>
        public ScanAssessmentContext AssessmentContext { get; private set; } = new ScanAssessmentContext();

        private IReadOnlyList<RulePack> _loadedRulePacks = Array.Empty<RulePack>();

        /// <summary>
        /// The scan is not started here; it begins from the Loaded handler, once the named elements
        /// are connected.
        /// </summary>
        public ScanWindow(DiagnosticProfile profile) {
            InitializeComponent();
            Profile = profile;
            TxtModeName.Text = profile.ModeIcon + " " + profile.ModeName;
            Loaded += ScanWindow_Loaded;
        }

        /// <summary>
        /// Without an explicit profile, the window scans with the profile built for
        /// DiagnosticMode.Auto.
        /// </summary>
        public ScanWindow() : this(DiagnosticProfileBuilder.Build(DiagnosticMode.Auto)) {
        }

        private async void ScanWindow_Loaded(object sender, RoutedEventArgs e) {
            await RunScan();
        }

        private async Task RunScan() {
            bool skipBench = Profile.BenchLevel == BenchmarkLevel.Skip;
            (TextBlock Icon, Border Border, string Label)[] infoItems = new (TextBlock, Border, string)[] {
                (Icon1, Item1, "Windows 情報"),
                (Icon2, Item2, "ライセンス"),
                (Icon3, Item3, "プロセス"),
                (Icon4, Item4, "自動起動"),
                (Icon5, Item5, "サービス"),
                (Icon6, Item6, "通信"),
                (Icon7, Item7, "ストレージ"),
                (Icon8, Item8, "メモリ"),
                (Icon9, Item9, "SMART"),
                (Icon10, Item10, "セキュリティ")
            };
            // With benchmarks this is 12, so the checklist step i=3 shows 3/12*100 = 25%; without
            // them it is 10, and the last checklist step shows 90%.
            int totalSteps = skipBench ? infoItems.Length : infoItems.Length + 2;

            if (skipBench) {
                Dispatcher.Invoke(() => {
                    LblBenchSsd.Text = "SSD 速度計測（スキップ）";
                    LblBenchRam.Text = "メモリ速度計測（スキップ）";
                    SetItemSkipped(Icon11, Item11);
                    SetItemSkipped(Icon12, Item12);
                });
            }

            SystemInfo info = null;
            SystemInfoEngine engine = new SystemInfoEngine();
            Stopwatch scanStopwatch = Stopwatch.StartNew();
            // Collection always runs with BenchmarkLevel.Skip; any benchmarks are run separately
            // below so they can get their own checklist steps.
            Task infoTask = Task.Run(() => {
                info = engine.Collect(BenchmarkLevel.Skip, Profile);
            });

            // The checklist animation is timed independently of the collection: ten items at 300
            // ms take about 3 s, after which the code waits for infoTask however long it still
            // needs.
            for (int i = 0; i < infoItems.Length; i++) {
                TextBlock icon = infoItems[i].Icon;
                Border border = infoItems[i].Border;
                string label = infoItems[i].Label;
                // Invoke is synchronous, so the lambda reads i before the loop advances it.
                Dispatcher.Invoke(() => {
                    TxtCurrentItem.Text = "現在確認中: " + label;
                    SetItemActive(icon, border);
                    UpdateProgress((int)((double)i / totalSteps * 100d));
                });
                await Task.Delay(300);
                Dispatcher.Invoke(() => SetItemDone(icon, border));
            }

            await infoTask;

            if (info != null) {
                CpuBoostCollectExtensions.EnrichOfflineCpuBoost(info);
                SsdTemperatureReader.RecordDiagnosticSample(info);
            }

            // The SSD step shows 10/12*100 = 83%, and the memory step shows 11/12*100, truncated
            // to 91%.
            if (!skipBench && info != null) {
                Dispatcher.Invoke(() => {
                    TxtCurrentItem.Text = "SSD 速度計測中...（時間がかかります）";
                    SetItemActive(Icon11, Item11);
                    UpdateProgress((int)((double)infoItems.Length / totalSteps * 100d));
                });
                await Task.Run(() => {
                    engine.RunSsdBenchmark(info, Profile.BenchLevel, Profile);
                    // A temperature sample is recorded only when the refresh reports success; the
                    // peak is finalised either way.
                    if (engine.RefreshDiskTemperature(info)) {
                        SsdTemperatureReader.RecordDiagnosticSample(info);
                    }
                    SsdTemperatureReader.FinalizeDiagnosticPeak(info);
                });
                Dispatcher.Invoke(() => SetItemDone(Icon11, Item11));

                Dispatcher.Invoke(() => {
                    TxtCurrentItem.Text = "メモリ速度計測中...";
                    SetItemActive(Icon12, Item12);
                    UpdateProgress((int)((double)(infoItems.Length + 1) / totalSteps * 100d));
                });
                await Task.Run(() => engine.RunRamBenchmark(info, Profile.BenchLevel, Profile));
                Dispatcher.Invoke(() => SetItemDone(Icon12, Item12));
            } else if (skipBench && info != null) {
                info.BenchDiskRead = info.BenchDiskWrite = "スキップ";
                info.BenchDiskWriteCache = info.BenchDiskWriteReal = "スキップ";
                info.BenchRamRead = info.BenchRamWrite = "スキップ";
                SsdTemperatureReader.FinalizeDiagnosticPeak(info);
            }

            // The elapsed time covers collection and benchmarks only, not the rule, fetch and
            // assessment stages below.
            scanStopwatch.Stop();
            TimeSpan elapsed = scanStopwatch.Elapsed;
            CollectedInfo = info;

            Dispatcher.Invoke(() => {
                TxtCurrentItem.Text = "ルール評価中...";
                UpdateProgress(95);
            });

            RulePackEvaluation eval = null;
            List<RulePack> loadedPacks = new List<RulePack>();
            if (CollectedInfo != null) {
                await Task.Run(() => {
                    // Auto-detection runs before the loop that reads Profile.EnabledPacks, so the
                    // pack flags reflect whatever it sets.
                    DiagnosticProfileBuilder.ApplyAutoDetection(Profile, CollectedInfo);
                    RulePackEngine ruleEngine = new RulePackEngine();
                    string rulesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rules");
                    ruleEngine.LoadPacks(rulesDir);
                    foreach (RulePack pack in ruleEngine.Packs) {
                        // Every loaded pack stays in the list; only its IsEnabled flag depends on
                        // whether its name is among the profile's enabled packs.
                        pack.IsEnabled = Profile.EnabledPacks.Contains(pack.Name);
                    }
                    loadedPacks = ruleEngine.Packs.ToList();
                    eval = ruleEngine.Evaluate(CollectedInfo);
                });
            }
            Evaluation = eval;
            _loadedRulePacks = loadedPacks;

            if (CollectedInfo != null) {
                Dispatcher.Invoke(() => {
                    // The connectivity check only changes the status text; both fetch helpers are
                    // awaited regardless.
                    TxtCurrentItem.Text = NetworkConnectivityHelper.IsInternetLikelyAvailable() ? "公式スペックを確認中..." : "診断を完了しています...";
                    UpdateProgress(98);
                });
                await OfficialSpecFetchHelper.TryFetchDuringScanAsync(CollectedInfo);
                await CpuBoostFetchHelper.TryFetchDuringScanAsync(CollectedInfo);
            }

            if (CollectedInfo != null) {
                // The values are copied into locals so the worker thread uses them as they stand
                // now, and the property is replaced only after the assessment finishes.
                ScanAssessmentContext assessmentContext = new ScanAssessmentContext();
                SystemInfo infoSnapshot = CollectedInfo;
                RulePackEvaluation evalSnapshot = Evaluation;
                IReadOnlyList<RulePack> packsSnapshot = _loadedRulePacks;
                DiagnosticProfile profileSnapshot = Profile;
                await Task.Run(() => assessmentContext.TryRunAssessment(infoSnapshot, evalSnapshot, packsSnapshot, profileSnapshot));
                AssessmentContext = assessmentContext;
            }

            // The snapshot pipeline runs only after a successful assessment and while the feature
            // flag is on.
            if (CollectedInfo != null && AssessmentContext.AssessmentSucceeded && SnapshotSchemaFeatureFlags.IsSnapshotSchemaV2Enabled) {
                SystemInfo infoSnapshot = CollectedInfo;
                RulePackEvaluation evalSnapshot = Evaluation;
                DiagnosticProfile profileSnapshot = Profile;
                DateTimeOffset collectedAt = DateTimeOffset.Now;
                string snapshotDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Snapshots");
                string appVersion = typeof(ScanWindow).Assembly.GetName().Version?.ToString() ?? "unknown";
                await Task.Run(() => AssessmentContext.TryRunSnapshotV2LivePipeline(infoSnapshot, evalSnapshot, profileSnapshot, "診断", collectedAt, snapshotDir, appVersion));
            }

            // Masking and temp-file cleanup come after assessment and snapshot, so those stages
            // see the info as it was before ApplyMask is called.
            if (CollectedInfo != null && Profile.Settings != null) {
                Profile.Settings.ApplyMask(CollectedInfo);
                Profile.Settings.CleanupTempFiles();
            }

            Dispatcher.Invoke(() => {
                TxtPercent.Text = "100%";
                TxtCurrentItem.Text = "診断完了";
                // This is the same dash pattern UpdateProgress(100) would produce.
                ProgressRing.StrokeDashArray = new DoubleCollection(new double[] { 427d, 0d });
            });

            // Keeps the completed state on screen for 800 ms before the results window opens.
            await Task.Delay(800);

            Dispatcher.Invoke(() => {
                // If collection failed, the results window still opens, with null info and a null
                // evaluation.
                new ScanCompleteWindow(CollectedInfo, elapsed, Profile, Evaluation, AssessmentContext).Show();
                Close();
            });
        }

        private void UpdateProgress(int pct) {
            TxtPercent.Text = pct.ToString() + "%";
            // The two dash lengths always sum to 427; for example, pct 25 gives 106.75 filled and
            // 320.25 empty.
            double filled = pct / 100d * 427d;
            ProgressRing.StrokeDashArray = new DoubleCollection(new double[] { filled, 427d - filled });
        }

        /// <summary>
        /// Marks the row as in progress; SetItemDone later restyles the same icon and border.
        /// </summary>
        private void SetItemActive(TextBlock icon, Border border) {
            icon.Text = "◉";
            icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00E5FF"));
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00E5FF"));
        }

        private void SetItemDone(TextBlock icon, Border border) {
            icon.Text = "✔";
            icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DCAA5"));
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F6E56"));
            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A1E16"));
        }

        /// <summary>
        /// Used only when benchmarks are skipped, before collection starts.
        /// </summary>
        private void SetItemSkipped(TextBlock icon, Border border) {
            icon.Text = "─";
            icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3A5A6A"));
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1C2A3A"));
            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0D1117"));
        }
    }
}
