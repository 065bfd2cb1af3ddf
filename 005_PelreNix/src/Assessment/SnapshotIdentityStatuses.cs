/*
 * Status codes for loading the pepper, building a snapshot identity, rejecting comparison
 * candidates, choosing an earlier snapshot and comparing system-drive identity.
 */
namespace PelreNix.Assessment;

public enum SnapshotIdentityPepperStatus
{
    Success,
    PepperUnavailable,
    PepperInvalid,
    PepperCreateFailed,
    AccessDenied,
    UnknownIoFailure,
}

/// <summary>
/// Repeats the pepper statuses behind a leading NotEvaluated, so each shared name is one higher
/// here; Success, for example, is 0 in the pepper enum and 1 here. Convert by name or by explicit
/// mapping, not by casting through int.
/// </summary>
public enum SnapshotIdentityBuildStatus
{
    NotEvaluated,
    Success,
    PepperUnavailable,
    PepperInvalid,
    PepperCreateFailed,
    AccessDenied,
    UnknownIoFailure,
}

public enum SnapshotCandidateRejectionReason
{
    NotEvaluated,
    ValidCandidate,
    NotCurrentSnapshot,
    ReadNotFound,
    Corrupt,
    UnsupportedSchema,
    InvalidSchemaVersion,
    InvalidDocument,
    LegacyV1,
    MissingIdentity,
    InvalidIdentity,
    IdentityConfidenceTooLow,
    IdentityVersionMismatch,
    DifferentIdentity,
    IdentityComponentsMismatch,
    MissingComparisonData,
    AccessDenied,
    UnknownReadFailure,
}

public enum SnapshotComparisonSelectionStatus
{
    NotEvaluated,
    Success,
    NoCandidateFiles,
    CurrentIdentityUnavailable,
    CurrentIdentityInvalid,
    CurrentIdentityNotEligible,
    NoMatchingIdentity,
    MatchingCandidatesInvalid,
    NoEligibleV2Candidates,
    AccessDenied,
    UnknownFailure,
}

public enum SnapshotDriveIdentityComparisonStatus
{
    NotEvaluated,
    NotComparable,
    Unchanged,
    Changed,
    CurrentUnavailable,
    PreviousUnavailable,
}
