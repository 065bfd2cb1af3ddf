/*
 * Pairs a hardware assessment result with the time it was evaluated; a null result throws
 * ArgumentNullException, and both values are fixed after construction.
 */
namespace PelreNix.Assessment;

public sealed class DiagnosticAssessmentSnapshot
{
    public DiagnosticAssessmentSnapshot(
        HardwareAssessmentResult result,
        System.DateTimeOffset evaluatedAt)
    {
        Result = result ?? throw new System.ArgumentNullException(nameof(result));
        EvaluatedAt = evaluatedAt;
    }

    public HardwareAssessmentResult Result { get; }

    public System.DateTimeOffset EvaluatedAt { get; }
}
