/*
 * Overall hardware verdicts, with separate legacy Good and review-recommended values.
 */
namespace PelreNix.Assessment;

public enum HardwareAssessmentStatus
{
    Good,
    ReviewRecommended,
    PartiallyUnverified,
    LegacyGood,
    LegacyReviewRecommended,
}
