using System.Text;
using HG_License_Repair;
using Xunit;

namespace PelreNix.Tests.Part006;

public class LicenseRepairEngineTests
{
    [Fact]
    public void NonKmsStatus_IsNotRepaired_SingleStepZeroFails()
    {
        var status = new LicenseStatus { Channel = "RETAIL", HasOemKey = true, OemKeyFull = "ABCDE-12345-FGHIJ-67890-KLMNO" };

        var steps = new LicenseRepairEngine().ExecuteRepair(status);

        var step = Assert.Single(steps);
        Assert.Equal(0, step.StepNumber);
        Assert.False(step.Success);
        Assert.Equal(status.StatusDescription, step.ResultMessage);
    }

    // Runs only off Windows, where slmgr (cscript.exe) is absent, so its steps fail and the machine's licence is never touched.
    [FactWhereSlmgrAbsent]
    public void KmsWithOemKey_RunsFourSteps_MalformedKeyNeverReachesSlmgr()
    {
        // As App does at start.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var status = new LicenseStatus { Channel = "VOLUME_KMSCLIENT", HasOemKey = true, OemKeyFull = "ABCDE-12345 & x" };
        var reported = new List<RepairStep>();

        var steps = new LicenseRepairEngine().ExecuteRepair(status, reported.Add);

        Assert.Equal(new[] { 1, 2, 3, 4 }, reported.Select(s => s.StepNumber));
        Assert.Equal(steps, reported);
        Assert.All(steps, s => Assert.False(s.Success));
        Assert.Equal("プロダクトキーの形式が不正です", steps[2].ResultMessage);
        Assert.StartsWith("実行エラー:", steps[0].ResultMessage);
    }
}

/// <summary>Skips the test on Windows, where ExecuteRepair would run the real slmgr.</summary>
public sealed class FactWhereSlmgrAbsentAttribute : FactAttribute
{
    public FactWhereSlmgrAbsentAttribute()
    {
        if (OperatingSystem.IsWindows())
            Skip = "Windows has slmgr: this test would change the machine's licence.";
    }
}
