/*
 * Rebuilds a profile's enabled pack list: the standard pack first, then, in every mode but Quick
 * and Custom, one pack for each of the six checked flags set in the
 * detected machine kind.
 */
namespace PelreNix;

internal static class RulePackSelectionPolicy
{
    public static void ApplyEnabledPacks(DiagnosticProfile profile, PcType detectedType)
    {
        // Clearing first means each call replaces the list rather than adding to an earlier one.
        profile.EnabledPacks.Clear();
        profile.EnabledPacks.Add("CALRIVAN Standard Pack");

        if (!UsesPcTypeSpecificPacks(profile.Mode))
            return;

        // The checks are independent, so a kind combining Laptop and UsedPc adds both packs, in
        // this order after the standard one.
        if (detectedType.HasFlag(PcType.MiniPc))
            profile.EnabledPacks.Add("MiniPC Audit Pack");
        if (detectedType.HasFlag(PcType.Laptop))
            profile.EnabledPacks.Add("Laptop Check Pack");
        if (detectedType.HasFlag(PcType.Gaming))
            profile.EnabledPacks.Add("Gaming PC Pack");
        if (detectedType.HasFlag(PcType.Desktop))
            profile.EnabledPacks.Add("Desktop PC Pack");
        if (detectedType.HasFlag(PcType.Business))
            profile.EnabledPacks.Add("Business PC Pack");
        if (detectedType.HasFlag(PcType.UsedPc))
            profile.EnabledPacks.Add("Used PC Audit Pack");
    }

    public static bool UsesPcTypeSpecificPacks(DiagnosticMode mode) => mode is
        DiagnosticMode.Auto or
        DiagnosticMode.Standard or
        DiagnosticMode.Detailed or
        DiagnosticMode.Review;
}
