/*
 * Turns a report generation result into user-facing text: a headline from the overall status, one
 * line per file, and path helpers for opening outputs. Each text method has one overload that
 * takes a resolver and one that uses a Japanese resolver. The render-failure headline and each
 * failed file's reason are chosen from file error codes. PDF render errors also get a trimmed
 * detail block appended.
 */
using System.IO;

namespace PelreNix.Assessment;

/// <summary>
/// <see cref="ReportGenerationResult"/> をUI文言へ変換する。
/// </summary>
public static class ReportGenerationResultPresenter
{
    /// <summary>
    /// This property is expression-bodied, so every access asks the factory for a new resolver
    /// instead of caching one.
    /// </summary>
    private static IDiagnosticReportTextResolver JapaneseResolver
        => DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese);

    public static string GetHeadline(ReportGenerationResult result, ReportExportUiKind kind)
        => GetHeadline(result, kind, JapaneseResolver);

    public static string GetHeadline(
        ReportGenerationResult result,
        ReportExportUiKind kind,
        IDiagnosticReportTextResolver resolver)
    {
        // Success and the generic fallback depend on the UI kind. Access, write and path failures
        // share one message, and render failures are refined by the failing file's error code.
        return result.OverallStatus switch
        {
            ReportGenerationStatus.Success => kind == ReportExportUiKind.Historical
                ? resolver.Get(ReportTextKey.ExportResult_SavedHistory)
                : resolver.Get(ReportTextKey.ExportResult_SavedDiagnostic),
            ReportGenerationStatus.PartialSuccess => resolver.Get(ReportTextKey.ExportResult_PartialSuccess),
            ReportGenerationStatus.AccessDenied
                or ReportGenerationStatus.WriteFailed
                or ReportGenerationStatus.InvalidOutputPath => resolver.Get(ReportTextKey.ExportResult_SaveFailedAccess),
            ReportGenerationStatus.RenderFailed => BuildRenderFailedHeadline(result, resolver),
            _ => kind == ReportExportUiKind.Historical
                ? resolver.Get(ReportTextKey.ExportResult_HistoryCreateFailed)
                : resolver.Get(ReportTextKey.ExportResult_SaveFailedGeneric)
        };
    }

    public static string GetHistoricalReadFailureMessage()
        => GetHistoricalReadFailureMessage(JapaneseResolver);

    public static string GetHistoricalReadFailureMessage(IDiagnosticReportTextResolver resolver)
        => resolver.Get(ReportTextKey.ExportResult_HistorySourceFailed);

    public static string GetMissingLiveSessionMessage()
        => GetMissingLiveSessionMessage(JapaneseResolver);

    public static string GetMissingLiveSessionMessage(IDiagnosticReportTextResolver resolver)
        => resolver.Get(ReportTextKey.ExportResult_NoDiagnosticResult);

    private static string BuildRenderFailedHeadline(ReportGenerationResult result)
        => BuildRenderFailedHeadline(result, JapaneseResolver);

    private static string BuildRenderFailedHeadline(
        ReportGenerationResult result,
        IDiagnosticReportTextResolver resolver)
    {
        // Only the first failed file is used. If no file failed, the null code falls to the
        // generic save-failed text.
        var failed = result.Files.FirstOrDefault(file => file.Status == ReportFileStatus.Failed);
        return failed?.ErrorCode switch
        {
            "FontFileMissing" => resolver.Get(ReportTextKey.ExportResult_PdfFontsMissing),
            "FontUnavailable" or "FontRegistrationFailed" => resolver.Get(ReportTextKey.ExportResult_PdfFontLoadFailed),
            "SourceCapabilityViolation" or "NotStoredInSourceOnLive" => resolver.Get(ReportTextKey.ExportResult_PdfInsufficientData),
            "MissingGlyph" => resolver.Get(ReportTextKey.ExportResult_PdfGlyphFailed),
            "PdfContentValidationFailed" => resolver.Format(
                ReportTextKey.Format_ExportResult_SaveFailedPdfValidation,
                "PdfContentValidationFailed"),
            _ => resolver.Get(ReportTextKey.ExportResult_SaveFailedGeneric)
        };
    }

    public static string BuildDetailsMessage(ReportGenerationResult result)
        => BuildDetailsMessage(result, JapaneseResolver);

    public static string BuildDetailsMessage(ReportGenerationResult result, IDiagnosticReportTextResolver resolver)
    {
        // No files gives an empty string, which BuildFullMessage treats as no details, so it
        // returns the headline alone.
        if (result.Files.Count == 0)
            return string.Empty;

        return string.Join("\n", result.Files.Select(file => FormatFileLine(file, resolver)));
    }

    public static string BuildFullMessage(ReportGenerationResult result, ReportExportUiKind kind)
        => BuildFullMessage(result, kind, JapaneseResolver);

    public static string BuildFullMessage(
        ReportGenerationResult result,
        ReportExportUiKind kind,
        IDiagnosticReportTextResolver resolver)
    {
        var headline = GetHeadline(result, kind, resolver);
        var details = BuildDetailsMessage(result, resolver);
        if (string.IsNullOrWhiteSpace(details))
            return headline;
        return headline + "\n\n" + details;
    }

    public static string GetOpenFolderPrompt(ReportGenerationResult result)
        => GetOpenFolderPrompt(result, JapaneseResolver);

    public static string GetOpenFolderPrompt(
        ReportGenerationResult result,
        IDiagnosticReportTextResolver resolver)
    {
        // Unlike GetHeadline, this ignores the UI kind, so Success maps to the saved-diagnostic
        // text for historical exports too.
        return result.OverallStatus switch
        {
            ReportGenerationStatus.PartialSuccess => resolver.Get(ReportTextKey.ExportResult_PartialSuccess),
            ReportGenerationStatus.Success => resolver.Get(ReportTextKey.ExportResult_SavedDiagnostic),
            _ => resolver.Get(ReportTextKey.ExportResult_SaveFailedGeneric)
        };
    }

    public static IReadOnlyList<string> GetOpenableOutputPaths(ReportGenerationResult result)
    {
        // Keeps only successful files with a non-blank path. ToArray materialises the list so
        // callers do not re-run the query.
        return result.Files
            .Where(file => file.Status == ReportFileStatus.Success
                && !string.IsNullOrWhiteSpace(file.OutputPath))
            .Select(file => file.OutputPath!)
            .ToArray();
    }

    public static string? GetPrimaryOutputDirectory(ReportGenerationResult result)
    {
        var first = result.Files.FirstOrDefault(file =>
            file.Status == ReportFileStatus.Success && !string.IsNullOrWhiteSpace(file.OutputPath));
        // Returns the directory of the first successful file with a path, or null when none
        // qualifies.
        return first?.OutputPath is null ? null : Path.GetDirectoryName(first.OutputPath);
    }

    public static string FormatFileLine(ReportFileResult file)
        => FormatFileLine(file, JapaneseResolver);

    public static string FormatFileLine(ReportFileResult file, IDiagnosticReportTextResolver resolver)
    {
        var label = GetFormatLabel(file.FormatKind);
        // Skipped files use the profile-unavailable text. Any status other than the three named
        // uses the failed line with the status name as the reason.
        return file.Status switch
        {
            ReportFileStatus.Success => resolver.Format(
                ReportTextKey.Format_ExportResult_SuccessFileLine,
                label,
                Path.GetFileName(file.OutputPath)),
            ReportFileStatus.Skipped => resolver.Format(
                ReportTextKey.Format_ExportResult_ProfileUnavailable,
                label),
            ReportFileStatus.Failed => resolver.Format(
                ReportTextKey.Format_ExportResult_FailedFileLine,
                label,
                DescribeFailure(file, resolver)),
            _ => resolver.Format(ReportTextKey.Format_ExportResult_FailedFileLine, label, file.Status.ToString())
        };
    }

    internal static string DescribeFailure(ReportFileResult file)
        => DescribeFailure(file, JapaneseResolver);

    internal static string DescribeFailure(ReportFileResult file, IDiagnosticReportTextResolver resolver)
    {
        // Codes are matched exactly. Both the empty string and null get the plain save-failed
        // text, and any unlisted code is shown together with the code itself.
        var reason = file.ErrorCode switch
        {
            "FontFileMissing" => resolver.Get(ReportTextKey.ExportResult_SaveFailedFontMissing),
            "FontUnavailable" or "FontRegistrationFailed" => resolver.Get(ReportTextKey.ExportResult_SaveFailedFontLoad),
            "MissingGlyph" or "RenderFailed" or "PdfContentValidationFailed" => resolver.Format(
                ReportTextKey.Format_ExportResult_SaveFailedPdfRender,
                file.ErrorCode ?? "RenderFailed"),
            "AccessDenied" => resolver.Get(ReportTextKey.ExportResult_SaveFailedAccessDenied),
            "InvalidOutputDirectory" or "InvalidOutputPath" or "OutputDirectoryNotFound" =>
                resolver.Get(ReportTextKey.ExportResult_SaveFailedInvalidPath),
            "FinalFileAlreadyExists" or "TemporaryFileAlreadyExists" =>
                resolver.Get(ReportTextKey.ExportResult_SaveFailedFileExists),
            "PdfParseFailed" or "UnsupportedPdfVersion" or "MissingPdfEof" or "PdfTooSmall" =>
                resolver.Format(ReportTextKey.Format_ExportResult_SaveFailedPdfValidation, file.ErrorCode),
            "" or null => resolver.Get(ReportTextKey.ExportResult_SaveFailed),
            _ => resolver.Format(ReportTextKey.Format_ExportResult_SaveFailedWithCode, file.ErrorCode)
        };
        // Only the three render-type codes get their detail appended, on a new line after the
        // reason and only when the detail is non-blank.
        if (string.Equals(file.ErrorCode, "MissingGlyph", StringComparison.Ordinal)
            || string.Equals(file.ErrorCode, "RenderFailed", StringComparison.Ordinal)
            || string.Equals(file.ErrorCode, "PdfContentValidationFailed", StringComparison.Ordinal))
        {
            if (!string.IsNullOrWhiteSpace(file.ErrorDetail))
                return reason + System.Environment.NewLine + TrimErrorDetailForUi(file.ErrorDetail!);
        }

        return reason;
    }

    private static string TrimErrorDetailForUi(string detail)
    {
        // Splits on \n and strips a trailing \r, so both line-ending styles work, then drops blank
        // lines and keeps at most 12. For example, "a\r\n\r\nb" becomes the two lines a and b.
        var lines = detail.Split('\n')
            .Select(l => l.TrimEnd('\r'))
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Take(12);
        return string.Join(System.Environment.NewLine, lines);
    }

    /// <summary>
    /// An unknown enum value falls back to its name.
    /// </summary>
    public static string GetFormatLabel(ReportFormatKind format) => format switch
    {
        ReportFormatKind.Html => "HTML",
        ReportFormatKind.CsvSummary => "CSV Summary",
        ReportFormatKind.CsvItems => "CSV Items",
        ReportFormatKind.Pdf => "PDF",
        ReportFormatKind.Json => "JSON",
        _ => format.ToString()
    };
}
