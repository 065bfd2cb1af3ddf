/*
 * Checks that a status is one of the three values Assess produces; EnsureLivePrimaryStatus throws
 * ArgumentOutOfRangeException for anything else.
 */
namespace PelreNix.Assessment;

/// <summary>Live Assess メソッドが返してよいステータスか検証します。</summary>
public static class HardwareAssessmentStatusRules
{
    /// <summary>現行の Assess が返す 3 値。</summary>
    public static bool IsLivePrimaryStatus(HardwareAssessmentStatus status)
    {
        // The legacy values are not listed, so they fail here too.
        return status is
            HardwareAssessmentStatus.Good or
            HardwareAssessmentStatus.ReviewRecommended or
            HardwareAssessmentStatus.PartiallyUnverified;
    }

    /// <summary>スナップショット表示専用の旧ステータスを拒否します。</summary>
    public static void EnsureLivePrimaryStatus(HardwareAssessmentStatus status)
    {
        // Legacy values are tested first so they get their own message instead of the generic
        // unknown-status one.
        if (HardwareAssessmentStatusDisplay.IsLegacy(status))
        {
            throw new ArgumentOutOfRangeException(
                nameof(status),
                status,
                "Legacy statuses are snapshot-display only and must not be used for live Assess results.");
        }

        if (!IsLivePrimaryStatus(status))
        {
            throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown hardware assessment status.");
        }
    }
}
