/*
 * Version constants for the V2 assessment model and text bundle, and the status codes a V2
 * snapshot save can end with, from temporary-file creation through writing, flushing, verification
 * and the final move.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace PelreNix.Assessment;

internal static class SnapshotV2Versioning
{
    public const int AssessmentModelVersion = 1;
    public const int TextBundleVersion = 1;
}

public enum SnapshotV2SaveStatus
{
    NotEvaluated,
    Success,
    TemporaryFileCleanupFailedAfterSuccess,
    InvalidDocument,
    InvalidDestination,
    DestinationDirectoryUnavailable,
    FinalFileAlreadyExists,
    TemporaryFileAlreadyExists,
    TemporaryFileCreateFailed,
    WriteFailed,
    FlushFailed,
    VerificationFailed,
    MoveFailed,
    AccessDenied,
    InsufficientDiskSpace,
    Cancelled,
    UnknownIoFailure,
}
