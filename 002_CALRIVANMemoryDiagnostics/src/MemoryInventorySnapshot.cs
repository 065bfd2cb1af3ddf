/*
 * Holds one complete memory inventory reading: system-wide totals, layout text, slot counts,
 * benchmark results and the per-slot list. CapturedAtUtc defaults to the moment of creation, text
 * fields default to the placeholder 未取得, and Slots defaults to an empty list.
 */
namespace CALRIVAN.MemoryDiagnostics;

/// <summary>メモリ診断の全体レポートモデル。</summary>
public sealed record MemoryInventorySnapshot
{
    public DateTimeOffset CapturedAtUtc { get; init; } = DateTimeOffset.UtcNow;
    public long WindowsRecognizedBytes { get; init; }
    public long SpdDeclaredBytes { get; init; }
    public string AggregatedSpec { get; init; } = "未取得";
    public string FormFactor { get; init; } = "未取得";
    public string ChannelMode { get; init; } = "未取得";
    public int SlotTotal { get; init; }
    public int SlotUsed { get; init; }
    public int SlotFree { get; init; }
    public bool IsOnboardMemory { get; init; }
    public double BenchReadMBs { get; init; }
    public double BenchWriteMBs { get; init; }
    public IReadOnlyList<MemorySlotSnapshot> Slots { get; init; } = [];
}
