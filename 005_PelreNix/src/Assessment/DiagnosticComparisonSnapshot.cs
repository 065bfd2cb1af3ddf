/*
 * Holds the selection outcome, the optional comparison result and the evaluation time as one
 * immutable value; the internal constructor limits creation to this assembly.
 */
namespace PelreNix.Assessment;

public sealed class DiagnosticComparisonSnapshot
{
    internal DiagnosticComparisonSnapshot(
        SnapshotComparisonSelectionResult selectionResult,
        SnapshotComparisonResult? comparisonResult,
        System.DateTimeOffset evaluatedAt)
    {
        SelectionResult = selectionResult;
        ComparisonResult = comparisonResult;
        EvaluatedAt = evaluatedAt;
    }

    public SnapshotComparisonSelectionResult SelectionResult { get; }

    public SnapshotComparisonResult? ComparisonResult { get; }

    public System.DateTimeOffset EvaluatedAt { get; }
}
