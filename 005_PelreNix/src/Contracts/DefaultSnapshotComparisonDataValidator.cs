/*
 * Implements the comparison-data check interface by passing the document and both out values
 * unchanged to the static SnapshotComparisonDataEvaluator, so the two always agree.
 */
using PelreNix.Assessment;

namespace PelreNix.Contracts;

/// <summary>
/// Default implementation of <see cref="ISnapshotComparisonDataValidator"/>.
/// Delegates comparison-data checks to <see cref="SnapshotComparisonDataEvaluator"/>.
/// </summary>
public sealed class DefaultSnapshotComparisonDataValidator : ISnapshotComparisonDataValidator
{
    public bool HasRequiredComparisonData(
        SnapshotV2Document document,
        out IReadOnlyList<SnapshotComparableFieldKind> availableFields,
        out string missingReason)
        => SnapshotComparisonDataEvaluator.HasRequiredComparisonData(
            document,
            out availableFields,
            out missingReason);
}
