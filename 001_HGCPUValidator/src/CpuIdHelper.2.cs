/*
 * Runs CPUID for a leaf and subleaf, returning the four registers unsigned, or zeros where X86Base
 * is unsupported.
 */
using System.Runtime.Intrinsics.X86;

namespace HG_CPU_Validator;

internal static class CpuIdHelper
{
    public static (uint Eax, uint Ebx, uint Ecx, uint Edx) Call(uint leaf, uint subleaf = 0)
    {
        if (!X86Base.IsSupported) return (0, 0, 0, 0);
        var r = X86Base.CpuId((int)leaf, (int)subleaf);
        return ((uint)r.Eax, (uint)r.Ebx, (uint)r.Ecx, (uint)r.Edx);
    }
}
