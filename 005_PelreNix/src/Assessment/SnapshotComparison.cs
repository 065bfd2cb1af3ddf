/*
 * Outcome codes for comparing the current snapshot with an earlier one: which fields are compared,
 * each field's result, why a difference counts as anomalous, whether a comparison happened at all,
 * and the overall status.
 */
namespace PelreNix.Assessment;

public enum SnapshotComparableFieldKind
{
    NotEvaluated,
    SystemDriveIdentity,
    SmartPowerOnHours,
    SmartPowerCycleCount,
    SmartUnsafeShutdownCount,
    SmartMediaErrorCount,
    SmartTotalWrittenBytes,
    SmartPercentageUsed,
}

public enum SnapshotFieldComparisonStatus
{
    NotEvaluated,
    Unchanged,
    Increased,
    Decreased,
    CurrentValueUnavailable,
    PreviousValueUnavailable,
    NotComparable,
    DriveIdentityChanged,
    CounterResetOrSourceChanged,
    InvalidCurrentValue,
    InvalidPreviousValue,
}

public enum SnapshotComparisonAnomalyReason
{
    None,
    CounterDecreased,
    DriveIdentityChanged,
    SourceOrDeviceChanged,
}

/// <summary>
/// Unlike the other enums here, this one has no NotEvaluated member, so its default value is
/// NoPreviousSnapshot.
/// </summary>
public enum SnapshotComparisonState
{
    NoPreviousSnapshot,
    ComparisonSucceeded,
    ComparisonFailed,
}

public enum SnapshotComparisonStatus
{
    NotEvaluated,
    Success,
    DataUnavailable,
    NoComparableFields,
    DriveChanged,
    InvalidCurrentData,
    InvalidPreviousData,
}
