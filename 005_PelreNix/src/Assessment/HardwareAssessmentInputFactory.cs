/*
 * Converts the collected SystemInfo, an optional rule-pack evaluation and packs into a
 * HardwareAssessmentInput without running the evaluator. Required items come from per-field rules:
 * CPU name and RAM total are either Satisfied or NotEvaluated, and system-drive capacity is judged
 * only after drive detection is Satisfied. SSD signals come from temperature and power-cycle
 * helpers, and supplements mark which official specs or sensor readings could not be confirmed.
 * The result then goes through HardwareAssessmentInput.Create for null normalization.
 */
using System;
using System.Collections.Generic;

namespace PelreNix.Assessment;

/// <summary>Maps legacy SystemInfo into canonical assessment input. Evaluator is not called here.</summary>
public static class HardwareAssessmentInputFactory
{
    public static HardwareAssessmentInput Create(
        SystemInfo info,
        RulePackEvaluation? evaluation,
        IEnumerable<RulePack>? packs,
        DiagnosticProfile? profile = null,
        SnapshotComparisonState? comparisonState = null)
    {
        // Only info is required. The evaluation, packs and comparison state may be null, and
        // profile is not read in this method.
        ArgumentNullException.ThrowIfNull(info);

        var required = MapRequiredItems(info);
        // With no explicit state, a SnapshotEngine created with null decides whether a previous
        // snapshot exists.
        var comparison = comparisonState ?? new SnapshotEngine(null).ResolveComparisonState();

        return HardwareAssessmentInput.Create(
            requiredItems: required,
            rulePackEntries: RulePackAssessmentMapper.Map(evaluation, packs),
            driveValidatorWarnings: DiagnosticStatusHelper.GetDriveValidatorWarnings(info),
            memoryValidatorWarnings: HGMemoryValidatorLauncher.GetLaunchWarnings(info),
            ssdSignals: MapSsdSignals(info),
            comparisonState: comparison,
            supplements: MapSupplements(info));
    }

    internal static DiagnosticRequiredItemsState MapRequiredItems(SystemInfo info)
    {
        // The tuple gives SMART availability and the critical assessment together, and both go
        // straight into the state.
        var (smartAvailability, smartCritical) = SmartStateMapper.Map(info);

        return new DiagnosticRequiredItemsState
        {
            CpuIdentity = MapCpuIdentity(info),
            MemoryTotal = MapMemoryTotal(info),
            SystemDriveDetected = MapSystemDriveDetected(info),
            SystemDriveCapacity = MapSystemDriveCapacity(info),
            SmartAvailability = smartAvailability,
            SmartCriticalAssessment = smartCritical
        };
    }

    /// <summary>
    /// These two items can never be Unsatisfied. Missing data is reported as NotEvaluated, not as a
    /// failed check.
    /// </summary>
    internal static RequiredItemAcquisitionState MapCpuIdentity(SystemInfo info)
        => SystemInfoFieldRules.IsMeaningfulCpuIdentity(info.CpuName)
            ? RequiredItemAcquisitionState.Satisfied
            : RequiredItemAcquisitionState.NotEvaluated;

    internal static RequiredItemAcquisitionState MapMemoryTotal(SystemInfo info)
        => SystemInfoValueParsers.TryParseCapacityGiB(info.RamTotal) is not null
            ? RequiredItemAcquisitionState.Satisfied
            : RequiredItemAcquisitionState.NotEvaluated;

    internal static RequiredItemAcquisitionState MapSystemDriveDetected(SystemInfo info)
    {
        // Conditions are checked in order, and the first match wins.
        var state = SystemDriveIdentification.Evaluate(info);

        // Example: the collector matches the system drive and the model was read, so the result is
        // Satisfied whatever the later checks would say.
        if (state.CollectorMatchesSystemDrive && state.PhysicalDriveModelAcquired)
            return RequiredItemAcquisitionState.Satisfied;

        // OS volume name without a verified PhysicalDrive link — do not call it Unsatisfied (would create
        // a false positive). Missing identification is tracked in the incompleteness inventory.
        if (state.OsVolumeAcquired && !state.SystemDriveLinked)
            return RequiredItemAcquisitionState.NotEvaluated;

        // A drive model without an OS volume name is also left NotEvaluated instead of being
        // judged missing.
        if (state.PhysicalDriveModelAcquired && !state.OsVolumeAcquired)
            return RequiredItemAcquisitionState.NotEvaluated;

        // A link to a drive index other than 0 is NotEvaluated. A link to index 0 that reaches
        // this point falls through to Unsatisfied.
        if (state.SystemDriveLinked && state.LinkedPhysicalDriveIndex != 0)
            return RequiredItemAcquisitionState.NotEvaluated;

        // For example, when no volume, model or link was acquired, detection is Unsatisfied.
        return RequiredItemAcquisitionState.Unsatisfied;
    }

    internal static RequiredItemAcquisitionState MapSystemDriveCapacity(SystemInfo info)
    {
        // Capacity is judged only for a confirmed system drive, so any non-Satisfied detection
        // state gives NotEvaluated here.
        var detected = MapSystemDriveDetected(info);
        if (detected != RequiredItemAcquisitionState.Satisfied)
            return RequiredItemAcquisitionState.NotEvaluated;

        // A DiskTotal that parses to GiB is Satisfied. Any other value, whether present or not,
        // yields Unsatisfied.
        if (SystemInfoValueParsers.TryParseCapacityGiB(info.DiskTotal) is not null)
            return RequiredItemAcquisitionState.Satisfied;

        return SystemInfoFieldRules.IsAcquiredString(info.DiskTotal)
            ? RequiredItemAcquisitionState.Unsatisfied
            : RequiredItemAcquisitionState.Unsatisfied;
    }

    internal static SsdHardwareSignals MapSsdSignals(SystemInfo info)
    {
        // Only the tempPhase of the returned tuple is read. "warm" and "smart_warn" each set one
        // flag, and any other value leaves both false.
        var ssdTemperature = SsdHealthHelper.AssessSsdTemperature(info);

        bool powerCycleSuspicion;
        // An exception in the power-cycle check is treated as no suspicion, so one bad counter
        // cannot stop input creation.
        try
        {
            powerCycleSuspicion = SsdHealthHelper.IsSuspiciousPowerCycles(info);
        }
        catch
        {
            powerCycleSuspicion = false;
        }

        // The advisory text is built only when suspicion is true and is null otherwise. A missing
        // health tier becomes "unknown".
        return new SsdHardwareSignals
        {
            TemperatureWarm = ssdTemperature.tempPhase == "warm",
            SmartTemperatureWarning = ssdTemperature.tempPhase == "smart_warn",
            HealthTier = info.SsdHealthTier ?? "unknown",
            SmartStatus = info.SmartStatus,
            PowerCycleSuspicion = powerCycleSuspicion,
            PowerCycleAdvisoryDescription = powerCycleSuspicion
                ? DiagnosticStatusHelper.BuildPowerCycleAdvisoryNote(info)
                : null
        };
    }

    /// <summary>
    /// Base clock counts as unverified only when it is neither verified nor reported by the PC. TBW
    /// of 0 or below marks the nominal value missing. Memory maximum counts as missing when the
    /// spec was not checked or reads "unknown". Temperature strings pass through only when
    /// acquired, and CpuUsageMissing and SupplementFetchFailed are always false here.
    /// </summary>
    internal static HardwareSupplementSignals MapSupplements(SystemInfo info)
        => new()
        {
            MaxBoostUnverified = !CpuBoostResolver.IsVerifiedBoost(info.CpuBoostClockHint),
            CpuBaseClockUnverified = !CpuBoostResolver.IsVerifiedBaseClock(info)
                && !CpuClockDisplayHelper.HasPcReportedBaseClock(info),
            CpuOfficialClockMissKind = CpuBoostDatabaseLookup.ClassifyMiss(info.CpuName),
            NominalTbwMissing = info.SmartTbwTb <= 0,
            NominalTbwUnconfirmedReason = info.SmartTbwTb <= 0
                ? SsdHealthHelper.GetTbwUnconfirmedReason(info)
                : null,
            PcMakerMaxMemoryMissing = !info.MemoryOfficialSpecChecked
                || info.MemoryOfficialMaxCapacityGb == "unknown",
            MemoryOfficialMessage = info.MemoryOfficialMessage,
            CpuSpecMaxMemoryMissing = !CpuMaxMemoryHelper.IsVerified(info),
            CpuTemperatureMissing = !SystemInfoFieldRules.IsAcquiredString(info.CpuTemperature),
            DiagnosticCpuTemperature = SystemInfoFieldRules.IsAcquiredString(info.CpuTemperature)
                ? info.CpuTemperature
                : null,
            DiskTemperatureKnown = SystemInfoFieldRules.IsAcquiredString(info.DiskTemperature),
            DiagnosticDiskTemperature = SystemInfoFieldRules.IsAcquiredString(info.DiskTemperature)
                ? info.DiskTemperature
                : null,
            CpuUsageMissing = false,
            SupplementFetchFailed = false
        };
}
