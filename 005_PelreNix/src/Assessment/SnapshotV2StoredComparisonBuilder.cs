/*
 * Builders for what a Snapshot v2 stores: the assessment items' code arrays, and the comparison
 * section copied from the comparison result, plus the enum checks its validator and restore use.
 */
namespace PelreNix.Assessment;

internal static class SnapshotV2CodeArrayBuilder
{
    /// <summary>Keeps the items' order; a null list or a blank code fails.</summary>
    public static bool TryBuild(IReadOnlyList<HardwareAssessmentItem>? items, out IReadOnlyList<string> codes, out string detailCode)
    {
        // The outputs are set first, so a false return still leaves an empty array and a detail
        // code.
        codes = Array.Empty<string>();
        detailCode = "";
        if (items is null)
        {
            detailCode = "NullItems";
            return false;
        }

        var result = new string[items.Count];
        for (var i = 0; i < items.Count; i++)
        {
            // A null item also counts as BlankCode, and the first bad item stops the build. For
            // example, codes "A" and " " fail at index 1, and no partial array is returned.
            if (string.IsNullOrWhiteSpace(items[i]?.Code))
            {
                detailCode = "BlankCode";
                return false;
            }

            // Codes are copied as given, without trimming.
            result[i] = items[i].Code;
        }

        codes = result;
        return true;
    }
}

internal static class SnapshotV2StoredComparisonBuilder
{
    /// <summary>Null when no comparison ran or it did not name the previous snapshot.</summary>
    public static SnapshotV2StoredComparisonResult? TryBuild(SnapshotComparisonResult? comparison, DateTimeOffset comparedAt)
    {
        // Only the comparison's presence and its previous ID are checked here; the other fields
        // are copied unchecked.
        if (comparison is null || string.IsNullOrWhiteSpace(comparison.PreviousSnapshotId))
            return null;

        // ComparedAt uses the round-trip "O" format, which keeps the offset; Rows get one entry
        // per field comparison, in the same order, copied field by field.
        return new SnapshotV2StoredComparisonResult
        {
            PreviousSnapshotId = comparison.PreviousSnapshotId,
            ComparedAt = comparedAt.ToString("O"),
            PreviousSavedAt = comparison.PreviousSavedAt,
            ComparisonEngineStatus = comparison.Status,
            DriveIdentityStatus = comparison.DriveIdentityStatus,
            Rows = comparison.FieldComparisons.Select(field => new SnapshotV2StoredComparisonRow
            {
                FieldKind = field.FieldKind,
                Status = field.Status,
                PreviousCounter = field.PreviousCounter,
                CurrentCounter = field.CurrentCounter,
                SignedDelta = field.SignedDelta,
                PreviousPercentage = field.PreviousPercentage,
                CurrentPercentage = field.CurrentPercentage,
                PercentageDelta = field.PercentageDelta,
                PreviousIdentity = field.PreviousIdentity,
                CurrentIdentity = field.CurrentIdentity,
                AnomalyReason = field.AnomalyReason
            }).ToArray()
        };
    }
}

/// <summary>
/// Enum.IsDefined rejects numeric values with no named member, such as
/// (SnapshotComparisonStatus)999, so an out-of-range integer does not pass as a known status.
/// </summary>
internal static class SnapshotV2StoredComparisonEnums
{
    public static bool IsDefinedKnownEngineStatus(SnapshotComparisonStatus value) => Enum.IsDefined(value);

    public static bool IsDefinedKnownDriveIdentityStatus(SnapshotDriveIdentityComparisonStatus value) => Enum.IsDefined(value);

    public static bool IsDefinedKnownFieldKind(SnapshotComparableFieldKind value) => Enum.IsDefined(value);

    public static bool IsDefinedKnownFieldStatus(SnapshotFieldComparisonStatus value) => Enum.IsDefined(value);

    public static bool IsDefinedKnownAnomalyReason(SnapshotComparisonAnomalyReason value) => Enum.IsDefined(value);
}
