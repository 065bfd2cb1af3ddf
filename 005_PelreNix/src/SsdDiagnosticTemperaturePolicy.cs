/*
 * Words SSD temperature notices from a diagnostic temperature string, using two thresholds. Above
 * 60 degrees counts as elevated; above 55 up to 60 gets a milder light-load advisory. Each builder
 * returns null outside its band, so at most one of them produces text for a given reading: 62
 * gives the elevated notice, 58 or exactly 60 gives the advisory, and 55 gives neither.
 */
using System.Text.Json;
using PelreNix.FleaMarket;

namespace PelreNix;

/// <summary>SSD 温度とルールパックの説明生成（Core 診断ワークフローとは分離）。</summary>
internal static class SsdDiagnosticTemperaturePolicy
{
    public const int LightLoadGuideMaxCelsius = 55;

    public const int ElevatedReportAboveCelsius = 60;

    /// <summary>Pro セキュリティルールパック向け「目立つ異常」判定（診断実行中の最大SMARTから算出）。</summary>
    public static bool ShouldReportElevated(double celsius) => celsius > ElevatedReportAboveCelsius;

    /// <summary>軽負荷参考ガイド向け（55度超・60度以下。異常判定とは無関係）。</summary>
    public static bool ShouldReportAboveLightLoadGuide(double celsius) => celsius > LightLoadGuideMaxCelsius;

    public static string FormatElevatedPeakNotice(double peakCelsius)
        => $"診断中のSSD SMART温度が {ElevatedReportAboveCelsius}度を超えました（最大 {peakCelsius:F0}度）。";

    public static string FormatLightLoadAdvisory(double peakCelsius)
        => $"診断中のSSD SMART温度は {peakCelsius:F0}度です" +
           $"（軽負荷時の目安 {LightLoadGuideMaxCelsius}度をやや超え）。";

    /// <summary>ルールパックの説明文（単発 SMART ベース。総合判定には反映しない）。</summary>
    public static string? TryBuildRulePackDescription(string? diagnosticDiskTemperature)
    {
        // Returns null for unparsable text or a peak of 60 or less.
        if (!TryParseDiagnostic(diagnosticDiskTemperature, out var peak) || !ShouldReportElevated(peak))
        {
            return null;
        }

        return $"{FormatElevatedPeakNotice(peak)} 単発SSD温度に基づくため、総合判定には使用していません。";
    }

    /// <summary>診断レポート向け（60度超は対象外）。</summary>
    public static string? TryBuildLightLoadDescription(string? diagnosticDiskTemperature)
    {
        if (!TryParseDiagnostic(diagnosticDiskTemperature, out var peak) ||
            !ShouldReportAboveLightLoadGuide(peak) ||
            ShouldReportElevated(peak))
        {
            return null;
        }

        return FormatLightLoadAdvisory(peak) + " 単発測定のため、総合判定には使用していません。";
    }

    /// <summary>
    /// Uses the same first-number parser as the temperature reader, so strings such as "48度" parse.
    /// </summary>
    private static bool TryParseDiagnostic(string? raw, out double peak) =>
        SsdTemperatureReader.TryParseCelsius(raw, out peak);
}
