/*
 * Maps assessment statuses to Japanese labels and identifies the two legacy values.
 */
namespace PelreNix.Assessment;

/// <summary>UI 表示用の日本語ラベル。内部比較には使用しません。</summary>
public static class HardwareAssessmentStatusDisplay
{
    public static string ToDisplayText(HardwareAssessmentStatus status)
    {
        // The live and legacy review-recommended values share one label, and any unlisted value
        // shows a dash instead of throwing.
        return status switch
        {
            HardwareAssessmentStatus.Good => "重大警告なし",
            HardwareAssessmentStatus.ReviewRecommended => "確認推奨",
            HardwareAssessmentStatus.PartiallyUnverified => "一部未確認",
            HardwareAssessmentStatus.LegacyGood => "良好",
            HardwareAssessmentStatus.LegacyReviewRecommended => "確認推奨",
            _ => "—"
        };
    }

    /// <summary>
    /// HardwareAssessmentStatusRules uses this to reject legacy values for live results.
    /// </summary>
    public static bool IsLegacy(HardwareAssessmentStatus status)
    {
        return status is HardwareAssessmentStatus.LegacyGood or HardwareAssessmentStatus.LegacyReviewRecommended;
    }
}
