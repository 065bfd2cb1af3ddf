/*
 * Holds the comparison section saved inside a local Snapshot v2 and its rows as init-only values,
 * which the validator checks and the restore step turns into display rows.
 */
namespace PelreNix.Assessment;

/// <summary>
/// ローカル保存スナップショット v2 の comparison セクションを表す（内部標準フォーマット、外部 API ではない）。
/// </summary>
public sealed class SnapshotV2StoredComparisonResult
{
    /// <summary>
    /// Defaults to an empty string, which the validator rejects, so a section read without an id
    /// fails validation.
    /// </summary>
    public string PreviousSnapshotId { get; init; } = "";

    /// <summary>
    /// Kept as text; both the validator and the restore step parse it as a timestamp that must
    /// carry an offset.
    /// </summary>
    public string ComparedAt { get; init; } = "";

    public string? PreviousSavedAt { get; init; }

    public SnapshotComparisonStatus ComparisonEngineStatus { get; init; }

    public SnapshotDriveIdentityComparisonStatus DriveIdentityStatus { get; init; }

    public IReadOnlyList<SnapshotV2StoredComparisonRow> Rows { get; init; } =
        Array.Empty<SnapshotV2StoredComparisonRow>();
}

public sealed class SnapshotV2StoredComparisonRow
{
    public SnapshotComparableFieldKind FieldKind { get; init; }

    public SnapshotFieldComparisonStatus Status { get; init; }

    /// <summary>
    /// Each side holds either a counter or an identity string; when rows are mapped for display,
    /// the counter takes precedence.
    /// </summary>
    public ulong? PreviousCounter { get; init; }

    public ulong? CurrentCounter { get; init; }

    public long? SignedDelta { get; init; }

    public int? PreviousPercentage { get; init; }

    public int? CurrentPercentage { get; init; }

    public int? PercentageDelta { get; init; }

    public string? PreviousIdentity { get; init; }

    public string? CurrentIdentity { get; init; }

    public SnapshotComparisonAnomalyReason AnomalyReason { get; init; }
}
