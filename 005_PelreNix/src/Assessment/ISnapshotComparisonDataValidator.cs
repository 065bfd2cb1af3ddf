/*
 * Checks whether a V2 snapshot holds comparison data, and reports either the usable fields or a
 * reason why data is missing.
 */
using System.Collections.Generic;

namespace PelreNix.Assessment;

/// <summary>
/// V2 スナップショットが比較に必要なデータを持つかを検査する。
/// </summary>
public interface ISnapshotComparisonDataValidator
{
    bool HasRequiredComparisonData(
        SnapshotV2Document document,
        out IReadOnlyList<SnapshotComparableFieldKind> availableFields,
        out string missingReason);
}
