/*
 * Decides whether the disk the collector reads, physical drive 0, is the drive that holds the
 * operating system volume, and also defines an SSD signal record with neutral defaults. Evaluate
 * takes the system drive letter from an override delegate or from the Win32_OperatingSystem WMI
 * class and normalizes it to a device id such as C:. It then follows WMI associations from that
 * logical disk to its partition and on to the physical drive index. A lookup that fails or throws
 * yields null, so the result reports no link rather than raising an error.
 */
namespace PelreNix.Assessment;

public sealed class SsdHardwareSignals
{
    public string HealthTier { get; init; } = "unknown";

    public bool TemperatureWarm { get; init; }

    public bool SmartTemperatureWarning { get; init; }

    public string? SmartStatus { get; init; }

    public bool PowerCycleSuspicion { get; init; }

    public string? PowerCycleAdvisoryDescription { get; init; }

    /// <summary>
    /// A single shared instance built with the defaults: tier unknown, every flag false and the
    /// texts null.
    /// </summary>
    public static SsdHardwareSignals Empty { get; } = new();
}

/// <summary>OS 起動ドライブと収集対象ディスク（物理ドライブ 0）の対応関係。</summary>
internal static class SystemDriveIdentification
{
    /// <summary>
    /// The collector's disk; CollectorMatchesSystemDrive compares the resolved index against this
    /// value.
    /// </summary>
    internal const int CollectorPhysicalDriveIndex = 0;

    /// <summary>
    /// When set, its result is used first, and a null from it still falls back to the WMI query.
    /// </summary>
    internal static Func<string?>? SystemDriveLetterResolver { get; set; }

    /// <summary>システムボリュームの DeviceID から物理ドライブインデックスを解決する（テスト上書き可）。</summary>
    internal static Func<string, int?>? PhysicalDriveIndexResolver { get; set; }

    public static SystemDriveLinkState Evaluate(SystemInfo info)
    {
        var systemVolumeDeviceId = ResolveSystemVolumeDeviceId(info);
        // Acquisition is judged from the DiskTotal text, the same test ResolveSystemVolumeDeviceId
        // uses to decide whether to look up a drive letter at all.
        var systemVolumeAcquired = SystemInfoFieldRules.IsAcquiredString(info.DiskTotal);
        var driveModelAcquired = SystemInfoFieldRules.IsAcquiredString(info.DiskModel);
        var linkedPhysicalDriveIndex = (int?)null;
        if (!string.IsNullOrWhiteSpace(systemVolumeDeviceId))
        {
            // The override replaces the WMI association walk entirely, including a null result.
            linkedPhysicalDriveIndex = PhysicalDriveIndexResolver is not null
                ? PhysicalDriveIndexResolver(systemVolumeDeviceId)
                : ResolvePhysicalDriveIndexForVolume(systemVolumeDeviceId);
        }

        var linked = linkedPhysicalDriveIndex.HasValue;

        return new SystemDriveLinkState
        {
            OsVolumeDeviceId = systemVolumeDeviceId,
            OsVolumeAcquired = systemVolumeAcquired,
            PhysicalDriveModelAcquired = driveModelAcquired,
            LinkedPhysicalDriveIndex = linkedPhysicalDriveIndex,
            SystemDriveLinked = linked,
        };
    }

    internal static string? ResolveSystemVolumeDeviceId(SystemInfo info)
    {
        // No drive letter is looked up unless the disk total was acquired, so an unacquired total
        // leaves the whole link unresolved.
        if (!SystemInfoFieldRules.IsAcquiredString(info.DiskTotal))
        {
            return null;
        }

        var drive = SystemDriveLetterResolver?.Invoke() ?? QueryOperatingSystemDriveLetter();

        if (!string.IsNullOrWhiteSpace(drive))
        {
            return NormalizeDeviceId(drive);
        }

        return null;
    }

    private static string? QueryOperatingSystemDriveLetter()
    {
        try
        {
            using var searcher = new System.Management.ManagementObjectSearcher(
                "SELECT SystemDrive FROM Win32_OperatingSystem");
            // The first instance with a non-blank SystemDrive wins.
            foreach (System.Management.ManagementObject os in searcher.Get())
            {
                var drive = os["SystemDrive"]?.ToString();
                if (!string.IsNullOrWhiteSpace(drive))
                {
                    return NormalizeDeviceId(drive);
                }
            }
        }
        catch
        {
            // 解決不能時はドライブ文字情報を根拠にしない
        }

        return null;
    }

    internal static int? ResolvePhysicalDriveIndexForVolume(string volumeDeviceId)
    {
        try
        {
            // Walks from the logical disk to its partitions, then from each partition to its disk
            // drive, and returns the Index of the first drive found; partitions without a DeviceID
            // are skipped.
            using var partitionSearcher = new System.Management.ManagementObjectSearcher(
                "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + EscapeWql(volumeDeviceId) + "'} " +
                "WHERE AssocClass=Win32_LogicalDiskToPartition");
            foreach (System.Management.ManagementObject partition in partitionSearcher.Get())
            {
                var partitionId = partition["DeviceID"]?.ToString();
                if (string.IsNullOrWhiteSpace(partitionId))
                {
                    continue;
                }

                using var diskSearcher = new System.Management.ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + EscapeWql(partitionId) + "'} " +
                    "WHERE AssocClass=Win32_DiskDriveToDiskPartition");
                foreach (System.Management.ManagementObject disk in diskSearcher.Get())
                {
                    if (disk["Index"] is not null)
                    {
                        return Convert.ToInt32(disk["Index"]);
                    }
                }
            }
        }
        catch
        {
            // リンク解決に失敗した場合は同一ディスクとみなさない
        }

        return null;
    }

    /// <summary>
    /// Backslashes are doubled and single quotes escaped so the id can sit inside the quoted WQL
    /// object path; C: passes through unchanged.
    /// </summary>
    private static string EscapeWql(string value) =>
        value.Replace("\\", "\\\\").Replace("'", "\\'");

    private static string NormalizeDeviceId(string drive)
    {
        // Trims, upper-cases and adds a colon if one is missing: " c " becomes "C:", and "C:"
        // stays "C:".
        var trimmed = drive.Trim().ToUpperInvariant();
        return trimmed.EndsWith(':') ? trimmed : trimmed + ":";
    }

    public sealed class SystemDriveLinkState
    {
        public string? OsVolumeDeviceId { get; init; }

        public bool OsVolumeAcquired { get; init; }

        public bool PhysicalDriveModelAcquired { get; init; }

        public int? LinkedPhysicalDriveIndex { get; init; }

        public bool SystemDriveLinked { get; init; }

        /// <summary>
        /// True only when a physical drive index was resolved and it equals 0; an unresolved link
        /// gives false rather than an unknown state.
        /// </summary>
        public bool CollectorMatchesSystemDrive =>
            SystemDriveLinked && LinkedPhysicalDriveIndex == CollectorPhysicalDriveIndex;
    }
}
