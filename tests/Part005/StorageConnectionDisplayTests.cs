/*
 * Expects a SystemInfo that has only a SATA bus type and no WMI report to display SATA and get no
 * Windows-internal note.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class StorageConnectionDisplayTests
{
    [Fact]
    public void KnownBusType_WithoutWmiReport_GetsNoWindowsInternalNote()
    {
        var info = new SystemInfo { SsdBusType = "SATA" };
        StorageConnectionDisplayResolver.ApplyUserFacingConnection(info);
        Assert.Equal("SATA", info.DiskInterface);
        Assert.Null(StorageConnectionDisplayResolver.ResolveWindowsInternalNote(info));
    }
}
