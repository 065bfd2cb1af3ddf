/*
 * Describes one reported module: where it sits, its size, type, speeds, voltage and part data.
 * MemoryInventoryDiff compares capacity, type and OperationalSpeedMts. The raw locator and display
 * label feed channel-split detection and name-clash checks.
 */
namespace CALRIVAN.MemoryDiagnostics;

/// <summary>1 スロット分の診断用モデル。</summary>
public sealed record MemorySlotSnapshot
{
    public int Index { get; init; }
    public string LocatorRaw { get; init; } = "";
    public string BankLabel { get; init; } = "";
    public string DisplayLabel { get; init; } = "";
    public long CapacityBytes { get; init; }
    public string MemoryType { get; init; } = "未取得";
    public int ConfiguredSpeedMts { get; init; }
    public int RatedSpeedMts { get; init; }
    /// <summary>実稼働クロック（ConfiguredSpeed 優先、0 のとき Rated SPD）。</summary>
    public int OperationalSpeedMts => ConfiguredSpeedMts > 0 ? ConfiguredSpeedMts : RatedSpeedMts;
    public double VoltageV { get; init; }
    public string Manufacturer { get; init; } = "未取得";
    public string PartNumber { get; init; } = "未取得";
    public string FormFactor { get; init; } = "未取得";
}
