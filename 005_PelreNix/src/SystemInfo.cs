/*
 * Defines the data model for one machine inspection: SystemInfo is a single flat record per scan,
 * and the smaller classes each describe one row of a list that SystemInfo owns (memory slots,
 * processes, startup entries, services, drivers, tasks, certificates, event log entries,
 * connections), plus a nested battery record. Every property is a settable auto-property with an
 * initializer, so a new instance is fully populated with placeholder text, sentinel numbers or
 * empty lists; only BatteryInfo.CycleCountNumeric starts null. The types hold no logic and impose
 * no call order: collection code assigns values and report code reads them. With System.Text.Json,
 * every public property is serialized except the two flags marked JsonIgnore.
 */
using System.Collections.Generic;

namespace PelreNix
{
    /// <summary>
    /// One record per inspection. Most display fields are strings that start as the same
    /// placeholder text, so a report can print any field whether or not collection reached it.
    /// Counts, clocks and sizes such as CpuCores or RamTotal are stored as display strings, not
    /// numbers, and must be parsed before any arithmetic.
    /// </summary>
    public class SystemInfo
    {
        public string OsName { get; set; } = "未取得";
        public string OsBuild { get; set; } = "未取得";
        public string OsInstallDate { get; set; } = "未取得";
        public string LastBoot { get; set; } = "未取得";
        public string Uptime { get; set; } = "未取得";
        public string PcMaker { get; set; } = "未取得";
        public string PcModel { get; set; } = "未取得";
        public string BaseBoardModel { get; set; } = "未取得";
        public string BaseBoardMaker { get; set; } = "未取得";
        public string SystemProductVendor { get; set; } = "未取得";
        public string SystemProductName { get; set; } = "未取得";
        public string SystemUuid { get; set; } = "未取得";
        public string SystemVersion { get; set; } = "未取得";
        public string SmbiosAssetTag { get; set; } = "未取得";
        public string BaseBoardSerial { get; set; } = "未取得";
        public string BiosSerial { get; set; } = "未取得";
        public string ChassisSerial { get; set; } = "未取得";
        public string BiosVersion { get; set; } = "未取得";
        public string CpuName { get; set; } = "未取得";
        public string CpuCores { get; set; } = "未取得";
        public string CpuThreads { get; set; } = "未取得";
        public string CpuClock { get; set; } = "未取得";
        /// <summary>
        /// The official CPU figures are plain ints that start at 0 when never assigned. The
        /// separate bool flags are the only members here that record whether an online lookup was
        /// made.
        /// </summary>
        public bool CpuBoostOnlineChecked { get; set; }
        public int CpuOfficialBoostClockMhz { get; set; }
        public int CpuOfficialBaseClockMhz { get; set; }
        public int CpuOfficialDefaultTdpW { get; set; }
        public int CpuOfficialTdpMinW { get; set; }
        public int CpuOfficialTdpMaxW { get; set; }
        public int CpuOfficialMaxMemoryGb { get; set; }
        public bool CpuMaxMemoryOnlineChecked { get; set; }
        public string RamTotal { get; set; } = "未取得";
        public string RamUsed { get; set; } = "未取得";
        public string RamFree { get; set; } = "未取得";
        public string DiskModel { get; set; } = "未取得";
        public string DiskSerial { get; set; } = "未取得";
        public string DiskMaker { get; set; } = "未取得";
        public string DiskInterface { get; set; } = "未取得";
        public string DiskInterfaceWmiReport { get; set; } = "未取得";
        public string DiskTotal { get; set; } = "未取得";
        public string DiskPhysicalTotal { get; set; } = "未取得";
        public string DiskFree { get; set; } = "未取得";
        public string DiskUsed { get; set; } = "未取得";
        /// <summary>
        /// Plain bools default to false, so these flags are set only when collection code actively
        /// raises them.
        /// </summary>
        public bool CpuTemperatureIsReferenceOnly { get; set; }
        public bool FullScanCollected { get; set; }
        public bool StartupCleanupNotice { get; set; }
        public string StartupCleanupReason { get; set; } = "";
        /// <summary>
        /// The NVMe health log fields start at 0 and stay 0 unless assigned; SmartNvmeLogParsed is
        /// the member that records whether they were filled.
        /// </summary>
        public bool SmartNvmeLogParsed { get; set; }
        public uint SmartNvmeCriticalWarning { get; set; }
        public ulong SmartNvmeUnsafeShutdowns { get; set; }
        public ulong SmartNvmeMediaErrors { get; set; }
        /// <summary>
        /// Where 0 is a meaningful reading, the fields below start at -1 instead. For example, a
        /// SmartSataPendingSectors value of 0 means a measured zero, while -1 means nothing was
        /// read.
        /// </summary>
        public int SmartNvmeAvailableSpare { get; set; } = -1;
        public int SmartNvmeAvailableSpareThreshold { get; set; } = -1;
        public int SmartPercentageUsed { get; set; } = -1;
        public int SmartSataWearLevelingPercent { get; set; } = -1;
        public int SmartSataReallocatedSectors { get; set; } = -1;
        public int SmartSataPendingSectors { get; set; } = -1;
        public int SmartSataUncorrectableSectors { get; set; } = -1;
        /// <summary>
        /// The raw byte counter and the TB figure are separate members with no link between them in
        /// these types; each must be set on its own.
        /// </summary>
        public ulong SmartTotalWrittenBytesRaw { get; set; }
        public double SmartTbwTb { get; set; }
        public string SmartTbwSource { get; set; } = "";
        public string SmartWearSummary { get; set; } = "";
        /// <summary>
        /// The SSD verdict begins as "caution" rather than a placeholder, so a record whose health
        /// was never evaluated still carries that tier.
        /// </summary>
        public string SsdHealthTier { get; set; } = "caution";
        public string SsdHealthHeadline { get; set; } = "";
        public string SsdHealthAdvice { get; set; } = "";
        /// <summary>
        /// Evidence lines accumulate in this list, which starts empty rather than null.
        /// </summary>
        public List<string> SsdHealthEvidence { get; set; } = new();
        /// <summary>
        /// There are two optional progress bars, each made of a label, a percentage and a caption.
        /// A percent of -1 marks a bar with no value.
        /// </summary>
        public string SsdHealthBar1Label { get; set; } = "";
        public int SsdHealthBar1Percent { get; set; } = -1;
        public string SsdHealthBar1Caption { get; set; } = "";
        public string SsdHealthBar2Label { get; set; } = "";
        public int SsdHealthBar2Percent { get; set; } = -1;
        public string SsdHealthBar2Caption { get; set; } = "";
        /// <summary>
        /// LicenseHasOemKey and LicenseOemKey are independent members; setting one does not update
        /// the other.
        /// </summary>
        public bool LicenseHasOemKey { get; set; }
        public string LicenseStatus { get; set; } = "未取得";
        public string LicenseType { get; set; } = "未取得";
        public string LicenseDesc { get; set; } = "未取得";
        public string LicenseChannel { get; set; } = "未取得";
        public string LicenseOemKey { get; set; } = "";
        /// <summary>
        /// The repair status starts with its own placeholder wording, which differs from the
        /// not-acquired text used by the other license fields.
        /// </summary>
        public string LicenseRepairStatus { get; set; } = "未判定";
        public string DefenderStatus { get; set; } = "未取得";
        public string DefenderRealtime { get; set; } = "未取得";
        public string SecureBoot { get; set; } = "未取得";
        public string TpmVersion { get; set; } = "未取得";
        public string SmartScreen { get; set; } = "未取得";
        public string WindowsFirewall { get; set; } = "未取得";
        public string DnsServer { get; set; } = "未取得";
        public string DnsMode { get; set; } = "未取得";
        public string ProxyEnabled { get; set; } = "未取得";
        /// <summary>
        /// The proxy address defaults to a "none" wording, so an unset value reads as no proxy
        /// rather than as missing data.
        /// </summary>
        public string ProxyAddress { get; set; } = "なし";
        public string HostsStatus { get; set; } = "未取得";
        /// <summary>
        /// ActiveConnections is a separate counter and is not derived from Connections.Count, so
        /// the two can disagree unless both are set together.
        /// </summary>
        public int ActiveConnections { get; set; }
        public List<NetworkConnection> Connections { get; set; } = new();
        public string SmartStatus { get; set; } = "未取得";
        public string SmartTemperature { get; set; } = "未取得";
        public string SmartPowerOnHours { get; set; } = "未取得";
        public string SmartPowerCycles { get; set; } = "未取得";
        public string SmartTotalWritten { get; set; } = "未取得";
        /// <summary>
        /// The byte totals are kept twice, once as display strings and once as GB doubles that
        /// default to 0, so code that needs arithmetic reads the double.
        /// </summary>
        public double SmartTotalWrittenGB { get; set; }
        public string SmartTotalRead { get; set; } = "未取得";
        public double SmartTotalReadGB { get; set; }
        public string RamSpec { get; set; } = "未取得";
        public string RamChannel { get; set; } = "未取得";
        /// <summary>
        /// The three slot counts are independent ints starting at 0; nothing here enforces that
        /// used plus free equals total.
        /// </summary>
        public int RamSlotTotal { get; set; }
        public int RamSlotUsed { get; set; }
        public int RamSlotFree { get; set; }
        public List<MemorySlot> MemorySlots { get; set; } = new();
        public string RamFormFactor { get; set; } = "未取得";
        public string RamMaxCapacity { get; set; } = "未取得";
        public string RamVoltage { get; set; } = "未取得";
        public string RamUpgradeAdvice { get; set; } = "";
        public string SsdBusType { get; set; } = "未取得";
        /// <summary>
        /// The SSD form factor defaults to "unknown" rather than the placeholder text, matching the
        /// other "unknown" sentinels used for the official spec fields.
        /// </summary>
        public string SsdFormFactor { get; set; } = "unknown";
        public string SsdUpgradeAdvice { get; set; } = "";
        public string CpuTemperature { get; set; } = "未取得";
        public string CpuTemperatureSource { get; set; } = "";
        public string DiskTemperature { get; set; } = "未取得";
        public string DiskTemperatureSource { get; set; } = "";
        /// <summary>
        /// Battery is created eagerly, so it is never null on a new record even when the machine
        /// has no battery; BatteryInfo.HasBattery carries that fact.
        /// </summary>
        public BatteryInfo Battery { get; set; } = new();
        /// <summary>
        /// Benchmark results start with a "not measured" wording, which keeps a skipped benchmark
        /// distinct from a failed data read.
        /// </summary>
        public string BenchDiskRead { get; set; } = "未計測";
        public string BenchDiskWrite { get; set; } = "未計測";
        public string BenchDiskWriteCache { get; set; } = "未計測";
        public string BenchDiskWriteReal { get; set; } = "未計測";
        public string BenchRamRead { get; set; } = "未計測";
        public string BenchRamWrite { get; set; } = "未計測";
        public List<ProcessItem> Processes { get; set; } = new();
        public List<StartupItem> StartupItems { get; set; } = new();
        public List<ServiceItem> Services { get; set; } = new();
        public List<DriverItem> Drivers { get; set; } = new();
        public List<TaskItem> Tasks { get; set; } = new();
        public List<CertItem> Certificates { get; set; } = new();
        public List<EventLogItem> EventLogs { get; set; } = new();
        /// <summary>
        /// Each warning bool is paired with a reason string. The reason starts empty and has
        /// meaning only when its flag is true.
        /// </summary>
        public bool NetworkWarn { get; set; }
        public string NetworkWarnReason { get; set; } = "";
        public bool StartupWarn { get; set; }
        public string StartupWarnReason { get; set; } = "";
        public bool CertWarn { get; set; }
        public string CertWarnReason { get; set; } = "";

        // 公式公開情報ベースの整合性判定用プロパティ
        [System.Text.Json.Serialization.JsonIgnore]
        public bool OfficialSpecChecked { get; set; }
        /// <summary>
        /// OfficialSpecChecked above is marked JsonIgnore, so it is never written to JSON and is
        /// false after deserialization. The status, message and source fields from here on are
        /// serialized.
        /// </summary>
        public string OfficialSpecStatus { get; set; } = "unknown";
        public string OfficialSpecMessage { get; set; } = "";
        public string OfficialSpecUpgradeAdvice { get; set; } = "";
        public string OfficialSpecSourceUrl { get; set; } = "";
        public string OfficialSpecManufacturer { get; set; } = "";
        public string OfficialSpecSearchTerm { get; set; } = "";
        public string OfficialSpecSearchMethod { get; set; } = "";

        // メモリの公式上限容量（GB）
        public string MemoryOfficialMaxCapacityGb { get; set; } = "unknown";

        /// <summary>
        /// Marked JsonIgnore for the same reason as OfficialSpecChecked: serialized output never
        /// carries this flag, and a deserialized record reads false here.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool MemoryOfficialSpecChecked { get; set; }
        public string MemoryOfficialMessage { get; set; } = "";
        public string MemoryOfficialUpgradeAdvice { get; set; } = "";
        public string MemoryOfficialSourceUrl { get; set; } = "";
        public string MemoryOfficialManufacturer { get; set; } = "";
        public string MemoryOfficialSearchTerm { get; set; } = "";
        public string MemoryOfficialSearchMethod { get; set; } = "";
        public string CpuBoostClockHint { get; set; } = "未取得"; // CPUの最大クロック(BoostClock)
        public string CpuBoostSourceKind { get; set; } = "";
        public string CpuBoostSourceUrl { get; set; } = "";
        public string CpuOfficialLaunchDisplay { get; set; } = "";
        public string CpuMaxMemorySourceKind { get; set; } = "";
        public string CpuMaxMemorySourceUrl { get; set; } = "";
        /// <summary>
        /// These fields store the raw WMI-reported value next to the displayed one, such as RamSpec
        /// or DiskInterface, so a report can show both when they differ.
        /// </summary>
        public string RamSpecWmiReport { get; set; } = "";
        public string RamChannelWmiReport { get; set; } = "";
        public string RamChannelSourceKind { get; set; } = "";
        public string DiskInterfaceSourceKind { get; set; } = "";
        public string SmartTbwSourceKind { get; set; } = "";
        public string CpuTemperatureNote { get; set; } = "";
    }


    /// <summary>
    /// Battery findings for one scan. Display strings sit alongside numeric fields, and the numeric
    /// fields are what carry the measured figures.
    /// </summary>
    public class BatteryInfo
    {
        public string DesignCapacity { get; set; } = "未取得";
        public string CurrentCapacity { get; set; } = "未取得";
        public string DegradationRate { get; set; } = "未取得";
        public string CycleCount { get; set; } = "未取得";
        public string Status { get; set; } = "未取得";

        /// <summary>標準 Battery スキーマから直接読んだ値だけか、管理者 ROOT\WMI で補完したか。</summary>
        public Battery.BatteryConfidenceLevel Confidence { get; set; }

        /// <summary>満充電が設計より大きくなった（ドライバ／表示の取り違え）疑い。</summary>
        public bool DriverAnomalySuspected { get; set; }

        /// <summary>
        /// PrimarySource and SourcesUsed start empty. The list can name several sources while this
        /// string holds one.
        /// </summary>
        public string PrimarySource { get; set; } = "";

        /// <summary>設計に対する満充電残存（%）。-1 は不明。</summary>
        public double RetentionPercent { get; set; } = -1;

        /// <summary>
        /// Both capacities default to 0 when unread, so code that divides full charge by design
        /// capacity must check for a zero design capacity first.
        /// </summary>
        public double DesignCapacityMwh { get; set; }
        public double FullChargeCapacityMwh { get; set; }
        /// <summary>
        /// Starts at -1 so that a charge level of 0 percent stays distinguishable from an unknown
        /// one.
        /// </summary>
        public int ChargePercentAtScan { get; set; } = -1;
        public string Chemistry { get; set; } = "";
        /// <summary>
        /// This is nullable, unlike the -1 sentinels elsewhere: null means no numeric cycle count
        /// was obtained, while CycleCount keeps the display text.
        /// </summary>
        public int? CycleCountNumeric { get; set; }
        public List<string> SourcesUsed { get; set; } = new();

        /// <summary>ヘルス推移ヒント</summary>
        public string TrendHint { get; set; } = "";

        /// <summary>
        /// Defaults to false, so a BatteryInfo that was never filled reads as describing a machine
        /// without a battery.
        /// </summary>
        public bool HasBattery { get; set; }
    }

    /// <summary>
    /// One autostart entry. Text fields default to an unknown wording and Status defaults to an
    /// enabled wording, so an entry whose state was not read shows as enabled.
    /// </summary>
    public class StartupItem
    {
        public string Name { get; set; } = "不明";
        public string Path { get; set; } = "不明";
        public string Publisher { get; set; } = "不明";
        public string Location { get; set; } = "不明";
        public string Status { get; set; } = "有効";
        public string SignStatus { get; set; } = "未確認";
        public string DangerReason { get; set; } = "";
        /// <summary>
        /// Two independent flags: the entry can be stale, dangerous, both or neither. DangerReason
        /// is meaningful only when IsDangerous is set.
        /// </summary>
        public bool IsStaleEntry { get; set; }
        public bool IsDangerous { get; set; }
    }

    /// <summary>
    /// One network connection row. Protocol defaults to "TCP" and ports are kept as strings, so a
    /// missing port prints as text instead of 0.
    /// </summary>
    public class NetworkConnection
    {
        public string ProcessName { get; set; } = "不明";
        public string RemoteAddress { get; set; } = "不明";
        public string LocalPort { get; set; } = "不明";
        public string RemotePort { get; set; } = "不明";
        public string Protocol { get; set; } = "TCP";
        public string State { get; set; } = "不明";
        public string Category { get; set; } = "その他";
    }

    /// <summary>
    /// One physical memory module as shown in the slot table. Every value is display text.
    /// </summary>
    public class MemorySlot
    {
        public string Slot { get; set; } = "未取得";
        public string Capacity { get; set; } = "未取得";
        public string Manufacturer { get; set; } = "未取得";
        public string Speed { get; set; } = "未取得";
        public string MemoryType { get; set; } = "未取得";
        public string FormFactor { get; set; } = "未取得";
        public string Voltage { get; set; } = "未取得";
    }

    /// <summary>
    /// One running process. Pid defaults to 0 when unset, and CPU and memory usage are preformatted
    /// strings such as "0%" and "0 MB".
    /// </summary>
    public class ProcessItem
    {
        public int Pid { get; set; }
        public string Name { get; set; } = "不明";
        public string Path { get; set; } = "不明";
        public string Publisher { get; set; } = "不明";
        public string CpuUsage { get; set; } = "0%";
        public string MemoryMb { get; set; } = "0 MB";
        public string Category { get; set; } = "その他";
    }

    /// <summary>
    /// One Windows service row, held entirely as display strings.
    /// </summary>
    public class ServiceItem
    {
        public string Name { get; set; } = "不明";
        public string DisplayName { get; set; } = "不明";
        public string Status { get; set; } = "不明";
        public string StartType { get; set; } = "不明";
        public string Publisher { get; set; } = "不明";
        public string Path { get; set; } = "不明";
    }

    /// <summary>
    /// One installed driver row. SignStatus is text, unlike the boolean flags used for
    /// certificates.
    /// </summary>
    public class DriverItem
    {
        public string Name { get; set; } = "不明";
        public string Publisher { get; set; } = "不明";
        public string Version { get; set; } = "不明";
        public string SignStatus { get; set; } = "不明";
        public string InfName { get; set; } = "不明";
    }

    /// <summary>
    /// One scheduled task row. Run times are kept as preformatted strings, not DateTime values.
    /// </summary>
    public class TaskItem
    {
        public string Name { get; set; } = "不明";
        public string Path { get; set; } = "不明";
        public string Status { get; set; } = "不明";
        public string LastRun { get; set; } = "不明";
        public string NextRun { get; set; } = "不明";
        public string Author { get; set; } = "不明";
    }

    /// <summary>
    /// One certificate row. Expiry is text, so any date comparison needs parsing first.
    /// </summary>
    public class CertItem
    {
        public string Subject { get; set; } = "不明";
        public string Issuer { get; set; } = "不明";
        public string Expiry { get; set; } = "不明";
        public string Store { get; set; } = "不明";
        public string Thumbprint { get; set; } = "不明";
        /// <summary>
        /// KeyLength starts at 0 when unset, and the flags default to false. DangerReason has
        /// meaning only when IsDangerous is true.
        /// </summary>
        public int KeyLength { get; set; }
        public bool IsSelfSigned { get; set; }
        public bool IsDangerous { get; set; }
        public string DangerReason { get; set; } = "";
    }

    /// <summary>
    /// One event log entry. EventId and TimeGenerated are strings, so sorting them gives text
    /// order, not numeric or chronological order.
    /// </summary>
    public class EventLogItem
    {
        public string TimeGenerated { get; set; } = "不明";
        public string Source { get; set; } = "不明";
        public string EventId { get; set; } = "不明";
        public string Message { get; set; } = "不明";
        public string Level { get; set; } = "不明";
        public string Log { get; set; } = "不明";
    }
}
