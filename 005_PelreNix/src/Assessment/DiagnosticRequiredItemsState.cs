/*
 * Snapshot of the report's required-item states: four required items (CPU identity, memory total,
 * system-drive detection and capacity) plus two SMART fields. All of them are init-only, so the
 * values are fixed once the object is constructed. IsFullyNotEvaluated lets callers detect a state
 * in which nothing was evaluated.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Report-side snapshot of fixed required-item acquisition states.
/// SMART is intentionally separate from the required items — a missing SMART
/// callback is never "normal".
/// </summary>
public sealed class DiagnosticRequiredItemsState
{
    /// <summary>
    /// A single shared instance with every property at its enum default; being init-only, it cannot
    /// be altered by callers.
    /// </summary>
    public static DiagnosticRequiredItemsState Empty { get; } = new();

    /// <summary>
    /// Init-only like the other items, set once when the snapshot is created.
    /// </summary>
    public RequiredItemAcquisitionState CpuIdentity { get; init; }

    /// <summary>Post-execution required memory-total state.</summary>
    public RequiredItemAcquisitionState MemoryTotal { get; init; }

    /// <summary>Post-execution required storage-detected state.</summary>
    public RequiredItemAcquisitionState SystemDriveDetected { get; init; }

    /// <summary>Post-execution required storage-capacity state.</summary>
    public RequiredItemAcquisitionState SystemDriveCapacity { get; init; }

    /// <summary>
    /// SMART reading availability. NotEvaluated is the fail-closed default; it must
    /// never be converted into normal SMART status.
    /// </summary>
    public SmartAvailabilityState SmartAvailability { get; init; }

    /// <summary>SMART critical assessment. NotEvaluated is the fail-closed default.</summary>
    public SmartCriticalAssessment SmartCriticalAssessment { get; init; }

    /// <summary>
    /// True only when all six properties are NotEvaluated; any single evaluated field, including
    /// either SMART one, makes it false.
    /// </summary>
    public bool IsFullyNotEvaluated
        => CpuIdentity == RequiredItemAcquisitionState.NotEvaluated
            && MemoryTotal == RequiredItemAcquisitionState.NotEvaluated
            && SystemDriveDetected == RequiredItemAcquisitionState.NotEvaluated
            && SystemDriveCapacity == RequiredItemAcquisitionState.NotEvaluated
            && SmartAvailability == SmartAvailabilityState.NotEvaluated
            && SmartCriticalAssessment == SmartCriticalAssessment.NotEvaluated;
}
