/*
 * States for SMART availability, critical-warning assessment, required-item acquisition and
 * assessment kind. Each enum starts with NotEvaluated, so an unset field reads as not evaluated.
 */
namespace PelreNix.Assessment;

public enum SmartAvailabilityState
{
    NotEvaluated,
    Succeeded,
    SucceededWithCriticalWarning,
    Unavailable,
    Unsupported,
    ReadError,
}

public enum SmartCriticalAssessment
{
    NotEvaluated,
    AvailableNoWarning,
    AvailableWithWarning,
    Unavailable,
}

public enum RequiredItemAcquisitionState
{
    NotEvaluated,
    Satisfied,
    Unsatisfied,
}

public enum SnapshotAssessmentKind
{
    NotEvaluated,
    LiveV2,
    LegacyV1,
}
