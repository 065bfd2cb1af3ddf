/*
 * Immutable outcome of choosing an earlier snapshot document to compare against, created only
 * through Success and Failure. Success requires a selected document, a non-blank source and at
 * least one comparable field. Failure leaves the document and source null and keeps only the
 * status, the candidate evaluations and an error code. Evaluations and fields are copied into
 * arrays, so the caller's lists can change afterwards without affecting the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

public sealed class SnapshotComparisonSelectionResult
{
    private SnapshotComparisonSelectionResult(
        SnapshotComparisonSelectionStatus status,
        SnapshotV2Document? selectedDocument,
        string? selectedSource,
        IReadOnlyList<SnapshotCandidateEvaluation> candidateEvaluations,
        IReadOnlyList<SnapshotComparableFieldKind> selectedComparableFields,
        string? errorCode)
    {
        Status = status;
        SelectedDocument = selectedDocument;
        SelectedSource = selectedSource;
        CandidateEvaluations = candidateEvaluations;
        SelectedComparableFields = selectedComparableFields;
        ErrorCode = errorCode;
    }

    public SnapshotComparisonSelectionStatus Status { get; }
    public SnapshotV2Document? SelectedDocument { get; }
    public string? SelectedSource { get; }
    public IReadOnlyList<SnapshotCandidateEvaluation> CandidateEvaluations { get; }
    public IReadOnlyList<SnapshotComparableFieldKind> SelectedComparableFields { get; }
    public string? ErrorCode { get; }
    public bool IsSuccess => Status == SnapshotComparisonSelectionStatus.Success;

    public static SnapshotComparisonSelectionResult Success(
        SnapshotV2Document selectedDocument,
        string selectedSource,
        IReadOnlyList<SnapshotCandidateEvaluation> candidateEvaluations,
        IReadOnlyList<SnapshotComparableFieldKind> selectedComparableFields)
    {
        ArgumentNullException.ThrowIfNull(selectedDocument);
        // ThrowIfNullOrWhiteSpace rejects null, empty and whitespace-only sources alike.
        ArgumentException.ThrowIfNullOrWhiteSpace(selectedSource);

        ArgumentNullException.ThrowIfNull(candidateEvaluations);
        ArgumentNullException.ThrowIfNull(selectedComparableFields);
        // Matches SnapshotComparisonResult.Success: a selection with no comparable field cannot
        // succeed.
        if (selectedComparableFields.Count == 0)
        {
            throw new ArgumentException(
                "Success requires at least one comparable field.",
                nameof(selectedComparableFields));
        }

        return new SnapshotComparisonSelectionResult(
            SnapshotComparisonSelectionStatus.Success,
            selectedDocument,
            selectedSource,
            DefensiveCopy(candidateEvaluations),
            selectedComparableFields.ToArray(),
            errorCode: null);
    }

    public static SnapshotComparisonSelectionResult Failure(
        SnapshotComparisonSelectionStatus status,
        IReadOnlyList<SnapshotCandidateEvaluation> candidateEvaluations,
        string? errorCode = null)
    {
        // NotEvaluated and Success are rejected; every other selection status is accepted as a
        // failure.
        if (status is SnapshotComparisonSelectionStatus.NotEvaluated or SnapshotComparisonSelectionStatus.Success)
        {
            throw new ArgumentOutOfRangeException(
                nameof(status),
                status,
                "Failure requires a non-success status.");
        }

        ArgumentNullException.ThrowIfNull(candidateEvaluations);
        // Without a supplied code the status name is stored, so ErrorCode is never null on a
        // failure.
        return new SnapshotComparisonSelectionResult(
            status,
            null,
            null,
            DefensiveCopy(candidateEvaluations),
            Array.Empty<SnapshotComparableFieldKind>(),
            errorCode ?? status.ToString());
    }

    /// <summary>
    /// ToArray builds a new array, so the stored list no longer tracks later changes to the
    /// caller's list.
    /// </summary>
    private static SnapshotCandidateEvaluation[] DefensiveCopy(
        IReadOnlyList<SnapshotCandidateEvaluation> evaluations) =>
        evaluations.ToArray();
}
