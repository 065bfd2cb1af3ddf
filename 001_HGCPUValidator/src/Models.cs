/*
 * Defines the data shapes shared across the validator. CpuRawData holds values read from CPUID and
 * related sources. ValidationItem and CpuValidationResult carry the checks and the summary that
 * the report generator renders. CpuDbEntry and CpuDatabase hold per-product expectation tables,
 * whose lower-case property names match the database keys as they stand. GpuWmiInfo pairs a GPU
 * name with its PCI vendor and device IDs.
 */
using System.Collections.Generic;

namespace HG_CPU_Validator;

// ------------------------------------------------------------------ データモデル

/// <summary>
/// CPU 検証結果の生データ（CPUID 等から直接取得）
/// </summary>
public class CpuRawData
{
    public string VendorString  { get; set; } = "";
    public string BrandString   { get; set; } = "";
    public int    Family        { get; set; }
    public int    Model         { get; set; }
    public int    Stepping      { get; set; }
    /// <summary>
    /// In the report, cache totals are multiplied by CpuValidationResult.AdoptedPhysicalCores, not
    /// by this value directly.
    /// </summary>
    public int    PhysicalCores { get; set; }
    public int    LogicalCores  { get; set; }
    public int    L1DataCacheKB { get; set; }
    public int    L1InstCacheKB { get; set; }
    public int    L2CacheKB     { get; set; }
    public int    L3CacheKB     { get; set; }
    public bool   HasAvx2       { get; set; }
    public bool   HasAvx512     { get; set; }
    public bool   HypervisorPresent { get; set; }
    /// <summary>
    /// PossiblyVirtual and VirtualMachine get their own report text, and every other value is shown
    /// as physical hardware.
    /// </summary>
    public HypervisorType HypervisorKind { get; set; }
    /// <summary>CPUID 0Bh から得たコア数</summary>
    public int    Leaf0BScore   { get; set; }
    /// <summary>CPUID 0Bh の列挙結果が信頼できるか</summary>
    public bool   Leaf0BReliable { get; set; }
    /// <summary>CPUID 0Bh の論理スレッド数（0=列挙なし）</summary>
    public int    Leaf0BLogical { get; set; }
    /// <summary>AMD のコアあたりスレッド数</summary>
    public int    AmdThreadsPerCore { get; set; }
    /// <summary>
    /// This is only shown when ClockCounterAvailable is true and the value is above zero. The
    /// percentage is appended only when it is also above zero.
    /// </summary>
    public double MeasuredClockMHz  { get; set; }
    public double MeasuredPerformancePercent { get; set; }
    public bool   ClockCounterAvailable      { get; set; }
}

/// <summary>
/// 個別検証項目の結果
/// </summary>
public class ValidationItem
{
    public string Category        { get; set; } = "";
    public string Title           { get; set; } = "";
    public string Description     { get; set; } = "";
    public string RawValue        { get; set; } = "";
    public string ExpectedValue   { get; set; } = "";
    /// <summary>
    /// Status and Severity default to Info, and an Info severity produces no badge in the report.
    /// </summary>
    public ValidationStatus Status { get; set; } = ValidationStatus.Info;

    /// <summary>重大度表記（Critical / Warning / Notice / Info）</summary>
    public string Severity        { get; set; } = "Info";
}

/// <summary>
/// CPU 内部データ検証の総合結果
/// </summary>
public class CpuValidationResult
{
    /// <summary>
    /// The collections and nested object are initialised, so a freshly built result never has a
    /// null RawData or Items.
    /// </summary>
    public CpuRawData RawData           { get; set; } = new CpuRawData();
    public List<ValidationItem> Items   { get; set; } = new List<ValidationItem>();
    public int    WarningCount          { get; set; }
    public int    NoticeCount           { get; set; }
    public int    CriticalCount         { get; set; }
    public ValidationStatus OverallStatus { get; set; }
    public string SummaryTitle          { get; set; } = "";
    public string SummaryBody           { get; set; } = "";
    public string BenchDescription      { get; set; } = "";

    /// <summary>
    /// These scores are not read by the report generator, which shows only BenchDescription for
    /// performance.
    /// </summary>
    public double SingleThreadScore     { get; set; }
    public double MultiThreadScore      { get; set; }

    /// <summary>キャッシュ表示の倍数に使った、採用した物理コア数</summary>
    public int AdoptedPhysicalCores { get; set; }
}

// ------------------------------------------------------------------ データベース型
// 内部で共有するデータベース型。

/// <summary>
/// 製品レベルの期待値（Family / Model 範囲とブランド名の系列）
/// </summary>
internal class CpuDbEntry
{
    /// <summary>
    /// CpuExpectations matches substrings of this name with ordinal, case-sensitive tests, so exact
    /// casing of the product text matters.
    /// </summary>
    public string name      { get; set; } = "";
    public string igpuArch  { get; set; } = "";
    public int    family    { get; set; }
    /// <summary>
    /// The expectation resolver selects cases by modelMin alone.
    /// </summary>
    public int    modelMin  { get; set; }
    public int    modelMax  { get; set; }
    public int    pcieGen   { get; set; }
}

/// <summary>
/// CPU データベースのルート型（Intel / AMD の製品レベルテーブル＋iGPU キーワード辞書＋
/// PCI ID → アーキ名辞書）
/// </summary>
internal class CpuDatabase
{
    public List<CpuDbEntry> intel    { get; set; } = new List<CpuDbEntry>();
    public List<CpuDbEntry> amd      { get; set; } = new List<CpuDbEntry>();
    /// <summary>
    /// Keys and values default to empty dictionaries rather than null when the database omits them.
    /// </summary>
    public Dictionary<string, List<string>> igpuKeywords { get; set; }
        = new Dictionary<string, List<string>>();
    public Dictionary<string, string> igpuDeviceIds { get; set; }
        = new Dictionary<string, string>();
}

/// <summary>
/// GPU 検出結果（名称と PCI ID の組）
/// </summary>
internal readonly record struct GpuWmiInfo(string Name, string PnpDeviceId,
    ushort VendorId, ushort DeviceId)
{
    /// <summary>
    /// Both IDs must be non-zero. A zero in either gives an empty PciIdLabel, and for example
    /// VendorId 0x10 is zero-padded by X4 to "0010".
    /// </summary>
    public bool HasPciId => VendorId != 0 && DeviceId != 0;
    /// <summary>"1002:164E" 形式の照合ラベル（PCI ID が無い場合は空文字）</summary>
    public string PciIdLabel => HasPciId ? $"{VendorId:X4}:{DeviceId:X4}" : "";
}
