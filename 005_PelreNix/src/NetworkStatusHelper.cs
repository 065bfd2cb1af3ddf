/*
 * A proxy counts as active when its label starts with "有効", and hosts count as standard only for
 * exactly "標準"; null gives false for both.
 */
namespace PelreNix;

internal static class NetworkStatusHelper
{
    public static bool IsProxyActive(string? proxyEnabled) =>
        !string.IsNullOrWhiteSpace(proxyEnabled) &&
        proxyEnabled.StartsWith("有効", StringComparison.Ordinal);

    public static bool IsHostsStandard(string? hostsStatus) =>
        hostsStatus == "標準";
}
