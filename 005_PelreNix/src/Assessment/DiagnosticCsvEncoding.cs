/*
 * Produces the two CSV reports for a diagnosis: DiagnosticCsvEncoding formats single cells and
 * rows, DiagnosticCsvRenderResult carries either both documents or a failure code, and
 * DiagnosticCsvReportRenderer drives the work. Render first checks the model and profile, then
 * builds a one-row summary document and a multi-row items document. Each document is a byte order
 * mark, a header line and CRLF-terminated rows. Text cells pass through FormatCell, so formula
 * protection and quoting apply uniformly, while integers are written directly. The cell arrays
 * must stay in step with SummaryHeaders and ItemsHeaders, which fix the column order.
 */
using System.Text;

namespace PelreNix.Assessment;

public static class DiagnosticCsvEncoding
{
    /// <summary>
    /// Prepended as the first character of each document; once the string is written as UTF-8 it
    /// becomes the bytes EF BB BF, which marks the text as UTF-8.
    /// </summary>
    public const char Utf8BomCharacter = '\uFEFF';
    public const string LineEnding = "\r\n";

    /// <summary>
    /// The zzz specifier writes the offset, for example +09:00, so the moment is unambiguous across
    /// time zones; invariant culture keeps digits and separators fixed.
    /// </summary>
    public static string FormatDateTime(System.DateTimeOffset value)
        => value.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);

    public static string FormatInteger(int value)
        => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// 1セルを RFC 4180 に沿って整形する。
    /// 必要に応じてカンマ・改行・二重引用符を含める場合は二重引用符で包み、内部の二重引用符は二重化する。
    /// </summary>
    public static string FormatCell(string? value, bool applyFormulaProtection = true)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var text = value;
        // Text starting with +, -, = or @ gets a leading apostrophe unless the whole text parses
        // as a double: "-12.5" stays as is, while "=SUM(A1)" becomes "'=SUM(A1)" and "-abc"
        // becomes "'-abc". The prefix is added before quoting, so it ends up inside any quotes.
        if (applyFormulaProtection && RequiresFormulaProtection(text) && !IsNumericLiteral(text))
        {
            text = "'" + text;
        }

        // Quoting is needed only when the text holds a comma, double quote, CR or LF; for example
        // a"b becomes "a""b".
        if (NeedsQuoting(text))
        {
            return "\"" + text.Replace("\"", "\"\"", System.StringComparison.Ordinal) + "\"";
        }

        return text;
    }

    /// <summary>
    /// Performs no escaping, so every cell must already have passed through FormatCell or be known
    /// to need none.
    /// </summary>
    public static string JoinRow(System.Collections.Generic.IReadOnlyList<string> cells)
        => string.Join(",", cells);

    /// <summary>
    /// Only the first character is checked; a sign or equals sign later in the text does not
    /// trigger protection.
    /// </summary>
    public static bool RequiresFormulaProtection(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        return value[0] is '+' or '-' or '=' or '@';
    }

    /// <summary>
    /// NumberStyles.Float accepts surrounding white space, a sign, a decimal point and an exponent,
    /// but not thousands separators, so "-1,000" is not numeric and gets the apostrophe.
    /// </summary>
    private static bool IsNumericLiteral(string value)
        => double.TryParse(
            value,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture,
            out _);

    private static bool NeedsQuoting(string value)
        => value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0;
}

/// <summary>
/// The private constructor leaves only the two factories, so a success always holds both CSV texts
/// and no error code, and a failure holds a status and error code with both texts null.
/// </summary>
public sealed class DiagnosticCsvRenderResult
{
    private DiagnosticCsvRenderResult(
        DiagnosticCsvRenderStatus status,
        string? summaryCsv,
        string? itemsCsv,
        string? errorCode)
    {
        Status = status;
        SummaryCsv = summaryCsv;
        ItemsCsv = itemsCsv;
        ErrorCode = errorCode;
    }

    public DiagnosticCsvRenderStatus Status { get; }

    public string? SummaryCsv { get; }

    public string? ItemsCsv { get; }

    public string? ErrorCode { get; }

    public bool IsSuccess => Status == DiagnosticCsvRenderStatus.Success;

    public static DiagnosticCsvRenderResult Success(string summaryCsv, string itemsCsv)
        => new(DiagnosticCsvRenderStatus.Success, summaryCsv, itemsCsv, null);

    public static DiagnosticCsvRenderResult Failure(DiagnosticCsvRenderStatus status, string errorCode)
        => new(status, null, null, errorCode);
}

/// <summary>
/// 保存済み診断の集計 CSV と項目別 CSV を UTF-8 BOM / CRLF のドキュメントへ描画する。
/// </summary>
public static class DiagnosticCsvReportRenderer
{
    /// <summary>
    /// Joins header names without FormatCell; none of them needs quoting or protection, so this
    /// equals the document's first line after the byte order mark.
    /// </summary>
    public static string SummaryHeaderLine => System.String.Join(',', SummaryHeaders);

    public static string ItemsHeaderLine => System.String.Join(',', ItemsHeaders);

    /// <summary>
    /// Uses the Japanese text resolver for localized titles, labels and descriptions.
    /// </summary>
    public static DiagnosticCsvRenderResult Render(DiagnosticReportModel model)
        => Render(model, DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese));

    public static DiagnosticCsvRenderResult Render(DiagnosticReportModel model, IDiagnosticReportTextResolver textResolver)
    {
        // A null resolver throws, and this check runs before the model check, while a null or
        // unsupported model is reported as a failure result instead of an exception.
        System.ArgumentNullException.ThrowIfNull(textResolver);

        if (model is null)
        {
            return DiagnosticCsvRenderResult.Failure(DiagnosticCsvRenderStatus.InvalidModel, "NullModel");
        }

        if (!DiagnosticReportModelValidation.IsSupportedSourceProfilePair(model.SourceKind, model.ReportProfile))
        {
            return DiagnosticCsvRenderResult.Failure(DiagnosticCsvRenderStatus.UnsupportedProfile, "UnsupportedProfile");
        }

        // A live current snapshot must not contain any section marked NotStoredInSource; if one
        // does, no CSV is produced at all.
        if (model.ReportProfile == ReportProfile.FullDiagnosticReport
            && model.SourceKind == ReportSourceKind.LiveSession
            && HasNotStoredInSourceSection(model))
        {
            return DiagnosticCsvRenderResult.Failure(DiagnosticCsvRenderStatus.NotStoredInSourceSection, "NotStoredInSourceOnLive");
        }

        var text = new DiagnosticHtmlLocalizedText(textResolver);

        // The legacy flag drives the LegacyHealthStatus summary column and the label and
        // description text of hardware detail rows.
        var isLegacyProfile = model.ReportProfile == ReportProfile.LegacyHistoricalReport;
        var summaryCsv = BuildSummaryCsv(model, text, isLegacyProfile);
        var itemsCsv = BuildItemsCsv(model, text, isLegacyProfile);

        return DiagnosticCsvRenderResult.Success(summaryCsv, itemsCsv);
    }

    private static string BuildSummaryCsv(DiagnosticReportModel model, DiagnosticHtmlLocalizedText text, bool isLegacyProfile)
    {
        var metadata = model.ReportMetadata;
        var assessment = model.AssessmentSummary;
        var comparison = model.ComparisonSection;
        // Stays null, which FormatCell turns into an empty cell, unless the profile is legacy and
        // a legacy section exists.
        string? legacyHealthStatus = null;
        if (isLegacyProfile && model.LegacySection is not null)
        {
            legacyHealthStatus = text.LegacyBannerSavedStatusValue(assessment.PrimaryStatus, model.LegacySection.LegacyHealthStatusText);
        }

        // The 17 cells follow SummaryHeaders one for one; a missing comparison section leaves both
        // comparison cells empty, and a blank AppVersion is written as an empty cell rather than
        // as its white space.
        var cells = new[]
        {
            DiagnosticCsvEncoding.FormatInteger(metadata.ReportSchemaVersion),
            DiagnosticCsvEncoding.FormatCell(metadata.SourceKind.ToString()),
            FormatOptionalInt(metadata.SnapshotSchemaVersion),
            DiagnosticCsvEncoding.FormatCell(metadata.SnapshotId),
            DiagnosticCsvEncoding.FormatCell(DiagnosticCsvEncoding.FormatDateTime(metadata.DiagnosedAt)),
            DiagnosticCsvEncoding.FormatCell(DiagnosticCsvEncoding.FormatDateTime(metadata.GeneratedAt)),
            FormatOptionalInt(metadata.AssessmentModelVersion),
            DiagnosticCsvEncoding.FormatCell(assessment.PrimaryStatusCode),
            DiagnosticCsvEncoding.FormatCell(text.PrimaryStatusLabel(assessment.PrimaryStatus)),
            DiagnosticCsvEncoding.FormatInteger(assessment.ConfirmationCount),
            DiagnosticCsvEncoding.FormatInteger(assessment.UnconfirmedCount),
            DiagnosticCsvEncoding.FormatInteger(assessment.InformationalCount),
            DiagnosticCsvEncoding.FormatCell(comparison?.ComparisonState.ToString()),
            DiagnosticCsvEncoding.FormatCell(comparison?.ComparisonDetailCode),
            DiagnosticCsvEncoding.FormatCell(metadata.ReportProfile.ToString()),
            DiagnosticCsvEncoding.FormatCell(legacyHealthStatus),
            DiagnosticCsvEncoding.FormatCell(string.IsNullOrWhiteSpace(metadata.AppVersion) ? null : metadata.AppVersion)
        };

        return BuildCsvDocument(SummaryHeaders, new[] { cells });
    }

    private static string BuildItemsCsv(DiagnosticReportModel model, DiagnosticHtmlLocalizedText text, bool isLegacyProfile)
    {
        var rows = new System.Collections.Generic.List<string[]>();
        var sourceKind = model.SourceKind.ToString();
        // A missing snapshot id becomes an empty string, so the first cell of each row is empty
        // rather than null.
        var snapshotId = model.ReportMetadata.SnapshotId ?? string.Empty;

        // 列順 1〜13 に対応する行を編成する。
        AppendReportItemRows(rows, model.ConfirmationItems, sourceKind, snapshotId, text);
        AppendReportItemRows(rows, model.UnconfirmedItems, sourceKind, snapshotId, text);
        AppendReportItemRows(rows, model.InformationalItems, sourceKind, snapshotId, text);

        // Category sections are appended after all report items, in the same order as
        // EnumerateCategorySections.
        AppendCategorySectionRows(rows, model.HardwareSections.Hardware, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.Windows, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.License, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.Security, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.Network, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.Smart, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.BasicPerformance, sourceKind, snapshotId, text, isLegacyProfile);
        AppendCategorySectionRows(rows, model.HardwareSections.OfficialSpecifications, sourceKind, snapshotId, text, isLegacyProfile);

        // Comparison rows come last and only for a live current snapshot whose comparison
        // succeeded; the null-conditional test is false when ComparisonSection is null, so the
        // loop below never sees a null section.
        if (model.ReportProfile == ReportProfile.FullDiagnosticReport
            && model.SourceKind == ReportSourceKind.LiveSession
            && model.ComparisonSection?.ComparisonState == SnapshotComparisonState.ComparisonSucceeded)
        {
            foreach (var comparisonRow in model.ComparisonSection.Rows)
            {
                rows.Add(BuildComparisonRow(comparisonRow, sourceKind, snapshotId, text));
            }
        }

        return BuildCsvDocument(ItemsHeaders, rows);
    }

    /// <summary>
    /// Report item rows fill the identifying and text columns; Value through FieldStatus stay
    /// empty, giving 13 cells to match ItemsHeaders.
    /// </summary>
    private static void AppendReportItemRows(
        System.Collections.Generic.List<string[]> rows,
        System.Collections.Generic.IReadOnlyList<DiagnosticReportItem> items,
        string sourceKind,
        string snapshotId,
        DiagnosticHtmlLocalizedText text)
    {
        foreach (var item in items)
        {
            rows.Add(new[]
            {
                DiagnosticCsvEncoding.FormatCell(snapshotId),
                DiagnosticCsvEncoding.FormatCell(item.Category.ToString()),
                DiagnosticCsvEncoding.FormatCell(item.ItemType.ToString()),
                DiagnosticCsvEncoding.FormatCell(item.Code),
                DiagnosticCsvEncoding.FormatCell(text.AssessmentItemTitle(item)),
                DiagnosticCsvEncoding.FormatCell(text.AssessmentItemDescription(item)),
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                DiagnosticCsvEncoding.FormatCell(sourceKind)
            });
        }
    }

    private static void AppendCategorySectionRows(
        System.Collections.Generic.List<string[]> rows,
        DiagnosticCategorySection section,
        string sourceKind,
        string snapshotId,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        // 保存元に格納されていないセクションは行として展開しない。
        if (section.Availability == SectionAvailability.NotStoredInSource)
        {
            return;
        }

        // Available かつ Items が空のカテゴリは行を出さない。
        if (section.Availability == SectionAvailability.Available
            && section.Items.Count == 0)
        {
            return;
        }

        // Any section reaching here gets two meta rows before its items, so an Unavailable section
        // with no items still contributes exactly those two rows.
        var category = section.Category.ToString();
        // Meta rows reuse the HardwareDetail item type with fixed codes; the enum name goes in the
        // Value column and the localized label in Description.
        rows.Add(BuildMetaRow(category, "CategoryEvaluationState", text.CsvRowCategoryEvaluationStateTitle,
            section.EvaluationState.ToString(), text.CategoryEvaluationLabel(section.EvaluationState), sourceKind, snapshotId));
        rows.Add(BuildMetaRow(category, "SectionAvailability", text.CsvRowSectionAvailabilityTitle,
            section.Availability.ToString(), text.AvailabilityNotice(section.Availability), sourceKind, snapshotId));

        // Detail rows fill Value and Unit but leave the four comparison columns empty.
        foreach (var item in section.Items)
        {
            rows.Add(new[]
            {
                DiagnosticCsvEncoding.FormatCell(snapshotId),
                DiagnosticCsvEncoding.FormatCell(category),
                DiagnosticCsvEncoding.FormatCell(DiagnosticReportItemType.HardwareDetail.ToString()),
                DiagnosticCsvEncoding.FormatCell(item.Code),
                DiagnosticCsvEncoding.FormatCell(text.HardwareDetailLabel(item, isLegacyProfile)),
                DiagnosticCsvEncoding.FormatCell(text.HardwareDetailCsvDescription(item, isLegacyProfile)),
                DiagnosticCsvEncoding.FormatCell(text.HardwareDetailValue(item)),
                DiagnosticCsvEncoding.FormatCell(item.Unit),
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                DiagnosticCsvEncoding.FormatCell(sourceKind)
            });
        }
    }

    private static string[] BuildMetaRow(
        string category,
        string code,
        string title,
        string value,
        string? description,
        string sourceKind,
        string snapshotId)
        => new[]
        {
            DiagnosticCsvEncoding.FormatCell(snapshotId),
            DiagnosticCsvEncoding.FormatCell(category),
            DiagnosticCsvEncoding.FormatCell(DiagnosticReportItemType.HardwareDetail.ToString()),
            DiagnosticCsvEncoding.FormatCell(code),
            DiagnosticCsvEncoding.FormatCell(title),
            DiagnosticCsvEncoding.FormatCell(description),
            DiagnosticCsvEncoding.FormatCell(value),
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            DiagnosticCsvEncoding.FormatCell(sourceKind)
        };

    /// <summary>
    /// Comparison rows use the fixed category Comparison and the field kind name as code, leaving
    /// Description, Value and Unit empty and filling the previous, current, delta and status
    /// columns.
    /// </summary>
    private static string[] BuildComparisonRow(
        DiagnosticComparisonRow row,
        string sourceKind,
        string snapshotId,
        DiagnosticHtmlLocalizedText text)
    {
        var category = "Comparison";
        var code = row.FieldKind.ToString();
        return new[]
        {
            DiagnosticCsvEncoding.FormatCell(snapshotId),
            DiagnosticCsvEncoding.FormatCell(category),
            DiagnosticCsvEncoding.FormatCell(DiagnosticReportItemType.Comparison.ToString()),
            DiagnosticCsvEncoding.FormatCell(code),
            DiagnosticCsvEncoding.FormatCell(text.ComparableFieldLabel(row.FieldKind)),
            string.Empty,
            string.Empty,
            string.Empty,
            DiagnosticCsvEncoding.FormatCell(row.PreviousDisplay),
            DiagnosticCsvEncoding.FormatCell(row.CurrentDisplay),
            DiagnosticCsvEncoding.FormatCell(row.DeltaDisplay),
            DiagnosticCsvEncoding.FormatCell(row.FieldStatus.ToString()),
            DiagnosticCsvEncoding.FormatCell(sourceKind)
        };
    }

    /// <summary>
    /// Every line, including the last, ends in CRLF, so a document with no data rows is the byte
    /// order mark, the header and one CRLF; the 8192 capacity is only an initial buffer size.
    /// </summary>
    private static string BuildCsvDocument(string[] headers, System.Collections.Generic.IReadOnlyList<string[]> dataRows)
    {
        var sb = new StringBuilder(capacity: 8192);
        sb.Append(DiagnosticCsvEncoding.Utf8BomCharacter);
        sb.Append(DiagnosticCsvEncoding.JoinRow(headers.Select(h => DiagnosticCsvEncoding.FormatCell(h)).ToArray()));
        sb.Append(DiagnosticCsvEncoding.LineEnding);
        foreach (var row in dataRows)
        {
            sb.Append(DiagnosticCsvEncoding.JoinRow(row));
            sb.Append(DiagnosticCsvEncoding.LineEnding);
        }

        return sb.ToString();
    }

    /// <summary>
    /// A null optional integer yields an empty cell.
    /// </summary>
    private static string FormatOptionalInt(int? value)
        => value.HasValue ? DiagnosticCsvEncoding.FormatInteger(value.Value) : string.Empty;

    /// <summary>
    /// Stops at the first NotStoredInSource section found.
    /// </summary>
    private static bool HasNotStoredInSourceSection(DiagnosticReportModel model)
    {
        foreach (var section in EnumerateCategorySections(model.HardwareSections))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Yields the eight category sections lazily in the fixed report order.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<DiagnosticCategorySection> EnumerateCategorySections(DiagnosticHardwareSections sections)
    {
        yield return sections.Hardware;
        yield return sections.Windows;
        yield return sections.License;
        yield return sections.Security;
        yield return sections.Network;
        yield return sections.Smart;
        yield return sections.BasicPerformance;
        yield return sections.OfficialSpecifications;
    }

    /// <summary>
    /// Column order binds BuildSummaryCsv's cell array; ConfirmationReasonCount holds
    /// ConfirmationCount and ComparisonStatus holds ComparisonDetailCode.
    /// </summary>
    private static readonly string[] SummaryHeaders =
    {
        "ReportSchemaVersion",
        "SourceKind",
        "SnapshotSchemaVersion",
        "SnapshotId",
        "DiagnosedAt",
        "GeneratedAt",
        "AssessmentModelVersion",
        "PrimaryStatusCode",
        "PrimaryStatusText",
        "ConfirmationReasonCount",
        "UnconfirmedItemCount",
        "InformationalItemCount",
        "ComparisonState",
        "ComparisonStatus",
        "ReportProfile",
        "LegacyHealthStatus",
        "AppVersion"
    };

    /// <summary>
    /// Thirteen columns, matched position by position by every row builder in this class.
    /// </summary>
    private static readonly string[] ItemsHeaders =
    {
        "SnapshotId",
        "Category",
        "ItemType",
        "Code",
        "Title",
        "Description",
        "Value",
        "Unit",
        "PreviousValue",
        "CurrentValue",
        "Delta",
        "FieldStatus",
        "SourceKind"
    };
}
