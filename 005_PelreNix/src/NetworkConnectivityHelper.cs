/*
 * Returns true when the OS reports a network as available and at least one interface that is
 * neither loopback nor tunnel is up; no remote host is contacted.
 */
using System.Net.NetworkInformation;

namespace PelreNix;

public static class NetworkConnectivityHelper
{
    /// <summary>物理・VPN 等のインターフェースが稼働中かの簡易判定。</summary>
    public static bool IsInternetLikelyAvailable()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
            return false;

        return NetworkInterface.GetAllNetworkInterfaces().Any(nic =>
            nic.OperationalStatus == OperationalStatus.Up
            && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
            && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
    }
}
