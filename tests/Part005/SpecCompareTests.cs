using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class SpecCompareTests
{
    [Fact]
    public void CpuModelToken_MatchesSaleTextAgainstDiagnosedName_AndShippedTableGivesBoost()
    {
        var diagnosed = "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz";
        Assert.Equal(PcIdentityHelper.ExtractCpuModelToken(diagnosed),
            PcIdentityHelper.ExtractCpuModelToken("Core i7-8700"), StringComparer.OrdinalIgnoreCase);
        Assert.NotEqual(PcIdentityHelper.ExtractCpuModelToken(diagnosed),
            PcIdentityHelper.ExtractCpuModelToken("Core i5-8250U"), StringComparer.OrdinalIgnoreCase);

        var info = new SystemInfo { CpuName = diagnosed };
        CpuBoostResolver.ApplyTo(info, CpuBoostResolver.ResolveOffline(diagnosed));
        Assert.Equal(4600, CpuBoostResolver.GetOfficialBoostMhz(info));
    }
}
