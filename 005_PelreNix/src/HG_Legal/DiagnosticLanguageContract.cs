/*
 * Declares shared enumerations that hold no logic. The first namespace lists application kinds.
 * The second classifies CPU official-clock lookup misses, storage specification status, PC types,
 * benchmark levels and diagnostic modes.
 */
using System;

namespace HG_Legal
{
    public enum LegalApp
    {
        Inspector,
        CpuValidator,
        DriveValidator,
        MemoryValidator,
        LicenseRepair
    }
}

namespace PelreNix
{
    public enum CpuOfficialClockMissKind
    {
        None,
        CpuNameMissing,
        ModelExtractionFailed,
        DatabaseNotRegistered
    }

    public enum OfficialSpecStatus
    {
        Unknown,
        NvmeCapable,
        SataOnly
    }

    /// <summary>
    /// Each member is a distinct bit, so values combine: Laptop | Gaming is 2 | 4 = 6. A new member
    /// needs the next free bit, 1 &lt;&lt; 6.
    /// </summary>
    [Flags]
    public enum PcType
    {
        None = 0,
        MiniPc = 1 << 0,
        Laptop = 1 << 1,
        Gaming = 1 << 2,
        Desktop = 1 << 3,
        Business = 1 << 4,
        UsedPc = 1 << 5
    }

    public enum BenchmarkLevel
    {
        Skip,
        Standard,
        Full,
        Custom
    }

    public enum DiagnosticMode
    {
        Auto,
        Quick,
        Standard,
        Detailed,
        Review,
        Custom
    }
}
