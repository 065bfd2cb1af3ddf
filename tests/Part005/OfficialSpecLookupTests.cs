/*
 * Tests the official spec lookup on a maker's site, and the broad search-term builder. The lookup
 * test serves a search page and a product page locally and rewrites a copy of the shipped maker
 * database so that the maker's site points at that server. It then checks that the lookup follows
 * the search link and that the product page yields NVMe support and a 64 GB memory ceiling.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class OfficialSpecLookupTests
{
    [Fact]
    public async Task MakerLookup_SearchesTheShippedTemplate_AndReadsTheProductPage()
    {
        using var server = new LocalPageServer(new Dictionary<string, string>
        {
            ["/ja-jp/search/Latitude%205420"] =
                "<html><body><a href=\"/ja-jp/shop/latitude-5420/spd/latitude-14-5420\">Latitude 5420</a></body></html>",
            ["/ja-jp/shop/latitude-5420/spd/latitude-14-5420"] =
                "<html><body><h1>Latitude 5420</h1><p>M.2 PCIe NVMe SSD</p><p>Maximum Memory: up to 64GB</p></body></html>"
        });
        string host = server.Host;

        // A copy of the shipped maker list whose Dell site points at this server.
        var dir = Directory.CreateTempSubdirectory().FullName;
        var db = Path.Combine(dir, "OfficialSpecManufacturerDB.json");
        // Both the full base URL and the quoted host name are replaced, so the URLs built from the
        // template and any host-name entry both point at the local server.
        File.WriteAllText(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "OfficialSpecManufacturerDB.json"))
            .Replace("https://www.dell.com/", $"{host}/").Replace("\"www.dell.com\"", "\"127.0.0.1\""));
        var service = new OfficialSpecLookupService(db, Path.Combine(AppContext.BaseDirectory, "NvmeDetectionPatterns.json"));

        var info = new SystemInfo { PcMaker = "Dell Inc.", PcModel = "Latitude 5420", RamTotal = "16 GB" };
        // With the full fetch options the lookup fetches the pages; afterwards the term it
        // searched is written back to the SystemInfo.
        var (nvme, memory) = await service.LookupBothForSystemAsync(info, OfficialSpecFetchOptions.Full);

        Assert.Equal(OfficialSpecStatus.NvmeCapable, nvme.Status);
        Assert.Equal($"{host}/ja-jp/shop/latitude-5420/spd/latitude-14-5420", nvme.SourceUrl);
        Assert.True(memory.Found);
        Assert.Equal(64, memory.MaxCapacityGb);
        Assert.Equal("Latitude 5420", info.OfficialSpecSearchTerm);
    }

    [Fact]
    public void BroadSearchTerms_SkipAPlaceholderModel()
    {
        // A placeholder model such as "Default string" is left out, so the only broad term is the
        // CPU model token taken from the CPU name.
        var info = new SystemInfo { PcModel = "Default string", CpuName = "Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz" };
        Assert.Equal([PcIdentityHelper.ExtractCpuModelToken(info.CpuName)!], PcIdentityHelper.BuildBroadSearchTerms(info, fastScan: false));
    }
}
