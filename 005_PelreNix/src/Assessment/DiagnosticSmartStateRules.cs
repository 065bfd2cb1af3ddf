/*
 * Checks that the two SMART fields of DiagnosticRequiredItemsState agree. IsConsistent holds the
 * table of allowed pairs, and EnsureConsistent turns a mismatch into an ArgumentException that
 * names both values.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Keeps report-side SMART axes coherent so a missing SMART backend
/// (Unavailable / Unsupported / ReadError) can never be paired with a "normal"
/// critical result, and vice versa.
/// </summary>
public static class DiagnosticSmartStateRules
{
    /// <summary>Throws when the SMART fields of the state object contradict each other.</summary>
    public static void EnsureConsistent(DiagnosticRequiredItemsState requiredItems)
    {
        ArgumentNullException.ThrowIfNull(requiredItems);

        // A consistent pair returns silently, and the state object is never modified.
        if (IsConsistent(requiredItems.SmartAvailability, requiredItems.SmartCriticalAssessment))
        {
            return;
        }

        throw new ArgumentException(
            $"Inconsistent SMART state: availability={requiredItems.SmartAvailability}, " +
            $"critical={requiredItems.SmartCriticalAssessment}.",
            nameof(requiredItems));
    }

    /// <summary>True when availability and critical assessment do not contradict.</summary>
    public static bool IsConsistent(SmartAvailabilityState availability, SmartCriticalAssessment critical)
    {
        // Allowed pairs are: Succeeded only with AvailableNoWarning;
        // SucceededWithCriticalWarning only with AvailableWithWarning; Unavailable, Unsupported or
        // ReadError with NotEvaluated or Unavailable; NotEvaluated only with NotEvaluated. Any
        // other combination returns false, so Succeeded paired with NotEvaluated is rejected.
        return availability switch
        {
            SmartAvailabilityState.Succeeded =>
                critical == SmartCriticalAssessment.AvailableNoWarning,
            SmartAvailabilityState.SucceededWithCriticalWarning =>
                critical == SmartCriticalAssessment.AvailableWithWarning,
            SmartAvailabilityState.Unavailable
                or SmartAvailabilityState.Unsupported
                or SmartAvailabilityState.ReadError =>
                critical is SmartCriticalAssessment.NotEvaluated or SmartCriticalAssessment.Unavailable,
            SmartAvailabilityState.NotEvaluated =>
                critical == SmartCriticalAssessment.NotEvaluated,
            _ => false,
        };
    }
}
