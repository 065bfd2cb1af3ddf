/*
 * Turns a selection result and a comparison result into one comparison state and detail code for
 * reporting. A missing or unsuccessful selection decides the state on its own; after a successful
 * selection, the comparison's status decides it. A comparison that reached a conclusion counts as
 * succeeded even when it found a drive change or no comparable fields.
 */
namespace PelreNix.Assessment;

internal static class SnapshotComparisonMetadataResolver
{
    public static ResolvedComparisonMetadata Resolve(
        SnapshotComparisonSelectionResult? selection,
        SnapshotComparisonResult? comparison)
    {
        // A null selection is reported as no previous snapshot, with the detail NotEvaluated.
        if (selection is null)
        {
            return new ResolvedComparisonMetadata
            {
                ComparisonState = SnapshotComparisonState.NoPreviousSnapshot,
                ComparisonDetailCode = "NotEvaluated"
            };
        }

        if (selection.IsSuccess)
        {
            // A candidate was selected but no comparison was supplied, so this counts as a failure
            // rather than a missing snapshot.
            if (comparison is null)
            {
                return new ResolvedComparisonMetadata
                {
                    ComparisonState = SnapshotComparisonState.ComparisonFailed,
                    ComparisonDetailCode = "ComparisonNotExecuted"
                };
            }

            // DriveChanged and NoComparableFields are conclusions about the two snapshots, so they
            // count as succeeded; the invalid-data statuses fall through to failed.
            if (comparison.IsSuccess
                || comparison.Status == SnapshotComparisonStatus.DriveChanged
                || comparison.Status == SnapshotComparisonStatus.NoComparableFields)
            {
                return new ResolvedComparisonMetadata
                {
                    ComparisonState = SnapshotComparisonState.ComparisonSucceeded,
                    ComparisonDetailCode = comparison.Status.ToString()
                };
            }

            return new ResolvedComparisonMetadata
            {
                ComparisonState = SnapshotComparisonState.ComparisonFailed,
                ComparisonDetailCode = comparison.Status.ToString()
            };
        }

        // Statuses meaning no usable earlier snapshot map to NoPreviousSnapshot. AccessDenied
        // reports its status name, while any other failure prefers the selection's error code.
        return selection.Status switch
        {
            SnapshotComparisonSelectionStatus.NoCandidateFiles
            or SnapshotComparisonSelectionStatus.NoMatchingIdentity
            or SnapshotComparisonSelectionStatus.MatchingCandidatesInvalid
            or SnapshotComparisonSelectionStatus.NoEligibleV2Candidates => new ResolvedComparisonMetadata
            {
                ComparisonState = SnapshotComparisonState.NoPreviousSnapshot,
                ComparisonDetailCode = selection.Status.ToString()
            },
            SnapshotComparisonSelectionStatus.AccessDenied => new ResolvedComparisonMetadata
            {
                ComparisonState = SnapshotComparisonState.ComparisonFailed,
                ComparisonDetailCode = selection.Status.ToString()
            },
            _ => new ResolvedComparisonMetadata
            {
                ComparisonState = SnapshotComparisonState.ComparisonFailed,
                ComparisonDetailCode = selection.ErrorCode ?? selection.Status.ToString()
            }
        };
    }

    internal sealed class ResolvedComparisonMetadata
    {
        public SnapshotComparisonState ComparisonState { get; init; }
        public string? ComparisonDetailCode { get; init; }
    }
}
