/*
 * Tracks SSD SMART temperature across a diagnostic run, formats it for screen and report, and runs
 * a blocking on-demand measurement. Each RecordDiagnosticSample call folds one reading into a
 * running min, max and average kept for that SystemInfo instance in a weak table. Those statistics
 * disappear with the object and add no field to it. FinalizeDiagnosticPeak writes the peak back
 * into DiskTemperature and keeps a process-wide copy, which AttachRangeMetadata later copies onto
 * another SystemInfo instance. The formatters show a range only when more than one sample was
 * recorded; otherwise they fall back to the single stored value.
 */
using System.Runtime.CompilerServices;
using System.Management;

namespace PelreNix;

/// <summary>診断実行中の SSD SMART 温度に対する加算メタデータ。レポート・Pro データ契約は変更しない。</summary>
public static class SsdTemperatureCollectExtensions
{
    /// <summary>SMART 温度を診断用にサンプリングし、Storage スコア等の参照用に最大値を反映する。</summary>
    public static void EnrichDiagnosticDiskTemperature(this SystemInfo info)
    {
        // The current reading is recorded before finalizing, so a single call leaves one sample
        // whose peak equals that reading; a range appears only after repeated calls on the same
        // instance.
        SsdTemperatureReader.RecordDiagnosticSample(info);
        SsdTemperatureReader.FinalizeDiagnosticPeak(info);
    }
}

/// <summary>ユーザー明示操作の SSD 温度手動計測（リフレッシュボタン）。</summary>
public static class SsdTemperatureReader
{
    /// <summary>
    /// RunManualMeasurement makes up to ten reads with 500 ms waits between them, so one run sleeps
    /// about 4.5 seconds in total.
    /// </summary>
    public const int ManualMeasurementPassCount = 10;
    public const int ManualMeasurementSleepMs = 500;

    /// <summary>
    /// Keyed by object identity, so a different SystemInfo instance does not see this instance's
    /// statistics.
    /// </summary>
    private static readonly ConditionalWeakTable<SystemInfo, DiagnosticRangeSnapshot> RangeByInfo = new();

    /// <summary>
    /// A copy taken at the last finalize and shared by every SystemInfo; it stays until the next
    /// finalize replaces it.
    /// </summary>
    private static DiagnosticRangeSnapshot? _lastFinalizedSnapshot;

    /// <summary>
    /// PassCount counts readings that parsed, not passes attempted.
    /// </summary>
    public sealed class ManualMeasurementResult
    {
        public bool Success { get; init; }

        public double MinCelsius { get; init; }

        public double MaxCelsius { get; init; }

        public double AvgCelsius { get; init; }

        public int PassCount { get; init; }

        public string? SourceLabel { get; init; }

        public string? FailureMessage { get; init; }
    }

    internal sealed class DiagnosticRangeSnapshot
    {
        public double MinCelsius { get; set; }

        public double MaxCelsius { get; set; }

        public double AvgCelsius { get; set; }

        public int SampleCount { get; set; }

        public string? SourceLabel { get; set; }
    }

    /// <summary>
    /// Takes the first number in the text, including sign and decimals, so "48度" gives 48; blank
    /// text and the not-available marker return false.
    /// </summary>
    public static bool TryParseCelsius(string? raw, out double celsius)
    {
        celsius = 0;
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得")
        {
            return false;
        }

        var match = System.Text.RegularExpressions.Regex.Match(raw, @"(-?\d+(?:\.\d+)?)");
        return match.Success && double.TryParse(match.Groups[1].Value, out celsius);
    }

    public static void RecordDiagnosticSample(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        if (!TryParseCelsius(info.DiskTemperature, out var celsius))
        {
            return;
        }

        // GetOrCreateValue creates an empty snapshot on this instance's first reading.
        var snapshot = RangeByInfo.GetOrCreateValue(info);
        if (snapshot.SampleCount == 0)
        {
            snapshot.MinCelsius = snapshot.MaxCelsius = snapshot.AvgCelsius = celsius;
            snapshot.SampleCount = 1;
        }
        else
        {
            snapshot.MinCelsius = Math.Min(snapshot.MinCelsius, celsius);
            snapshot.MaxCelsius = Math.Max(snapshot.MaxCelsius, celsius);
            // Running mean example: an average of 40 over two samples plus a reading of 46 gives
            // (80 + 46) / 3 = 42.
            snapshot.AvgCelsius = (snapshot.AvgCelsius * snapshot.SampleCount + celsius) / (snapshot.SampleCount + 1);
            snapshot.SampleCount++;
        }

        // A blank source keeps the last non-blank label.
        if (!string.IsNullOrWhiteSpace(info.DiskTemperatureSource))
        {
            snapshot.SourceLabel = info.DiskTemperatureSource;
        }
    }

    public static void FinalizeDiagnosticPeak(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        if (!RangeByInfo.TryGetValue(info, out var snapshot) || snapshot.SampleCount == 0)
        {
            return;
        }

        // The stored temperature becomes the rounded peak; for example, a 47.6 maximum is stored
        // as "48度", so later parsing reads the peak rather than the latest sample.
        info.DiskTemperature = $"{snapshot.MaxCelsius:F0}度";
        if (!string.IsNullOrWhiteSpace(snapshot.SourceLabel))
        {
            info.DiskTemperatureSource = snapshot.SourceLabel;
        }

        // A copy is stored so that later samples on the same instance do not change the values
        // AttachRangeMetadata passes on.
        _lastFinalizedSnapshot = new DiagnosticRangeSnapshot
        {
            MinCelsius = snapshot.MinCelsius,
            MaxCelsius = snapshot.MaxCelsius,
            AvgCelsius = snapshot.AvgCelsius,
            SampleCount = snapshot.SampleCount,
            SourceLabel = snapshot.SourceLabel
        };
    }

    /// <summary>
    /// One sample gives no range, so more than one is required here, in the range getter and in
    /// both formatters.
    /// </summary>
    public static bool HasRangeStats(SystemInfo info)
        => RangeByInfo.TryGetValue(info, out var snapshot) && snapshot.SampleCount > 1;

    public static bool TryGetRangeSnapshotForDisplay(SystemInfo info, out double minCelsius, out double maxCelsius, out double avgCelsius)
    {
        minCelsius = maxCelsius = avgCelsius = 0;
        if (!RangeByInfo.TryGetValue(info, out var snapshot) || snapshot.SampleCount <= 1)
        {
            return false;
        }

        minCelsius = snapshot.MinCelsius;
        maxCelsius = snapshot.MaxCelsius;
        avgCelsius = snapshot.AvgCelsius;
        return true;
    }

    public static void AttachRangeMetadata(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        // With no finalized run or no temperature, any existing range for this instance is
        // removed, so the formatters fall back to the single value.
        if (_lastFinalizedSnapshot is null || info.DiskTemperature == "未取得")
        {
            RangeByInfo.Remove(info);
            return;
        }

        // Copies the last finalized statistics field by field into this instance's entry,
        // whichever SystemInfo produced them.
        var snapshot = RangeByInfo.GetOrCreateValue(info);
        snapshot.MinCelsius = _lastFinalizedSnapshot.MinCelsius;
        snapshot.MaxCelsius = _lastFinalizedSnapshot.MaxCelsius;
        snapshot.AvgCelsius = _lastFinalizedSnapshot.AvgCelsius;
        snapshot.SampleCount = _lastFinalizedSnapshot.SampleCount;
        snapshot.SourceLabel = _lastFinalizedSnapshot.SourceLabel;
    }

    public static string FormatDisplayValue(SystemInfo info)
    {
        if (info.DiskTemperature == "未取得")
        {
            return "未取得";
        }

        if (RangeByInfo.TryGetValue(info, out var snapshot) && snapshot.SampleCount > 1)
        {
            // A min and max less than half a degree apart would print the same rounded value
            // twice, so only the peak is shown.
            if (Math.Abs(snapshot.MaxCelsius - snapshot.MinCelsius) < 0.5)
            {
                return $"診断時最大 {snapshot.MaxCelsius:F0}度";
            }

            return $"診断時 {snapshot.MinCelsius:F0}〜{snapshot.MaxCelsius:F0}度" +
                   $"（最大 {snapshot.MaxCelsius:F0}度 / 平均 {snapshot.AvgCelsius:F0}度）";
        }

        // Without range statistics, a parsable value is presented as the peak, matching what
        // FinalizeDiagnosticPeak stores.
        if (TryParseCelsius(info.DiskTemperature, out var peak))
        {
            return $"診断時最大 {peak:F0}度";
        }

        return info.DiskTemperature;
    }

    public static string FormatReportValue(SystemInfo info)
    {
        if (info.DiskTemperature == "未取得")
        {
            return "未取得";
        }

        if (RangeByInfo.TryGetValue(info, out var snapshot) && snapshot.SampleCount > 1)
        {
            // The report form leaves out the separate maximum, because the end of the range
            // already gives it.
            return $"診断中 {snapshot.MinCelsius:F0}〜{snapshot.MaxCelsius:F0}度" +
                   $"（平均 {snapshot.AvgCelsius:F0}度）";
        }

        // Without a range, the raw value is shown, followed by its source in parentheses when one
        // is known.
        return string.IsNullOrWhiteSpace(info.DiskTemperatureSource)
            ? info.DiskTemperature
            : $"{info.DiskTemperature}（{info.DiskTemperatureSource}）";
    }

    public static string FormatManualMeasurementDisplay(ManualMeasurementResult result)
    {
        if (!result.Success)
        {
            return result.FailureMessage ?? "手動計測に失敗しました。";
        }

        return $"手動計測（{result.PassCount}回）{result.MinCelsius:F0}度～{result.MaxCelsius:F0}度" +
               $"（平均{result.AvgCelsius:F0}度）";
    }

    /// <summary>
    /// ユーザー明示操作（リフレッシュ）時のみ呼び出す。診断実行には使用しない。
    /// 温度読み取りのみを実行し、温度・評価スコア以外の SystemInfo は変更しない。
    /// </summary>
    public static ManualMeasurementResult RunManualMeasurement(
        SystemInfo info,
        Action<int, int>? onProgress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(info);

        // Each sample keeps the source label seen with it, so the result can report where the
        // readings came from.
        var samples = new List<(double Celsius, string? Source)>();
        var engine = new SystemInfoEngine();

        try
        {
            for (var pass = 1; pass <= ManualMeasurementPassCount; pass++)
            {
                // Cancellation is checked once per pass, before the read, so a request made during
                // a wait takes effect at the next pass.
                cancellationToken.ThrowIfCancellationRequested();
                onProgress?.Invoke(pass, ManualMeasurementPassCount);

                // RefreshDiskTemperature updates info itself, and the new value is read back from
                // info.DiskTemperature; a pass whose refresh fails or whose text does not parse
                // adds no sample.
                if (engine.RefreshDiskTemperature(info) &&
                    TryParseCelsius(info.DiskTemperature, out var celsius))
                {
                    samples.Add((celsius, info.DiskTemperatureSource));
                }

                // There is no wait after the last pass.
                if (pass < ManualMeasurementPassCount)
                {
                    Thread.Sleep(ManualMeasurementSleepMs);
                }
            }
        }
        catch (OperationCanceledException)
        {
            return new ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "手動計測を中断しました。"
            };
        }

        // No pass produced a parsable reading.
        if (samples.Count == 0)
        {
            return new ManualMeasurementResult
            {
                Success = false,
                FailureMessage = "SSD温度をSMARTから取得できませんでした。"
            };
        }

        var min = samples.Min(s => s.Celsius);
        var max = samples.Max(s => s.Celsius);
        var avg = samples.Average(s => s.Celsius);
        // The latest non-blank source is used. When there is none, LastOrDefault returns a default
        // tuple with a null source, and the last sample's own source is taken instead.
        var source = samples.LastOrDefault(s => !string.IsNullOrWhiteSpace(s.Source)).Source
                     ?? samples[^1].Source;

        return new ManualMeasurementResult
        {
            Success = true,
            MinCelsius = min,
            MaxCelsius = max,
            AvgCelsius = avg,
            PassCount = samples.Count,
            SourceLabel = source
        };
    }

    /// <summary>
    /// ユニットテスト専用。温度表示の切替規則が診断ワークフローと独立していることを検証する。
    /// </summary>
    internal static void AttachTestRangeSnapshot(
        SystemInfo info,
        double minCelsius,
        double maxCelsius,
        double avgCelsius,
        int sampleCount = 2)
    {
        // The sample count defaults to 2, so the range formatting branch is taken.
        var snapshot = RangeByInfo.GetOrCreateValue(info);
        snapshot.MinCelsius = minCelsius;
        snapshot.MaxCelsius = maxCelsius;
        snapshot.AvgCelsius = avgCelsius;
        snapshot.SampleCount = sampleCount;
        snapshot.SourceLabel = "テスト";
    }
}
