/*
 * Defines the data shapes of the external API JSON report: a root object with metadata, a summary,
 * optional assessment items, hardware sections, comparison and legacy data, plus warnings and
 * capability flags. Members marked required must be set in every object initializer, so the mapper
 * cannot leave them out, while nullable members may stay null. Timestamps are held as strings, so
 * their format is fixed where the DTO is filled, and lists are exposed as read-only views.
 */
namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// 外部 API レポートのルート DTO。
/// </summary>
public sealed class ExternalApiReportDto
{
    /// <summary>
    /// An integer schema version carried by every report.
    /// </summary>
    public required int ApiSchemaVersion { get; init; }

    public required string SourceKind { get; init; }

    public required string ReportProfile { get; init; }

    public required string ReportId { get; init; }

    public required string GeneratedAt { get; init; }

    public required ExternalApiMetadataDto Metadata { get; init; }

    public required ExternalApiSummaryDto Summary { get; init; }

    public ExternalApiAssessmentItemsDto? AssessmentItems { get; init; }

    public ExternalApiHardwareSectionsDto? HardwareSections { get; init; }

    public ExternalApiComparisonDto? Comparison { get; init; }

    /// <summary>
    /// Kept apart from Comparison, so leaving out the comparison key can be signalled independently
    /// of Comparison being null.
    /// </summary>
    public bool OmitComparisonKey { get; init; }

    public ExternalApiLegacySectionDto? Legacy { get; init; }

    public required IReadOnlyList<ExternalApiWarningDto> Warnings { get; init; }

    public required ExternalApiCapabilitiesDto Capabilities { get; init; }
}

public sealed class ExternalApiMetadataDto
{
    public required string DiagnosedAt { get; init; }

    public required string GeneratedAt { get; init; }

    public required string AssessmentMethodCode { get; init; }

    public string? AppVersion { get; init; }

    public int? AssessmentModelVersion { get; init; }

    public int? SnapshotSchemaVersion { get; init; }

    public string? SnapshotId { get; init; }

    public string? SourceSavedAt { get; init; }
}

public sealed class ExternalApiSummaryDto
{
    public required string Status { get; init; }

    public required string StatusCode { get; init; }

    /// <summary>
    /// The counts are nullable, so a summary can carry a status without any counts.
    /// </summary>
    public int? ConfirmationCount { get; init; }

    public int? UnconfirmedCount { get; init; }

    public int? InformationalCount { get; init; }
}

public sealed class ExternalApiAssessmentItemsDto
{
    /// <summary>
    /// All three groups are required, so an empty group has to be supplied as an empty list rather
    /// than null.
    /// </summary>
    public required IReadOnlyList<ExternalApiAssessmentItemDto> Confirmation { get; init; }

    public required IReadOnlyList<ExternalApiAssessmentItemDto> Unconfirmed { get; init; }

    public required IReadOnlyList<ExternalApiAssessmentItemDto> Informational { get; init; }
}

public sealed class ExternalApiAssessmentItemDto
{
    public required string Code { get; init; }

    public required string Category { get; init; }

    public required string ItemType { get; init; }

    public required string EvidenceKind { get; init; }
}

/// <summary>
/// All eight categories are required, so any report that has hardware sections lists every one of
/// them, including categories with nothing available.
/// </summary>
public sealed class ExternalApiHardwareSectionsDto
{
    public required ExternalApiHardwareCategoryDto Hardware { get; init; }

    public required ExternalApiHardwareCategoryDto Windows { get; init; }

    public required ExternalApiHardwareCategoryDto License { get; init; }

    public required ExternalApiHardwareCategoryDto Security { get; init; }

    public required ExternalApiHardwareCategoryDto Network { get; init; }

    public required ExternalApiHardwareCategoryDto BasicPerformance { get; init; }

    public required ExternalApiHardwareCategoryDto Smart { get; init; }

    public required ExternalApiHardwareCategoryDto OfficialSpecifications { get; init; }
}

public sealed class ExternalApiHardwareCategoryDto
{
    public required string Category { get; init; }

    public required string Availability { get; init; }

    public required string EvaluationState { get; init; }

    public required IReadOnlyList<ExternalApiHardwareItemDto> Items { get; init; }
}

public sealed class ExternalApiHardwareItemDto
{
    public required string Code { get; init; }

    /// <summary>
    /// Values are text with an optional separate unit, so numbers reach the report already
    /// formatted.
    /// </summary>
    public required string Value { get; init; }

    public string? Unit { get; init; }

    public required bool IsInformational { get; init; }
}

public sealed class ExternalApiComparisonDto
{
    public required string ComparisonState { get; init; }

    public string? ComparisonDetailCode { get; init; }

    public required string EvaluatedAt { get; init; }

    public string? PreviousSnapshotId { get; init; }

    public string? PreviousSavedAt { get; init; }

    /// <summary>
    /// Has three states: true, false, or null when not set.
    /// </summary>
    public bool? StoredComparisonUnavailable { get; init; }

    public required IReadOnlyList<ExternalApiComparisonRowDto> Rows { get; init; }
}

/// <summary>
/// Only the field kind, status and anomaly reason leave the program, as strings; a restored
/// comparison row's previous, current and delta values have no place here.
/// </summary>
public sealed class ExternalApiComparisonRowDto
{
    public required string FieldKind { get; init; }

    public required string FieldStatus { get; init; }

    public required string AnomalyReason { get; init; }
}

public sealed class ExternalApiLegacySectionDto
{
    public required string LegacyHealthStatusCode { get; init; }

    public required string LegacyFormatCode { get; init; }

    public required string LegacyAssessmentMethodCode { get; init; }

    public required IReadOnlyList<ExternalApiLegacyStoredDetailDto> StoredDetails { get; init; }
}

public sealed class ExternalApiLegacyStoredDetailDto
{
    public required string Code { get; init; }

    public required string Value { get; init; }
}

public sealed class ExternalApiWarningDto
{
    public required string Code { get; init; }

    public required string Severity { get; init; }
}

public sealed class ExternalApiCapabilitiesDto
{
    public required bool ReEvaluationProhibited { get; init; }

    /// <summary>
    /// Names the sections the source did not store, as plain strings.
    /// </summary>
    public required IReadOnlyList<string> NotStoredInSourceSections { get; init; }

    public required bool HistoricalComparisonLimited { get; init; }

    public required bool LegacyFormat { get; init; }
}
