using System.Collections.Generic;

namespace HG_Memory_Validator
{
// Older copies of the MemoryValidatorModels.cs classes (built from MemoryValidatorModels.cs); only MemoryValidationSummary below is built here.
#if HGMV_OLD_MODELS
    // ================================================================
    // スロット単位のメモリ情報（ファームウェア報告）
    // ================================================================
    public class MemorySlotInfo
    {
        public long   CapacityBytes { get; set; }
        /// <summary>
        /// Zero or negative means unknown. Example: 17179869184 bytes is 16.0 GiB (binary units,
        /// one decimal).
        /// </summary>
        public string CapacityDisplay =>
            CapacityBytes <= 0
                ? "未取得"
                : $"{CapacityBytes / (1024.0 * 1024.0 * 1024.0):F1} GiB";
        /// <summary>
        /// The string members default to a placeholder rather than null; the report compares Speed
        /// with "不明", so that placeholder must stay the same.
        /// </summary>
        public string Slot          { get; set; } = "";
        public string Manufacturer  { get; set; } = "不明";
        public string PartNumber    { get; set; } = "不明";
        public string MemoryType    { get; set; } = "不明";
        public string Speed         { get; set; } = "不明";
        public string Voltage       { get; set; } = "不明";
        public string SerialNumber  { get; set; } = "不明";
        public string FormFactor    { get; set; } = "不明";
    }

    // ================================================================
    // 事前診断用 データクラス
    // ================================================================
    public class MemoryPreDiag
    {
        // --- 容量 ---
        public long     TotalInstalledBytes   { get; set; }
        /// <summary>
        /// The report treats zero as not obtained.
        /// </summary>
        public long     TotalSpdDeclaredBytes { get; set; }   // ファームウェア報告容量の合計
        /// <summary>
        /// Already formatted text; the report prints it as is without converting.
        /// </summary>
        public string   WindowsRecognized     { get; set; } = "未取得"; // Windows 使用可能容量（表示用）
        public List<MemorySlotInfo> Slots { get; set; } = new();  // ファームウェア報告の内訳

        // --- 照合結果 ---
        public bool   TypeMismatch           { get; set; }
        public string TypeMismatchReason     { get; set; } = "";
        public string PhysicalLayoutSummary  { get; set; } = "未取得";
        public bool   IsOnboardMemory        { get; set; }    // オンボードメモリ（はんだ付け）か
        public bool   CapacityMismatch       { get; set; }
        public string CapacityMismatchReason { get; set; } = "";
        /// <summary>
        /// Shown as the capacity card's raw value, and also as the description when capacity
        /// passes.
        /// </summary>
        public string CapacityAssessmentInfo { get; set; } = "未取得";
        public bool   SlotSpeedMismatch      { get; set; }
        public string SlotSpeedMismatchReason{ get; set; } = "";

    }

    // ================================================================
    // テスト実施情報
    // ================================================================
    public class MemoryTestRunInfo
    {
        public MemoryTestMode Mode             { get; set; }
        public string         ModeLabel        { get; set; } = "";
        public int            PassCount        { get; set; }
        public int            BandCount        { get; set; }
        public long           AvailableBytes   { get; set; }
        public long           WindowBytes      { get; set; }
        public long           TestedBytes      { get; set; }
        /// <summary>
        /// The report prints it only when it is positive and does not cap it, unlike the
        /// installed-memory coverage it computes itself.
        /// </summary>
        public double         CoveragePercent  { get; set; }  // 0.0〜100.0
        public bool           AllocationFailed { get; set; }
        public string         FailureReason    { get; set; } = "";
    }

    // ================================================================
    // セル単位の結果
    // ================================================================
    public class MemoryCellResult
    {
        /// <summary>
        /// The report places cells by list position, not by this index.
        /// </summary>
        public int       CellIndex { get; set; }
        public CellState State     { get; set; }
        public int       PassCount { get; set; }
        public int       FailCount { get; set; }
    }

#endif
    // ================================================================
    // 検証結果サマリー
    // ================================================================
    public class MemoryValidationSummary
    {
        public long           WindowsBytes      { get; set; }
        public long           SpdDeclaredBytes  { get; set; }
        public bool           CapacityFraud     { get; set; }
        public bool           TypeFraud         { get; set; }

        public long           TestedBytes       { get; set; }
        public int            TotalCells        { get; set; }
        public int            PassCells         { get; set; }
        public int            FailCells         { get; set; }
        public int            FlakyCells        { get; set; }
        public int            PassCount         { get; set; }
        public MemoryTestMode TestMode          { get; set; }
        public string         TestModeLabel     { get; set; } = "";

        // 検査範囲の指標
        public int            BandCount         { get; set; }
        public double         TestWindowGiB     { get; set; }
        public double         CoveragePercent   { get; set; }
        public long           AvailableBytesAtTest { get; set; }

        /// <summary>
        /// Any of these fraud flags or an allocation failure makes AnyFraud true, which suppresses
        /// the report's next-step card and recheck banner.
        /// </summary>
        public bool           PatternFraud          { get; set; }
        public bool           PatternRecheckSuggested { get; set; }
        public bool           TestAllocationFailed  { get; set; }
        public double         MeasuredBandwidthGBs  { get; set; }
        public double         ExpectedBandwidthMinGBs{ get; set; }
        public double         ExpectedBandwidthMaxGBs{ get; set; }
        public bool           BandwidthFraud        { get; set; }
        // 仕様整合性検証（Inspector照合）
        public bool           SpecFraud             { get; set; }   // 照合で差分あり
        public bool           IsInspectorLinked     { get; set; }   // Inspector連携取得済みフラグ

        /// <summary>
        /// Capacity and type mismatches found only in pre-diagnosis are not included; the report
        /// adds them to its own warning check instead.
        /// </summary>
        public bool           AnyFraud      => CapacityFraud || TypeFraud || PatternFraud || BandwidthFraud || SpecFraud || TestAllocationFailed;
        /// <summary>
        /// The report does not read this; it builds its own warning test from FailCells, mismatches
        /// and allocation failure.
        /// </summary>
        public bool           AnyWarn       => PatternRecheckSuggested || FlakyCells > 0;

        // 理由（レポート用）
        public string CapacityReason       { get; set; } = "";
        public string DetectedType         { get; set; } = "";
        public string InspectorType        { get; set; } = ""; // Inspector報告
        public string TypeReason           { get; set; } = "";
        public string TypeCertaintyNote    { get; set; } = ""; // 規格の確定度に関する解説
        public string PatternReason        { get; set; } = "";
        public string TestAllocationReason { get; set; } = "";
        public string BandwidthReason      { get; set; } = "";
        public string SpecFraudReason      { get; set; } = "";

        // 「仕様整合性検証」へ統合する帯域参考値
        public string BandwidthNote        { get; set; } = "";
    }

}
