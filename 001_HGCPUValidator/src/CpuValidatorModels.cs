/*
 * Data classes passed between collection, validation and reporting: values handed over from
 * another app, raw CPUID-derived readings, individual check items, and the aggregated result the
 * report generator reads. String properties default to empty and lists to new instances, so
 * consumers get empty values instead of null unless a caller assigns null.
 */
using System.Collections.Generic;

namespace HG_CPU_Validator
{
    // 他アプリから引き継ぐ情報
    public class HGCVHandoffData
    {
        // 引き継いだ WMI 値
        public int  WmiCoreCount   { get; set; }
        public int  WmiLogicalCount{ get; set; }
        /// <summary>
        /// Zero means absent. FormatPcReportedBaseClock falls back to this only when the value is
        /// above 0 and PcReportedBaseClock is unavailable.
        /// </summary>
        public uint WmiClockMHz    { get; set; }
        public string WmiCpuName   { get; set; } = "";
        public string WmiIGpuName  { get; set; } = "";

        // 表示値（値があれば文字列そのまま表示）
        public string PcReportedBaseClock  { get; set; } = "";
        public string OfficialBoostDisplay { get; set; } = "";
        public string OfficialTdpDisplay   { get; set; } = "";
        public string OfficialLaunchDisplay{ get; set; } = "";
    }

    /// <summary>
    /// A Family and Model that are both zero are shown in the report as not acquired.
    /// </summary>
    public class CpuRawData
    {
        // CPUID 生データ
        public int Family   { get; set; }
        public int Model    { get; set; }
        public int Stepping { get; set; }
        public int PhysicalCores { get; set; }
        public int LogicalCores  { get; set; }
        public int L1DataCacheKB { get; set; }
        public int L1InstCacheKB { get; set; }
        public int L2CacheKB     { get; set; }
        public int L3CacheKB     { get; set; }

        // 命令セット
        public bool HasAvx2        { get; set; }
        public bool HasAvx512      { get; set; }
        public bool HypervisorPresent { get; set; }
        /// <summary>
        /// The report gives distinct text only for PossiblyVirtual and VirtualMachine.
        /// </summary>
        public HypervisorType HypervisorKind { get; set; }

        // 文字列情報
        public string BrandString { get; set; } = "";
        public string VendorString { get; set; } = "";

        // Intel Leaf 0BH（Extended Topology）に基づく判定値
        public int Leaf0BScore { get; set; }
        public bool Leaf0BReliable { get; set; }
        public int Leaf0BLogical { get; set; }

        // AMD の 1 コアあたりスレッド数
        public int AmdThreadsPerCore { get; set; }

        // 計測値
        public double MeasuredClockMHz { get; set; }           // 実行時計測値
        /// <summary>
        /// Appended to the clock text only when above 0. The clock itself is shown only when
        /// ClockCounterAvailable is true and MeasuredClockMHz is above 0.
        /// </summary>
        public double MeasuredPerformancePercent { get; set; } // 基準値対比 %
        public bool ClockCounterAvailable { get; set; }        // 計測サンプル使用可否
    }

    public class ValidationItem
    {
        public string Category    { get; set; } = "";
        public string Title       { get; set; } = "";
        public string Description { get; set; } = "";
        public string RawValue    { get; set; } = ""; // 生の取得値（文字列）
        public string ExpectedValue { get; set; } = "";
        public ValidationStatus Status { get; set; } = ValidationStatus.Info;
        /// <summary>
        /// The report shows no badge for Info or empty values, and lowercases other values into a
        /// CSS class name.
        /// </summary>
        public string Severity    { get; set; } = "Info"; // Critical | Warning | Notice | Info
    }

    public class CpuValidationResult
    {
        public CpuRawData RawData {
            get;
            set;
        } = new CpuRawData();
        public List<ValidationItem> Items {
            get;
            set;
        } = new List<ValidationItem>();

        // 集計カウント
        public int WarningCount  { get; set; }
        public int NoticeCount   { get; set; }
        public int CriticalCount { get; set; }

        // 総合判定（最も深刻な状態）
        public ValidationStatus OverallStatus { get; set; }

        // サマリー
        public string SummaryTitle { get; set; } = "";
        public string SummaryBody  { get; set; } = "";

        // 性能測定説明文
        public string BenchDescription { get; set; } = "";

        // 性能スコア
        public double SingleThreadScore { get; set; }
        public double MultiThreadScore  { get; set; }

        // キャッシュ表示用
        public int AdoptedPhysicalCores { get; set; } // 採用された物理コア数
        /// <summary>
        /// This flag and AdoptedPhysicalCores are passed with RawData to
        /// CpuCacheDisplayHelper.BuildCacheSummary.
        /// </summary>
        public bool L2IsClusterShared { get; set; }   // L2 がクラスタ単位で共有されるか
    }
}
