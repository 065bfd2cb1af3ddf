/*
 * Tests the hybrid CPU boost lookup against a local HTTP server that serves fixed spec pages, and
 * the TDP range parser on a literal page. The hosts variable redirects both vendor lookups to the
 * server. Each lookup's result is copied into a SystemInfo with ApplyTo, whose fields are then
 * compared. A model with no page falls back to the offline table.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class CpuBoostOnlineLookupTests
{
    // Made-up pages in the shapes CpuBoostSpecParser reads: Intel search JSON, Intel product page, AMD product page.
    private static readonly Dictionary<string, string> Pages = new()
    {
        ["/content/www/us/en/ark/search.json"] =
            """{"results":{"productCollection":[{"id":99001,"title":"Intel Core i7-1255U Processor"}]}}""",
        ["/content/www/us/en/ark/products/99001.html"] = """
            <html><body><table>
            <tr><td>Max Turbo Frequency</td><td>4.85 GHz</td></tr>
            <tr><td>Processor Base Frequency</td><td>1.65 GHz</td></tr>
            <tr><td>TDP</td><td>17 W</td></tr>
            <tr><td>Launch Date</td><td>Q1'22</td></tr>
            <tr><td>Max Memory Size (dependent on memory type)</td><td>72 GB</td></tr>
            </table></body></html>
            """,
        ["/en/products/cpu/amd-ryzen-7-7840hs"] = """
            <html><body>
            <div>Max Boost Clock Up to 5.15GHz</div>
            <div>Base Clock 3.85GHz</div>
            <div>Default TDP 37W</div>
            <div>Launch Date Q2'23</div>
            <div>Max Memory 256 GB</div>
            </body></html>
            """
    };

    [Fact]
    public async Task HybridLookup_ReadsIntelAndAmdOfficialPages_AndFallsBackOfflineOnAMiss()
    {
        using var server = new LocalPageServer(Pages);
        string host = server.Host;
        // Both entries of the semicolon-separated list point at the one server, so either vendor's
        // lookup reaches it. The variable is process-wide, so the finally block clears it before
        // later tests run.
        Environment.SetEnvironmentVariable("HG_CPU_SPEC_HOSTS", $"{host};{host}");
        try
        {
            var (intel, intelInfo) = await Resolve("12th Gen Intel(R) Core(TM) i7-1255U");
            Assert.False(intel.IsOffline);
            Assert.Equal(("online_intel", host + "/content/www/us/en/ark/products/99001.html"),
                (intelInfo.CpuBoostSourceKind, intelInfo.CpuBoostSourceUrl));
            // Values parsed from the first product page: 4.85 GHz becomes 4850 MHz, 1.65 GHz
            // becomes 1650, 17 W becomes 17, Q1'22 becomes "Q1 2022", and 72 GB becomes 72.
            Assert.Equal((4850, 1650, 17, "Q1 2022", 72), (intelInfo.CpuOfficialBoostClockMhz,
                intelInfo.CpuOfficialBaseClockMhz, intelInfo.CpuOfficialDefaultTdpW,
                intelInfo.CpuOfficialLaunchDisplay, intelInfo.CpuOfficialMaxMemoryGb));

            // The graphics suffix of this name must be dropped to reach the served product path,
            // which ends in the bare model.
            var (amd, amdInfo) = await Resolve("AMD Ryzen 7 7840HS w/ Radeon 780M Graphics");
            Assert.False(amd.IsOffline);
            Assert.Equal(("online_amd", host + "/en/products/cpu/amd-ryzen-7-7840hs"),
                (amdInfo.CpuBoostSourceKind, amdInfo.CpuBoostSourceUrl));
            // From the second page: 5.15GHz becomes 5150, 3.85GHz becomes 3850, 37W becomes 37,
            // Q2'23 becomes "Q2 2023", and 256 GB becomes 256.
            Assert.Equal((5150, 3850, 37, "Q2 2023", 256), (amdInfo.CpuOfficialBoostClockMhz,
                amdInfo.CpuOfficialBaseClockMhz, amdInfo.CpuOfficialDefaultTdpW,
                amdInfo.CpuOfficialLaunchDisplay, amdInfo.CpuOfficialMaxMemoryGb));

            // No page is served for this model: the offline table answers.
            var (missed, _) = await Resolve("AMD Ryzen 5 5600X 6-Core Processor");
            // The server answers 404 for this model's path, so the result is marked offline, with
            // source kind offline_db and a 4600 MHz boost from the offline table.
            Assert.True(missed.IsOffline);
            Assert.Equal(("offline_db", 4600), (missed.SourceKind, missed.MaxBoostMhz));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HG_CPU_SPEC_HOSTS", null);
        }
    }

    [Fact]
    public void AmdConfigurableTdpRange_KeepsBothEnds()
    {
        Assert.True(CpuBoostSpecParser.TryParseOfficialSpec(
            "<html><body><div>Default TDP 28W</div><div>Configurable TDP 15W - 30W</div></body></html>",
            out var defaultTdp, out var minTdp, out var maxTdp, out _));
        // The range "15W - 30W" yields a minimum of 15 and a maximum of 30, kept apart from the
        // default 28; the fourth out value is discarded.
        Assert.Equal((28, 15, 30), (defaultTdp, minTdp, maxTdp));
    }

    private static async Task<(CpuBoostResolution, SystemInfo)> Resolve(string cpuName)
    {
        var info = new SystemInfo { CpuName = cpuName };
        var result = await CpuBoostResolver.ResolveHybridAsync(cpuName, true);
        // ApplyTo copies the resolution into the SystemInfo fields compared above, including the
        // source kind and URL.
        CpuBoostResolver.ApplyTo(info, result);
        return (result, info);
    }
}
