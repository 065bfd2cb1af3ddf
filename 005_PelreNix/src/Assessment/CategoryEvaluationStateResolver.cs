/*
 * Turns collected system information into two kinds of per-category verdicts: a
 * CategoryEvaluationState for the assessment and a SectionAvailability for display. Each category
 * method picks a broad field set and a narrower required set. Any usable value in the broad set
 * counts as content, but if the whole required set is missing the result is Unavailable. The two
 * booleans then go through one shared decision helper per result kind. Every field test goes
 * through IsUnavailable, while hardware evaluation only translates an already computed live
 * status.
 */
namespace PelreNix.Assessment;

public static class CategoryEvaluationStateResolver
{
    /// <summary>
    /// Only three live statuses have a mapping; any other value throws ArgumentOutOfRangeException,
    /// so callers must pass one of these three.
    /// </summary>
    public static CategoryEvaluationState ResolveHardware(HardwareAssessmentStatus primaryStatus)
        => primaryStatus switch
        {
            HardwareAssessmentStatus.Good => CategoryEvaluationState.EvaluatedGood,
            HardwareAssessmentStatus.ReviewRecommended => CategoryEvaluationState.ReviewRecommended,
            HardwareAssessmentStatus.PartiallyUnverified => CategoryEvaluationState.PartiallyUnverified,
            _ => throw new System.ArgumentOutOfRangeException(nameof(primaryStatus), primaryStatus, "Live hardware category requires a live primary status.")
        };

    /// <summary>
    /// OsName and OsBuild form the required set: if both are unusable the result is Unavailable
    /// even when, say, Uptime has a value, because the required check is tested first.
    /// </summary>
    public static CategoryEvaluationState ResolveWindows(SystemInfo info)
        => ResolveNonHardwareCategory(
            HasAnyValue(info.OsName, info.OsBuild, info.BiosVersion, info.OsInstallDate, info.LastBoot, info.Uptime),
            IsUnavailable(info.OsName) && IsUnavailable(info.OsBuild));

    public static CategoryEvaluationState ResolveLicense(SystemInfo info)
        => ResolveNonHardwareCategory(
            HasAnyValue(info.LicenseStatus, info.LicenseType, info.LicenseDesc, info.LicenseChannel),
            IsUnavailable(info.LicenseStatus) && IsUnavailable(info.LicenseType));

    /// <summary>
    /// Security becomes Unavailable once DefenderStatus, SecureBoot and TpmVersion are all
    /// unusable, even if a firewall or SmartScreen value is present.
    /// </summary>
    public static CategoryEvaluationState ResolveSecurity(SystemInfo info)
        => ResolveNonHardwareCategory(
            HasAnyValue(info.DefenderStatus, info.DefenderRealtime, info.SecureBoot, info.TpmVersion, info.WindowsFirewall, info.SmartScreen),
            IsUnavailable(info.DefenderStatus) && IsUnavailable(info.SecureBoot) && IsUnavailable(info.TpmVersion));

    public static CategoryEvaluationState ResolveNetwork(SystemInfo info)
        => ResolveNonHardwareCategory(
            HasAnyValue(info.ProxyEnabled, info.HostsStatus, info.DnsServer, info.DnsMode, info.ProxyAddress),
            IsUnavailable(info.ProxyEnabled) && IsUnavailable(info.HostsStatus) && IsUnavailable(info.DnsServer));

    /// <summary>
    /// Here the broad and required sets are the same six benchmark results, so the outcome is
    /// NotEvaluated exactly when at least one of them is usable.
    /// </summary>
    public static CategoryEvaluationState ResolveBasicPerformance(SystemInfo info)
        => ResolveNonHardwareCategory(
            HasAnyBenchmarkValue(info),
            AllBenchmarksUnavailable(info));

    // 以下 Availability 系は ViewModel の実フィールドのみを入力とする。
    public static SectionAvailability ResolveWindowsAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyValue(info.OsName, info.OsBuild, info.BiosVersion, info.OsInstallDate, info.LastBoot, info.Uptime),
            IsUnavailable(info.OsName) && IsUnavailable(info.OsBuild));

    public static SectionAvailability ResolveLicenseAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyValue(info.LicenseStatus, info.LicenseType, info.LicenseDesc, info.LicenseChannel),
            IsUnavailable(info.LicenseStatus) && IsUnavailable(info.LicenseType));

    public static SectionAvailability ResolveSecurityAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyValue(info.DefenderStatus, info.DefenderRealtime, info.SecureBoot, info.TpmVersion, info.WindowsFirewall, info.SmartScreen),
            IsUnavailable(info.DefenderStatus) && IsUnavailable(info.SecureBoot) && IsUnavailable(info.TpmVersion));

    public static SectionAvailability ResolveNetworkAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyValue(info.ProxyEnabled, info.HostsStatus, info.DnsServer, info.DnsMode, info.ProxyAddress),
            IsUnavailable(info.ProxyEnabled) && IsUnavailable(info.HostsStatus) && IsUnavailable(info.DnsServer));

    public static SectionAvailability ResolveBasicPerformanceAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyBenchmarkValue(info),
            AllBenchmarksUnavailable(info));

    public static SectionAvailability ResolveHardwareAvailability(SystemInfo info)
        => ResolveAvailability(
            HasAnyValue(info.CpuName, info.CpuCores, info.CpuClock, info.RamTotal, info.DiskModel, info.DiskTotal),
            IsUnavailable(info.CpuName) && IsUnavailable(info.RamTotal) && IsUnavailable(info.DiskModel));

    /// <summary>
    /// SMART depends on the single SmartStatus field, so the two inputs are exact opposites.
    /// </summary>
    public static SectionAvailability ResolveSmartAvailability(SystemInfo info)
        => ResolveAvailability(!IsUnavailable(info.SmartStatus), IsUnavailable(info.SmartStatus));

    /// <summary>
    /// The check flags or any of the four texts count as content, but only the flags and the two
    /// message texts avoid Unavailable; advice text alone, with both flags false and no messages,
    /// still yields Unavailable.
    /// </summary>
    public static SectionAvailability ResolveOfficialSpecificationsAvailability(SystemInfo info)
        => ResolveAvailability(
            info.OfficialSpecChecked || info.MemoryOfficialSpecChecked
            || HasAnyValue(info.OfficialSpecMessage, info.MemoryOfficialMessage,
                           info.OfficialSpecUpgradeAdvice, info.MemoryOfficialUpgradeAdvice),
            !info.OfficialSpecChecked && !info.MemoryOfficialSpecChecked
            && !HasAnyValue(info.OfficialSpecMessage, info.MemoryOfficialMessage));

    /// <summary>
    /// Never yields an evaluated verdict: the best result here is NotEvaluated, reached only when
    /// some value is usable and the required set is not wholly missing.
    /// </summary>
    private static CategoryEvaluationState ResolveNonHardwareCategory(bool hasAnyValue, bool allRequiredMissing)
        => allRequiredMissing
            ? CategoryEvaluationState.Unavailable
            : hasAnyValue ? CategoryEvaluationState.NotEvaluated : CategoryEvaluationState.Unavailable;

    /// <summary>
    /// Same decision table as ResolveNonHardwareCategory, with Available in place of NotEvaluated.
    /// </summary>
    private static SectionAvailability ResolveAvailability(bool hasAnyValue, bool allRequiredMissing)
        => allRequiredMissing
            ? SectionAvailability.Unavailable
            : hasAnyValue ? SectionAvailability.Available : SectionAvailability.Unavailable;

    private static bool HasAnyBenchmarkValue(SystemInfo info)
        => HasAnyValue(info.BenchDiskRead, info.BenchDiskWrite, info.BenchDiskWriteCache, info.BenchDiskWriteReal, info.BenchRamRead, info.BenchRamWrite);

    private static bool AllBenchmarksUnavailable(SystemInfo info)
        => IsBenchmarkUnavailable(info.BenchDiskRead)
           && IsBenchmarkUnavailable(info.BenchDiskWrite)
           && IsBenchmarkUnavailable(info.BenchDiskWriteCache)
           && IsBenchmarkUnavailable(info.BenchDiskWriteReal)
           && IsBenchmarkUnavailable(info.BenchRamRead)
           && IsBenchmarkUnavailable(info.BenchRamWrite);

    /// <summary>
    /// True as soon as one argument passes the IsUnavailable test; with no arguments it returns
    /// false.
    /// </summary>
    private static bool HasAnyValue(params string[] values)
        => values.Any(value => !IsUnavailable(value));

    /// <summary>
    /// Null, empty and whitespace-only strings count as missing, as do two fixed marker texts
    /// compared ordinally, so a marker with extra spaces around it is treated as a real value.
    /// </summary>
    internal static bool IsUnavailable(string? value)
        => string.IsNullOrWhiteSpace(value)
           || string.Equals(value, "未取得", System.StringComparison.Ordinal)
           || string.Equals(value, "未計測", System.StringComparison.Ordinal);

    private static bool IsBenchmarkUnavailable(string? value)
        => IsUnavailable(value);
}
