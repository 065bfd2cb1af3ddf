/*
 * Writes a report DTO as compact camelCase JSON through Utf8JsonWriter by hand, with no
 * intermediate dictionary. The output has a fixed property order. WriteRoot calls one writer per
 * section in turn. Metadata, summary, warnings and capabilities are always emitted. Assessment
 * items, hardware sections, comparison and legacy are emitted only when present. Optional scalar
 * fields are usually left out when null, while the comparison's previous-snapshot fields are
 * written as explicit JSON null. SerializeToString wraps the byte output for callers that need
 * text.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Serializes API v1 DTO objects directly without Dictionary intermediate representation.
/// Output property names use camelCase.
/// </summary>
public static class ExternalApiJsonSerializer
{
    /// <summary>
    /// Indented is false, so the output is compact. SkipValidation is false, so the writer checks
    /// structure and throws InvalidOperationException on mismatched start/end calls or on a value
    /// written without a property name.
    /// </summary>
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Indented = false,
        SkipValidation = false,
    };

    /// <summary>Serializes an external export DTO to UTF-8 bytes.</summary>
    public static byte[] Serialize(ExternalApiReportDto dto)
    {
        // The stream overload does the writing. ToArray returns the bytes written to the
        // MemoryStream.
        using var stream = new MemoryStream();
        Serialize(stream, dto);
        return stream.ToArray();
    }

    /// <summary>Writes an external export DTO document to a stream.</summary>
    public static void Serialize(Stream output, ExternalApiReportDto dto)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(dto);

        // The writer does not own the DTO. The Flush call commits any buffered bytes to the
        // caller's stream before the method returns.
        using var writer = new Utf8JsonWriter(output, WriterOptions);
        WriteRoot(writer, dto);
        writer.Flush();
    }

    /// <summary>Serializes and returns UTF-8 string (test and diagnostics use).</summary>
    public static string SerializeToString(ExternalApiReportDto dto)
        => Encoding.UTF8.GetString(Serialize(dto));

    private static void WriteRoot(Utf8JsonWriter writer, ExternalApiReportDto dto)
    {
        // Root properties are written in this fixed order. Reordering these calls changes the byte
        // output that the schema and privacy checks receive.
        writer.WriteStartObject();
        writer.WriteNumber("apiSchemaVersion", dto.ApiSchemaVersion);
        writer.WriteString("sourceKind", dto.SourceKind);
        writer.WriteString("reportProfile", dto.ReportProfile);
        writer.WriteString("reportId", dto.ReportId);
        writer.WriteString("generatedAt", dto.GeneratedAt);

        // Metadata and Summary are read without a null check, so the DTO must always carry both.
        WriteMetadata(writer, dto);
        WriteSummary(writer, dto);

        if (dto.AssessmentItems != null)
            WriteAssessmentItems(writer, dto.AssessmentItems);

        if (dto.HardwareSections != null)
            WriteHardwareSections(writer, dto.HardwareSections);

        // OmitComparisonKey suppresses the comparison key even when a Comparison object is set.
        // Without it, a null Comparison also leaves the key out.
        if (!dto.OmitComparisonKey && dto.Comparison != null)
            WriteComparison(writer, dto.Comparison);

        if (dto.Legacy != null)
            WriteLegacy(writer, dto.Legacy);

        // Warnings and capabilities are written unconditionally, so both must be non-null. The DTO
        // validator rejects a null Warnings or Capabilities.
        WriteWarnings(writer, dto.Warnings);
        WriteCapabilities(writer, dto.Capabilities);

        writer.WriteEndObject();
    }

    private static void WriteMetadata(Utf8JsonWriter writer, ExternalApiReportDto dto)
    {
        var m = dto.Metadata;
        writer.WriteStartObject("metadata");
        writer.WriteString("diagnosedAt", m.DiagnosedAt);
        writer.WriteString("generatedAt", m.GeneratedAt);
        // The WriteString overload that takes a string value emits JSON null when the value is
        // null, so required fields still appear as keys.
        writer.WriteString("assessmentMethodCode", m.AssessmentMethodCode);
        // Optional metadata is left out entirely when absent, instead of being written as null. A
        // legacy report therefore has no appVersion key when it has no app version.
        if (m.AppVersion != null)
            writer.WriteString("appVersion", m.AppVersion);
        if (m.AssessmentModelVersion.HasValue)
            writer.WriteNumber("assessmentModelVersion", m.AssessmentModelVersion.Value);
        if (m.SnapshotSchemaVersion.HasValue)
            writer.WriteNumber("snapshotSchemaVersion", m.SnapshotSchemaVersion.Value);
        if (m.SnapshotId != null)
            writer.WriteString("snapshotId", m.SnapshotId);
        if (m.SourceSavedAt != null)
            writer.WriteString("sourceSavedAt", m.SourceSavedAt);
        writer.WriteEndObject();
    }

    private static void WriteSummary(Utf8JsonWriter writer, ExternalApiReportDto dto)
    {
        var s = dto.Summary;
        writer.WriteStartObject("summary");
        writer.WriteString("status", s.Status);
        writer.WriteString("statusCode", s.StatusCode);
        // Counts appear only when set. The DTO validator requires all three for current profiles
        // and forbids them for the legacy profile.
        if (s.ConfirmationCount.HasValue)
            writer.WriteNumber("confirmationCount", s.ConfirmationCount.Value);
        if (s.UnconfirmedCount.HasValue)
            writer.WriteNumber("unconfirmedCount", s.UnconfirmedCount.Value);
        if (s.InformationalCount.HasValue)
            writer.WriteNumber("informationalCount", s.InformationalCount.Value);
        writer.WriteEndObject();
    }

    private static void WriteAssessmentItems(Utf8JsonWriter writer, ExternalApiAssessmentItemsDto items)
    {
        writer.WriteStartObject("assessmentItems");
        // All three arrays are always written, even when empty, so consumers can rely on the keys
        // being present.
        WriteAssessmentItemArray(writer, "confirmation", items.Confirmation);
        WriteAssessmentItemArray(writer, "unconfirmed", items.Unconfirmed);
        WriteAssessmentItemArray(writer, "informational", items.Informational);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Each assessment item is reduced to four code-like strings; no display text is emitted.
    /// </summary>
    private static void WriteAssessmentItemArray(
        Utf8JsonWriter writer,
        string name,
        System.Collections.Generic.IReadOnlyList<ExternalApiAssessmentItemDto> items)
    {
        writer.WriteStartArray(name);
        foreach (var item in items)
        {
            writer.WriteStartObject();
            writer.WriteString("code", item.Code);
            writer.WriteString("category", item.Category);
            writer.WriteString("itemType", item.ItemType);
            writer.WriteString("evidenceKind", item.EvidenceKind);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    private static void WriteHardwareSections(Utf8JsonWriter writer, ExternalApiHardwareSectionsDto sections)
    {
        writer.WriteStartObject("hardwareSections");
        // All eight categories are written in this fixed order, and each category object must be
        // non-null.
        WriteHardwareCategory(writer, "hardware", sections.Hardware);
        WriteHardwareCategory(writer, "windows", sections.Windows);
        WriteHardwareCategory(writer, "license", sections.License);
        WriteHardwareCategory(writer, "security", sections.Security);
        WriteHardwareCategory(writer, "network", sections.Network);
        WriteHardwareCategory(writer, "basicPerformance", sections.BasicPerformance);
        WriteHardwareCategory(writer, "smart", sections.Smart);
        WriteHardwareCategory(writer, "officialSpecifications", sections.OfficialSpecifications);
        writer.WriteEndObject();
    }

    private static void WriteHardwareCategory(
        Utf8JsonWriter writer,
        string key,
        ExternalApiHardwareCategoryDto section)
    {
        writer.WriteStartObject(key);
        writer.WriteString("category", section.Category);
        writer.WriteString("availability", section.Availability);
        writer.WriteString("evaluationState", section.EvaluationState);
        // Every category carries an items array, even when the array is empty.
        writer.WriteStartArray("items");
        foreach (var item in section.Items)
        {
            writer.WriteStartObject();
            writer.WriteString("code", item.Code);
            writer.WriteString("value", item.Value);
            // The unit is left out when null, but value is always written.
            if (item.Unit != null)
                writer.WriteString("unit", item.Unit);
            writer.WriteBoolean("isInformational", item.IsInformational);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static void WriteComparison(Utf8JsonWriter writer, ExternalApiComparisonDto comparison)
    {
        writer.WriteStartObject("comparison");
        writer.WriteString("comparisonState", comparison.ComparisonState);
        // The explicit comparison with true handles a nullable flag, so null is treated like
        // false. The short form writes evaluatedAt, the flag and an empty rows array. It closes
        // the object and returns early, skipping the detail code and the previous-snapshot fields.
        if (comparison.StoredComparisonUnavailable == true)
        {
            writer.WriteString("evaluatedAt", comparison.EvaluatedAt);
            writer.WriteBoolean("storedComparisonUnavailable", true);
            writer.WriteStartArray("rows");
            writer.WriteEndArray();
            writer.WriteEndObject();
            return;
        }

        // The detail code is left out when null. The previous-snapshot fields below are written as
        // explicit null, so those keys are always present.
        if (comparison.ComparisonDetailCode != null)
            writer.WriteString("comparisonDetailCode", comparison.ComparisonDetailCode);

        writer.WriteString("evaluatedAt", comparison.EvaluatedAt);
        WriteNullableString(writer, "previousSnapshotId", comparison.PreviousSnapshotId);
        WriteNullableString(writer, "previousSavedAt", comparison.PreviousSavedAt);

        writer.WriteStartArray("rows");
        foreach (var row in comparison.Rows)
        {
            writer.WriteStartObject();
            // Each row carries only the field kind, its status and the anomaly reason; no value
            // text is written.
            writer.WriteString("fieldKind", row.FieldKind);
            writer.WriteString("fieldStatus", row.FieldStatus);
            writer.WriteString("anomalyReason", row.AnomalyReason);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static void WriteLegacy(Utf8JsonWriter writer, ExternalApiLegacySectionDto legacy)
    {
        writer.WriteStartObject("legacy");
        // The legacy section carries three code strings and the stored code/value pairs taken from
        // older reports.
        writer.WriteString("legacyHealthStatusCode", legacy.LegacyHealthStatusCode);
        writer.WriteString("legacyFormatCode", legacy.LegacyFormatCode);
        writer.WriteString("legacyAssessmentMethodCode", legacy.LegacyAssessmentMethodCode);
        writer.WriteStartArray("storedDetails");
        foreach (var detail in legacy.StoredDetails)
        {
            writer.WriteStartObject();
            writer.WriteString("code", detail.Code);
            writer.WriteString("value", detail.Value);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static void WriteWarnings(
        Utf8JsonWriter writer,
        System.Collections.Generic.IReadOnlyList<ExternalApiWarningDto> warnings)
    {
        writer.WriteStartArray("warnings");
        foreach (var warning in warnings)
        {
            writer.WriteStartObject();
            writer.WriteString("code", warning.Code);
            writer.WriteString("severity", warning.Severity);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    private static void WriteCapabilities(Utf8JsonWriter writer, ExternalApiCapabilitiesDto capabilities)
    {
        writer.WriteStartObject("capabilities");
        writer.WriteBoolean("reEvaluationProhibited", capabilities.ReEvaluationProhibited);
        // The section names are written as bare string values inside the array.
        writer.WriteStartArray("notStoredInSourceSections");
        foreach (var section in capabilities.NotStoredInSourceSections)
            writer.WriteStringValue(section);
        writer.WriteEndArray();
        writer.WriteBoolean("historicalComparisonLimited", capabilities.HistoricalComparisonLimited);
        writer.WriteBoolean("legacyFormat", capabilities.LegacyFormat);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Keeps the key present even when it has no value: null becomes JSON null instead of being
    /// left out.
    /// </summary>
    private static void WriteNullableString(Utf8JsonWriter writer, string propertyName, string? value)
    {
        if (value == null)
            writer.WriteNull(propertyName);
        else
            writer.WriteString(propertyName, value);
    }
}
