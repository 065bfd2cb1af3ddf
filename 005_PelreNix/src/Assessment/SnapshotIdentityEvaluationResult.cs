/*
 * Holds the confidence rating together with the identity components found when it was worked out.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotIdentityEvaluationResult
{
    public SnapshotIdentityEvaluationResult(
        IdentityConfidence confidence,
        IReadOnlyList<IdentityComponentKind> componentsAvailable)
    {
        Confidence = confidence;
        ComponentsAvailable = componentsAvailable;
    }

    public IdentityConfidence Confidence { get; }

    public IReadOnlyList<IdentityComponentKind> ComponentsAvailable { get; }
}
