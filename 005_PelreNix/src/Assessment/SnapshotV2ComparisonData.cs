/*
 * The comparison section of a saved snapshot: the system drive's identity and its SMART counters,
 * each null when not acquired, and the mapper that reads them from SystemInfo.
 */
using System;

namespace PelreNix.Assessment;

public sealed class SnapshotV2ComparisonData
{
    public string? SystemDriveIdentity { get; init; }

    public ulong? SmartPowerOnHours { get; init; }

    public ulong? SmartPowerCycleCount { get; init; }

    public ulong? SmartUnsafeShutdownCount { get; init; }

    public ulong? SmartMediaErrorCount { get; init; }

    public ulong? SmartTotalWrittenBytes { get; init; }

    public int? SmartPercentageUsed { get; init; }

    public DateTimeOffset? CapturedAt { get; init; }
}

internal static class SnapshotV2ComparisonDataMapper
{
    public sealed class MapInput
    {
        public SystemInfo SystemInfo { get; init; } = new();

        public DateTimeOffset CapturedAt { get; init; }
    }

    /// <summary>The NVMe health-log counters count only when that log was parsed; -1 percentage means not read.</summary>
    public static SnapshotV2ComparisonData Map(MapInput input)
    {
        var info = input.SystemInfo;
        return new SnapshotV2ComparisonData
        {
            SystemDriveIdentity = SystemInfoFieldRules.IsAcquiredString(info.DiskModel) && SystemInfoFieldRules.IsAcquiredString(info.DiskSerial)
                ? $"{info.DiskModel.Trim()}|{info.DiskSerial.Trim()}"
                : null,
            SmartPowerOnHours = SystemInfoValueParsers.TryParseSmartCounter(info.SmartPowerOnHours),
            SmartPowerCycleCount = SystemInfoValueParsers.TryParseSmartCounter(info.SmartPowerCycles),
            SmartUnsafeShutdownCount = info.SmartNvmeLogParsed ? info.SmartNvmeUnsafeShutdowns : null,
            SmartMediaErrorCount = info.SmartNvmeLogParsed ? info.SmartNvmeMediaErrors : null,
            SmartTotalWrittenBytes = SystemInfoValueParsers.TryGetSmartTotalWrittenBytes(info),
            SmartPercentageUsed = info.SmartPercentageUsed >= 0 ? info.SmartPercentageUsed : null,
            CapturedAt = input.CapturedAt
        };
    }
}
