using System.Net;
using System.Net.Sockets;
using System.Text;
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class OfficialSpecLookupTests
{
    [Fact]
    public async Task MakerLookup_SearchesTheShippedTemplate_AndReadsTheProductPage()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var ctx = await server.GetContextAsync();
                var path = ctx.Request.RawUrl ?? "";
                var html = path == "/ja-jp/search/Latitude%205420"
                    ? "<html><body><a href=\"/ja-jp/shop/latitude-5420/spd/latitude-14-5420\">Latitude 5420</a></body></html>"
                    : path.EndsWith("/spd/latitude-14-5420")
                        ? "<html><body><h1>Latitude 5420</h1><p>M.2 PCIe NVMe SSD</p><p>Maximum Memory: up to 64GB</p></body></html>"
                        : null;
                ctx.Response.StatusCode = html == null ? 404 : 200;
                await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(html ?? ""));
                ctx.Response.Close();
            }
        });

        // A copy of the shipped maker list whose Dell site points at this server.
        var dir = Directory.CreateTempSubdirectory().FullName;
        var db = Path.Combine(dir, "OfficialSpecManufacturerDB.json");
        File.WriteAllText(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "OfficialSpecManufacturerDB.json"))
            .Replace("https://www.dell.com/", $"http://127.0.0.1:{port}/").Replace("\"www.dell.com\"", "\"127.0.0.1\""));
        var service = new OfficialSpecLookupService(db, Path.Combine(AppContext.BaseDirectory, "NvmeDetectionPatterns.json"));

        var info = new SystemInfo { PcMaker = "Dell Inc.", PcModel = "Latitude 5420", RamTotal = "16 GB" };
        var (nvme, memory) = await service.LookupBothForSystemAsync(info, OfficialSpecFetchOptions.Full);

        Assert.Equal(OfficialSpecStatus.NvmeCapable, nvme.Status);
        Assert.Equal($"http://127.0.0.1:{port}/ja-jp/shop/latitude-5420/spd/latitude-14-5420", nvme.SourceUrl);
        Assert.True(memory.Found);
        Assert.Equal(64, memory.MaxCapacityGb);
        Assert.Equal("Latitude 5420", info.OfficialSpecSearchTerm);
    }
}
