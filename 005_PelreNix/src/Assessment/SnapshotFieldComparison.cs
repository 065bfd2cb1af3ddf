/*
 * Immutable result of comparing one comparable field between the previous and the current
 * snapshot. It holds a status and an anomaly reason, plus one of three optional groups of values:
 * counters with a signed delta, percentages with a delta, or identity strings. Every optional
 * constructor parameter defaults to null, or None for the anomaly reason, so a caller fills in
 * only the group it uses.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotFieldComparison
{
    /// <summary>
    /// The internal constructor means that only code in this assembly creates these results.
    /// </summary>
    internal SnapshotFieldComparison(
        SnapshotComparableFieldKind fieldKind,
        SnapshotFieldComparisonStatus status,
        ulong? previousCounter = null,
        ulong? currentCounter = null,
        long? signedDelta = null,
        int? previousPercentage = null,
        int? currentPercentage = null,
        int? percentageDelta = null,
        string? previousIdentity = null,
        string? currentIdentity = null,
        SnapshotComparisonAnomalyReason anomalyReason = SnapshotComparisonAnomalyReason.None)
    {
        FieldKind = fieldKind;
        Status = status;
        PreviousCounter = previousCounter;
        CurrentCounter = currentCounter;
        SignedDelta = signedDelta;
        PreviousPercentage = previousPercentage;
        CurrentPercentage = currentPercentage;
        PercentageDelta = percentageDelta;
        PreviousIdentity = previousIdentity;
        CurrentIdentity = currentIdentity;
        AnomalyReason = anomalyReason;
    }

    public SnapshotComparableFieldKind FieldKind { get; }

    public SnapshotFieldComparisonStatus Status { get; }

    public ulong? PreviousCounter { get; }

    public ulong? CurrentCounter { get; }

    public long? SignedDelta { get; }

    public int? PreviousPercentage { get; }

    public int? CurrentPercentage { get; }

    public int? PercentageDelta { get; }

    public string? PreviousIdentity { get; }

    public string? CurrentIdentity { get; }

    public SnapshotComparisonAnomalyReason AnomalyReason { get; }
}
