/*
 * Immutable save outcome built only through Success or Failure. Success carries both paths and no
 * error code. Failure never carries a final path and always carries an error code.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Outcome of a v2 snapshot persistence attempt.
/// Logging and privacy boundaries must use <see cref="Status"/> and <see cref="ErrorCode"/> only.
/// </summary>
public sealed class SnapshotV2SaveResult
{
    private SnapshotV2SaveResult(
        SnapshotV2SaveStatus status,
        string? finalPath,
        string? temporaryPath,
        string? errorCode,
        string? exceptionTypeName,
        bool? temporaryFileCleanupSucceeded)
    {
        Status = status;
        FinalPath = finalPath;
        TemporaryPath = temporaryPath;
        ErrorCode = errorCode;
        ExceptionTypeName = exceptionTypeName;
        TemporaryFileCleanupSucceeded = temporaryFileCleanupSucceeded;
    }

    public SnapshotV2SaveStatus Status { get; }
    public string? FinalPath { get; }
    public string? TemporaryPath { get; }
    public string? ErrorCode { get; }
    public string? ExceptionTypeName { get; }
    public bool? TemporaryFileCleanupSucceeded { get; }
    public bool IsSuccess => Status == SnapshotV2SaveStatus.Success;

    public static SnapshotV2SaveResult Success(string finalPath, string temporaryPath)
    {
        return new SnapshotV2SaveResult(
            SnapshotV2SaveStatus.Success,
            finalPath,
            temporaryPath,
            errorCode: null,
            exceptionTypeName: null,
            temporaryFileCleanupSucceeded: null);
    }

    public static SnapshotV2SaveResult Failure(
        SnapshotV2SaveStatus status,
        string? temporaryPath = null,
        string? errorCode = null,
        string? exceptionTypeName = null,
        bool? temporaryFileCleanupSucceeded = null)
    {
        // Both success-class statuses are refused here with ArgumentOutOfRangeException. Neither
        // factory shown can produce TemporaryFileCleanupFailedAfterSuccess.
        if (status is SnapshotV2SaveStatus.Success or SnapshotV2SaveStatus.TemporaryFileCleanupFailedAfterSuccess)
            throw new ArgumentOutOfRangeException(nameof(status), status, "Failure requires a non-success status.");

        // When no code is given, the status name becomes the error code. The logger therefore
        // always receives a non-null code for a failure.
        return new SnapshotV2SaveResult(
            status,
            finalPath: null,
            temporaryPath: temporaryPath,
            errorCode: errorCode ?? status.ToString(),
            exceptionTypeName: exceptionTypeName,
            temporaryFileCleanupSucceeded: temporaryFileCleanupSucceeded);
    }
}
