/*
 * Ties one assessment input to a session id and creation time, and stores at most one assessment
 * result together with the moment it was committed. AssessOnce computes the result from the input,
 * and SetAssessmentResult accepts one built elsewhere. Once a result exists, another call to
 * either throws InvalidOperationException. Every read and write of the result and its timestamp
 * goes through one lock, so readers see both fields set or neither.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Holds one immutable hardware-assessment payload for the diagnostic session.
/// The result is assessed at most once and is never replaced afterwards.
/// </summary>
public sealed class DiagnosticSession
{
    /// <summary>
    /// Guards both the result and the timestamp; CommitAssessment writes the two together under it.
    /// </summary>
    private readonly object _assessmentGate = new();
    private HardwareAssessmentResult? _assessmentResult;
    private DateTimeOffset? _assessmentEvaluatedAt;

    public DiagnosticSession(HardwareAssessmentInput input)
    {
        AssessmentInput = input ?? throw new ArgumentNullException(nameof(input));
        SessionId = Guid.NewGuid();
        // The local current time with its offset, taken once at construction.
        CreatedAt = DateTimeOffset.Now;
    }

    public Guid SessionId { get; }

    public DateTimeOffset CreatedAt { get; }

    public HardwareAssessmentInput AssessmentInput { get; }

    /// <summary>True after the assessment has been performed for this session.</summary>
    public bool HasAssessmentResult
    {
        get { lock (_assessmentGate) { return _assessmentResult is not null; } }
    }

    public bool TryGetAssessmentResult(out HardwareAssessmentResult? result)
    {
        lock (_assessmentGate)
        {
            result = _assessmentResult;
            return result is not null;
        }
    }

    public bool TryGetAssessmentEvaluatedAt(out DateTimeOffset evaluatedAt)
    {
        lock (_assessmentGate)
        {
            if (_assessmentEvaluatedAt is null)
            {
                evaluatedAt = default;
                return false;
            }

            evaluatedAt = _assessmentEvaluatedAt.Value;
            return true;
        }
    }

    /// <summary>
    /// Atomic read of the result plus its evaluation timestamp.
    /// </summary>
    public bool TryGetAssessmentSnapshot(out DiagnosticAssessmentSnapshot? snapshot)
    {
        lock (_assessmentGate)
        {
            if (_assessmentResult is not null && _assessmentEvaluatedAt is not null)
            {
                snapshot = new DiagnosticAssessmentSnapshot(_assessmentResult, _assessmentEvaluatedAt.Value);
                return true;
            }

            snapshot = null;
            return false;
        }
    }

    /// <summary>Stores a pre-built result after checking that its primary status is allowed live.</summary>
    public void SetAssessmentResult(HardwareAssessmentResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        // The status check runs before the lock, so a rejected status throws without touching
        // session state.
        HardwareAssessmentStatusRules.EnsureLivePrimaryStatus(result.PrimaryStatus);
        lock (_assessmentGate)
        {
            if (_assessmentResult is not null)
            {
                throw new InvalidOperationException("Assessment result is already set for this session.");
            }

            CommitAssessment(result, DateTimeOffset.Now);
        }
    }

    /// <summary>
    /// Runs <see cref="HardwareAssessmentService.Assess"/> once and retains the result.
    /// </summary>
    public HardwareAssessmentResult AssessOnce()
    {
        lock (_assessmentGate)
        {
            if (_assessmentResult is not null)
            {
                throw new InvalidOperationException(
                    "Assessment has already been performed for this session.");
            }

            // Assess runs while the lock is held, so a concurrent caller blocks and then throws
            // because the result is already set. If Assess throws, nothing is committed and a
            // later call can try again.
            var result = HardwareAssessmentService.Assess(AssessmentInput);
            CommitAssessment(result, DateTimeOffset.Now);
            return result;
        }
    }

    /// <summary>
    /// Callers must already hold _assessmentGate. Setting both fields in one locked step is what
    /// lets TryGetAssessmentSnapshot return a matching pair.
    /// </summary>
    private void CommitAssessment(HardwareAssessmentResult result, DateTimeOffset evaluatedAt)
    {
        _assessmentResult = result;
        _assessmentEvaluatedAt = evaluatedAt;
    }
}
