/*
 * Checks rendered report content before it is written and the bytes read back after writing. Each
 * check returns null when the content is acceptable, or a short error code for the first problem.
 * Text formats must decode as strict UTF-8 and keep the shape their renderer produces: an HTML
 * document, CSV with the renderer's byte order mark and header line, or parseable JSON, which after
 * writing must also pass DiagnosticJsonContractValidator. PDF bytes need the PDF header and
 * end-of-file marker.
 */
using System.Text;
using System.Text.Json;

namespace PelreNix.Assessment;

internal static class ReportOutputContentValidator
{
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    public static string? ValidateHtml(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return "EmptyContent";

        return html.StartsWith("<!DOCTYPE html>", StringComparison.Ordinal)
               && html.Contains("</html>", StringComparison.Ordinal)
            ? null
            : "InvalidHtml";
    }

    public static string? ValidateHtmlBytes(byte[] bytes) => ValidateDecoded(bytes, ValidateHtml);

    public static string? ValidateSummaryCsv(string csv) => ValidateCsv(csv, DiagnosticCsvReportRenderer.SummaryHeaderLine);

    public static string? ValidateSummaryCsvBytes(byte[] bytes) => ValidateDecoded(bytes, ValidateSummaryCsv);

    public static string? ValidateItemsCsv(string csv) => ValidateCsv(csv, DiagnosticCsvReportRenderer.ItemsHeaderLine);

    public static string? ValidateItemsCsvBytes(byte[] bytes) => ValidateDecoded(bytes, ValidateItemsCsv);

    public static string? ValidateJsonString(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return "EmptyContent";

        try
        {
            using var document = JsonDocument.Parse(json);
            return null;
        }
        catch (JsonException)
        {
            return "InvalidJson";
        }
    }

    /// <summary>The written JSON must parse and match the model it was rendered from.</summary>
    public static string? ValidateJsonBytesWithContract(byte[] bytes, DiagnosticReportModel model, IDiagnosticReportTextResolver textResolver)
    {
        var textError = ValidateDecoded(bytes, ValidateJsonString);
        if (textError is not null)
            return textError;

        using var document = JsonDocument.Parse(bytes);
        var result = DiagnosticJsonContractValidator.Validate(document, model, textResolver);
        return result.IsValid ? null : result.ErrorCode ?? "ContractViolation";
    }

    public static string? ValidatePdfBytes(byte[] bytes)
    {
        if (bytes is null || bytes.Length == 0)
            return "EmptyContent";

        if (!bytes.AsSpan().StartsWith("%PDF-"u8))
            return "InvalidPdfHeader";

        // Writers may put a line ending or a little padding after the final marker.
        var tail = bytes.AsSpan(Math.Max(0, bytes.Length - 1024));
        return tail.IndexOf("%%EOF"u8) >= 0 ? null : "InvalidPdfTrailer";
    }

    private static string? ValidateCsv(string csv, string headerLine)
    {
        if (string.IsNullOrEmpty(csv))
            return "EmptyContent";

        return csv.StartsWith(DiagnosticCsvEncoding.Utf8BomCharacter + headerLine + DiagnosticCsvEncoding.LineEnding, StringComparison.Ordinal)
            ? null
            : "CsvHeaderMismatch";
    }

    private static string? ValidateDecoded(byte[] bytes, Func<string, string?> validateText)
    {
        if (bytes is null || bytes.Length == 0)
            return "EmptyContent";

        string text;
        try
        {
            text = StrictUtf8.GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            return "InvalidUtf8";
        }

        return validateText(text);
    }
}
