/*
 * Flattens the outputs of the pipeline stages into one immutable summary. Create is the only way
 * to build it. A stage passed as null is reported as NotEvaluated or as a null code.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Summary of a single v2 live pipeline run.
/// Normalized from identity, selection, comparison, creation, and save stages.
/// </summary>
public sealed class SnapshotV2PipelineResult
{
    private SnapshotV2PipelineResult(
        SnapshotIdentityBuildStatus identityBuildStatus,
        SnapshotComparisonSelectionStatus comparisonSelectionStatus,
        SnapshotComparisonStatus comparisonStatus,
        SnapshotV2CreationErrorCode? creationErrorCode,
        SnapshotV2SaveStatus? saveStatus,
        string? savedSnapshotId,
        DateTimeOffset evaluatedAt,
        DiagnosticComparisonSnapshot? diagnosticComparison,
        string? nonFatalUserMessage)
    {
        IdentityBuildStatus = identityBuildStatus;
        ComparisonSelectionStatus = comparisonSelectionStatus;
        ComparisonStatus = comparisonStatus;
        CreationErrorCode = creationErrorCode;
        SaveStatus = saveStatus;
        SavedSnapshotId = savedSnapshotId;
        EvaluatedAt = evaluatedAt;
        DiagnosticComparison = diagnosticComparison;
        NonFatalUserMessage = nonFatalUserMessage;
    }

    public SnapshotIdentityBuildStatus IdentityBuildStatus { get; }
    public SnapshotComparisonSelectionStatus ComparisonSelectionStatus { get; }
    public SnapshotComparisonStatus ComparisonStatus { get; }
    public SnapshotV2CreationErrorCode? CreationErrorCode { get; }
    public SnapshotV2SaveStatus? SaveStatus { get; }
    public string? SavedSnapshotId { get; }
    public DateTimeOffset EvaluatedAt { get; }
    public DiagnosticComparisonSnapshot? DiagnosticComparison { get; }
    public string? NonFatalUserMessage { get; }
    /// <summary>
    /// False when no save was attempted, because SaveStatus is then null.
    /// </summary>
    public bool IsSaveSuccess => SaveStatus == SnapshotV2SaveStatus.Success;

    public static SnapshotV2PipelineResult Create(
        SnapshotIdentityBuildStatus identityBuildStatus,
        SnapshotComparisonSelectionResult? selection,
        SnapshotComparisonResult? comparison,
        SnapshotV2CreationResult? creation,
        SnapshotV2SaveResult? save,
        DateTimeOffset evaluatedAt,
        DiagnosticComparisonSnapshot? diagnosticComparison)
    {
        // A failed save is checked before a failed creation. Both produce the same user notice.
        // Identity, selection or comparison outcomes alone never set a message.
        string? nonFatalUserMessage = null;
        if (save is not null && !save.IsSuccess)
        {
            nonFatalUserMessage =
                "診断結果は表示できますが、履歴の保存に失敗しました。";
        }
        else if (creation is not null && !creation.IsSuccess)
        {
            nonFatalUserMessage =
                "診断結果は表示できますが、履歴の保存に失敗しました。";
        }

        // SavedSnapshotId is set only after a successful save. When creation succeeds but the save
        // fails, it stays null.
        return new SnapshotV2PipelineResult(
            identityBuildStatus: identityBuildStatus,
            comparisonSelectionStatus: selection?.Status ?? SnapshotComparisonSelectionStatus.NotEvaluated,
            comparisonStatus: comparison?.Status ?? SnapshotComparisonStatus.NotEvaluated,
            creationErrorCode: creation?.ErrorCode,
            saveStatus: save?.Status,
            savedSnapshotId: save?.IsSuccess == true ? creation?.Document?.Id : null,
            evaluatedAt: evaluatedAt,
            diagnosticComparison: diagnosticComparison,
            nonFatalUserMessage: nonFatalUserMessage);
    }
}
