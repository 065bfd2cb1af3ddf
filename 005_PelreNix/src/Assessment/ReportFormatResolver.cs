/*
 * Maps the settings' ReportFormat text to export formats and derives the historical export list
 * and its button label from that mapping. Unknown, blank or null text falls back to HTML.
 */
namespace PelreNix.Assessment;

/// <summary>
/// <see cref="AppSettings.ReportFormat"/> 文字列から出力形式を解決する。
/// </summary>
public static class ReportFormatResolver
{
    public static IReadOnlyList<ReportFormatKind> FromSettings(AppSettings settings)
        => FromReportFormatString(settings.ReportFormat);

    /// <summary>
    /// 履歴レポート用の出力形式。
    /// HTML 単独の設定では HTML と CSV を出力する。
    /// </summary>
    public static IReadOnlyList<ReportFormatKind> HistoricalExportFormats()
        => HistoricalExportFormats(AppSettings.Load());

    public static IReadOnlyList<ReportFormatKind> HistoricalExportFormats(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var formats = FromSettings(settings);
        // FromReportFormatString always yields one format, so only a lone HTML gets a CSV summary
        // added. For example, PDF stays [Pdf].
        if (formats.Count == 1 && formats[0] == ReportFormatKind.Html)
            return new[] { ReportFormatKind.Html, ReportFormatKind.CsvSummary };
        return formats;
    }

    /// <summary>
    /// 履歴レポート出力ボタンのラベル。
    /// </summary>
    public static string HistoricalExportButtonLabel(AppSettings settings)
    {
        var formats = HistoricalExportFormats(settings);
        // The HTML plus CSV pair gets a shorter fixed label than joining the format labels would
        // give (HTML／CSV Summary). Any other list, such as [Json], becomes JSON followed by the
        // suffix.
        if (formats.Count == 2
            && formats.Contains(ReportFormatKind.Html)
            && formats.Contains(ReportFormatKind.CsvSummary))
            return "HTML／CSVを出力（新形式）";

        var labels = formats.Select(ReportGenerationResultPresenter.GetFormatLabel);
        return string.Join("／", labels) + "を出力（新形式）";
    }

    public static IReadOnlyList<ReportFormatKind> FromReportFormatString(string? format)
    {
        // Trim and uppercase make " pdf " match PDF. Null passes through ?. and falls to the
        // default HTML arm.
        return format?.Trim().ToUpperInvariant() switch
        {
            "PDF" => new[] { ReportFormatKind.Pdf },
            "CSV" => new[] { ReportFormatKind.CsvSummary },
            "JSON" => new[] { ReportFormatKind.Json },
            "HTML" => new[] { ReportFormatKind.Html },
            _ => new[] { ReportFormatKind.Html }
        };
    }
}
