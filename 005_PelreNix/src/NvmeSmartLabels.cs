/*
 * Holds Japanese display labels for NVMe SMART attributes as string constants.
 */
namespace PelreNix
{
    /// <summary>
    /// Since these are const, their values are compiled into every assembly that references them.
    /// </summary>
    public static class NvmeSmartLabels
    {
        public const string PercentageUsed = "メーカー定義の耐久消費";
        public const string AvailableSpare = "利用可能な予備領域";
        public const string SpareThreshold = "予備領域の警告しきい値";
        public const string CriticalWarning = "重大な警告";
        public const string MediaErrors = "メディア／整合性エラー";
        public const string UnsafeShutdowns = "異常シャットダウン";
    }
}
