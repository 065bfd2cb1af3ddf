/*
 * The validation status and hypervisor type enums, and the cache sizes and AVX2/AVX-512 support
 * expected for one CPU generation.
 */
namespace HG_CPU_Validator
{
    public enum ValidationStatus { Ok, Info, Notice, Warning }

    public enum HypervisorType { Physical, PossiblyVirtual, VirtualMachine }

    // Expected cache sizes and instruction sets for one CPU generation; default means "no expectation".
    internal struct CpuHardwareExpectation
    {
        public int  L1DataKB { get; set; }
        public int  L1InstKB { get; set; }
        public int  L2KB     { get; set; }
        public int  L3KB     { get; set; }
        public bool L2IsClusterShared { get; set; }
        public bool ExpectAvx2   { get; set; }
        public bool ExpectAvx512 { get; set; }

        public bool HasCacheSpec => L1DataKB > 0 || L1InstKB > 0 || L2KB > 0 || L3KB > 0;
    }
}
