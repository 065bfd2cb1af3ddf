/*
 * Defines the string codes attached to assessment evidence and warnings. Required items, SMART,
 * comparison and advisory notes get fixed codes; rule-pack findings and validators get prefix
 * codes. A rule-pack code appends a normalised "pack.rule" key to its category prefix, so the
 * producing pack and rule stay readable in the code.
 */
namespace PelreNix.Assessment;

/// <summary>Stable evidence/warning codes owned by the assessment core.</summary>
public static class HardwareAssessmentCodes
{
    // Required read items
    public const string RequiredCpuIdentity = "required.cpu.identity";
    /// <summary>
    /// Fixed required-item codes; unlike the prefixes, they take no suffix.
    /// </summary>
    public const string RequiredMemoryTotal = "required.memory.total";
    public const string RequiredStorageDetected = "required.storage.detected";
    public const string RequiredStorageCapacity = "required.storage.capacity";
    public const string RequiredSmartAvailability = "required.smart.availability";
    public const string RequiredSmartCritical = "required.smart.critical";

    // SMART
    public const string SmartCriticalWarning = "smart.critical.warning";
    /// <summary>
    /// The SMART and SSD health codes are fixed strings; only the rule-pack codes below vary by
    /// pack and rule.
    /// </summary>
    public const string SmartTempWarm = "smart.temp.warm";
    public const string SmartTempSmartWarn = "smart.temp.smart_warn";
    public const string SmartStatusWarning = "smart.status.warning";
    public const string SsdHealthConsider = "ssd.health.consider";
    public const string SsdHealthWatch = "ssd.health.watch";
    public const string SmartPowerCyclesReference = "smart.power_cycles.reference";

    // Rule Pack (prefix codes keep pack/rule identity)
    public const string RulePackCpuTempPrefix = "rulepack.cpu_temp.";
    /// <summary>
    /// Every prefix ends with a dot, so the composite key follows it directly. A StartsWith check
    /// on the plain cpu_temp prefix does not match the mixed prefix, because the plain one has a
    /// dot right after cpu_temp.
    /// </summary>
    public const string RulePackCpuTempMixedPrefix = "rulepack.cpu_temperature_mixed.";
    public const string RulePackDiskTempPrefix = "rulepack.disk_temp.";
    public const string RulePackDiskTempMixedPrefix = "rulepack.disk_temperature_mixed.";
    public const string RulePackTotalWrittenPrefix = "rulepack.total_written.";
    public const string RulePackTotalWrittenMixedPrefix = "rulepack.total_written_mixed.";
    public const string RulePackWarningPrefix = "rulepack.warning.";
    public const string RulePackUnclassifiedPrefix = "rulepack.unclassified.";

    // Benchmark validator
    public const string ValidatorDrivePrefix = "validator.drive.";
    public const string ValidatorMemoryPrefix = "validator.memory.";

    // Comparison
    public const string ComparisonNoPrevious = "comparison.no_previous";
    public const string ComparisonFailed = "comparison.failed";

    // Advisory / unverified
    public const string InfoMaxBoostUnverified = "info.max_boost.unverified";
    public const string InfoCpuBaseClockUnverified = "info.cpu.base_clock.unverified";
    public const string InfoNominalTbwMissing = "info.nominal_tbw.missing";
    public const string InfoPcMakerMaxMemoryMissing = "info.pc_maker.max_memory.missing";
    public const string InfoCpuSpecMaxMemoryMissing = "info.cpu_spec.max_memory.missing";
    public const string WarnMemoryBandwidthBelowSpec = "warn.memory.bandwidth.below_spec";
    public const string InfoCpuTemperatureMissing = "info.cpu.temperature.missing";
    public const string InfoCpuUsageMissing = "info.cpu.usage.missing";
    public const string InfoSupplementFetchFailed = "info.supplement.fetch_failed";

    /// <summary>
    /// Example: RulePackCpuTempCode(" p1 ", "") gives "rulepack.cpu_temp.p1.unknown", because the
    /// pack id is trimmed and the blank rule id becomes "unknown".
    /// </summary>
    public static string RulePackCpuTempCode(string packId, string ruleId)
        => RulePackCpuTempPrefix + CompositeKey(packId, ruleId);

    public static string RulePackCpuTempMixedCode(string packId, string ruleId)
        => RulePackCpuTempMixedPrefix + CompositeKey(packId, ruleId);

    public static string RulePackDiskTempCode(string packId, string ruleId)
        => RulePackDiskTempPrefix + CompositeKey(packId, ruleId);

    public static string RulePackDiskTempMixedCode(string packId, string ruleId)
        => RulePackDiskTempMixedPrefix + CompositeKey(packId, ruleId);

    public static string RulePackTotalWrittenCode(string packId, string ruleId)
        => RulePackTotalWrittenPrefix + CompositeKey(packId, ruleId);

    public static string RulePackTotalWrittenMixedCode(string packId, string ruleId)
        => RulePackTotalWrittenMixedPrefix + CompositeKey(packId, ruleId);

    public static string RulePackWarningCode(string packId, string ruleId)
        => RulePackWarningPrefix + CompositeKey(packId, ruleId);

    public static string RulePackUnclassifiedCode(string packId, string ruleId)
        => RulePackUnclassifiedPrefix + CompositeKey(packId, ruleId);

    /// <summary>
    /// The pack and rule ids are each normalised and then joined with a single dot.
    /// </summary>
    private static string CompositeKey(string packId, string ruleId)
        => NormalizeId(packId) + "." + NormalizeId(ruleId);

    /// <summary>
    /// Null, empty or whitespace-only ids become "unknown", so a code never has an empty segment.
    /// Other ids are trimmed but otherwise kept as given, including their case.
    /// </summary>
    private static string NormalizeId(string value)
        => string.IsNullOrWhiteSpace(value) ? "unknown" : value.Trim();
}
