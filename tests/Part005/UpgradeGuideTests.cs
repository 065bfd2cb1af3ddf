/*
 * Tests which search term the SSD guide parameters carry and when the SATA purchase advice warns
 * about drive length.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class UpgradeGuideTests
{
    [Fact]
    public void SsdGuide_SendsTheSsdSearchTerm_AndDoesNotCallOrdinaryWritesHigh()
    {
        // Both search terms are set so the test can tell which one the SSD guide picks, and 5000
        // GB written on a 512 GB drive must not get the high-writes hint.
        var info = new SystemInfo
        {
            DiskPhysicalTotal = "512 GB",
            SmartTotalWrittenGB = 5000,
            OfficialSpecChecked = true,
            OfficialSpecSearchTerm = "ThinkPad X1 Carbon NVMe",
            MemoryOfficialSpecChecked = true,
            MemoryOfficialSearchTerm = "ThinkPad X1 Carbon memory"
        };
        var p = UpgradeGuideHelper.BuildSsdGuideParams(info);
        Assert.Equal("ThinkPad X1 Carbon NVMe", p["spec_search_term"]);
        Assert.DoesNotContain("総書き込み量", p.GetValueOrDefault("ssd_life_hint") ?? "");
    }

    [Fact]
    public void SataPurchaseAdvice_SaysTooShortFor2242_ButNotFor2280()
    {
        var lines = new List<string>();
        SsdUpgradeAdviceHelper.AppendPurchaseSpecLines(lines, "SATA", "WD Green M.2 2280 480GB");
        // The list is reused, so this check proves the 2280 product added no shorter-length line
        // before the 2242 call adds to it.
        Assert.DoesNotContain(lines, l => l.Contains("2280 より短い"));

        SsdUpgradeAdviceHelper.AppendPurchaseSpecLines(lines, "SATA", "Transcend MTS400 M.2 2242 256GB");
        Assert.Contains(lines, l => l.Contains("2242 は 2280 より短い"));
    }
}
