/*
 * Reads the CPU temperature by polling LibreHardwareMonitor's hardware tree several times,
 * classifying each temperature sensor and picking one by category priority. The reported minimum,
 * maximum and average cover every non-motherboard sensor value seen across all passes. If no
 * sensor qualifies, a single reading from the ACPI thermal zone is tried, then one from
 * Win32_TemperatureProbe. The diagnostic path (Read) caches its result in a static field, and
 * AttachRangeMetadata must be called afterwards to tie that range to a SystemInfo and to rewrite
 * CpuTemperature as the maximum. The display and report formatters read this back to choose
 * between range text and single-value text. RunManualMeasurement reuses the same polling but
 * leaves that cache and the SystemInfo untouched.
 */
using System.Runtime.CompilerServices;
using System.Management;
using LibreHardwareMonitor.Hardware;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// CPU温度を取得する。
/// 取得順:
///   1. LibreHardwareMonitor の Computer クラスで CPU センサーを直接読む
///   2. ACPI 温度ゾーン（MSAcpi_ThermalZoneTemperature）
///   3. WMI Win32_TemperatureProbe
/// </summary>
internal static class CpuTemperatureReader
{
    /// <summary>
    /// Used only in the first log line of ReadViaLibreHardwareMonitor, next to the PawnIoReadiness
    /// description.
    /// </summary>
    private const string LhmVersionLabel = "0.9.7-pre705";

    /// <summary>
    /// Output of one PollTemperatureSamples run. A default instance (no sensor read) has empty
    /// collections, a PassCount of 0 and HasAggregateCpuRange false, so callers check
    /// MergedSamples.Count or HasAggregateCpuRange before using the aggregate numbers.
    /// </summary>
    private sealed class TemperaturePollResult
    {
        /// <summary>
        /// One entry per sensor key, whose Value is the median of that sensor's per-pass values.
        /// </summary>
        public List<SensorSample> MergedSamples { get; init; } = new();
        /// <summary>
        /// Keyed by SensorKey; each list holds one value per pass in which that sensor gave an
        /// in-range reading.
        /// </summary>
        public Dictionary<string, List<double>> PerPassValuesByKey { get; init; } = new();
        /// <summary>
        /// The aggregate fields are the raw extremes and mean over all non-motherboard readings in
        /// every pass, not the per-sensor medians; they stay 0 when HasAggregateCpuRange is false.
        /// </summary>
        public double AggregateCpuMin { get; init; }
        public double AggregateCpuMax { get; init; }
        public double AggregateCpuAvg { get; init; }
        public int PassCount { get; init; }
        public bool HasAggregateCpuRange { get; init; }
    }
    /// <summary>
    /// Eight passes with a sleep only between passes give seven gaps, about 2.8 s of sleeping plus
    /// the sensor update time.
    /// </summary>
    private const int PollPassCount = 8;
    private const int PollSleepMs = 400;

    /// <summary>手動 ON 計測: 自動診断より長く安定させる回数</summary>
    public const int ManualMeasurementPassCount = 10;
    /// <summary>
    /// Ten passes make nine 500 ms gaps (4.5 s); the start log rounds this to 10 × 500 / 1000 = 5
    /// seconds.
    /// </summary>
    public const int ManualMeasurementSleepMs = 500;

    /// <summary>範囲の「下限 〜 上限」表示に使う最低幅（度）</summary>
    private const double RangeDisplayMinSpreadCelsius = 3.0;

    /// <summary>
    /// Embedded in BuildFailureNote's message when PawnIoReadiness reports the driver as not
    /// installed.
    /// </summary>
    public const string PawnIoOfficialUrl = "https://pawnio.eu";

    /// <summary>
    /// Process-wide result of the most recent Read call, overwritten on each call, including by
    /// null. AttachRangeMetadata consumes it, so Read must run first.
    /// </summary>
    private static Reading? _lastReading;

    /// <summary>診断スキャン中の温度範囲を SystemInfo ごとに保持する</summary>
    private static ConditionalWeakTable<SystemInfo, RangeSnapshot> RangeByInfo { get; }
        = new ConditionalWeakTable<SystemInfo, RangeSnapshot>();

    /// <summary>
    /// Result of one read path. Celsius equals MaxCelsius for sensor readings. Single-sample
    /// fallbacks set all four values to the same number with a SamplePassCount of 1.
    /// </summary>
    internal sealed class Reading
    {
        public double Celsius { get; init; }
        public double? MinCelsius { get; init; }
        public double? MaxCelsius { get; init; }
        public double? AvgCelsius { get; init; }
        public int SamplePassCount { get; init; }
        public string SourceLabel { get; init; } = "";

        /// <summary>
        /// Requires at least two passes and a spread of 1 °C. This is separate from the 3 °C
        /// RangeDisplayMinSpreadCelsius that HasRangeStats applies to the stored snapshot.
        /// </summary>
        public bool HasRange =>
            SamplePassCount > 1 &&
            MinCelsius is double min &&
            MaxCelsius is double max &&
            AvgCelsius is double _ &&
            max - min >= 1.0;
    }

    /// <summary>手動温度計測の結果</summary>
    public sealed class ManualMeasurementResult
    {
        /// <summary>
        /// When Success is false, only FailureMessage is set and the numeric fields stay 0. When it
        /// is true, Min, Max and Avg come from the aggregate over all CPU sensors, and SampleCount
        /// is the number of merged CPU sensors, not the number of raw readings.
        /// </summary>
        public bool Success { get; init; }
        public double MinCelsius { get; init; }
        public double MaxCelsius { get; init; }
        public double AvgCelsius { get; init; }
        public int PassCount { get; init; }
        public int SampleCount { get; init; }
        public string? FailureMessage { get; init; }
        public string SourceLabel { get; init; } = "";
    }

    /// <summary>
    /// 参考値扱い（ACPI / WMI 温度プローブ / マザーボード）の温度ソースかどうかを判定する。
    /// </summary>
    public static bool IsReferenceOnlySource(string sourceLabel)
    {
        // Matching is by substring on the label, so any label containing one of these words
        // counts. The labels this class produces that match are "Windows ACPI温度ゾーン", "WMI温度プローブ"
        // and "マザーボードセンサー".
        if (string.IsNullOrWhiteSpace(sourceLabel)) return false;
        return sourceLabel.Contains("ACPI", StringComparison.OrdinalIgnoreCase)
            || sourceLabel.Contains("Windows ACPI", StringComparison.OrdinalIgnoreCase)
            || sourceLabel.Contains("TemperatureProbe", StringComparison.OrdinalIgnoreCase)
            || sourceLabel.Contains("WMI温度プローブ", StringComparison.OrdinalIgnoreCase)
            || sourceLabel.Contains("マザーボード", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Maps ACPI and WMI-probe sources to the system reference-value category; motherboard sources
    /// and every other label fall through to the CPU temperature category.
    /// </summary>
    public static string GetDisplayCategoryLabel(string sourceLabel)
    {
        if (IsReferenceOnlySource(sourceLabel))
        {
            if (sourceLabel.Contains("ACPI", StringComparison.OrdinalIgnoreCase))
                return "システム温度参考値";
            if (sourceLabel.Contains("WMI温度プローブ", StringComparison.OrdinalIgnoreCase) ||
                sourceLabel.Contains("TemperatureProbe", StringComparison.OrdinalIgnoreCase))
                return "システム温度参考値";
            return "CPU温度";
        }

        if (sourceLabel.Contains("CPU", StringComparison.OrdinalIgnoreCase) ||
            sourceLabel.Contains("センサー", StringComparison.OrdinalIgnoreCase))
            return "CPU温度";
        return "CPU温度";
    }

    /// <summary>
    /// Checks run in order and the first substring hit wins. For example, the label
    /// "CPUコアセンサー（Tctl/Tdie）" contains "Tctl" and maps to "CPUセンサー（Tctl）", while "CPUコアセンサー（Tdie）"
    /// falls to the Tdie check and maps to "CPUコアセンサー".
    /// </summary>
    public static string GetDisplaySourceLine(string sourceLabel)
    {
        if (string.IsNullOrWhiteSpace(sourceLabel))
            return "システムセンサー";
        if (sourceLabel.Contains("ACPI", StringComparison.OrdinalIgnoreCase))
            return "Windows ACPI温度ゾーン";
        if (sourceLabel.Contains("WMI温度プローブ", StringComparison.OrdinalIgnoreCase) ||
            sourceLabel.Contains("TemperatureProbe", StringComparison.OrdinalIgnoreCase))
            return "WMI温度プローブ";
        if (sourceLabel.Contains("マザーボード", StringComparison.OrdinalIgnoreCase))
            return "マザーボードセンサー";
        if (sourceLabel.Contains("Package", StringComparison.OrdinalIgnoreCase))
            return "CPU Packageセンサー";
        if (sourceLabel.Contains("Tctl/Tdie", StringComparison.OrdinalIgnoreCase) ||
            sourceLabel.Contains("Tctl", StringComparison.OrdinalIgnoreCase))
            return "CPUセンサー（Tctl）";
        if (sourceLabel.Contains("Tdie", StringComparison.OrdinalIgnoreCase) ||
            sourceLabel.Contains("コア", StringComparison.OrdinalIgnoreCase))
            return "CPUコアセンサー";
        // Catches the remaining sensor labels, such as the "CPU温度センサー" label PickBest gives to the
        // Other category.
        if (sourceLabel.Contains("センサー", StringComparison.OrdinalIgnoreCase))
            return "CPUコアセンサー";
        return "システムセンサー";
    }

    /// <summary>PawnIO 未インストール時にインストール案内を表示するか</summary>
    public static bool ShouldShowPawnIoInstallGuide => !PawnIoReadiness.IsInstalled;

    /// <summary>
    /// Delegates the decision entirely to HardwareSensorDisplayPolicy; nothing here inspects info.
    /// </summary>
    public static bool ShouldPromotePawnIoInstall(SystemInfo info) =>
        HardwareSensorDisplayPolicy.ShouldPromotePawnIoForCpu(info);

    public static string BuildReferenceOnlyUpgradeNote()
    {
        return "上記は Windows ACPI などの参考温度です。CPU ダイ温度を取得するには PawnIO のインストールが必要です。（管理者権限が必要です）";
    }

    /// <summary>
    /// Picks between two messages: one for the driver not being installed, and one for when it is
    /// installed but no read path produced a value.
    /// </summary>
    public static string BuildFailureNote()
    {
        if (!PawnIoReadiness.IsInstalled)
        {
            return "CPU 温度をより正確に取得するには、別途 PawnIO のインストールが必要です。" +
                   "未インストールのため、今回は CPU 温度を表示できませんでした。（管理者権限が必要です・" + PawnIoOfficialUrl + "）";
        }

        return "本ツールの取得経路では CPU 温度を読み取れませんでした。CALRIVAN CPU Validator で詳細確認できます。（SSD の SMART 温度とは別経路です）";
    }

    /// <summary>CPU 温度文字列から °C の値だけ取り出す（ACPI/WMI も同様）。</summary>
    public static bool TryParseCelsius(string? raw, out double celsius)
    {
        // The out value is 0 on every false return.
        celsius = 0;
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得")
            return false;
        // Takes the first signed decimal in the text. For example, "56度" yields 56, and
        // "-5.5°C（ACPI）" yields -5.5; text with no digits fails.
        var m = Regex.Match(raw, @"(-?\d+(?:\.\d+)?)");
        return m.Success && double.TryParse(m.Value, out celsius);
    }

    /// <summary>診断スキャン中の複数回サンプリングによるばらつき表示が使えるか</summary>
    public static bool HasRangeStats(SystemInfo info)
    {
        // A SystemInfo with no attached snapshot never shows range statistics.
        if (!TryGetRangeSnapshot(info, out var snap))
            return false;

        // Example: a snapshot of 44–46 °C over 8 passes has a spread of 2, below 3, so callers
        // show the single maximum; 44–93 °C passes.
        return snap.SamplePassCount > 1 && snap.MaxCelsius - snap.MinCelsius >= RangeDisplayMinSpreadCelsius;
    }

    /// <summary>
    /// CPU 温度の表示文字列。
    /// - 計測範囲が小さい → "診断時最大 45度"
    /// - 計測範囲がある程度ある → "診断時 44〜93度（最大 93度 / 平均 50度）"
    /// </summary>
    public static string FormatDisplayValue(SystemInfo info)
    {
        // The literal "未取得" is the not-acquired marker shared with TryParseCelsius and the other
        // formatters.
        if (info.CpuTemperature == "未取得")
            return "未取得";

        // The range form needs both an attached snapshot and a spread of at least 3 °C. Otherwise
        // the value in CpuTemperature, which AttachRangeMetadata set to the maximum, is parsed and
        // shown as the diagnostic maximum.
        if (TryGetRangeSnapshot(info, out var snap) && HasRangeStats(info))
        {
            return $"診断時 {snap.MinCelsius:F0}〜{snap.MaxCelsius:F0}度" +
                   $"（最大 {snap.MaxCelsius:F0}度 / 平均 {snap.AvgCelsius:F0}度）";
        }

        if (TryParseCelsius(info.CpuTemperature, out var single))
            return $"診断時最大 {single:F0}度";
        // Reached only when CpuTemperature holds no number; the raw text is shown unchanged.
        return info.CpuTemperature;
    }

    /// <summary>UI 補足: 範囲表示のラベル対象</summary>
    public static string FormatDiagnosticTemperatureSourceSuffix(SystemInfo info)
    {
        // Returns an empty string for the not-acquired marker. Otherwise the text chosen here
        // matches the branch that FormatDisplayValue takes through HasRangeStats.
        if (info.CpuTemperature == "未取得")
            return "";
        if (HasRangeStats(info))
            return "診断スキャン中の温度範囲（最大値は右の上限）";
        return "診断スキャン中の最高値";
    }

    /// <summary>マークダウンレポート用</summary>
    public static string FormatReportValue(SystemInfo info)
    {
        if (info.CpuTemperature == "未取得")
            return "未取得";

        // Same range condition as FormatDisplayValue, but the report omits the separate maximum
        // because the upper bound already shows it.
        if (TryGetRangeSnapshot(info, out var snap) && HasRangeStats(info))
        {
            return $"診断中 {snap.MinCelsius:F0}〜{snap.MaxCelsius:F0}度" +
                   $"（平均 {snap.AvgCelsius:F0}度）";
        }

        // Without a range, the stored value is used as is, with the source in full-width
        // parentheses when one is recorded.
        if (string.IsNullOrWhiteSpace(info.CpuTemperatureSource))
            return info.CpuTemperature;

        return $"{info.CpuTemperature}（{info.CpuTemperatureSource}）";
    }

    /// <summary>手動計測結果の表示文字列（UI カードを上書きしない）</summary>
    public static string FormatManualMeasurementDisplay(ManualMeasurementResult result)
    {
        // A null FailureMessage on a failed result falls back to a generic failure text.
        if (!result.Success)
            return result.FailureMessage ?? "手動計測に失敗しました。";

        var passLabel = $"手動計測（{result.PassCount}回）";
        // Example: PassCount 10, Min 41.6, Max 58.2 and Avg 47.4 render as
        // "手動計測（10回）42度～58度（平均47度）" using F0 rounding.
        var main = $"{passLabel}{result.MinCelsius:F0}度～{result.MaxCelsius:F0}度" +
                   $"（平均{result.AvgCelsius:F0}度）";
        return main;
    }

    /// <summary>
    /// ユーザー操作の手動温度計測（診断と完全独立）。
    /// PawnIO + LibreHardwareMonitor の CPU センサーのみ使用。
    /// </summary>
    public static ManualMeasurementResult RunManualMeasurement(
        Action<int, int>? onProgress = null,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        // Wraps the optional logger so that the polling and selection helpers always get a
        // non-null callback.
        void So(string msg) => log?.Invoke(msg);

        // Fails before opening any hardware when PawnIoReadiness reports the driver missing; there
        // is no ACPI or WMI fallback on this path.
        if (!PawnIoReadiness.IsInstalled)
        {
            return new ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測には PawnIO のインストールが必要です。"
            };
        }

        Computer? computer = null;
        try
        {
            So($"手動温度計測開始（{ManualMeasurementPassCount}回 / 約{ManualMeasurementPassCount * ManualMeasurementSleepMs / 1000}秒）");
            // Motherboard sensors are not enabled here, unlike the diagnostic path, so the
            // motherboard fallback never applies.
            computer = new Computer { IsCpuEnabled = true, IsMotherboardEnabled = false };
            computer.Open();

            var pollResult = PollTemperatureSamples(
                computer,
                So,
                ManualMeasurementPassCount,
                ManualMeasurementSleepMs,
                "手動計測",
                onProgress,
                cancellationToken);

            if (pollResult.MergedSamples.Count == 0)
            {
                return new ManualMeasurementResult
                {
                    Success = false,
                    FailureMessage = "CPU 温度センサーを読み取れませんでした。"
                };
            }

            // PickBest is used only to get a source label and to confirm that a CPU category
            // exists; the reported numbers come from the pool aggregate below.
            var cpuSamples = pollResult.MergedSamples.Where(s => s.Category != SensorCategory.MotherboardCpu).ToList();
            var reading = PickBest(cpuSamples, pollResult, So);
            if (reading is null || !pollResult.HasAggregateCpuRange)
            {
                return new ManualMeasurementResult
                {
                    Success = false,
                    FailureMessage = "CPU 温度の集計に失敗しました。"
                };
            }

            // A cancellation that arrives after the last pass still turns into the interrupted
            // result through the catch below.
            cancellationToken.ThrowIfCancellationRequested();

            return new ManualMeasurementResult
            {
                Success = true,
                MinCelsius = pollResult.AggregateCpuMin,
                MaxCelsius = pollResult.AggregateCpuMax,
                AvgCelsius = pollResult.AggregateCpuAvg,
                PassCount = pollResult.PassCount,
                SampleCount = cpuSamples.Count,
                SourceLabel = reading.SourceLabel
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation can come from the check before each pass inside PollTemperatureSamples
            // or from the check above.
            return new ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測を中断しました。"
            };
        }
        catch (Exception ex)
        {
            So("手動温度計測: 例外 " + ex.GetType().Name + ": " + ex.Message);
            return new ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測中にエラーが発生しました。"
            };
        }
        finally
        {
            // Close always runs, even after a failure or a cancellation; any error it raises is
            // swallowed so that it cannot replace the result being returned.
            try { computer?.Close(); } catch { /* ignore */ }
        }
    }

    /// <summary>
    /// 直近の診断読み取りの範囲メタデータを SystemInfo に紐づけ、CpuTemperature を範囲の上限値にする。
    /// </summary>
    public static void AttachRangeMetadata(SystemInfo info)
    {
        // Precondition: Read has already run in this process, and info.CpuTemperature has already
        // been set by its caller.
        if (info is null) throw new ArgumentNullException(nameof(info));

        // With no cached reading, or a not-acquired value, any stale snapshot for this info is
        // dropped, so the formatters fall back to plain text.
        if (_lastReading is null || info.CpuTemperature == "未取得")
        {
            RangeByInfo.Remove(info);
            return;
        }

        StoreRangeSnapshot(info, _lastReading);
        // Example: a cached reading with MaxCelsius 92.6 rewrites CpuTemperature to "93度", which
        // FormatDisplayValue later parses as the maximum.
        var maxLabel = _lastReading.MaxCelsius ?? _lastReading.Celsius;
        // 標準クエリ値は範囲の上限（MaxCelsius）
        info.CpuTemperature = $"{maxLabel:F0}度";
    }

    /// <summary>テスト用: 診断表示と同じ範囲スナップショットを UI 値に紐づける。</summary>
    internal static void AttachTestRangeSnapshot(
        SystemInfo info,
        double minCelsius,
        double maxCelsius,
        double avgCelsius,
        int samplePassCount = 5)
    {
        // GetOrCreateValue reuses an existing snapshot for this info and overwrites all four
        // fields, so repeated calls replace the earlier values.
        var snap = RangeByInfo.GetOrCreateValue(info);
        snap.MinCelsius = minCelsius;
        snap.MaxCelsius = maxCelsius;
        snap.AvgCelsius = avgCelsius;
        snap.SamplePassCount = samplePassCount;
    }

    /// <summary>テスト用: 診断スキャン中の温度範囲（0件なら false）。</summary>
    internal static bool TryGetRangeSnapshotForDisplay(
        SystemInfo info,
        out double minCelsius,
        out double maxCelsius,
        out double avgCelsius)
    {
        // All three outputs are 0 when no snapshot is attached.
        minCelsius = maxCelsius = avgCelsius = 0;
        if (!TryGetRangeSnapshot(info, out var snap))
            return false;
        minCelsius = snap.MinCelsius;
        maxCelsius = snap.MaxCelsius;
        avgCelsius = snap.AvgCelsius;
        return true;
    }

    /// <summary>
    /// Null range values fall back to the single Celsius value. A pass count of 0 or less is stored
    /// as 1, so such a snapshot never passes HasRangeStats.
    /// </summary>
    private static void StoreRangeSnapshot(SystemInfo info, Reading reading)
    {
        var snap = RangeByInfo.GetOrCreateValue(info);
        snap.MinCelsius = reading.MinCelsius ?? reading.Celsius;
        snap.MaxCelsius = reading.MaxCelsius ?? reading.Celsius;
        snap.AvgCelsius = reading.AvgCelsius ?? reading.Celsius;
        snap.SamplePassCount = reading.SamplePassCount > 0 ? reading.SamplePassCount : 1;
    }

    /// <summary>
    /// On a false return, snap is null despite its non-nullable type, so callers must test the
    /// result first.
    /// </summary>
    private static bool TryGetRangeSnapshot(SystemInfo info, out RangeSnapshot snap)
    {
        if (RangeByInfo.TryGetValue(info, out var found) && found is not null)
        {
            snap = found;
            return true;
        }

        snap = null!;
        return false;
    }

    /// <summary>自動診断専用。読み取り結果を範囲メタデータ用に保持する。</summary>
    public static Reading? Read(Action<string>? log = null)
    {
        // The cached value is replaced even when every path fails, so a later AttachRangeMetadata
        // sees null and removes any snapshot.
        var reading = ReadCore(msg => log?.Invoke(msg));
        _lastReading = reading;
        return reading;
    }

    /// <summary>
    /// LibreHardwareMonitor の Computer クラスで CPU 温度を直接読む。
    /// CPU センサーが無い場合はマザーボードセンサーにフォールバックする。
    /// </summary>
    private static Reading? ReadViaLibreHardwareMonitor(Action<string> log)
    {
        Computer? computer = null;
        try
        {
            // The log records which library build and which driver state produced the values that
            // follow.
            log("LibreHardwareMonitor " + LhmVersionLabel + " / " + PawnIoReadiness.DescribeForLog());

            computer = new Computer
            {
                IsCpuEnabled = true,
                IsMotherboardEnabled = true
            };
            computer.Open();
            // Runs the eight-pass diagnostic poll with no progress callback and no cancellation.
            var pollResult = PollTemperatureSamples(computer, log, PollPassCount, PollSleepMs, "診断中");

            if (pollResult.MergedSamples.Count == 0)
            {
                log("LibreHardwareMonitor: 温度センサー0件");
                return null;
            }

            var cpuSamples = pollResult.MergedSamples
                .Where(s => s.Category != SensorCategory.MotherboardCpu)
                .ToList();
            // Tries every non-motherboard category first. PickBest returns null only when this
            // list is empty.
            var cpuReading = PickBest(cpuSamples, pollResult, log);
            if (cpuReading is not null)
                return cpuReading;

            // 最終フォールバック: マザーボードセンサー（env0等）
            var mbSamples = pollResult.MergedSamples
                .Where(s => s.Category == SensorCategory.MotherboardCpu)
                .ToList();
            var mbReading = PickBest(mbSamples, pollResult, log);
            if (mbReading is not null)
            {
                // Copies the motherboard reading with the same values and label. Its range comes
                // from that one sensor's per-pass values, not the CPU aggregate.
                return new Reading
                {
                    Celsius = mbReading.Celsius,
                    MinCelsius = mbReading.MinCelsius,
                    MaxCelsius = mbReading.MaxCelsius,
                    AvgCelsius = mbReading.AvgCelsius,
                    SamplePassCount = mbReading.SamplePassCount,
                    SourceLabel = "マザーボードセンサー"
                };
            }

            log("LibreHardwareMonitor: CPU・マザーボードともに有効な温度センサーなし");
            return null;
        }
        catch (Exception ex)
        {
            // Any exception in opening or polling returns null, which lets ReadCore move on to the
            // ACPI thermal zone.
            log("LibreHardwareMonitor: 例外 " + ex.GetType().Name + ": " + ex.Message);
            return null;
        }
        finally
        {
            try { computer?.Close(); } catch { /* ignore */ }
        }
    }

    /// <summary>
    /// Identifies a sensor across passes by its full hardware path and name. Two sensors with the
    /// same name on one device share a key and are merged by the per-pass median.
    /// </summary>
    private static string SensorKey(SensorSample sample) =>
        sample.HardwarePath + "|" + sample.Name;

    /// <summary>CPU 診断範囲に含めるセンサー（マザー env0 は除外）。</summary>
    private static bool IsCpuRangeSensor(SensorSample sample) =>
        sample.Category != SensorCategory.MotherboardCpu;

    /// <summary>
    /// 診断時と手動計測で共通の温度サンプリング。
    /// 温度センサーを passCount 回読み、センサーごとに中央値を集計する。
    /// </summary>
    private static TemperaturePollResult PollTemperatureSamples(
        Computer computer,
        Action<string> log,
        int passCount,
        int sleepMs,
        string rangeLogLabel,
        Action<int, int>? onProgress = null,
        CancellationToken cancellationToken = default)
    {
        // key = hardwarePath|sensorName, valueList = passごとの値
        var perSensorValues = new Dictionary<string, List<double>>();
        var metadataByKey = new Dictionary<string, SensorSample>();
        // Collects every in-range raw reading from every CPU sensor in every pass. This pool feeds
        // the aggregate minimum, maximum and average.
        var cpuRangeValues = new List<double>();
        // One visitor is reused across passes; each Accept call refreshes the whole tree before
        // values are read.
        var visitor = new HardwareUpdateVisitor();

        for (int pass = 1; pass <= passCount; pass++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var samples = new List<SensorSample>();
            computer.Accept(visitor);   // ハードウェアツリーを再帰更新
            foreach (var hardware in computer.Hardware)
                CollectFromHardware(hardware, samples);

            foreach (var sample in samples)
            {
                if (!IsCpuRangeSensor(sample)) continue;
                // Values of 0 or below, or 120 or above, are treated as invalid readings and never
                // enter any statistic.
                if (sample.Value <= 0 || sample.Value >= 120) continue;
                cpuRangeValues.Add(sample.Value);
            }

            foreach (var group in samples.GroupBy(SensorKey))
            {
                var valuesInThisPass = group
                    .Select(x => x.Value)
                    .Where(v => v > 0 && v < 120)
                    .OrderBy(v => v)
                    .ToList();
                if (valuesInThisPass.Count == 0) continue;
                // Takes the upper middle for an even count. For example, [40, 42, 45, 50] gives
                // index 2, which is 45.
                var centralThisPass = valuesInThisPass[valuesInThisPass.Count / 2];

                var key = group.Key;
                if (!perSensorValues.TryGetValue(key, out var list))
                {
                    list = new List<double>();
                    perSensorValues[key] = list;
                    // Only the first pass in which a key appears sets its metadata; later passes
                    // just append values.
                    metadataByKey[key] = group.First();
                }
                list.Add(centralThisPass);
            }

            // Reports progress after each completed pass, as (pass, total), from 1 up to passCount
            // on the calling thread.
            onProgress?.Invoke(pass, passCount);

            // No sleep after the final pass, so the run takes passCount − 1 sleeps.
            if (pass < passCount)
                Thread.Sleep(sleepMs);
        }

        // If no sensor ever gave an in-range value, the empty default result is returned and
        // nothing is logged.
        if (perSensorValues.Count == 0)
            return new TemperaturePollResult();

        // マージ後の SensorSample は中央値を値として保持
        var mergedSamples = perSensorValues
            .Select(pair =>
            {
                // Each per-sensor list is sorted into a copy, and its upper-middle element becomes
                // the merged value. For example, eight pass values 50, 51, 51, 52, 53, 55, 60, 61
                // give 53.
                var vals = pair.Value.OrderBy(v => v).ToList();
                var central = vals[vals.Count / 2];
                var meta = metadataByKey[pair.Key];
                return new SensorSample
                {
                    Name = meta.Name,
                    HardwarePath = meta.HardwarePath,
                    Value = central,
                    Category = meta.Category
                };
            })
            .Where(s => s.Value > 0 && s.Value < 120)
            .ToList();

        // CPU 全センサー集計（マザー env0 除外）
        var hasAggregateCpuRange = cpuRangeValues.Count > 0;
        // Min, max and average are computed only over a non-empty pool; with no CPU values they
        // stay 0 and the flag is false.
        var aggregateCpuMin = hasAggregateCpuRange
            ? cpuRangeValues.Min()
            : 0.0;
        var aggregateCpuMax = hasAggregateCpuRange
            ? cpuRangeValues.Max()
            : 0.0;
        var aggregateCpuAvg = hasAggregateCpuRange
            ? cpuRangeValues.Average()
            : 0.0;

        // センサーごとの範囲ログ（センサーごとの全値リストから算出）
        foreach (var sample in mergedSamples.OrderBy(s => s.Category).ThenByDescending(s => s.Value))
        {
            // Per-sensor lines are ordered by category priority, hottest first within a category,
            // and show that sensor's own per-pass range.
            if (!perSensorValues.TryGetValue(SensorKey(sample), out var vals)) continue;
            var mn = vals.Min(); var mx = vals.Max(); var av = vals.Average();
            log($"LibreHardwareMonitor: [{sample.Category}] {sample.HardwarePath} / {sample.Name} = {sample.Value:F1}°C" +
                $"（{rangeLogLabel} {mn:F0}〜{mx:F0} / 平均 {av:F0}）");
        }
        if (hasAggregateCpuRange)
        {
            log($"LibreHardwareMonitor: CPU全センサー集計 = {rangeLogLabel} {aggregateCpuMin:F0}〜{aggregateCpuMax:F0}°C" +
                $"（平均 {aggregateCpuAvg:F0} / {passCount}回×{cpuRangeValues.Count}件）");
        }

        return new TemperaturePollResult
        {
            MergedSamples = mergedSamples,
            PerPassValuesByKey = perSensorValues,
            AggregateCpuMin = aggregateCpuMin,
            AggregateCpuMax = aggregateCpuMax,
            AggregateCpuAvg = aggregateCpuAvg,
            PassCount = passCount,
            HasAggregateCpuRange = hasAggregateCpuRange
        };
    }

    /// <summary>ハードウェアとサブハードウェアの温度センサーを再帰的に取得する</summary>
    private static void CollectFromHardware(IHardware hardware, List<SensorSample> sink, string pathPrefix = "")
    {
        // Builds a path such as "Parent > Child" so that sensors on different sub-devices with the
        // same name get distinct keys.
        var currentPath = string.IsNullOrEmpty(pathPrefix)
            ? hardware.Name
            : pathPrefix + " > " + hardware.Name;

        foreach (var sensor in hardware.Sensors)
        {
            if (sensor.SensorType != SensorType.Temperature)
                continue;
            // Temperature sensors that report no value in this update are skipped rather than
            // counted as 0.
            if (!sensor.Value.HasValue)
                continue;

            var name = sensor.Name ?? "";
            var value = sensor.Value.Value;
            sink.Add(new SensorSample
            {
                Name = name,
                HardwarePath = currentPath,
                Value = value,
                Category = ClassifySensor(name, hardware.HardwareType)
            });
        }

        foreach (var sub in hardware.SubHardware)
            CollectFromHardware(sub, sink, currentPath);
    }

    /// <summary>
    /// 温度センサー名・ハードウェア種別からカテゴリを決める。
    /// Tdie/Core/Package（CPU直接）が最優先、マザーボードセンサー（env0等）は補助扱い。
    /// </summary>
    private static SensorCategory ClassifySensor(string name, HardwareType hardwareType)
    {
        // Checks run from most to least specific name match. For example, "Core (Tctl/Tdie)"
        // becomes TctlTdieCombined, even though it also contains "Core".
        var isTctl = name.Contains("Tctl", StringComparison.OrdinalIgnoreCase);

        // CPU ダイ / Tdie（最優先）
        if (name.Contains("Tdie", StringComparison.OrdinalIgnoreCase))
            return isTctl ? SensorCategory.TctlTdieCombined : SensorCategory.Tdie;

        // Tctl のみ
        if (isTctl)
            return SensorCategory.TctlOnly;

        // Package
        if (name.Contains("Package", StringComparison.OrdinalIgnoreCase))
            return SensorCategory.Package;

        // Core
        if (name.Contains("Core", StringComparison.OrdinalIgnoreCase)
            || name.Contains("CCD", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Average", StringComparison.OrdinalIgnoreCase))
            return SensorCategory.Core;

        // マザーボードセンサー（env0 / M/B 等）は補助扱い
        if (hardwareType == HardwareType.Motherboard)
        {
            // ただし「CPU」や「Processor」が入っていればマザーのCPU表記としてあり得る
            if (name.Contains("CPU", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Processor", StringComparison.OrdinalIgnoreCase)
                || name.Contains("System", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Socket", StringComparison.OrdinalIgnoreCase))
                return SensorCategory.MotherboardCpu;
        }

        // Also covers motherboard sensors with no CPU-like word in their name; these stay in the
        // CPU sample list as the lowest-priority choice.
        return SensorCategory.Other;
    }

    /// <summary>
    /// センサーのカテゴリ（PickBest での優先順位順）
    /// 1. Tdie / Tctl/Tdie : CPU ダイ温度
    /// 2. Package         : CPU パッケージ温度
    /// 3. Core            : CPU コア温度
    /// 4. MotherboardCpu  : マザーボードセンサー（env0 等）
    /// 5. TctlOnly        : Tctlのみ
    /// 6. Other           : それ以外（fallback）
    /// </summary>
    private enum SensorCategory
    {
        /// <summary>
        /// The declaration order matches PickBest's priority and also sets the sort order of the
        /// per-sensor log lines.
        /// </summary>
        Tdie,
        TctlTdieCombined,
        Package,
        Core,
        MotherboardCpu,
        TctlOnly,
        Other
    }

    /// <summary>
    /// センサーカテゴリの優先順位で1つ選ぶ
    /// </summary>
    private static Reading? PickBest(List<SensorSample> samples, TemperaturePollResult poll, Action<string> log)
    {
        // An empty list gives null, which is how the callers detect that the motherboard fallback
        // or the next read path is needed.
        if (samples.Count == 0) return null;

        // 優先順位: Tdie > Tctl/Tdie > Package > Core > Motherboard > Tctlのみ > その他
        SensorCategory[] order = {
            SensorCategory.Tdie,
            SensorCategory.TctlTdieCombined,
            SensorCategory.Package,
            SensorCategory.Core,
            SensorCategory.MotherboardCpu,
            SensorCategory.TctlOnly,
            SensorCategory.Other
        };

        // The first category in priority order that has any sample wins; later categories are
        // never examined.
        foreach (var cat in order)
        {
            var inCat = samples.Where(s => s.Category == cat).ToList();
            if (inCat.Count == 0) continue;

            // カテゴリ内の最大値を採用
            var best = inCat.OrderByDescending(s => s.Value).First();

            var label = cat switch
            {
                SensorCategory.Tdie            => "CPUコアセンサー（Tdie）",
                SensorCategory.TctlTdieCombined => "CPUコアセンサー（Tctl/Tdie）",
                SensorCategory.Package         => "CPU Packageセンサー",
                SensorCategory.Core            => "CPUコアセンサー",
                SensorCategory.MotherboardCpu  => "マザーボードセンサー",
                SensorCategory.TctlOnly        => "CPUセンサー（Tctl）",
                _                              => "CPU温度センサー"
            };

            // CPU カテゴリは全センサー全回分の実測範囲。マザーセンサー（env0）は除外する。
            double min;
            double max;
            double avg;
            // Every CPU category reports the pooled range across all CPU sensors rather than the
            // chosen sensor's own range; only a motherboard pick uses its own per-pass values.
            if (poll.HasAggregateCpuRange && cat != SensorCategory.MotherboardCpu)
            {
                min = poll.AggregateCpuMin;
                max = poll.AggregateCpuMax;
                avg = poll.AggregateCpuAvg;
            }
            else if (poll.PerPassValuesByKey.TryGetValue(SensorKey(best), out var passValues) && passValues.Count > 0)
            {
                min = passValues.Min();
                max = passValues.Max();
                avg = passValues.Average();
            }
            else
            {
                // Falls back to the merged median as all three values when no per-pass list is
                // found for the chosen key.
                min = max = avg = best.Value;
            }

            log($"LibreHardwareMonitor: 採用 [{cat}] {best.Name} = {max:F1}°C" +
                (poll.HasAggregateCpuRange && cat != SensorCategory.MotherboardCpu
                    ? $"（全CPUセンサー診断中 {min:F0}〜{max:F0} / 平均 {avg:F0}）"
                    : $"（診断中 {min:F0}〜{max:F0} / 平均 {avg:F0}）"));

            // Celsius is set to the range maximum, so callers that read only Celsius still get the
            // highest value seen.
            return new Reading
            {
                Celsius = max,
                MinCelsius = min,
                MaxCelsius = max,
                AvgCelsius = avg,
                SamplePassCount = poll.PassCount,
                SourceLabel = label
            };
        }

        return null;
    }

    /// <summary>
    /// Used by the ACPI and WMI paths; a pass count of 1 means a range display never shows for
    /// them.
    /// </summary>
    private static Reading? SingleSampleReading(double celsius, string sourceLabel) => new()
    {
        Celsius = celsius,
        MinCelsius = celsius,
        MaxCelsius = celsius,
        AvgCelsius = celsius,
        SamplePassCount = 1,
        SourceLabel = sourceLabel
    };

    private sealed class SensorSample
    {
        public string Name { get; init; } = "";
        public string HardwarePath { get; init; } = "";
        public double Value { get; init; }
        public SensorCategory Category { get; init; }
    }

    /// <summary>LHM Visitor: Computer/Hardware ツリーを再帰的に更新する</summary>
    private sealed class HardwareUpdateVisitor : IVisitor
    {
        /// <summary>
        /// Traverse hands each top-level hardware node to VisitHardware.
        /// </summary>
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }

        public void VisitHardware(IHardware hardware)
        {
            // Refreshes this node's sensor values, then recurses into every sub-hardware node so
            // that nested sensors are current before collection.
            hardware.Update();
            foreach (var sub in hardware.SubHardware)
                sub.Accept(this);
        }

        /// <summary>
        /// Sensors and parameters need no action, because their values are refreshed by
        /// Hardware.Update.
        /// </summary>
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }

    /// <summary>
    /// サンプリング中の最低・最高・平均温度を UI / レポートと共有する範囲スナップショット。
    /// </summary>
    private sealed class RangeSnapshot
    {
        /// <summary>
        /// The fields are mutable because ConditionalWeakTable.GetOrCreateValue builds an empty
        /// instance that is filled in afterwards. The table holds an entry only while its
        /// SystemInfo is reachable.
        /// </summary>
        public double MinCelsius;
        public double MaxCelsius;
        public double AvgCelsius;
        public int SamplePassCount;
    }

    /// <summary>
    /// LibreHardwareMonitor → ACPI → WMI 温度プローブの順に CPU 温度を取得する。
    /// </summary>
    private static Reading? ReadCore(Action<string> log)
    {
        // Each later path runs only when the earlier one returns null, so at most one source
        // supplies the result.
        var lhm = ReadViaLibreHardwareMonitor(log);
        if (lhm is not null)
            return lhm;

        var acpi = ReadViaAcpi(log);
        if (acpi is not null)
            return acpi;

        return ReadViaWmiProbe(log);
    }

    /// <summary>
    /// ACPI 温度ゾーン: WMI root\WMI MSAcpi_ThermalZoneTemperature から温度を取得する。
    /// 値は 0.1K 単位（例: 3293 = 56.1°C）。
    /// </summary>
    private static Reading? ReadViaAcpi(Action<string> log)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature");
            using var results = searcher.Get();
            foreach (ManagementObject obj in results)
            {
                using var objScope = obj;
                var raw = obj["CurrentTemperature"];
                if (raw is null) continue;
                // Subtracts 273.2 K in tenths, then divides by ten. For example, a raw value of
                // 3032 becomes (3032 − 2732) / 10 = 30.0 °C.
                var celsius = (Convert.ToDouble(raw) - 2732) / 10.0;
                log($"ACPI ThermalZone: {celsius:F1}°C");
                // The first zone with an in-range value wins; out-of-range zones are logged and
                // skipped.
                if (celsius > 0 && celsius < 120)
                    return SingleSampleReading(celsius, "Windows ACPI温度ゾーン");
            }
            log("ACPI ThermalZone: 0件");
        }
        catch (Exception ex)
        {
            log($"ACPI ThermalZone: 例外 {ex.GetType().Name}: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// WMI Win32_TemperatureProbe フォールバック
    /// </summary>
    private static Reading? ReadViaWmiProbe(Action<string> log)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                "SELECT CurrentReading FROM Win32_TemperatureProbe");
            using var results = searcher.Get();
            int count = 0;
            foreach (ManagementObject obj in results)
            {
                using var objScope = obj;
                count++;
                var val = obj["CurrentReading"];
                if (val is null) continue;

                // Treats the reading as tenths of a degree. For example, 455 gives 45.5 °C,
                // accepted only within the same 0–120 bounds.
                var celsius = Convert.ToDouble(val) / 10.0;
                log($"WMI TemperatureProbe: {celsius:F1}°C");
                if (celsius > 0 && celsius < 120)
                    return SingleSampleReading(celsius, "WMI温度プローブ");
            }
            // count includes objects whose reading was null or out of range, so "0件" is logged
            // only when the query returned no objects at all.
            if (count == 0)
                log("WMI TemperatureProbe: 0件");
        }
        catch (Exception ex)
        {
            log($"WMI TemperatureProbe: 例外 {ex.GetType().Name}: {ex.Message}");
        }

        return null;
    }
}
