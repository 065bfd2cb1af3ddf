/*
 * Holds one scan's assessment outcome and its later snapshot save. TryRunAssessment must succeed
 * first: it builds input from the scan, runs a DiagnosticSession once, keeps the session and logs
 * a comparison entry. TryRunSnapshotV2LivePipeline then passes that session to the snapshot
 * pipeline at most once per instance and exposes the pipeline's result.
 */

namespace PelreNix.Assessment;

/// <summary>
/// スキャン直後の評価成功状態と、必要ならその明示実行の結果を保持する。
/// </summary>
public sealed class ScanAssessmentContext
{
    public DiagnosticSession? AssessmentSession { get; private set; }
    public bool AssessmentAttempted { get; private set; }
    public bool AssessmentSucceeded { get; private set; }
    public bool DiffLogWritten { get; private set; }
    public string? AssessmentFailureReason { get; private set; }

    /// <summary>現在選択プロファイルで保存対象が完成したかどうかの明示結果。</summary>
    public SnapshotV2PipelineResult? SnapshotPipelineResult { get; private set; }

    /// <summary>保存に成功した場合の比較対象スナップショット。</summary>
    public DiagnosticComparisonSnapshot? DiagnosticComparison { get; private set; }

    /// <summary>
    /// Generated once per instance, so every log entry written by this context carries the same
    /// trace ID.
    /// </summary>
    public Guid ScanTraceId { get; } = Guid.NewGuid();

    /// <summary>同一スキャン入力で評価済みファクトを生成し、差分ログを記録する。</summary>
    public bool TryRunAssessment(
        SystemInfo info,
        RulePackEvaluation? evaluation,
        IReadOnlyList<RulePack>? packs,
        DiagnosticProfile? profile = null)
    {
        // Set before any work, so callers can tell a failed attempt from one that was never made.
        AssessmentAttempted = true;
        try
        {
            var input = Assessment.HardwareAssessmentInputFactory.Create(info, evaluation, packs, profile);
            var session = new DiagnosticSession(input);
            var result = session.AssessOnce();
            // The session is stored only after AssessOnce returns, so an assessment that throws
            // leaves AssessmentSession unchanged.
            AssessmentSession = session;
            AssessmentSucceeded = true;
            // A logging failure is caught separately and only clears DiffLogWritten; the
            // assessment still counts as succeeded and the method returns true.
            try
            {
                DiffLogWritten = TryLogDifference(info, evaluation, profile, session, result);
            }
            catch
            {
                DiffLogWritten = false;
            }

            return true;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException and not StackOverflowException)
        {
            AssessmentSucceeded = false;
            AssessmentFailureReason = ex.Message;
            HardwareAssessmentDiffLogger.TryLogAssessmentFailure(ScanTraceId, AssessmentSession?.SessionId, ex);
            return false;
        }
    }

    /// <summary>
    /// 現在のスキャン・プロファイルから Snapshot v2 を生成して保存し、比較可能なら診断用スナップショットを確定する。
    /// </summary>
    public bool TryRunSnapshotV2LivePipeline(
        SystemInfo info,
        RulePackEvaluation? evaluation,
        DiagnosticProfile profile,
        string label,
        DateTimeOffset collectedAt,
        string snapshotDirectory,
        string appVersion)
    {
        // A repeat call does not rerun the pipeline; it reports whether the first run saved
        // successfully.
        if (_snapshotPipelineExecuted)
        {
            return SnapshotPipelineResult?.IsSaveSuccess == true;
        }

        // The flag is set before the precondition check, so a call made before a successful
        // assessment uses up the single run, and later calls also return false.
        _snapshotPipelineExecuted = true;
        if (!AssessmentSucceeded || AssessmentSession == null)
        {
            return false;
        }

        var pipeline = new SnapshotV2LivePipeline();
        SnapshotPipelineResult = pipeline.Execute(new SnapshotV2LivePipelineRequest
        {
            Session = AssessmentSession,
            SystemInfo = info,
            Evaluation = evaluation,
            Profile = profile,
            Label = label,
            CollectedAt = collectedAt,
            SnapshotDirectory = snapshotDirectory,
            AppVersion = appVersion,
        });
        DiagnosticComparison = SnapshotPipelineResult.DiagnosticComparison;
        return SnapshotPipelineResult.IsSaveSuccess;
    }

    private bool _snapshotPipelineExecuted;

    private bool TryLogDifference(
        SystemInfo info,
        RulePackEvaluation? evaluation,
        DiagnosticProfile? profile,
        DiagnosticSession session,
        HardwareAssessmentResult result)
    {
        // Two separate status computations are each reduced to "ReviewRecommended" or "Good" and
        // logged next to the session's result for comparison.
        var reasonBased = HardwareStatusReasonHelper.HasHardwareConcerns(info, evaluation, profile)
            ? "ReviewRecommended"
            : "Good";
        var statusBased = DiagnosticStatusHelper.Compute(info, evaluation, profile).AnyWarn
            ? "ReviewRecommended"
            : "Good";

        var entry = HardwareAssessmentDiffLogger.CreateComparisonEntry(
            ScanTraceId, session.SessionId, result, reasonBased, statusBased);
        return HardwareAssessmentDiffLogger.TryLogAssessmentComparison(entry);
    }
}
