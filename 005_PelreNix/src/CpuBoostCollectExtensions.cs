/*
 * Attaches CPU temperature range metadata to a SystemInfo, then applies the offline boost lookup
 * for its CPU name.
 */
namespace PelreNix
{
    public static class CpuBoostCollectExtensions
    {
        public static void EnrichOfflineCpuBoost(this SystemInfo info)
        {
            CpuTemperatureReader.AttachRangeMetadata(info);
            CpuBoostResolver.ApplyTo(info, CpuBoostResolver.ResolveOffline(info.CpuName));
        }
    }
}
