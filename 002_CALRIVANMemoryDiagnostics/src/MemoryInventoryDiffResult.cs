/*
 * Carries a change flag and a one-line summary as an immutable result.
 */
namespace CALRIVAN.MemoryDiagnostics;

public sealed class MemoryInventoryDiffResult
{
    public bool HasChanges { get; init; }
    public string SummaryLine { get; init; } = "";
}
