/*
 * Plausibility checks on NVMe SMART/Health log counters. A power-cycle count far above what the
 * power-on hours allow points to a misread or reset counter rather than real use.
 */
namespace PelreNix;

internal static class NvmeSmartLogParser
{
    /// <summary>Same thresholds as DiagnosticStatusHelper: over 12/h under 72 h, or over 80/h.</summary>
    public static bool IsImplausibleCycleRate(ulong powerCycles, ulong powerOnHours)
    {
        if (powerCycles == 0 || powerOnHours == 0) return false;
        double cyclesPerHour = (double)powerCycles / powerOnHours;
        return (powerOnHours < 72 && cyclesPerHour > 12) || cyclesPerHour > 80;
    }
}
