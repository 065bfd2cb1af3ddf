/*
 * Reports the outcome of building a snapshot document: either a document with the error code None,
 * or no document with a specific error code. The constructor is private, so these two factories
 * are the only way to create a result, and each factory keeps that pairing.
 */
using System;

namespace PelreNix.Assessment;

public sealed class SnapshotV2CreationResult
{
    private SnapshotV2CreationResult(
        bool isSuccess,
        SnapshotV2Document? document,
        SnapshotV2CreationErrorCode errorCode)
    {
        IsSuccess = isSuccess;
        Document = document;
        ErrorCode = errorCode;
    }

    public bool IsSuccess { get; }

    public SnapshotV2Document? Document { get; }

    public SnapshotV2CreationErrorCode ErrorCode { get; }

    public static SnapshotV2CreationResult Success(SnapshotV2Document document)
    {
        // A success without a document is refused, so on success Document is never null.
        ArgumentNullException.ThrowIfNull(document);
        return new SnapshotV2CreationResult(true, document, SnapshotV2CreationErrorCode.None);
    }

    public static SnapshotV2CreationResult Failure(SnapshotV2CreationErrorCode errorCode)
    {
        // None would make a failure look like a success, so it is rejected and every failure
        // carries a real code.
        if (errorCode == SnapshotV2CreationErrorCode.None)
            throw new ArgumentOutOfRangeException(nameof(errorCode), errorCode, "Failure requires a non-none error code.");
        return new SnapshotV2CreationResult(false, null, errorCode);
    }
}
