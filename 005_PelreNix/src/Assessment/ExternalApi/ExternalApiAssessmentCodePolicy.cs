/*
 * Decides whether an assessment item code may leave the application. A code passes if it is one of
 * the exact codes. It also passes if it starts with an allow-listed prefix and matches that
 * prefix's anchored pattern. Null, empty or whitespace codes never pass. ExactCodeList and
 * PrefixList expose the rules read-only to other callers.
 */
using System.Text.RegularExpressions;

namespace PelreNix.Assessment.ExternalApi;

public static partial class ExternalApiAssessmentCodePolicy
{
    /// <summary>
    /// Ordinal comparison makes matching case-sensitive, so "Required.cpu.identity" is not allowed.
    /// </summary>
    private static readonly HashSet<string> ExactCodes = new(StringComparer.Ordinal)
    {
        "required.cpu.identity",
        "required.memory.total",
        "required.storage.detected",
        "required.storage.capacity",
        "required.smart.availability",
        "required.smart.critical",
        "smart.critical.warning",
        "warn.memory.bandwidth.below_spec",
        "smart.temp.warm",
        "smart.temp.smart_warn",
        "smart.status.warning",
        "ssd.health.consider",
        "ssd.health.watch",
        "smart.power_cycles.reference",
        "comparison.no_previous",
        "comparison.failed",
        "info.max_boost.unverified",
        "info.cpu.base_clock.unverified",
        "info.nominal_tbw.missing",
        "info.pc_maker.max_memory.missing",
        "info.cpu_spec.max_memory.missing",
        "info.cpu.temperature.missing",
        "info.cpu.usage.missing",
        "info.supplement.fetch_failed"
    };

    /// <summary>
    /// Each prefix is paired with a regex. The cheap StartsWith test filters first, then the regex
    /// checks the whole code, so a matching prefix alone is not enough.
    /// </summary>
    private static readonly (string Prefix, Regex Pattern)[] PrefixAllowlist = new[]
    {
        ("rulepack.cpu_temp.", CpuTempPrefix()),
        ("rulepack.cpu_temperature_mixed.", CpuTemperatureMixedPrefix()),
        ("rulepack.disk_temp.", DiskTempPrefix()),
        ("rulepack.disk_temperature_mixed.", DiskTemperatureMixedPrefix()),
        ("rulepack.total_written.", TotalWrittenPrefix()),
        ("rulepack.total_written_mixed.", TotalWrittenMixedPrefix()),
        ("rulepack.warning.", WarningPrefix()),
        ("rulepack.unclassified.", UnclassifiedPrefix()),
        ("validator.drive.", ValidatorDrivePrefix()),
        ("validator.memory.", ValidatorMemoryPrefix())
    };

    public static bool IsAllowed(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return false;
        }

        if (ExactCodes.Contains(code))
        {
            return true;
        }

        foreach (var (prefix, pattern) in PrefixAllowlist)
        {
            if (code.StartsWith(prefix, StringComparison.Ordinal) && pattern.IsMatch(code))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the set itself, typed as a read-only collection, not a copy.
    /// </summary>
    public static IReadOnlyCollection<string> ExactCodeList => ExactCodes;

    /// <summary>
    /// Builds a new array of prefixes on every access.
    /// </summary>
    public static IReadOnlyList<string> PrefixList =>
        PrefixAllowlist.Select(p => p.Prefix).ToArray();

    /// <summary>
    /// Rulepack patterns need at least two segments after the prefix, drawn from a limited ASCII
    /// set. "rulepack.cpu_temp.Default.high" passes; "rulepack.cpu_temp.high" (one segment) fails,
    /// as does any code with other characters. The middle segment may itself contain dots and
    /// spaces.
    /// </summary>
    [GeneratedRegex(@"^rulepack\.cpu_temp\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex CpuTempPrefix();

    [GeneratedRegex(@"^rulepack\.cpu_temperature_mixed\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex CpuTemperatureMixedPrefix();

    [GeneratedRegex(@"^rulepack\.disk_temp\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex DiskTempPrefix();

    [GeneratedRegex(@"^rulepack\.disk_temperature_mixed\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex DiskTemperatureMixedPrefix();

    [GeneratedRegex(@"^rulepack\.total_written\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex TotalWrittenPrefix();

    [GeneratedRegex(@"^rulepack\.total_written_mixed\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex TotalWrittenMixedPrefix();

    [GeneratedRegex(@"^rulepack\.warning\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex WarningPrefix();

    [GeneratedRegex(@"^rulepack\.unclassified\.[A-Za-z0-9 ._-]+\.[A-Za-z0-9_.-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex UnclassifiedPrefix();

    /// <summary>
    /// Validator codes take only a run of digits after the prefix: "validator.drive.0" passes and
    /// "validator.drive.c" fails.
    /// </summary>
    [GeneratedRegex(@"^validator\.drive\.[0-9]+$", RegexOptions.CultureInvariant)]
    private static partial Regex ValidatorDrivePrefix();

    [GeneratedRegex(@"^validator\.memory\.[0-9]+$", RegexOptions.CultureInvariant)]
    private static partial Regex ValidatorMemoryPrefix();
}
