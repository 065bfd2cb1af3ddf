/*
 * Converts the report enums into fixed JSON strings and carries the outcome of a JSON render. Each
 * mapper is a switch expression whose default arm calls Unknown. Any value outside the listed
 * cases therefore throws DiagnosticJsonEnumMappingException with a code naming the enum, and the
 * export stops instead of writing a number or an invented name. DiagnosticJsonRenderResult is
 * built only through its two factories, which set either Json or ErrorCode and leave the other
 * null.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Carries a stable error code such as UnknownReportProfile. The same code is passed as the
/// exception message, so Message and ErrorCode hold the same text.
/// </summary>
public sealed class DiagnosticJsonEnumMappingException : Exception
{
    public DiagnosticJsonEnumMappingException(string errorCode) : base(errorCode)
    {
        ErrorCode = errorCode;
    }

    public string ErrorCode { get; }
}

internal static class DiagnosticJsonEnumMapper
{
    /// <summary>
    /// Output strings are spelled out per case instead of coming from ToString. Renaming a member
    /// therefore leaves the JSON value unchanged, and an undefined cast such as
    /// (ReportSourceKind)99 reaches the default arm and throws UnknownReportSourceKind instead of
    /// writing "99".
    /// </summary>
    internal static string Map(ReportSourceKind value) => value switch
    {
        ReportSourceKind.LiveSession => "LiveSession",
        ReportSourceKind.SnapshotV2 => "SnapshotV2",
        ReportSourceKind.LegacySnapshotV1 => "LegacySnapshotV1",
        _ => Unknown("UnknownReportSourceKind")
    };

    internal static string Map(ReportProfile value) => value switch
    {
        ReportProfile.FullDiagnosticReport => "FullDiagnosticReport",
        ReportProfile.HistoricalAssessmentReport => "HistoricalAssessmentReport",
        ReportProfile.LegacyHistoricalReport => "LegacyHistoricalReport",
        _ => Unknown("UnknownReportProfile")
    };

    /// <summary>
    /// Accepts only the three live statuses. A legacy value such as LegacyGood falls to the default
    /// arm and throws UnknownLivePrimaryStatus, so a live or v2 model carrying a legacy status
    /// cannot be exported.
    /// </summary>
    internal static string MapLivePrimaryStatus(HardwareAssessmentStatus value) => value switch
    {
        HardwareAssessmentStatus.Good => "Good",
        HardwareAssessmentStatus.ReviewRecommended => "ReviewRecommended",
        HardwareAssessmentStatus.PartiallyUnverified => "PartiallyUnverified",
        _ => Unknown("UnknownLivePrimaryStatus")
    };

    /// <summary>
    /// The counterpart of the live mapper: only LegacyGood and LegacyReviewRecommended pass. Good,
    /// ReviewRecommended or PartiallyUnverified in a legacy report throw
    /// UnknownLegacyPrimaryStatus.
    /// </summary>
    internal static string MapLegacyPrimaryStatus(HardwareAssessmentStatus value) => value switch
    {
        HardwareAssessmentStatus.LegacyGood => "LegacyGood",
        HardwareAssessmentStatus.LegacyReviewRecommended => "LegacyReviewRecommended",
        _ => Unknown("UnknownLegacyPrimaryStatus")
    };

    internal static string Map(DiagnosticReportCategory value) => value switch
    {
        DiagnosticReportCategory.Hardware => "Hardware",
        DiagnosticReportCategory.Windows => "Windows",
        DiagnosticReportCategory.License => "License",
        DiagnosticReportCategory.Security => "Security",
        DiagnosticReportCategory.Network => "Network",
        DiagnosticReportCategory.BasicPerformance => "BasicPerformance",
        DiagnosticReportCategory.Smart => "Smart",
        DiagnosticReportCategory.OfficialSpecifications => "OfficialSpecifications",
        _ => Unknown("UnknownReportCategory")
    };

    internal static string Map(SectionAvailability value) => value switch
    {
        SectionAvailability.Available => "Available",
        SectionAvailability.NotStoredInSource => "NotStoredInSource",
        SectionAvailability.Unavailable => "Unavailable",
        SectionAvailability.Unsupported => "Unsupported",
        _ => Unknown("UnknownSectionAvailability")
    };

    internal static string Map(CategoryEvaluationState value) => value switch
    {
        CategoryEvaluationState.EvaluatedGood => "EvaluatedGood",
        CategoryEvaluationState.ReviewRecommended => "ReviewRecommended",
        CategoryEvaluationState.PartiallyUnverified => "PartiallyUnverified",
        CategoryEvaluationState.NotEvaluated => "NotEvaluated",
        CategoryEvaluationState.Unavailable => "Unavailable",
        CategoryEvaluationState.Informational => "Informational",
        _ => Unknown("UnknownCategoryEvaluationState")
    };

    internal static string Map(DiagnosticReportItemType value) => value switch
    {
        DiagnosticReportItemType.Confirmation => "Confirmation",
        DiagnosticReportItemType.Unconfirmed => "Unconfirmed",
        DiagnosticReportItemType.Informational => "Informational",
        DiagnosticReportItemType.HardwareDetail => "HardwareDetail",
        DiagnosticReportItemType.Comparison => "Comparison",
        _ => Unknown("UnknownReportItemType")
    };

    internal static string Map(DiagnosticEvidenceKind value) => value switch
    {
        DiagnosticEvidenceKind.Required => "Required",
        DiagnosticEvidenceKind.RulePack => "RulePack",
        DiagnosticEvidenceKind.Smart => "Smart",
        DiagnosticEvidenceKind.Spec => "Spec",
        DiagnosticEvidenceKind.Comparison => "Comparison",
        DiagnosticEvidenceKind.Validator => "Validator",
        DiagnosticEvidenceKind.Temperature => "Temperature",
        DiagnosticEvidenceKind.Other => "Other",
        _ => Unknown("UnknownEvidenceKind")
    };

    internal static string Map(SnapshotComparisonState value) => value switch
    {
        SnapshotComparisonState.NoPreviousSnapshot => "NoPreviousSnapshot",
        SnapshotComparisonState.ComparisonSucceeded => "ComparisonSucceeded",
        SnapshotComparisonState.ComparisonFailed => "ComparisonFailed",
        _ => Unknown("UnknownComparisonState")
    };

    internal static string Map(SnapshotComparableFieldKind value) => value switch
    {
        SnapshotComparableFieldKind.NotEvaluated => "NotEvaluated",
        SnapshotComparableFieldKind.SystemDriveIdentity => "SystemDriveIdentity",
        SnapshotComparableFieldKind.SmartPowerOnHours => "SmartPowerOnHours",
        SnapshotComparableFieldKind.SmartPowerCycleCount => "SmartPowerCycleCount",
        SnapshotComparableFieldKind.SmartUnsafeShutdownCount => "SmartUnsafeShutdownCount",
        SnapshotComparableFieldKind.SmartMediaErrorCount => "SmartMediaErrorCount",
        SnapshotComparableFieldKind.SmartTotalWrittenBytes => "SmartTotalWrittenBytes",
        SnapshotComparableFieldKind.SmartPercentageUsed => "SmartPercentageUsed",
        _ => Unknown("UnknownComparableFieldKind")
    };

    /// <summary>
    /// Each of the eleven listed members maps to its own name, NotEvaluated included. Only values
    /// outside them throw.
    /// </summary>
    internal static string Map(SnapshotFieldComparisonStatus value) => value switch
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
        _ => Unknown("UnknownFieldComparisonStatus")
    };

    internal static string Map(SnapshotComparisonAnomalyReason value) => value switch
    {
        SnapshotComparisonAnomalyReason.None => "None",
        SnapshotComparisonAnomalyReason.CounterDecreased => "CounterDecreased",
        SnapshotComparisonAnomalyReason.DriveIdentityChanged => "DriveIdentityChanged",
        SnapshotComparisonAnomalyReason.SourceOrDeviceChanged => "SourceOrDeviceChanged",
        _ => Unknown("UnknownComparisonAnomalyReason")
    };

    /// <summary>
    /// Gives the camelCase property key for a category's object under hardwareSections, so
    /// BasicPerformance becomes basicPerformance. Map(DiagnosticReportCategory) supplies the
    /// PascalCase value written inside that object, and both throw UnknownReportCategory for values
    /// not listed.
    /// </summary>
    internal static string MapHardwareSectionKey(DiagnosticReportCategory category) => category switch
    {
        DiagnosticReportCategory.Hardware => "hardware",
        DiagnosticReportCategory.Windows => "windows",
        DiagnosticReportCategory.License => "license",
        DiagnosticReportCategory.Security => "security",
        DiagnosticReportCategory.Network => "network",
        DiagnosticReportCategory.BasicPerformance => "basicPerformance",
        DiagnosticReportCategory.Smart => "smart",
        DiagnosticReportCategory.OfficialSpecifications => "officialSpecifications",
        _ => Unknown("UnknownReportCategory")
    };

    /// <summary>
    /// Declared as returning string so it can stand in a switch-expression arm. It never returns
    /// and always throws.
    /// </summary>
    private static string Unknown(string errorCode) => throw new DiagnosticJsonEnumMappingException(errorCode);
}

public sealed class DiagnosticJsonRenderResult
{
    /// <summary>
    /// The constructor is private, so the init setters can be used only inside this class and
    /// results come only from Success and Failure.
    /// </summary>
    private DiagnosticJsonRenderResult(
        DiagnosticJsonRenderStatus status,
        string? json,
        string? errorCode)
    {
        Status = status;
        Json = json;
        ErrorCode = errorCode;
    }

    public DiagnosticJsonRenderStatus Status { get; init; }
    public string? Json { get; init; }
    public string? ErrorCode { get; init; }
    /// <summary>
    /// Derived from Status alone. A Failure built with any status other than Success reports false.
    /// </summary>
    public bool IsSuccess => Status == DiagnosticJsonRenderStatus.Success;

    public static DiagnosticJsonRenderResult Success(string json)
        => new(DiagnosticJsonRenderStatus.Success, json, null);

    /// <summary>
    /// Json stays null here, so readers tell outcomes apart through IsSuccess or ErrorCode.
    /// </summary>
    public static DiagnosticJsonRenderResult Failure(DiagnosticJsonRenderStatus status, string errorCode)
        => new(status, null, errorCode);
}
