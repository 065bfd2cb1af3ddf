/*
 * Checks that a worn SSD tier becomes a confirmation reason that sets the primary status to review
 * recommended, and that a good tier adds no such reason.
 */
using PelreNix;
using PelreNix.Assessment;
using Xunit;

namespace PelreNix.Tests.Part005;

public class ScanAssessmentTests
{
    private static HardwareAssessmentResult Assess(SystemInfo info)
    {
        var context = new ScanAssessmentContext();
        // The failure reason becomes the assert message if the assessment fails; the session must
        // then hand back a result.
        Assert.True(context.TryRunAssessment(info, null, null, DiagnosticProfileBuilder.Build(DiagnosticMode.Standard)), context.AssessmentFailureReason);
        Assert.True(context.AssessmentSession!.TryGetAssessmentResult(out var result));
        return result!;
    }

    [Fact]
    public void WornSsd_IsAConfirmationReason_ThatAHealthyOneIsNot()
    {
        var worn = Assess(new SystemInfo { SsdHealthTier = "consider" });
        Assert.Contains(worn.ConfirmationReasons, i => i.Code == "ssd.health.consider");
        Assert.Equal(HardwareAssessmentStatus.ReviewRecommended, worn.PrimaryStatus);

        Assert.DoesNotContain(Assess(new SystemInfo { SsdHealthTier = "good" }).ConfirmationReasons, i => i.Code == "ssd.health.consider");
    }
}
