/*
 * Finds characters in report text that fall outside printable ASCII and whitespace, and records
 * them in a failure log. CollectModelIssues resolves the header, section titles, item texts and
 * hardware rows, normalizes each with DiagnosticPdfTextNormalizer.ForPdf and scans it with
 * FindAsciiFallbackCandidates. FormatFailureLog turns the resulting issues, together with an
 * exception and the font names, into text, and WriteFailureLog appends that text to a log file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PelreNix.Assessment;

/// <summary>PDF 用の簡易字形プリフライト（印字可能 ASCII・空白以外の文字を検出）。</summary>
internal static class DiagnosticPdfGlyphPreflight
{
    public static string NormalizeAll(IEnumerable<string?> texts)
    {
        var sb = new StringBuilder();
        foreach (var text in texts)
        {
            if (string.IsNullOrEmpty(text)) continue;
            // AppendLine adds a newline after each text. Null and empty inputs are skipped, so an
            // empty sequence gives an empty string.
            sb.AppendLine(DiagnosticPdfTextNormalizer.ForPdf(text));
        }

        return sb.ToString();
    }

    public static IReadOnlyList<GlyphIssue> CollectModelIssues(
        DiagnosticReportModel model,
        IDiagnosticReportTextResolver textResolver)
    {
        var html = new DiagnosticHtmlLocalizedText(textResolver);
        var issues = new List<GlyphIssue>();
        // Deduplicates by character and section, so a character is reported once per section but
        // again in every other section, keeping the source text of its first occurrence.
        var seen = new HashSet<(char ch, string section)>();

        void Scan(string? value, string section)
        {
            foreach (var issue in FindAsciiFallbackCandidates(DiagnosticPdfTextNormalizer.ForPdf(value), section))
            {
                var key = (issue.Character, issue.Section);
                if (seen.Add(key))
                    issues.Add(issue);
            }
        }

        Scan(html.ReportTitle, "Header.Title");
        Scan(html.FormatReportDateTime(model.ReportMetadata.DiagnosedAt), "Header.DiagnosedAt");
        Scan(html.FormatReportDateTime(model.ReportMetadata.GeneratedAt), "Header.GeneratedAt");
        Scan(html.SourceKindLabel(model.ReportMetadata.SourceKind), "Header.SourceKind");
        Scan(html.SectionConfirmationItems, "Section.Confirmation");
        Scan(html.SectionUnconfirmedItems, "Section.Unconfirmed");
        Scan(html.SectionInformationalItems, "Section.Informational");

        foreach (var item in model.ConfirmationItems
                     .Concat(model.UnconfirmedItems)
                     .Concat(model.InformationalItems))
        {
            Scan(item.Title, "Item." + item.Code + ".Title");
            Scan(item.Description, "Item." + item.Code + ".Description");
        }

        foreach (var section in EnumerateHardwareSections(model.HardwareSections))
        {
            foreach (var row in section.Items)
            {
                // Section names are built from the category and row label, for example
                // Hardware.<category>.<label>.Value for the value column.
                Scan(row.Label, $"Hardware.{section.Category}.{row.Label}");
                Scan(row.Value, $"Hardware.{section.Category}.{row.Label}.Value");
                Scan(row.Description, $"Hardware.{section.Category}.{row.Label}.Description");
            }
        }

        return issues;
    }

    private static IEnumerable<DiagnosticCategorySection> EnumerateHardwareSections(
        DiagnosticHardwareSections sections)
    {
        yield return sections.Hardware;
        yield return sections.Windows;
        yield return sections.License;
        yield return sections.Security;
        yield return sections.Network;
        yield return sections.BasicPerformance;
        yield return sections.Smart;
        yield return sections.OfficialSpecifications;
    }

    public static IReadOnlyList<GlyphIssue> FindAsciiFallbackCandidates(string? text, string section)
    {
        var issues = new List<GlyphIssue>();
        if (string.IsNullOrEmpty(text))
            return issues;

        // Distinct walks UTF-16 chars, so each character is checked once per text, and a character
        // outside the BMP is reported as its two surrogate halves.
        foreach (var ch in text.Distinct())
        {
            // True for space, tab, newline and carriage return, and for 0x21 to 0x7E. For example,
            // 'A' passes, while 'é' (U+00E9) and any kana or kanji are reported.
            var isControlAsciiBesideSpace =
                ch is ' ' or '\t' or '\n' or '\r'
                    ? true
                    : ch is >= (char)0x21 and <= (char)0x7E;

            // char.IsWhiteSpace also lets other Unicode spaces, such as U+3000, through without a
            // report.
            if (!isControlAsciiBesideSpace && !char.IsWhiteSpace(ch))
            {
                issues.Add(new GlyphIssue(ch, FormatUnicode(ch), section, TrimForLog(text)));
            }
        }

        return issues;
    }

    public static string FormatFailureLog(
        Exception ex,
        IReadOnlyList<GlyphIssue> issues,
        string primaryFont,
        string japaneseFont)
    {
        var sb = new StringBuilder();
        sb.AppendLine("MissingGlyph");
        sb.AppendLine($"Message: {ex.Message}");
        sb.AppendLine($"PrimaryFont: {primaryFont}");
        sb.AppendLine($"JapaneseFont: {japaneseFont}");

        // Only the first eight issues are logged, in the order they were collected.
        foreach (var issue in issues.Take(8))
        {
            sb.AppendLine($"Character: {issue.Character}");
            sb.AppendLine($"Unicode: {issue.Unicode}");
            sb.AppendLine($"Font: {primaryFont}/{japaneseFont}");
            sb.AppendLine($"Section: {issue.Section}");
            sb.AppendLine($"SourceText: {issue.SourceText}");
        }

        return sb.ToString();
    }

    public static void WriteFailureLog(string detail)
    {
        try
        {
            // Entries go to PelreNix/Logs/diag_debug.txt under the local application data
            // folder, each with a local timestamp.
            var logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PelreNix", "Logs");
            Directory.CreateDirectory(logDir);
            File.AppendAllText(
                Path.Combine(logDir, "diag_debug.txt"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] PDF {detail}{Environment.NewLine}",
                Encoding.UTF8);
        }
        catch
        {
            // best-effort
        }
    }

    private static string FormatUnicode(char ch)
    {
        // Produces at least four uppercase hex digits, padded with zeros; for example, 'あ' gives
        // U+3042.
        return "U+" + ((int)ch).ToString("X4", CultureInfo.InvariantCulture);
    }

    private static string TrimForLog(string text)
    {
        // Texts longer than 80 chars keep the first 80 plus an ellipsis, so a 100-char text
        // becomes 81 chars.
        return text.Length <= 80 ? text : text[..80] + "…";
    }

    internal sealed record GlyphIssue(char Character, string Unicode, string Section, string SourceText);
}
