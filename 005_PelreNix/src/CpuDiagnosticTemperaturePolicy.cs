/*
 * Words the note for a CPU-temperature rule-pack hit from the diagnostic CPU temperature string.
 * Only a reading above 85 degrees gives text; anything lower, or text without a number, gives
 * null, so the hit is dropped. 90 gives the note, 85 does not.
 */
namespace PelreNix;

/// <summary>CPU 温度のルールパック説明生成（総合判定には反映しない）。</summary>
internal static class CpuDiagnosticTemperaturePolicy
{
    public const int ElevatedReportAboveCelsius = 85;

    public static bool ShouldReportElevated(double celsius) => celsius > ElevatedReportAboveCelsius;

    public static string? TryBuildInformationalDescription(string? diagnosticCpuTemperature)
    {
        if (!CpuTemperatureReader.TryParseCelsius(diagnosticCpuTemperature, out var peak) || !ShouldReportElevated(peak))
        {
            return null;
        }

        return $"診断中のCPU温度が {ElevatedReportAboveCelsius}度を超えました（最大 {peak:F0}度）。" +
               "単発測定のため、総合判定には使用していません。";
    }
}
