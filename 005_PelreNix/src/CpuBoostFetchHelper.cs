/*
 * Decides whether a scan should try the online spec lookup and applies its result only when it
 * adds to what the offline data already gave.
 */
using System.Threading.Tasks;

namespace PelreNix
{
    /// <summary>
    /// CPU公称クロックの照合（オフラインDB + 公式オンライン）。
    /// </summary>
    public static class CpuBoostFetchHelper
    {
        /// <summary>公称ブースト表示が未照合で、オンライン照合が必要かどうか。</summary>
        public static bool NeedsOnlineLookup(string boostHint)
        {
            return !CpuBoostResolver.IsVerifiedBoost(boostHint);
        }

        public static bool NeedsOnlineBaseClockLookup(SystemInfo info)
        {
            return !CpuBoostResolver.IsVerifiedBaseClock(info);
        }

        public static bool NeedsOnlineMaxMemoryLookup(SystemInfo info)
        {
            return !CpuMaxMemoryHelper.IsVerified(info);
        }

        /// <summary>診断時に公式オンライン照合を試行する。</summary>
        public static async Task TryFetchDuringScanAsync(SystemInfo info)
        {
            if (info == null)
                return;

            // An offline boost counts only when its source is offline_db and the hint passes
            // IsVerifiedBoost; a boost verified from another source is caught by the second check
            // below.
            var hadOfflineBoost = info.CpuBoostSourceKind == "offline_db"
                && CpuBoostResolver.IsVerifiedBoost(info.CpuBoostClockHint);
            var hadOfflineBase = CpuBoostResolver.IsVerifiedBaseClock(info);
            var hadVerifiedMaxMemory = CpuMaxMemoryHelper.IsVerified(info);

            if (hadOfflineBoost && hadOfflineBase && hadVerifiedMaxMemory)
                return;

            if (!NeedsOnlineLookup(info.CpuBoostClockHint)
                && hadOfflineBase
                && hadVerifiedMaxMemory)
                return;

            // Without connectivity no lookup is made and the checked flags stay unset.
            if (!NetworkConnectivityHelper.IsInternetLikelyAvailable())
                return;

            // Flags are set before the request, so they read true even when it fails or finds
            // nothing.
            info.CpuBoostOnlineChecked = true;
            info.CpuMaxMemoryOnlineChecked = true;
            try
            {
                var result = await CpuBoostResolver.ResolveHybridAsync(info.CpuName, true);
                if (!result.Found)
                    return;

                // Applies the result only when the clock came from an online source or a base
                // clock or memory limit is newly available; otherwise info is left unchanged.
                var upgradedClock = !result.IsOffline;
                var addedBase = result.BaseClockMhz > 0 && !hadOfflineBase;
                var addedMaxMemory = result.MaxMemoryGb > 0 && !hadVerifiedMaxMemory;
                if (!upgradedClock && !addedBase && !addedMaxMemory)
                    return;

                CpuBoostResolver.ApplyTo(info, result);
            }
            catch
            {
                // オフライン値を維持
            }
        }
    }
}
