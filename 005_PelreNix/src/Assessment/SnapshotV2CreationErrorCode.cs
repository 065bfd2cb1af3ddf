/*
 * Error codes for V2 snapshot creation; None is 0 and the default.
 */
namespace PelreNix.Assessment;

public enum SnapshotV2CreationErrorCode
{
    None,
    SessionNotEvaluated,
    AssessmentEvaluatedAtMissing,
    InvalidSnapshotId,
    InvalidLiveStatus,
    InvalidCode,
    InvalidContext,
}
