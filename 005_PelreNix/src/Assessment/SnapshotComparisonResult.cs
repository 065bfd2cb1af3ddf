/*
 * Immutable outcome of a snapshot comparison, built only through Success and Failure so that their
 * checks hold for every instance. Success needs at least one comparable field; Failure always
 * carries an empty comparable-field list and a non-null error code. Both copy the passed lists
 * into arrays, so later changes to the engine's working lists do not alter a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

public sealed class SnapshotComparisonResult
{
    private SnapshotComparisonResult(
        SnapshotComparisonStatus status,
        string? previousSnapshotId,
        string? previousSavedAt,
        IReadOnlyList<SnapshotComparableFieldKind> comparableFields,
        IReadOnlyList<SnapshotFieldComparison> fieldComparisons,
        SnapshotDriveIdentityComparisonStatus driveIdentityStatus,
        string? errorCode)
    {
        Status = status;
        PreviousSnapshotId = previousSnapshotId;
        PreviousSavedAt = previousSavedAt;
        ComparableFields = comparableFields;
        FieldComparisons = fieldComparisons;
        DriveIdentityStatus = driveIdentityStatus;
        ErrorCode = errorCode;
    }

    public SnapshotComparisonStatus Status { get; }
    public string? PreviousSnapshotId { get; }
    public string? PreviousSavedAt { get; }
    public IReadOnlyList<SnapshotComparableFieldKind> ComparableFields { get; }
    public IReadOnlyList<SnapshotFieldComparison> FieldComparisons { get; }
    public SnapshotDriveIdentityComparisonStatus DriveIdentityStatus { get; }
    public string? ErrorCode { get; }
    public bool IsSuccess => Status == SnapshotComparisonStatus.Success;

    public static SnapshotComparisonResult Success(
        string? previousSnapshotId,
        string? previousSavedAt,
        IReadOnlyList<SnapshotComparableFieldKind> comparableFields,
        IReadOnlyList<SnapshotFieldComparison> fieldComparisons,
        SnapshotDriveIdentityComparisonStatus driveIdentityStatus)
    {
        ArgumentNullException.ThrowIfNull(comparableFields);
        ArgumentNullException.ThrowIfNull(fieldComparisons);
        // An empty list is rejected so that a Success result always names at least one compared
        // field; Compare returns NoComparableFields in that case instead of calling here.
        if (comparableFields.Count == 0)
        {
            throw new ArgumentException(
                "Success requires at least one comparable field.",
                nameof(comparableFields));
        }

        return new SnapshotComparisonResult(
            SnapshotComparisonStatus.Success,
            previousSnapshotId,
            previousSavedAt,
            comparableFields.ToArray(),
            fieldComparisons.ToArray(),
            driveIdentityStatus,
            errorCode: null);
    }

    public static SnapshotComparisonResult Failure(
        SnapshotComparisonStatus status,
        string? previousSnapshotId,
        string? previousSavedAt,
        IReadOnlyList<SnapshotFieldComparison> fieldComparisons,
        SnapshotDriveIdentityComparisonStatus driveIdentityStatus,
        string? errorCode = null)
    {
        // Success and DataUnavailable are rejected. Compare reaches this method only with
        // InvalidPreviousData, InvalidCurrentData, DriveChanged or NoComparableFields.
        if (status is SnapshotComparisonStatus.Success or SnapshotComparisonStatus.DataUnavailable)
        {
            throw new ArgumentOutOfRangeException(
                nameof(status),
                status,
                "Failure requires a non-success status.");
        }

        ArgumentNullException.ThrowIfNull(fieldComparisons);
        // When no code is given, the status name is used: for example, NoComparableFields gives
        // the error code "NoComparableFields", while Compare passes "DriveIdentityChanged"
        // explicitly for DriveChanged.
        return new SnapshotComparisonResult(
            status,
            previousSnapshotId,
            previousSavedAt,
            Array.Empty<SnapshotComparableFieldKind>(),
            fieldComparisons.ToArray(),
            driveIdentityStatus,
            errorCode ?? status.ToString());
    }
}
