/*
 * Carries the outcomes of the optional extra CPU, memory and disk fetches as init-only flags and
 * short texts, to be merged into the hardware card. Most flags mark something missing, unverified
 * or below spec, so their default of false means no problem was flagged. DiskTemperatureKnown is
 * the exception, because its default of false means the disk temperature is not known.
 */
using PelreNix.Contracts;
using CALRIVAN.MemoryDiagnostics;

namespace PelreNix.Assessment;

/// <summary>
/// Optional fetch results merged into the hardware risk card (CPU/memory supplement).
/// </summary>
public sealed class HardwareSupplementSignals
{
    /// <summary>
    /// Shared instance with every flag false, every text null and the enum at its default;
    /// init-only setters keep it unchanged after construction.
    /// </summary>
    public static HardwareSupplementSignals Empty { get; } = new();

    public bool MaxBoostUnverified { get; init; }

    public bool CpuBaseClockUnverified { get; init; }

    public bool NominalTbwMissing { get; init; }

    /// <summary>Short reason for nominal TBW being unverified.</summary>
    public string? NominalTbwUnconfirmedReason { get; init; }

    /// <summary>PC maker official memory max display is unconfirmed.</summary>
    public bool PcMakerMaxMemoryMissing { get; init; }

    /// <summary>Customer-facing message when PC maker official memory is unverified.</summary>
    public string? MemoryOfficialMessage { get; init; }

    /// <summary>Optional CPU spec DB max memory limit was not confirmed.</summary>
    public bool CpuSpecMaxMemoryMissing { get; init; }

    public bool CpuTemperatureMissing { get; init; }

    public string? DiagnosticCpuTemperature { get; init; }

    public bool DiskTemperatureKnown { get; init; }

    public string? DiagnosticDiskTemperature { get; init; }

    public bool CpuUsageMissing { get; init; }

    /// <summary>CPU official clock missing (<see cref="CpuOfficialClockMissKind"/>).</summary>
    public CpuOfficialClockMissKind CpuOfficialClockMissKind { get; init; }

    public bool SupplementFetchFailed { get; init; }

    public bool MemoryBandwidthBelowSpec { get; init; }

    /// <summary>Customer-facing note when memory bandwidth is below PC maker spec.</summary>
    public string? MemoryBandwidthBelowSpecNote { get; init; }
}
