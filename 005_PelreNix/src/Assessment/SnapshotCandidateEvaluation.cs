/*
 * Immutable result of checking one saved snapshot as a comparison candidate. It records the file
 * name, why the snapshot was rejected, an optional fixed detail code, whether identity matching
 * was reached, and which comparable fields it offers.
 */
namespace PelreNix.Assessment;

/// <summary>
/// 比較可否判定の結果。SafeSourceName はファイル名のみ。SnapshotPath を格納しない。
/// </summary>
public sealed class SnapshotCandidateEvaluation
{
    internal SnapshotCandidateEvaluation(
        string safeSourceName,
        SnapshotCandidateRejectionReason rejectionReason,
        string? detailCode = null,
        bool reachedIdentityMatch = false,
        IReadOnlyList<SnapshotComparableFieldKind>? availableComparableFields = null)
    {
        SafeSourceName = safeSourceName;
        RejectionReason = rejectionReason;
        DetailCode = detailCode;
        ReachedIdentityMatch = reachedIdentityMatch;
        // A null field list becomes an empty array, so AvailableComparableFields is never null.
        AvailableComparableFields = availableComparableFields ?? Array.Empty<SnapshotComparableFieldKind>();
    }

    public string SafeSourceName { get; }
    public SnapshotCandidateRejectionReason RejectionReason { get; }

    /// <summary>内部診断レポート用の固定コード。実装外部入力文言を格納しない。</summary>
    public string? DetailCode { get; }

    internal bool ReachedIdentityMatch { get; }
    public IReadOnlyList<SnapshotComparableFieldKind> AvailableComparableFields { get; }
}
