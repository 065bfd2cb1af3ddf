/*
 * Fills the hardware metadata section from system info and the resolved comparison metadata. It
 * sets SMART state, comparison state, official CPU clocks and CPU maximum memory, and leaves the
 * temperature, WMI clock and other memory-limit fields unset.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Creates the sanitized hardware-side portion of v2 snapshot creation context.
/// Maintains no state and imports no UI, network, WMI, RecheckService, or legacy save services.
/// </summary>
internal static class SnapshotV2HardwareMetadataFactory
{
    public static SnapshotV2HardwareMetadata Create(
        SystemInfo info,
        SnapshotComparisonMetadataResolver.ResolvedComparisonMetadata comparisonMetadata)
    {
        ArgumentNullException.ThrowIfNull(info);
        ArgumentNullException.ThrowIfNull(comparisonMetadata);

        var (smartAvailability, smartCriticalAssessment) = SmartStateMapper.Map(info);

        var officialBoostMhz = CpuBoostResolver.GetOfficialBoostMhz(info);
        var officialBaseMhz = CpuBoostResolver.GetOfficialBaseMhz(info);
        // The CPU's official maximum memory is kept only when the helper verifies it. Otherwise it
        // is stored as null.
        var cpuMaxMemoryGb = CpuMaxMemoryHelper.IsVerified(info)
            ? info.CpuOfficialMaxMemoryGb
            : (int?)null;

        // A boost or base clock of 0 or below becomes null, so an unknown clock is omitted rather
        // than saved as 0.
        return new SnapshotV2HardwareMetadata
        {
            SmartAvailability = smartAvailability,
            SmartCriticalAssessment = smartCriticalAssessment,
            ComparisonState = comparisonMetadata.ComparisonState,
            ComparisonDetailCode = comparisonMetadata.ComparisonDetailCode,
            CpuOfficialBoostClockMhz = officialBoostMhz > 0 ? officialBoostMhz : null,
            CpuOfficialBaseClockMhz = officialBaseMhz > 0 ? officialBaseMhz : null,
            CpuMaxMemoryGb = cpuMaxMemoryGb
        };
    }
}
