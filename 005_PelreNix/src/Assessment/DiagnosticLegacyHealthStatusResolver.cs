/*
 * Translates the health status stored in older snapshots into the report status enum, together
 * with a fixed code and Japanese display text, so legacy results are shown as legacy judgments
 * rather than re-evaluated.
 */
namespace PelreNix.Assessment;

internal static class DiagnosticLegacyHealthStatusResolver
{
    public const string LegacyGoodCode = "LegacyGood";
    public const string LegacyReviewRecommendedCode = "LegacyReviewRecommended";
    public const string LegacyGoodDisplayText = "従来方式：良好";
    public const string LegacyReviewRecommendedDisplayText = "従来方式：確認推奨";
    /// <summary>
    /// Tells the reader that the history shows the judgment saved at the time and has not been
    /// re-evaluated under the current criteria.
    /// </summary>
    public const string LegacyStatusExplanation =
        "この履歴は保存時の従来判定を表示しています。現在の新しい総合判定基準では再評価されていません。";

    public static bool TryMapToReportStatus(
        LegacySnapshotHealthStatus legacyStatus,
        out HardwareAssessmentStatus reportStatus,
        out string primaryStatusCode,
        out string primaryStatusText)
    {
        switch (legacyStatus)
        {
            case LegacySnapshotHealthStatus.Good:
                reportStatus = HardwareAssessmentStatus.LegacyGood;
                primaryStatusCode = LegacyGoodCode;
                primaryStatusText = LegacyGoodDisplayText;
                return true;
            case LegacySnapshotHealthStatus.ReviewRecommended:
                reportStatus = HardwareAssessmentStatus.LegacyReviewRecommended;
                primaryStatusCode = LegacyReviewRecommendedCode;
                primaryStatusText = LegacyReviewRecommendedDisplayText;
                return true;
            // Any other legacy value returns false, with the out values set to Good and empty
            // strings, so callers should read them only when the method returns true.
            default:
                reportStatus = HardwareAssessmentStatus.Good;
                primaryStatusCode = "";
                primaryStatusText = "";
                return false;
        }
    }
}
