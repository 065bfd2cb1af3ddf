/*
 * Serializes a DiagnosticReportModel into indented UTF-8 JSON with schema version 2, in a fixed
 * property order, through one Utf8JsonWriter that every helper appends to. WriteRoot branches on
 * ReportProfile. Live and v2 reports get assessmentItems, hardwareSections and a comparison
 * object. Legacy reports skip those and get a legacy object whose storedDetails flatten the
 * stored, non-empty sections. Text comes from DiagnosticHtmlLocalizedText over the supplied
 * resolver and enum values from DiagnosticJsonEnumMapper; a missing required section or unmapped
 * enum throws, so Write returns no partial JSON, and line endings are normalized to LF at the end.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace PelreNix.Assessment;

internal static class DiagnosticJsonReportDocumentWriter
{
    /// <summary>
    /// Shared by every call and sets only indentation, so escaping and the newline sequence keep
    /// the writer's defaults; Write normalizes the newlines afterwards.
    /// </summary>
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Indented = true
    };

    /// <summary>
    /// Renders with Japanese text.
    /// </summary>
    internal static string Write(DiagnosticReportModel model)
    {
        return Write(model, DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese));
    }

    internal static string Write(
        DiagnosticReportModel model,
        IDiagnosticReportTextResolver textResolver)
    {
        ArgumentNullException.ThrowIfNull(textResolver);
        var text = new DiagnosticHtmlLocalizedText(textResolver);
        // Computed once and passed down to the label and description helpers, which pick legacy
        // wording when it is true.
        var isLegacyProfile = model.ReportProfile == ReportProfile.LegacyHistoricalReport;
        using var stream = new MemoryStream();
        // The writer has its own using block so that its disposal flushes the buffered bytes into
        // the stream before ToArray reads them; reading inside the block could return truncated
        // JSON.
        using (var writer = new Utf8JsonWriter(stream, WriterOptions))
        {
            WriteRoot(writer, model, text, isLegacyProfile);
        }

        // Indented output uses the platform newline, which is CRLF on Windows. CRLF is replaced
        // first and any lone CR afterwards; in the reverse order each CRLF would become two LFs.
        return Encoding.UTF8.GetString(stream.ToArray())
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace("\r", "\n", StringComparison.Ordinal);
    }

    private static void WriteRoot(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        writer.WriteStartObject();
        // This is the same value for every source kind, so consumers distinguish reports by
        // sourceKind and reportProfile.
        writer.WriteNumber("reportSchemaVersion", 2);
        writer.WriteString("sourceKind", DiagnosticJsonEnumMapper.Map(model.SourceKind));
        // Mapping the profile here already throws for an undefined profile, so the switch below
        // needs no default arm.
        writer.WriteString("reportProfile", DiagnosticJsonEnumMapper.Map(model.ReportProfile));

        WriteMetadata(writer, model, text);
        WritePrimaryStatus(writer, model, text);

        // Legacy reports write neither assessment item lists nor per-category objects; their data
        // appears later as legacy.storedDetails. Inside this branch isLegacyProfile is always
        // false.
        if (model.ReportProfile != ReportProfile.LegacyHistoricalReport)
        {
            WriteAssessmentItems(writer, model, text);
            WriteHardwareSections(writer, model, text, isLegacyProfile);
        }

        switch (model.ReportProfile)
        {
            case ReportProfile.FullDiagnosticReport:
                WriteLiveComparison(writer, model, text);
                break;
            case ReportProfile.HistoricalAssessmentReport:
                WriteV2Comparison(writer, model, text);
                break;
            case ReportProfile.LegacyHistoricalReport:
                WriteLegacy(writer, model, text, isLegacyProfile);
                break;
        }

        // Capabilities and warnings are written for all three profiles, after the profile-specific
        // block.
        WriteCapabilities(writer, model);
        WriteOutputWarnings(writer, model, text);
        writer.WriteEndObject();
    }

    private static void WriteMetadata(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        var metadata = model.ReportMetadata;
        writer.WriteStartObject("metadata");
        // diagnosedAt is the assessment time and generatedAt the export time, both formatted like
        // the CSV export.
        writer.WriteString("diagnosedAt", FormatDateTime(metadata.AssessmentEvaluatedAt));
        writer.WriteString("generatedAt", FormatDateTime(metadata.GeneratedAt));
        writer.WriteString("assessmentMethodLabel", text.AssessmentMethodLabel(model));
        // Full and Historical reports must carry AssessmentModelVersion; calling .Value on a null
        // Nullable throws InvalidOperationException and aborts the export. Legacy reports omit
        // appVersion and assessmentModelVersion.
        switch (model.ReportProfile)
        {
            case ReportProfile.FullDiagnosticReport:
            case ReportProfile.HistoricalAssessmentReport:
                writer.WriteString("appVersion", metadata.AppVersion);
                writer.WriteNumber("assessmentModelVersion", metadata.AssessmentModelVersion!.Value);
                break;
        }
        // Adds source-snapshot fields. Historical needs SnapshotSchemaVersion and SourceSavedAt to
        // be non-null for the same reason, Legacy writes only snapshotId, and Full writes none of
        // them.
        switch (model.ReportProfile)
        {
            case ReportProfile.HistoricalAssessmentReport:
                writer.WriteNumber("snapshotSchemaVersion", metadata.SnapshotSchemaVersion!.Value);
                writer.WriteString("snapshotId", metadata.SnapshotId);
                writer.WriteString("sourceSavedAt", FormatDateTime(metadata.SourceSavedAt!.Value));
                break;
            case ReportProfile.LegacyHistoricalReport:
                writer.WriteString("snapshotId", metadata.SnapshotId);
                break;
        }
        writer.WriteEndObject();
    }

    private static void WritePrimaryStatus(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        var summary = model.AssessmentSummary;
        writer.WriteStartObject("primaryStatus");
        // Legacy status goes through the legacy mapper and omits the three counts. A legacy model
        // whose PrimaryStatus is Good therefore throws UnknownLegacyPrimaryStatus here.
        if (model.ReportProfile == ReportProfile.LegacyHistoricalReport)
        {
            writer.WriteString("status", DiagnosticJsonEnumMapper.MapLegacyPrimaryStatus(summary.PrimaryStatus));
            writer.WriteString("statusCode", summary.PrimaryStatusCode);
            writer.WriteString("statusText", text.PrimaryStatusLabel(summary.PrimaryStatus));
            writer.WriteString(
                "explanation",
                text.PrimaryStatusExplanation(
                    model.ReportProfile,
                    summary.PrimaryStatus,
                    summary.PrimaryStatusExplanation));
        }
        else
        {
            writer.WriteString("status", DiagnosticJsonEnumMapper.MapLivePrimaryStatus(summary.PrimaryStatus));
            writer.WriteString("statusCode", summary.PrimaryStatusCode);
            writer.WriteString("statusText", text.PrimaryStatusLabel(summary.PrimaryStatus));
            writer.WriteString(
                "explanation",
                text.PrimaryStatusExplanation(
                    model.ReportProfile,
                    summary.PrimaryStatus,
                    summary.PrimaryStatusExplanation));
            // Counts are taken from the summary as stored, not recounted from the item lists
            // written next.
            writer.WriteNumber("confirmationCount", summary.ConfirmationCount);
            writer.WriteNumber("unconfirmedCount", summary.UnconfirmedCount);
            writer.WriteNumber("informationalCount", summary.InformationalCount);
        }
        writer.WriteEndObject();
    }

    private static void WriteAssessmentItems(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        writer.WriteStartObject("assessmentItems");
        WriteAssessmentItemArray(writer, "confirmation", model.ConfirmationItems, text);
        WriteAssessmentItemArray(writer, "unconfirmed", model.UnconfirmedItems, text);
        WriteAssessmentItemArray(writer, "informational", model.InformationalItems, text);
        writer.WriteEndObject();
    }

    private static void WriteAssessmentItemArray(
        Utf8JsonWriter writer,
        string propertyName,
        IReadOnlyList<DiagnosticReportItem> items,
        DiagnosticHtmlLocalizedText text)
    {
        writer.WriteStartArray(propertyName);
        // An empty list still writes an empty array, so all three keys appear for every non-legacy
        // report.
        foreach (var item in items)
        {
            writer.WriteStartObject();
            writer.WriteString("code", item.Code);
            writer.WriteString("title", text.AssessmentItemTitle(item));
            writer.WriteString("description", text.AssessmentItemDescription(item));
            writer.WriteString("category", DiagnosticJsonEnumMapper.Map(item.Category));
            writer.WriteString("itemType", DiagnosticJsonEnumMapper.Map(item.ItemType));
            writer.WriteString("evidenceKind", DiagnosticJsonEnumMapper.Map(item.EvidenceKind));
            // A null targetComponent is written as an explicit null, so every item object has the
            // same keys.
            WriteNullableString(writer, "targetComponent", item.TargetComponent);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    private static void WriteHardwareSections(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        // Eight categories are written in a fixed order. Each object's key comes from
        // section.Category, not from the property it was read from.
        writer.WriteStartObject("hardwareSections");
        WriteHardwareCategory(writer, model.HardwareSections.Hardware, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.Windows, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.License, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.Security, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.Network, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.BasicPerformance, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.Smart, text, isLegacyProfile);
        WriteHardwareCategory(writer, model.HardwareSections.OfficialSpecifications, text, isLegacyProfile);
        writer.WriteEndObject();
    }

    private static void WriteHardwareCategory(
        Utf8JsonWriter writer,
        DiagnosticCategorySection section,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        // A section whose Category is Smart becomes "smart": { "category": "Smart", ... }.
        writer.WriteStartObject(DiagnosticJsonEnumMapper.MapHardwareSectionKey(section.Category));
        writer.WriteString("category", DiagnosticJsonEnumMapper.Map(section.Category));
        writer.WriteString("availability", DiagnosticJsonEnumMapper.Map(section.Availability));
        writer.WriteString("evaluationState", DiagnosticJsonEnumMapper.Map(section.EvaluationState));
        writer.WriteStartArray("items");
        foreach (var item in section.Items)
        {
            writer.WriteStartObject();
            // isLegacyProfile selects the wording for the label and description. Value, source
            // label and measurement condition resolve the same way for every profile.
            writer.WriteString("label", text.HardwareDetailLabel(item, isLegacyProfile));
            writer.WriteString("value", text.HardwareDetailValue(item));
            WriteNullableString(writer, "code", item.Code);
            WriteNullableString(writer, "unit", item.Unit);
            WriteNullableString(writer, "description", text.HardwareDetailDescription(item, isLegacyProfile));
            writer.WriteBoolean("isInformational", item.IsInformational);
            WriteNullableString(writer, "sourceLabel", text.HardwareDetailSourceLabel(item.SourceLabel));
            WriteNullableString(
                writer,
                "measurementCondition",
                text.HardwareDetailMeasurementCondition(item.MeasurementCondition));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static void WriteLiveComparison(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        writer.WritePropertyName("comparison");
        // A live report without an earlier reading writes "comparison": null instead of leaving
        // the key out.
        if (model.ComparisonSection is null)
        {
            writer.WriteNullValue();
            return;
        }

        WriteComparisonObject(
            writer,
            model.ComparisonSection,
            text,
            includeDetailCode: true,
            includePreviousFields: true);
    }

    private static void WriteV2Comparison(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        // Unlike live reports, v2 reports must carry a comparison section; without one, the export
        // throws before the comparison key is written.
        var section = model.ComparisonSection
            ?? throw new InvalidOperationException("Snapshot v2 report requires ComparisonSection.");
        writer.WritePropertyName("comparison");
        // A valid stored section is written in full, with the detail code and the
        // previous-snapshot fields.
        if (section.StoredComparisonSectionValid)
        {
            WriteComparisonObject(
                writer,
                section,
                text,
                includeDetailCode: true,
                includePreviousFields: true);
            return;
        }

        // Otherwise a reduced object is written. It keeps the comparison state, drops the detail
        // code and the previous fields, takes evaluatedAt from the report's assessment time, adds
        // a localized explanation, and writes an empty rows array so the key is still present.
        writer.WriteStartObject();
        writer.WriteString("comparisonState", DiagnosticJsonEnumMapper.Map(section.ComparisonState));
        writer.WriteString("evaluatedAt", FormatDateTime(model.ReportMetadata.AssessmentEvaluatedAt));
        writer.WriteString("historicalExplanation", ResolveHistoricalExplanation(section, text));
        writer.WriteStartArray("rows");
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    /// <summary>
    /// The two flags decide whether optional properties appear at all, and every shown caller
    /// passes true for both. Display values go through ComparisonDisplayValue, and each row's field
    /// kind, status and anomaly reason must map or the export throws.
    /// </summary>
    private static void WriteComparisonObject(
        Utf8JsonWriter writer,
        DiagnosticComparisonSection section,
        DiagnosticHtmlLocalizedText text,
        bool includeDetailCode,
        bool includePreviousFields)
    {
        writer.WriteStartObject();
        writer.WriteString("comparisonState", DiagnosticJsonEnumMapper.Map(section.ComparisonState));
        if (includeDetailCode)
        {
            WriteNullableString(writer, "comparisonDetailCode", section.ComparisonDetailCode);
        }
        // evaluatedAt here comes from the section itself, while the reduced v2 form uses the
        // report's assessment time.
        writer.WriteString("evaluatedAt", FormatDateTime(section.EvaluatedAt));
        if (includePreviousFields)
        {
            WriteNullableString(writer, "previousSnapshotId", section.PreviousSnapshotId);
            WriteNullableString(writer, "previousSavedAt", section.PreviousSavedAt);
        }

        writer.WriteStartArray("rows");
        // Rows are written in stored order; an empty Rows list gives "rows": [].
        foreach (var row in section.Rows)
        {
            writer.WriteStartObject();
            writer.WriteString("fieldKind", DiagnosticJsonEnumMapper.Map(row.FieldKind));
            writer.WriteString("fieldStatus", DiagnosticJsonEnumMapper.Map(row.FieldStatus));
            WriteNullableString(writer, "previousDisplay", text.ComparisonDisplayValue(row.PreviousDisplay));
            WriteNullableString(writer, "currentDisplay", text.ComparisonDisplayValue(row.CurrentDisplay));
            WriteNullableString(writer, "deltaDisplay", text.ComparisonDisplayValue(row.DeltaDisplay));
            writer.WriteString("anomalyReason", DiagnosticJsonEnumMapper.Map(row.AnomalyReason));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static void WriteLegacy(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        // A legacy report needs both the legacy section and at least one stored detail. Details
        // are collected before the legacy object opens, so either failure throws before any part
        // of legacy is written.
        var legacy = model.LegacySection
            ?? throw new InvalidOperationException("Legacy report requires LegacySection.");
        var details = CollectLegacyStoredDetails(model, text, isLegacyProfile);
        if (details.Count == 0)
        {
            throw new InvalidOperationException("Legacy report requires at least one stored detail.");
        }

        writer.WriteStartObject("legacy");
        // The saved status value is resolved from the primary status together with the text stored
        // in the old snapshot.
        writer.WriteString(
            "legacyHealthStatusText",
            text.LegacyBannerSavedStatusValue(
                model.AssessmentSummary.PrimaryStatus,
                legacy.LegacyHealthStatusText));
        writer.WriteString("legacyFormatLabel", text.LegacyFormatLabel);
        writer.WriteString("legacyAssessmentMethodLabel", text.LegacyAssessmentMethodValue);
        writer.WriteStartArray("storedDetails");
        foreach (var detail in details)
        {
            writer.WriteStartObject();
            writer.WriteString("label", detail.Label);
            writer.WriteString("value", detail.Value);
            WriteNullableString(writer, "code", detail.Code);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static IReadOnlyList<DiagnosticJsonReportDto.LegacyStoredDetailDto> CollectLegacyStoredDetails(
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        // Smart comes before BasicPerformance in this list, unlike in hardwareSections and
        // EnumerateHardwareSections, so storedDetails follow this order.
        var sections = new[]
        {
            model.HardwareSections.Hardware,
            model.HardwareSections.Windows,
            model.HardwareSections.License,
            model.HardwareSections.Security,
            model.HardwareSections.Network,
            model.HardwareSections.Smart,
            model.HardwareSections.BasicPerformance,
            model.HardwareSections.OfficialSpecifications
        };
        var storedDetails = new List<DiagnosticJsonReportDto.LegacyStoredDetailDto>();
        foreach (var section in sections)
        {
            // Sections marked NotStoredInSource or holding no items are skipped. An Unavailable
            // section with two items still contributes both.
            if (!CategorySectionHasVisibleItems(section))
            {
                continue;
            }

            foreach (var item in section.Items)
            {
                // Only label, value and code are kept; unit, description, source and measurement
                // fields do not appear in legacy output.
                storedDetails.Add(new DiagnosticJsonReportDto.LegacyStoredDetailDto(
                    text.HardwareDetailLabel(item, isLegacyProfile),
                    text.HardwareDetailValue(item),
                    item.Code));
            }
        }

        return storedDetails;
    }

    private static bool CategorySectionHasVisibleItems(DiagnosticCategorySection section)
    {
        return section.Availability != SectionAvailability.NotStoredInSource
            && section.Items.Count > 0;
    }

    private static void WriteCapabilities(Utf8JsonWriter writer, DiagnosticReportModel model)
    {
        writer.WriteStartObject("capabilities");
        // Written as the constant true for every report.
        writer.WriteBoolean("reEvaluationProhibited", true);
        writer.WriteStartArray("notStoredInSourceSections");
        foreach (var category in CollectNotStoredCategories(model))
        {
            writer.WriteStringValue(category);
        }
        writer.WriteEndArray();
        // Taken from ResolveHistoricalComparisonLimited; the writer does not work this value out
        // itself.
        writer.WriteBoolean(
            "historicalComparisonLimited",
            DiagnosticReportModelValidation.ResolveHistoricalComparisonLimited(model));
        writer.WriteBoolean("legacyFormat", model.ReportProfile == ReportProfile.LegacyHistoricalReport);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Lazily yields PascalCase names such as "Smart" for sections marked NotStoredInSource, in
    /// EnumerateHardwareSections order. When no section matches, the array is empty.
    /// </summary>
    private static IEnumerable<string> CollectNotStoredCategories(DiagnosticReportModel model)
    {
        foreach (var section in EnumerateHardwareSections(model))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
            {
                yield return DiagnosticJsonEnumMapper.Map(section.Category);
            }
        }
    }

    private static void WriteOutputWarnings(
        Utf8JsonWriter writer,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        writer.WriteStartArray("outputWarnings");
        foreach (var warning in model.OutputWarnings)
        {
            writer.WriteStartObject();
            writer.WriteString("code", warning.Code);
            // The message is resolved from the warning code, with the stored message passed along
            // with it.
            writer.WriteString("message", text.ResolveWarningMessage(warning.Code, warning.Message));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Gives the section order used for capabilities, which matches WriteHardwareSections.
    /// </summary>
    private static IEnumerable<DiagnosticCategorySection> EnumerateHardwareSections(
        DiagnosticReportModel model)
    {
        yield return model.HardwareSections.Hardware;
        yield return model.HardwareSections.Windows;
        yield return model.HardwareSections.License;
        yield return model.HardwareSections.Security;
        yield return model.HardwareSections.Network;
        yield return model.HardwareSections.BasicPerformance;
        yield return model.HardwareSections.Smart;
        yield return model.HardwareSections.OfficialSpecifications;
    }

    private static string ResolveHistoricalExplanation(
        DiagnosticComparisonSection section,
        DiagnosticHtmlLocalizedText text)
    {
        // The only caller is WriteV2Comparison when the stored section is invalid, so the
        // succeeded branch receives false.
        return section.ComparisonState switch
        {
            SnapshotComparisonState.ComparisonSucceeded
                => text.HistoricalComparisonSucceededExplanation(section.StoredComparisonSectionValid),
            SnapshotComparisonState.NoPreviousSnapshot
                => text.HistoricalComparisonNoPreviousExplanation(),
            SnapshotComparisonState.ComparisonFailed
                => text.HistoricalComparisonFailedExplanation(),
            _ => throw new DiagnosticJsonEnumMappingException("UnknownComparisonState")
        };
    }

    /// <summary>
    /// Delegates to the CSV formatter so the JSON and CSV exports share one timestamp format.
    /// </summary>
    private static string FormatDateTime(DateTimeOffset value)
        => DiagnosticCsvEncoding.FormatDateTime(value);

    /// <summary>
    /// Writes an explicit null instead of omitting the property, so each object keeps the same set
    /// of keys whatever the data.
    /// </summary>
    private static void WriteNullableString(Utf8JsonWriter writer, string propertyName, string? value)
    {
        if (value is null)
        {
            writer.WriteNull(propertyName);
            return;
        }
        writer.WriteString(propertyName, value);
    }
}
