/*
 * Converts the report's enums into fixed text codes for the external API. Each method is a
 * stateless switch with the text written out, so renaming an enum member leaves the output
 * unchanged. Any value without an arm throws ExternalApiMappingException with the same fixed
 * message in every method, so an unmapped value never gets a fallback or numeric code.
 * ExternalApiReportIdGenerator builds part of its id seed from MapSourceKind and MapReportProfile.
 */
using System;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Most methods return the enum member's own name, e.g. SectionAvailability.NotStoredInSource gives
/// "NotStoredInSource"; MapHardwareSectionKey and MapAssessmentMethodCode return different text.
/// </summary>
public static class ExternalApiEnumMapper
{
    /// <summary>
    /// Its result is the first field of the report id seed, so changing any string here changes
    /// every id generated for that source kind.
    /// </summary>
    public static string MapSourceKind(ReportSourceKind value)
        => value switch
        {
            ReportSourceKind.LiveSession => "LiveSession",
            ReportSourceKind.SnapshotV2 => "SnapshotV2",
            ReportSourceKind.LegacySnapshotV1 => "LegacySnapshotV1",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Its result is the second field of the report id seed; unlike MapAssessmentMethodCode, it
    /// returns the profile name itself.
    /// </summary>
    public static string MapReportProfile(ReportProfile value)
        => value switch
        {
            ReportProfile.FullDiagnosticReport => "FullDiagnosticReport",
            ReportProfile.HistoricalAssessmentReport => "HistoricalAssessmentReport",
            ReportProfile.LegacyHistoricalReport => "LegacyHistoricalReport",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Accepts only the three non-legacy statuses; LegacyGood or LegacyReviewRecommended throws
    /// here, so the status family decides whether this method or MapLegacyPrimaryStatus must be
    /// called.
    /// </summary>
    public static string MapLivePrimaryStatus(HardwareAssessmentStatus value)
        => value switch
        {
            HardwareAssessmentStatus.Good => "Good",
            HardwareAssessmentStatus.ReviewRecommended => "ReviewRecommended",
            HardwareAssessmentStatus.PartiallyUnverified => "PartiallyUnverified",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Accepts only the two legacy statuses, so Good, ReviewRecommended and PartiallyUnverified all
    /// throw here, and there is no legacy partially-unverified code.
    /// </summary>
    public static string MapLegacyPrimaryStatus(HardwareAssessmentStatus value)
        => value switch
        {
            HardwareAssessmentStatus.LegacyGood => "LegacyGood",
            HardwareAssessmentStatus.LegacyReviewRecommended => "LegacyReviewRecommended",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Covers the eight report categories; MapHardwareSectionKey maps the same eight to lower
    /// camel-case keys.
    /// </summary>
    public static string MapCategory(DiagnosticReportCategory value)
        => value switch
        {
            DiagnosticReportCategory.Hardware => "Hardware",
            DiagnosticReportCategory.Windows => "Windows",
            DiagnosticReportCategory.License => "License",
            DiagnosticReportCategory.Security => "Security",
            DiagnosticReportCategory.Network => "Network",
            DiagnosticReportCategory.BasicPerformance => "BasicPerformance",
            DiagnosticReportCategory.Smart => "Smart",
            DiagnosticReportCategory.OfficialSpecifications => "OfficialSpecifications",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Each of the four states keeps its own code and none falls back to another, so they stay
    /// distinguishable for consumers.
    /// </summary>
    public static string MapSectionAvailability(SectionAvailability value)
        => value switch
        {
            SectionAvailability.Available => "Available",
            SectionAvailability.NotStoredInSource => "NotStoredInSource",
            SectionAvailability.Unavailable => "Unavailable",
            SectionAvailability.Unsupported => "Unsupported",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// ReviewRecommended and PartiallyUnverified give the same text as the live primary statuses,
    /// and Informational matches an item type, so a consumer has to know which field it is reading.
    /// </summary>
    public static string MapCategoryEvaluationState(CategoryEvaluationState value)
        => value switch
        {
            CategoryEvaluationState.EvaluatedGood => "EvaluatedGood",
            CategoryEvaluationState.ReviewRecommended => "ReviewRecommended",
            CategoryEvaluationState.PartiallyUnverified => "PartiallyUnverified",
            CategoryEvaluationState.NotEvaluated => "NotEvaluated",
            CategoryEvaluationState.Unavailable => "Unavailable",
            CategoryEvaluationState.Informational => "Informational",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    public static string MapAssessmentItemType(DiagnosticReportItemType value)
        => value switch
        {
            DiagnosticReportItemType.Confirmation => "Confirmation",
            DiagnosticReportItemType.Unconfirmed => "Unconfirmed",
            DiagnosticReportItemType.Informational => "Informational",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Other is a listed kind with its own code, not a catch-all for unknown values; only values
    /// outside these eight throw.
    /// </summary>
    public static string MapEvidenceKind(DiagnosticEvidenceKind value)
        => value switch
        {
            DiagnosticEvidenceKind.Required => "Required",
            DiagnosticEvidenceKind.RulePack => "RulePack",
            DiagnosticEvidenceKind.Smart => "Smart",
            DiagnosticEvidenceKind.Spec => "Spec",
            DiagnosticEvidenceKind.Comparison => "Comparison",
            DiagnosticEvidenceKind.Validator => "Validator",
            DiagnosticEvidenceKind.Temperature => "Temperature",
            DiagnosticEvidenceKind.Other => "Other",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Gives only the snapshot-level outcome; per-field results come from MapComparableFieldKind
    /// and MapFieldComparisonStatus.
    /// </summary>
    public static string MapComparisonState(SnapshotComparisonState value)
        => value switch
        {
            SnapshotComparisonState.NoPreviousSnapshot => "NoPreviousSnapshot",
            SnapshotComparisonState.ComparisonSucceeded => "ComparisonSucceeded",
            SnapshotComparisonState.ComparisonFailed => "ComparisonFailed",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// NotEvaluated is a listed kind with its own code, not a failure; the other seven cover the
    /// drive identity and six SMART counters.
    /// </summary>
    public static string MapComparableFieldKind(SnapshotComparableFieldKind value)
        => value switch
        {
            SnapshotComparableFieldKind.NotEvaluated => "NotEvaluated",
            SnapshotComparableFieldKind.SystemDriveIdentity => "SystemDriveIdentity",
            SnapshotComparableFieldKind.SmartPowerOnHours => "SmartPowerOnHours",
            SnapshotComparableFieldKind.SmartPowerCycleCount => "SmartPowerCycleCount",
            SnapshotComparableFieldKind.SmartUnsafeShutdownCount => "SmartUnsafeShutdownCount",
            SnapshotComparableFieldKind.SmartMediaErrorCount => "SmartMediaErrorCount",
            SnapshotComparableFieldKind.SmartTotalWrittenBytes => "SmartTotalWrittenBytes",
            SnapshotComparableFieldKind.SmartPercentageUsed => "SmartPercentageUsed",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Eleven statuses map one to one; DriveIdentityChanged gives the same text as the anomaly
    /// reason of that name.
    /// </summary>
    public static string MapFieldComparisonStatus(SnapshotFieldComparisonStatus value)
        => value switch
        {
            SnapshotFieldComparisonStatus.NotEvaluated => "NotEvaluated",
            SnapshotFieldComparisonStatus.Unchanged => "Unchanged",
            SnapshotFieldComparisonStatus.Increased => "Increased",
            SnapshotFieldComparisonStatus.Decreased => "Decreased",
            SnapshotFieldComparisonStatus.CurrentValueUnavailable => "CurrentValueUnavailable",
            SnapshotFieldComparisonStatus.PreviousValueUnavailable => "PreviousValueUnavailable",
            SnapshotFieldComparisonStatus.NotComparable => "NotComparable",
            SnapshotFieldComparisonStatus.DriveIdentityChanged => "DriveIdentityChanged",
            SnapshotFieldComparisonStatus.CounterResetOrSourceChanged => "CounterResetOrSourceChanged",
            SnapshotFieldComparisonStatus.InvalidCurrentValue => "InvalidCurrentValue",
            SnapshotFieldComparisonStatus.InvalidPreviousValue => "InvalidPreviousValue",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// None is a valid reason that maps to "None" and does not throw.
    /// </summary>
    public static string MapComparisonAnomalyReason(SnapshotComparisonAnomalyReason value)
        => value switch
        {
            SnapshotComparisonAnomalyReason.None => "None",
            SnapshotComparisonAnomalyReason.CounterDecreased => "CounterDecreased",
            SnapshotComparisonAnomalyReason.DriveIdentityChanged => "DriveIdentityChanged",
            SnapshotComparisonAnomalyReason.SourceOrDeviceChanged => "SourceOrDeviceChanged",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Accepts all eight categories, not only Hardware, and lowers the first letter of the category
    /// text, e.g. BasicPerformance gives "basicPerformance".
    /// </summary>
    public static string MapHardwareSectionKey(DiagnosticReportCategory category)
        => category switch
        {
            DiagnosticReportCategory.Hardware => "hardware",
            DiagnosticReportCategory.Windows => "windows",
            DiagnosticReportCategory.License => "license",
            DiagnosticReportCategory.Security => "security",
            DiagnosticReportCategory.Network => "network",
            DiagnosticReportCategory.BasicPerformance => "basicPerformance",
            DiagnosticReportCategory.Smart => "smart",
            DiagnosticReportCategory.OfficialSpecifications => "officialSpecifications",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };

    /// <summary>
    /// Returns a method code that differs from the profile text, e.g. HistoricalAssessmentReport
    /// gives "HistoricalAssessmentV2" here but "HistoricalAssessmentReport" from MapReportProfile.
    /// </summary>
    public static string MapAssessmentMethodCode(ReportProfile profile)
        => profile switch
        {
            ReportProfile.FullDiagnosticReport => "LiveFullDiagnostic",
            ReportProfile.HistoricalAssessmentReport => "HistoricalAssessmentV2",
            ReportProfile.LegacyHistoricalReport => "LegacyHistoricalV1",
            _ => throw new ExternalApiMappingException("ExternalApiMappingFailed")
        };
}
