/*
 * Tests that a CPU model token from a full diagnosed name matches the one from short sale text.
 * They also test that the offline boost table, once applied to a SystemInfo, gives the official
 * boost clock, and that spec inference gives N-series and G7 codes their family TDP and launch
 * figures.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class SpecCompareTests
{
    [Fact]
    public void CpuModelToken_MatchesSaleTextAgainstDiagnosedName_AndShippedTableGivesBoost()
    {
        var diagnosed = "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz";
        // The comparer ignores case, so the two tokens only need the same characters.
        Assert.Equal(PcIdentityHelper.ExtractCpuModelToken(diagnosed),
            PcIdentityHelper.ExtractCpuModelToken("Core i7-8700"), StringComparer.OrdinalIgnoreCase);
        Assert.NotEqual(PcIdentityHelper.ExtractCpuModelToken(diagnosed),
            PcIdentityHelper.ExtractCpuModelToken("Core i5-8250U"), StringComparer.OrdinalIgnoreCase);

        var info = new SystemInfo { CpuName = diagnosed };
        // ResolveOffline's result must be applied to info before GetOfficialBoostMhz reads it
        // back.
        CpuBoostResolver.ApplyTo(info, CpuBoostResolver.ResolveOffline(diagnosed));
        Assert.Equal(4600, CpuBoostResolver.GetOfficialBoostMhz(info));
    }

    [Fact]
    public void Inference_GivesFourDigitNCodesAndG7CodesTheirFamilyFigures()
    {
        var n = CpuOfficialSpecInference.Infer("N5105", "Intel");
        Assert.Equal((10, 10, 15, "Q1 2021"), (n.DefaultTdpW, n.CTdpMinW, n.CTdpMaxW, n.LaunchDisplay));
        var g7 = CpuOfficialSpecInference.Infer("1165G7", "Intel");
        Assert.Equal((15, 8, 15, "Q3 2020"), (g7.DefaultTdpW, g7.CTdpMinW, g7.CTdpMaxW, g7.LaunchDisplay));
    }
}
