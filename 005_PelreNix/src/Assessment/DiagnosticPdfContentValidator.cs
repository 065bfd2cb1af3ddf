/*
 * Checks that PDF bytes yield readable report text and returns the first failure code, or null
 * when every check passes. After the byte-level check in ReportOutputContentValidator, it extracts
 * text from all pages with PdfPig. It then requires non-blank text, no replacement characters, at
 * least one digit, both anchor strings and one of the known status labels.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace PelreNix.Assessment;

internal static class DiagnosticPdfContentValidator
{
    /// <summary>抽出テキストに含まれると文字化けとみなす文字。</summary>
    private static readonly string[] CorruptionMarkers =
    {
        "\uFFFD",  // REPLACEMENT CHARACTER
        "\uFFFE"
    };

    private static readonly string[] RequiredJapaneseAnchors =
    {
        "CALRIVAN PC Inspector",
        "診断日時"
    };

    public static string? ValidateReadableContent(byte[] bytes, DiagnosticReportModel? model = null)
    {
        var head = ReportOutputContentValidator.ValidatePdfBytes(bytes);
        if (head is not null)
            return head;

        string text;
        try
        {
            using var document = PdfDocument.Open(bytes);
            if (document.NumberOfPages < 1)
                return "ZeroPages";

            var sb = new StringBuilder();
            foreach (var page in document.GetPages())
                sb.Append(page.Text);

            // Null characters are stripped before the checks, so text made only of nulls counts as
            // empty.
            text = sb.ToString().Replace("\0", string.Empty, StringComparison.Ordinal);
        }
        catch
        {
            // Any exception while opening or reading the PDF is reported as this code instead of
            // propagating.
            return "PdfTextExtractFailed";
        }

        if (string.IsNullOrWhiteSpace(text))
            return "PdfTextEmpty";

        foreach (var marker in CorruptionMarkers)
        {
            if (text.Contains(marker, StringComparison.Ordinal))
                return "PdfCorruptReplacementChar";
        }

        if (!Regex.IsMatch(text, @"\d"))
            return "PdfMissingDigits";

        foreach (var anchor in RequiredJapaneseAnchors)
        {
            if (!text.Contains(anchor, StringComparison.Ordinal))
                return "PdfMissingAnchor:" + anchor;
        }

        if (!ContainsAnyStatusLabel(text))
            return "PdfMissingStatusLabel";

        return null;
    }

    private static bool ContainsAnyStatusLabel(string text)
    {
        // These are plain substring tests, so 良好 also matches the legacy label 従来方式：良好, and the
        // English labels ignore case.
        return text.Contains("重大警告なし", StringComparison.Ordinal)
            || text.Contains("良好", StringComparison.Ordinal)
            || text.Contains("確認推奨", StringComparison.Ordinal)
            || text.Contains("一部未確認", StringComparison.Ordinal)
            || text.Contains("Review Recommended", StringComparison.OrdinalIgnoreCase)
            || text.Contains("Partially Unverified", StringComparison.OrdinalIgnoreCase);
    }
}
