/*
 * Defines the immutable record shapes of one diagnostic JSON report; none of them has behavior of
 * its own. Several records nest others: AssessmentItemsDto splits AssessmentItemDto entries into
 * three lists, each HardwareCategorySectionDto holds HardwareDetailItemDto readings, and both
 * comparison shapes reuse ComparisonRowDto rows. Record equality compares the list members by
 * reference, not by their contents.
 */
using System.Collections.Generic;

namespace PelreNix.Assessment;

internal static class DiagnosticJsonReportDto
{
    /// <summary>
    /// Timestamps are plain strings, and the two version numbers are nullable, so either may be
    /// absent from a report.
    /// </summary>
    internal sealed record MetadataDto(
        string DiagnosedAt,
        string GeneratedAt,
        string AssessmentMethodLabel,
        string AppVersion,
        int? AssessmentModelVersion,
        int? SnapshotSchemaVersion,
        string SnapshotId,
        string SourceSavedAt);

    /// <summary>
    /// Carries the same four status fields as PrimaryStatusLegacyDto, plus separate counts of
    /// confirmation, unconfirmed and informational items.
    /// </summary>
    internal sealed record PrimaryStatusLiveDto(
        string Status,
        string StatusCode,
        string StatusText,
        string Explanation,
        int ConfirmationCount,
        int UnconfirmedCount,
        int InformationalCount);

    internal sealed record PrimaryStatusLegacyDto(
        string Status,
        string StatusCode,
        string StatusText,
        string Explanation);

    internal sealed record AssessmentItemDto(
        string Code,
        string Title,
        string Description,
        string Category,
        string ItemType,
        string EvidenceKind,
        string? TargetComponent);

    internal sealed record AssessmentItemsDto(
        IReadOnlyList<AssessmentItemDto> Confirmation,
        IReadOnlyList<AssessmentItemDto> Unconfirmed,
        IReadOnlyList<AssessmentItemDto> Informational);

    internal sealed record HardwareDetailItemDto(
        string Label,
        string Value,
        string? Code,
        string Unit,
        string Description,
        bool IsInformational,
        string SourceLabel,
        string MeasurementCondition);

    internal sealed record HardwareCategorySectionDto(
        string Category,
        string Availability,
        string EvaluationState,
        IReadOnlyList<HardwareDetailItemDto> Items);

    internal sealed record ComparisonRowDto(
        string FieldKind,
        string FieldStatus,
        string PreviousDisplay,
        string CurrentDisplay,
        string DeltaDisplay,
        string AnomalyReason);

    /// <summary>
    /// Unlike ComparisonV2Dto, this shape identifies the earlier snapshot through
    /// PreviousSnapshotId and PreviousSavedAt and adds an optional detail code. ComparisonV2Dto
    /// carries a HistoricalExplanation text instead.
    /// </summary>
    internal sealed record ComparisonLiveDto(
        string ComparisonState,
        string? ComparisonDetailCode,
        string? EvaluatedAt,
        string? PreviousSnapshotId,
        string? PreviousSavedAt,
        IReadOnlyList<ComparisonRowDto> Rows);

    internal sealed record ComparisonV2Dto(
        string ComparisonState,
        string? EvaluatedAt,
        string? HistoricalExplanation,
        IReadOnlyList<ComparisonRowDto> Rows);

    /// <summary>
    /// Keeps only the label, value and optional code, a subset of the fields in
    /// HardwareDetailItemDto.
    /// </summary>
    internal sealed record LegacyStoredDetailDto(
        string Label,
        string Value,
        string? Code);

    internal sealed record LegacyDto(
        string? LegacyHealthStatusText,
        string? LegacyFormatLabel,
        string? LegacyAssessmentMethodLabel,
        IReadOnlyList<LegacyStoredDetailDto> StoredDetails);

    internal sealed record CapabilitiesDto(
        bool ReEvaluationProhibited,
        IReadOnlyList<string> NotStoredInSourceSections,
        bool HistoricalComparisonLimited,
        bool LegacyFormat);

    internal sealed record OutputWarningDto(string Code, string Message);
}
