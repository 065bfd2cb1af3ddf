/*
 * Data carriers passed between the validator and the report. MemoryPreDiag holds the firmware view
 * with its mismatch flags and per-slot details. MemoryTestRunInfo describes one pattern-test run,
 * and MemoryCellResult holds one map cell's outcome.
 */
using System.Collections.Generic;

namespace HG_Memory_Validator
{
    public class MemoryPreDiag
    {
        public string WindowsRecognized { get; set; } = "未取得";

        /// <summary>
        /// Used as the denominator for the report's coverage percentage; zero makes that figure 0.
        /// </summary>
        public long TotalInstalledBytes { get; set; }

        /// <summary>
        /// Zero means the firmware total was not obtained, and the report shows a fallback text for
        /// it.
        /// </summary>
        public long TotalSpdDeclaredBytes { get; set; }

        public bool CapacityMismatch { get; set; }

        public string CapacityMismatchReason { get; set; } = "";

        public bool TypeMismatch { get; set; }

        public string TypeMismatchReason { get; set; } = "";

        public bool SlotSpeedMismatch { get; set; }

        public string SlotSpeedMismatchReason { get; set; } = "";

        public bool IsOnboardMemory { get; set; }

        public List<MemorySlotInfo> Slots { get; set; } = new();

        public string PhysicalLayoutSummary { get; set; } = "未取得";

        public string CapacityAssessmentInfo { get; set; } = "未取得";

        /// <summary>
        /// When this is empty, the report leaves out the speed interpretation row.
        /// </summary>
        public string SpeedInterpretationNote { get; set; } = "";
    }

    public class MemorySlotInfo
    {
        public string Slot { get; set; } = "";

        public long CapacityBytes { get; set; }

        /// <summary>
        /// Uses 1024-based units, so 17179869184 bytes shows as "16.0 GiB"; zero or less shows
        /// "未取得".
        /// </summary>
        public string CapacityDisplay => CapacityBytes > 0
            ? $"{CapacityBytes / (1024.0 * 1024 * 1024):F1} GiB"
            : "未取得";

        public string Manufacturer { get; set; } = "不明";

        public string PartNumber { get; set; } = "不明";

        public string MemoryType { get; set; } = "不明";

        public int ConfiguredSpeedMts { get; set; }

        public int RatedSpeedMts { get; set; }

        /// <summary>
        /// Prefers the configured speed and falls back to the rated speed; it is 0 when neither is
        /// positive.
        /// </summary>
        public int OperationalSpeedMts => ConfiguredSpeedMts > 0 ? ConfiguredSpeedMts : RatedSpeedMts;

        /// <summary>
        /// Display text that MemorySpeedHelper.ApplyWmiSpeeds rebuilds from the two speed fields.
        /// </summary>
        public string Speed { get; set; } = "不明";

        public string Voltage { get; set; } = "不明";

        public string SerialNumber { get; set; } = "不明";

        public string FormFactor { get; set; } = "不明";
    }

    public class MemoryTestRunInfo
    {
        public MemoryTestMode Mode { get; set; }

        public string ModeLabel { get; set; } = "";

        public int PassCount { get; set; }

        public int BandCount { get; set; }

        public long AvailableBytes { get; set; }

        public long WindowBytes { get; set; }

        public long TestedBytes { get; set; }

        public double CoveragePercent { get; set; }

        public bool AllocationFailed { get; set; }

        public string FailureReason { get; set; } = "";
    }

    public class MemoryCellResult
    {
        public int CellIndex { get; set; }

        /// <summary>
        /// Sets the cell's colour in the report map; any value other than Pass, Fail or Flaky is
        /// drawn as untested.
        /// </summary>
        public CellState State { get; set; }

        public int PassCount { get; set; }

        public int FailCount { get; set; }
    }
}
