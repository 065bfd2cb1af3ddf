/*
 * Plain data carriers for one drive validation: a candidate drive with its handoff figures, single
 * spot-probe and full-scan block outcomes, and the summary that the result window and its HTML
 * report read. No member does work beyond two size strings and the two fraud flags that OR the
 * per-check results.
 */
namespace HG_Drive_Validator;

/// <summary>
/// One drive offered for validation; filled by GetDriveCandidates and WMI, then by the handoff.
/// </summary>
public class DriveCandidate
{
    public string DriveLetter { get; set; } = "";
    public string DriveRoot { get; set; } = "";
    public long TotalBytes { get; set; }
    public long FreeBytes { get; set; }
    public string Model { get; set; } = "";
    public string Interface { get; set; } = "";
    /// <summary>
    /// Decimal gigabytes as labelled by the maker; zero means none was found, and the report then
    /// skips the capacity comparison.
    /// </summary>
    public long DeclaredGbFromModel { get; set; }
    public double BenchReadMBs { get; set; }
    public double BenchWriteMBs { get; set; }
    public long SmartPowerHours { get; set; }
    public long SmartPowerCycles { get; set; }
    public long SmartWriteGB { get; set; }
    public string SmartStatus { get; set; } = "";

    /// <summary>
    /// Binary GiB to one decimal: 512,110,190,592 bytes / 1,073,741,824 ≈ 476.9, shown as "476.9
    /// GiB".
    /// </summary>
    public string TotalDisplay => $"{TotalBytes / (1024.0 * 1024 * 1024):F1} GiB";
    public string FreeDisplay => $"{FreeBytes / (1024.0 * 1024 * 1024):F1} GiB";
}

/// <summary>One spot-check probe: its map cell, offset in its probe file and outcome.</summary>
public class SpotResult
{
    public int CellIndex { get; set; }
    public long ByteOffset { get; set; }
    public CellState State { get; set; }
    public double WriteMs { get; set; }
}

/// <summary>One 200 MB full-scan block and its read-back outcome.</summary>
public class BlockResult
{
    public long BlockIndex { get; set; }
    public long ByteOffset { get; set; }
    public CellState State { get; set; }
}

/// <summary>Result of one validation run, built by DriveValidator.BuildSummary.</summary>
public class ValidationSummary
{
    /// <summary>
    /// The report prints this, not MeasuredBytes, as the size Windows recognises, rounded to whole
    /// GiB.
    /// </summary>
    public long DeclaredBytes { get; set; }
    public long MeasuredBytes { get; set; }
    public long DeclaredGbFromModel { get; set; }
    public bool CapacityFraud { get; set; }
    public string CapacityReason { get; set; } = "";

    public string Interface { get; set; } = "";
    public double ExpectedSpeedMBs { get; set; }
    public double ActualSpeedMBs { get; set; }
    public bool SpeedFraud { get; set; }
    public string SpeedReason { get; set; } = "";
    public bool SpeedFromInspector { get; set; }

    public string SmartStatus { get; set; } = "";
    public long SmartPowerHours { get; set; }
    public long SmartPowerCycles { get; set; }
    public long SmartTotalWriteGB { get; set; }
    public bool SmartSuspicious { get; set; }
    public string SmartReason { get; set; } = "";

    public SpotCheckMode SpotMode { get; set; }
    public string SpotModeLabel { get; set; } = "";
    public int SpotBandCount { get; set; }
    public int SpotTotal { get; set; }
    public int SpotPass { get; set; }
    public int SpotFail { get; set; }
    public int SpotSlow { get; set; }
    /// <summary>
    /// Points selected but not run; the report's pass-out-of figure adds only SpotPass and
    /// SpotFail, and any value above zero changes the OK wording to cover only the points that were
    /// run.
    /// </summary>
    public int SpotNoSpace { get; set; }
    public double SpotWindowGiB { get; set; }
    /// <summary>
    /// Share of free space sampled; zero hides both the coverage phrase and the coverage row in the
    /// report.
    /// </summary>
    public double SpotCoveragePercent { get; set; }
    public double SpotBytesWrittenGiB { get; set; }
    public string SpotMethodNote { get; set; } = "";
    public bool SpotFraud { get; set; }
    public string SpotReason { get; set; } = "";
    public bool SpotRecheckSuggested { get; set; }
    public string SpotRecheckReason { get; set; } = "";

    /// <summary>
    /// The report shows the full-scan card when FullScanTestedGB is above zero, and uses this flag
    /// only to hold back the recommendation card.
    /// </summary>
    public bool FullScanPerformed { get; set; }
    public long FullScanTestedGB { get; set; }
    public long FullScanFailGB { get; set; }
    public bool FullScanFraud { get; set; }
    public string FullScanReason { get; set; } = "";

    public bool RecommendFullScan { get; set; }
    public string FullScanRecommendReason { get; set; } = "";
    public bool FullScanRecommendOptional { get; set; }

    /// <summary>A mismatch found by the checks themselves (capacity, speed, spot, full scan).</summary>
    public bool AnySeriousFraud => CapacityFraud || SpeedFraud || SpotFraud || FullScanFraud;
    /// <summary>Any flagged item, the reference-only SMART history included.</summary>
    public bool AnyFraud => AnySeriousFraud || SmartSuspicious;
}
