/*
 * Checks whether a CPU is what Windows says it is. It reads raw CPUID values on a worker thread
 * and takes the CPU name, core counts and clock from the handoff data, or from its own WMI query
 * when the handoff has no name. It then settles the topology and runs a fixed sequence of checks,
 * each of which compares CPUID data with WMI values or with the entries in CpuDatabase.json. A
 * clock test under load and an integer benchmark come last, and the severity counts feed a
 * summary. LoadDatabase must run first because every lookup helper reads _db.
 * ValidateTopologyReliability must run before CheckCoreCount because it sets the flags that
 * CheckCoreCount reads.
 */
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.Intrinsics.X86;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace HG_CPU_Validator;

/// <summary>CPU検証ロジック</summary>
public class CpuValidator
{
    /// <summary>
    /// Stays null until LoadDatabase parses the JSON file; while it is null, LookupDb returns null
    /// and every database-driven check takes its Info path. A later run that finds no file keeps
    /// the previously loaded value, because LoadDatabase returns without clearing it.
    /// </summary>
    private CpuDatabase? _db;
    /// <summary>
    /// Raised only through Report, with a Japanese stage message before each step of ValidateAsync;
    /// it fires on the thread running ValidateAsync's continuations, never from the Task.Run
    /// workers.
    /// </summary>
    public event Action<string>? ProgressChanged;

    /// <summary>
    /// A null handoff makes every WMI value start empty or zero, so the CPU values come from this
    /// class's own WMI query. The token goes only to Task.Run: it stops a work item that has not
    /// started yet, but it does not interrupt the CPUID read, the clock load loop or the benchmark
    /// once they run.
    /// </summary>
    public async Task<CpuValidationResult> ValidateAsync(HGCVHandoffData? handoff, CancellationToken ct = default)
    {
        var result = new CpuValidationResult();

        // Reloaded on every call, before any check, since CheckFamilyModel and the later checks
        // resolve their expectations through _db.
        LoadDatabase();

        Report("CPUID 生値を読み取っています...");
        // ReadCpuId never throws; on a CPU without X86Base or after an internal failure it returns
        // whatever fields it filled, so later checks must cope with empty strings and zero counts.
        result.RawData = await Task.Run(ReadCpuId, ct);

        Report("Windowsの表示情報を読み取っています...");
        // Empty strings and zeros here mean "not supplied"; each check treats wmiCores == 0 or
        // wmiClockMHz == 0 as "no Windows value to compare against".
        string wmiName      = handoff?.WmiCpuName      ?? "";
        int    wmiCores     = handoff?.WmiCoreCount     ?? 0;
        int    wmiLogical   = handoff?.WmiLogicalCount  ?? 0;
        uint   wmiClock     = handoff?.WmiClockMHz      ?? 0;
        string wmiIGpu      = handoff?.WmiIGpuName      ?? "";
        GpuWmiInfo wmiGpu   = default;

        // Only the name decides whether WMI is queried. A handoff that carries a name but zero
        // cores keeps those zeros, and the core and clock checks then take their no-Windows-value
        // paths.
        if (string.IsNullOrEmpty(wmiName))
        {
            Report("WMI から CPU 情報を取得しています...");
            (wmiName, wmiCores, wmiLogical, wmiClock) =
                await Task.Run(GetWmiCpuInfo, ct);
        }

        Report("グラフィックス情報を取得しています...");
        // The GPU is always queried locally, even with a handoff, because only WMI gives the PNP
        // device ID from which the PCI vendor and device IDs are parsed.
        wmiGpu = await Task.Run(() => GetWmiGpuInfo(result.RawData.VendorString), ct);
        // The handoff GPU name is used only when WMI found no usable adapter; in that case the
        // merged value carries just the name, so device-ID matching has no IDs to work with.
        if (string.IsNullOrEmpty(wmiGpu.Name) && !string.IsNullOrEmpty(wmiIGpu))
        {
            wmiGpu = wmiGpu with { Name = wmiIGpu };
        }
        else if (!string.IsNullOrEmpty(wmiGpu.Name))
        {
            wmiIGpu = wmiGpu.Name;
        }

        // Must run before CheckCoreCount, which reads Leaf0BReliable; on non-AMD CPUs it may also
        // replace LogicalCores with the leaf 0B value.
        ValidateTopologyReliability(result.RawData, wmiLogical, wmiCores);

        // Physical cores are taken in priority order: the WMI count, then the CPUID count, then
        // the AMD inference, and finally 1. For example, WMI 0 and CPUID 6 give 6.
        int trustedPhysicalCores = wmiCores > 0
            ? wmiCores
            : result.RawData.PhysicalCores;
        // Reached only when both WMI and CPUID give zero or less, which happens when ReadCpuId
        // bailed out before setting PhysicalCores.
        if (trustedPhysicalCores <= 0)
            trustedPhysicalCores = TryInferAmdPhysicalCores(result.RawData);

        if (trustedPhysicalCores <= 0)
            trustedPhysicalCores = 1;

        // This same number drives the per-core cache totals in CheckCache and the task count in
        // RunBench.
        result.AdoptedPhysicalCores = trustedPhysicalCores;

        // The CPUID hypervisor bit alone is reported as PossiblyVirtual unless the WMI
        // computer-system data names Microsoft; without the bit, HypervisorKind keeps the value
        // CpuRawData starts with.
        if (result.RawData.HypervisorPresent)
        {
            var hvName = await Task.Run(GetHypervisorName, ct);
            // GetHypervisorName returns "Microsoft" whenever the model contains "Virtual" or the
            // manufacturer contains "Microsoft", so both cases become VirtualMachine here.
            result.RawData.HypervisorKind = hvName.Contains("Microsoft", StringComparison.OrdinalIgnoreCase)
                ? HypervisorType.VirtualMachine : HypervisorType.PossiblyVirtual;
        }

        Report("CPU 名称を照合しています...");
        // Items are appended in a fixed order that is also their display order; each Check method
        // builds and returns exactly one item.
        result.Items.Add(CheckBrandString(result.RawData, wmiName));

        Report("量産前サンプルの特徴を確認しています...");
        result.Items.Add(CheckEngineeringSample(result.RawData));

        Report("ベンダー情報を確認しています...");
        result.Items.Add(CheckVendor(result.RawData));

        Report("内部番号（Family / Model）を確認しています...");
        result.Items.Add(CheckFamilyModel(result.RawData));

        Report("キャッシュ容量を確認しています...");
        result.Items.Add(CheckCache(result.RawData, trustedPhysicalCores));

        Report("命令セットを確認しています...");
        result.Items.Add(CheckInstructionSets(result.RawData));

        Report("仮想環境の有無を確認しています...");
        result.Items.Add(CheckHypervisor(result.RawData));

        Report("コア数を照合しています...");
        result.Items.Add(CheckCoreCount(result.RawData, wmiCores, wmiLogical));

        Report("グラフィックス世代を照合しています...");
        result.Items.Add(CheckIGpuArch(result.RawData, wmiGpu));

        Report("PCIe 世代を確認しています...");
        result.Items.Add(CheckPcieGen(result.RawData));

        Report("実際の動作クロックを測定しています（負荷時）...");
        // RunActualClockCheck adds its own item to result.Items from a pool thread; nothing else
        // touches the list meanwhile, because the call is awaited.
        await Task.Run(() => RunActualClockCheck(result, wmiClock), ct);

        Report("性能を測定しています（参考値）...");
        // Adds no item; it only fills SingleThreadScore, MultiThreadScore and BenchDescription, so
        // the benchmark never affects the counts below.
        await Task.Run(() => RunBench(result, trustedPhysicalCores), ct);

        // Critical is counted by Severity alone, whatever the Status.
        result.CriticalCount = result.Items.Count(i => i.Severity == "Critical");
        // Warnings exclude Critical-severity items, so an item that is Warning/Critical is counted
        // once, as critical. CheckVendor's unknown-vendor item (Warning/Warning) counts here.
        result.WarningCount  = result.Items.Count(i => i.Status == ValidationStatus.Warning && i.Severity != "Critical");
        result.NoticeCount   = result.Items.Count(i => i.Status == ValidationStatus.Notice);

        // BuildSummary reads the three counts just set, so it must stay after them.
        BuildSummary(result);

        return result;
    }



    /// <summary>leaf 0B / WMI から論理・物理コア数を確定する</summary>
    private void ValidateTopologyReliability(CpuRawData data, int wmiLogical, int wmiCores)
    {
        // Every vendor other than AuthenticAMD, including an empty vendor string, goes through the
        // Intel leaf 0B scoring.
        if (data.VendorString == "AuthenticAMD")
        {
            ValidateAmdTopologyReliability(data, wmiLogical, wmiCores);
            return;
        }

        ValidateIntelLeaf0BReliability(data, wmiLogical);
    }

    /// <summary>
    /// Scores leaf 0B on three points: it matches WMI, it lies between 1 and 255, and no hypervisor
    /// is present. Example: WMI 16, leaf 0B 16, no hypervisor gives a score of 3.
    /// </summary>
    private void ValidateIntelLeaf0BReliability(CpuRawData data, int wmiLogical)
    {
        int score = 0;
        int cpuidLogical = data.Leaf0BLogical;

        // For non-Intel vendors Leaf0BLogical is never filled by ReadCpuId, so it stays 0 and the
        // result can never be reliable.
        if (wmiLogical > 0 && cpuidLogical == wmiLogical) score++;
        if (cpuidLogical > 0 && cpuidLogical < 256) score++;
        if (!data.HypervisorPresent) score++;

        data.Leaf0BScore = score;
        // Rejects a leaf value more than twice the WMI logical count: WMI 8 with leaf 0B 24 fails,
        // because 24 is greater than 16, even when the score reaches 2.
        bool notWmiAliased = wmiLogical <= 0 || cpuidLogical <= wmiLogical * 2;
        data.Leaf0BReliable = score >= 2 && notWmiAliased && cpuidLogical > 0 && cpuidLogical < 256;

        // Once leaf 0B is judged reliable, it replaces the leaf 1 EBX count as the logical-core
        // figure that CheckCoreCount compares with WMI.
        if (data.Leaf0BReliable && data.Leaf0BLogical > 0)
            data.LogicalCores = data.Leaf0BLogical;
    }

    /// <summary>AMD Zen は topology 拡張（Fn8000_0008）を使用し、leaf 0B は使わない</summary>
    private void ValidateAmdTopologyReliability(CpuRawData data, int wmiLogical, int wmiCores)
    {
        int score = 0;
        int cpuidLogical = data.LogicalCores;
        int cpuidPhysical = data.PhysicalCores;
        // AMD has no leaf 0B value, so the leaf 1 logical count is copied into Leaf0BLogical;
        // CheckCoreCount and its WMI-fallback text can then show one field for both vendors.
        data.Leaf0BLogical = cpuidLogical;

        if (wmiLogical > 0 && cpuidLogical == wmiLogical) score++;
        if (wmiCores > 0 && cpuidPhysical == wmiCores) score++;
        if (cpuidLogical > 0 && cpuidLogical < 256) score++;
        if (!data.HypervisorPresent) score++;

        data.Leaf0BScore = score;
        // Scores four points and needs three, and any disagreement on physical cores vetoes the
        // result. Example: WMI 8/16 and CPUID 8/16 with VBS active score 3 and pass. Without WMI
        // at most 2 points are possible, so the result is unreliable, but CheckCoreCount ignores
        // that when wmiCores is 0.
        bool physicalMismatch = wmiCores > 0 && cpuidPhysical > 0 && cpuidPhysical != wmiCores;
        bool notWmiAliased = wmiLogical <= 0 || cpuidLogical <= wmiLogical * 2;

        data.Leaf0BReliable =
            score >= 3 &&
            !physicalMismatch &&
            notWmiAliased &&
            cpuidLogical > 0 &&
            cpuidLogical < 256;
    }

    /// <summary>
    /// Reads vendor, family/model, feature bits, brand, caches and core counts straight from CPUID.
    /// Every step sits inside one catch-all block, so a failure midway returns the fields already
    /// set.
    /// </summary>
    private CpuRawData ReadCpuId()
    {
        var data = new CpuRawData();
        // Without X86Base support no CPUID call is made and a fresh, unfilled CpuRawData is
        // returned.
        if (!X86Base.IsSupported) return data;

        try
        {
            // Leaf 0 holds the 12-byte vendor string in EBX, EDX, ECX order, which is why EDX is
            // copied at offset 4 and ECX at offset 8.
            var (_, ebx0, ecx0, edx0) = CpuIdHelper.Call(0, 0);
            var vBytes = new byte[12];
            BitConverter.GetBytes(ebx0).CopyTo(vBytes, 0);
            BitConverter.GetBytes(edx0).CopyTo(vBytes, 4);
            BitConverter.GetBytes(ecx0).CopyTo(vBytes, 8);
            data.VendorString = Encoding.ASCII.GetString(vBytes).TrimEnd('\0');

            var (eax1, ebx1, ecx1, edx1) = CpuIdHelper.Call(1, 0);
            // Splits leaf 1 EAX into its nibbles: stepping in bits 3:0, base model in 7:4, base
            // family in 11:8, extended model in 19:16 and extended family in 27:20.
            int stepping    = (int)(eax1 & 0xF);
            int baseModel   = (int)((eax1 >> 4) & 0xF);
            int baseFamily  = (int)((eax1 >> 8) & 0xF);
            int extModel    = (int)((eax1 >> 16) & 0xF);
            int extFamily   = (int)((eax1 >> 20) & 0xFF);

            data.Stepping = stepping;
            // The extended family is added only when the base family is 0xF. Example: base 0xF
            // plus extended 0xA gives family 25. The extended model is prefixed for families 6 and
            // 0xF: extended model 9 with base model 7 gives (9 << 4) | 7 = 151.
            data.Family   = baseFamily == 0xF ? baseFamily + extFamily : baseFamily;
            data.Model    = baseFamily == 0x6 || baseFamily == 0xF
                ? (extModel << 4) | baseModel
                : baseModel;

            // Leaf 1 ECX bit 31 is the hypervisor-present bit; it is also set under VBS or Hyper-V
            // on bare metal, which is why CheckHypervisor treats it as "possibly virtual".
            data.HypervisorPresent = (ecx1 & (1u << 31)) != 0;
            // Bits 23:16 of EBX; a zero is raised to 1, so LogicalCores is at least 1 after a
            // successful leaf 1 read.
            data.LogicalCores = (int)((ebx1 >> 16) & 0xFF);
            if (data.LogicalCores == 0) data.LogicalCores = 1;

            // Leaf 7 subleaf 0 EBX bit 5 is AVX2 and bit 16 is AVX-512 Foundation; no other
            // AVX-512 subsets are read.
            var (_, ebx7, _, _) = CpuIdHelper.Call(7, 0);
            data.HasAvx2   = (ebx7 & (1u << 5))  != 0;
            data.HasAvx512 = (ebx7 & (1u << 16)) != 0;

            // The brand string needs extended leaves up to 0x80000004; when the CPU reports fewer,
            // BrandString keeps its initial value and the name checks take their "could not read"
            // branches.
            var (eaxExt, _, _, _) = CpuIdHelper.Call(0x80000000u, 0);
            if (eaxExt >= 0x80000004u)
            {
                var bBuf = new byte[48];
                for (uint i = 0; i < 3; i++)
                {
                    var (ea, eb, ec, ed) = CpuIdHelper.Call(0x80000002u + i, 0);
                    int off = (int)i * 16;
                    BitConverter.GetBytes(ea).CopyTo(bBuf, off);
                    BitConverter.GetBytes(eb).CopyTo(bBuf, off + 4);
                    BitConverter.GetBytes(ec).CopyTo(bBuf, off + 8);
                    BitConverter.GetBytes(ed).CopyTo(bBuf, off + 12);
                }
                // The trailing NULs are trimmed first and then the surrounding spaces, so leading
                // padding in the brand string does not disturb the comparisons.
                data.BrandString = Encoding.ASCII.GetString(bBuf).TrimEnd('\0').Trim();
            }

            // Intel キャッシュ解析
            if (data.VendorString == "GenuineIntel")
            {
                int l1d = 0, l2 = 0, l3 = 0;
                // Walks leaf 4 subleaves until the cache type is 0, with a cap of 16. When two
                // entries share a level, the later one overwrites the earlier, and the level 1
                // instruction cache (type 2) is skipped, so L1InstCacheKB stays 0 on Intel.
                for (uint sub = 0; sub < 16; sub++)
                {
                    var (eax4, ebx4, ecx4, _) = CpuIdHelper.Call(4, sub);
                    int type = (int)(eax4 & 0x1F);
                    if (type == 0) break;
                    int level = (int)((eax4 >> 5) & 0x7);
                    int lineSize = (int)(ebx4 & 0xFFF) + 1;
                    int part     = (int)((ebx4 >> 12) & 0x3FF) + 1;
                    int ways     = (int)((ebx4 >> 22) & 0x3FF) + 1;
                    int sets     = (int)ecx4 + 1;
                    // Each field is stored minus one, hence the +1s. Example: 12 ways × 1
                    // partition × 64-byte lines × 64 sets = 49152 bytes, and 49152 / 1024 gives 48
                    // KB.
                    int sizeKB   = (ways * part * lineSize * sets) / 1024;
                    if (level == 1 && type == 1) l1d = sizeKB;
                    if (level == 2) l2 = sizeKB;
                    if (level == 3) l3 = sizeKB;
                }
                data.L1DataCacheKB = l1d;
                data.L2CacheKB     = l2;
                data.L3CacheKB     = l3;

                // Intel 物理コア数: Leaf 0BH Type=2 (Core レベル論理プロセッサ数) を優先
                uint maxLeaf = CpuIdHelper.Call(0, 0).Eax;
                int coreLevelLogical = 0;  // Type=1: コアあたりの論理プロセッサ数 (threads per core)
                int logicalFromLevel2 = 0; // Type=2: コアレベルの論理プロセッサ数
                // Scans up to 8 leaf 0B subleaves and stops at level type 0; EBX bits 15:0 give
                // the logical processors at that level.
                if (maxLeaf >= 0xB)
                {
                    for (uint sub = 0; sub < 8; sub++)
                    {
                        var (eaxB, ebxB, ecxB, _) = CpuIdHelper.Call(0xB, sub);
                        int levelType = (int)((ecxB >> 8) & 0xFF);
                        if (levelType == 0) break;
                        int levelProc = (int)(ebxB & 0xFFFF);
                        // Type=1: 1 物理コアあたりのスレッド数、Type=2: コアレベルの論理プロセッサ数
                        if (levelType == 1) coreLevelLogical = levelProc;
                        if (levelType == 2) logicalFromLevel2 = levelProc;
                    }
                }
                // Only the core-level count is kept as Leaf0BLogical. Dividing it by the SMT-level
                // count gives physical cores: 16 / 2 = 8. Without an SMT level, the core-level
                // count is used as is.
                data.Leaf0BLogical = logicalFromLevel2;

                // Type=2 の論理プロセッサ数を Type=1 のスレッド数で割って物理コア数を推定
                if (logicalFromLevel2 > 0 && coreLevelLogical > 0)
                    data.PhysicalCores = logicalFromLevel2 / coreLevelLogical;
                else if (logicalFromLevel2 > 0)
                    data.PhysicalCores = logicalFromLevel2;

                // Type=2 が取得できない場合: Leaf 4 からフォールバック（WMI で上書きされる前提）
                if (data.PhysicalCores <= 0)
                {
                    // When leaf 0B gives nothing, leaf 4 subleaf 0 EAX bits 31:26 plus one are
                    // used; for example, a field value of 7 gives 8 cores.
                    var (eax4_0, _, _, _) = CpuIdHelper.Call(4, 0);
                    data.PhysicalCores = ((int)(eax4_0 >> 26) & 0x3F) + 1;
                }
            }
            else if (data.VendorString == "AuthenticAMD")
            {
                // AMD reports L1 sizes in KB in the top byte of extended leaf 0x80000005: ECX for
                // data and EDX for instructions.
                if (eaxExt >= 0x80000005u)
                {
                    var (_, _, ecx5, edx5) = CpuIdHelper.Call(0x80000005u, 0);
                    data.L1DataCacheKB = (int)((ecx5 >> 24) & 0xFF);
                    data.L1InstCacheKB = (int)((edx5 >> 24) & 0xFF);
                }
                if (eaxExt >= 0x80000006u)
                {
                    var (_, _, ecx6, edx6) = CpuIdHelper.Call(0x80000006u, 0);
                    // L2 is ECX bits 31:16 in KB. L3 is EDX bits 31:18 in 512 KB units, so a field
                    // of 64 gives 64 × 512 = 32768 KB.
                    data.L2CacheKB = (int)(ecx6 >> 16);
                    data.L3CacheKB = (int)((edx6 >> 18) & 0x3FFF) * 512;
                }
                // Fn8000_0008h: ecx[7:0]=NC(物理コア数-1)
                if (eaxExt >= 0x80000008u)
                {
                    // Physical cores are ECX bits 7:0 plus one.
                    var (_, _, ecx8, _) = CpuIdHelper.Call(0x80000008u, 0);
                    data.PhysicalCores = (int)(ecx8 & 0xFF) + 1;
                    // Bits 15:8 plus one are kept as AmdThreadsPerCore;
                    // IsPlausibleAmdThreadsPerCore later accepts only 1 to 8 before the value is
                    // used.
                    data.AmdThreadsPerCore = (int)((ecx8 >> 8) & 0xFF) + 1;
                }
            }

            // Runs only if nothing above threw, so an exception can still leave PhysicalCores at
            // 0. That is the case ValidateAsync handles with its own fallbacks.
            if (data.PhysicalCores <= 0)
                data.PhysicalCores = 1;
        }
        catch { }

        // The data returned may be partly filled; no field records whether the read finished.
        return data;
    }

    /// <summary>
    /// Returns the first Win32_Processor row only, so on a multi-socket machine the counts cover
    /// one socket. Any failure yields empty and zero values, which ValidateAsync treats as
    /// unavailable.
    /// </summary>
    private (string name, int cores, int logical, uint clockMHz) GetWmiCpuInfo()
    {
        try
        {
            using var mos = new ManagementObjectSearcher(
                "SELECT Name,NumberOfCores,NumberOfLogicalProcessors,MaxClockSpeed FROM Win32_Processor");
            // The return inside the loop ends the enumeration after the first row.
            foreach (ManagementObject obj in mos.Get())
            {
                string name    = obj["Name"]?.ToString()?.Trim() ?? "";
                int    cores   = Convert.ToInt32(obj["NumberOfCores"] ?? 0);
                int    logical = Convert.ToInt32(obj["NumberOfLogicalProcessors"] ?? 0);
                uint   clock   = Convert.ToUInt32(obj["MaxClockSpeed"] ?? 0u);
                return (name, cores, logical, clock);
            }
        }
        catch { }

        return ("", 0, 0, 0);
    }


    /// <summary>
    /// Collects display adapters with their PCI IDs and picks the one most likely to be the CPU's
    /// integrated GPU. When none matches the CPU vendor, it falls back to the first adapter WMI
    /// listed, which may be a discrete card.
    /// </summary>
    private GpuWmiInfo GetWmiGpuInfo(string cpuVendor)
    {
        List<GpuWmiInfo> candidates = new();
        try
        {
            using var mos = new ManagementObjectSearcher(
                "SELECT Name,PNPDeviceID FROM Win32_VideoController");
            foreach (ManagementObject obj in mos.Get())
            {
                string name = obj["Name"]?.ToString() ?? "";
                // Drops adapters with empty names, the Microsoft Basic display driver and any name
                // containing "Virtual", so remote or virtual display devices are not taken for the
                // integrated GPU.
                if (string.IsNullOrEmpty(name) ||
                    name.Contains("Microsoft Basic", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Virtual", StringComparison.OrdinalIgnoreCase)) continue;

                string pnp = obj["PNPDeviceID"]?.ToString() ?? "";
                TryParsePciIds(pnp, out ushort vid, out ushort did);

                candidates.Add(new GpuWmiInfo
                {
                    Name = name,
                    PnpDeviceId = pnp,
                    VendorId = vid,
                    DeviceId = did
                });
            }
        }
        catch
        {
        }

        // With no candidates, the default value has an empty Name, which makes ValidateAsync fall
        // back to the handoff name and CheckIGpuArch return Info.
        if (candidates.Count == 0)
            return default;

        // FirstOrDefault on this value type returns a default with an empty Name when nothing
        // matches, so the emptiness test is what detects "not found".
        if (cpuVendor is "AuthenticAMD")
        {
            GpuWmiInfo amd = candidates.FirstOrDefault(c => c.VendorId == 0x1002);
            if (!string.IsNullOrEmpty(amd.Name)) return amd;
        }

        if (cpuVendor == "GenuineIntel")
        {
            GpuWmiInfo intel = candidates.FirstOrDefault(c => c.VendorId == 0x8086);
            if (!string.IsNullOrEmpty(intel.Name)) return intel;
        }

        // Reached when the vendor is neither Intel nor AMD, or when no adapter carries that
        // vendor's PCI ID.
        return candidates[0];
    }

    /// <summary>
    /// Returns false and leaves both IDs at 0 when the string is empty or has no VEN_/DEV_ pair;
    /// DetectGpuArchFromDeviceId treats a 0 ID as unknown.
    /// </summary>
    private static bool TryParsePciIds(string pnpDeviceId, out ushort vendorId, out ushort deviceId)
    {
        vendorId = 0;
        deviceId = 0;
        if (string.IsNullOrEmpty(pnpDeviceId)) return false;

        // Matches anywhere in the string and ignores case. Example: "PCI\VEN_1234&DEV_ABCD&..."
        // gives 0x1234 and 0xABCD, parsed as base-16.
        Match m = Regex.Match(pnpDeviceId,
            @"VEN_([0-9A-F]{4})&DEV_([0-9A-F]{4})",
            RegexOptions.IgnoreCase);
        if (!m.Success) return false;

        vendorId = Convert.ToUInt16(m.Groups[1].Value, 16);
        deviceId = Convert.ToUInt16(m.Groups[2].Value, 16);
        return true;
    }

    /// <summary>
    /// Returns the first label whose test matches any Win32_ComputerSystem row, tested in the order
    /// written. Any failure, or no match, gives an empty string, which ValidateAsync maps to
    /// PossiblyVirtual.
    /// </summary>
    private string GetHypervisorName()
    {
        try
        {
            using var mos = new ManagementObjectSearcher(
                "SELECT * FROM Win32_ComputerSystem");
            foreach (ManagementObject obj in mos.Get())
            {
                string model = obj["Model"]?.ToString() ?? "";
                string mfr   = obj["Manufacturer"]?.ToString() ?? "";
                if (model.Contains("Virtual", StringComparison.OrdinalIgnoreCase) ||
                    mfr.Contains("Microsoft", StringComparison.OrdinalIgnoreCase))
                    return "Microsoft";
                if (model.Contains("VMware", StringComparison.OrdinalIgnoreCase))
                    return "VMware";
                if (model.Contains("VirtualBox", StringComparison.OrdinalIgnoreCase))
                    return "VirtualBox";
            }
        }
        catch { }
        return "";
    }

    /// <summary>
    /// Compares the CPUID brand with the WMI name. The item starts as Critical and is lowered to
    /// Info or Notice when the names agree or cannot be compared.
    /// </summary>
    private ValidationItem CheckBrandString(CpuRawData raw, string wmiName)
    {
        var item = new ValidationItem
        {
            Category = "CPU名称",
            Title = "CPU 名称の照合",
            RawValue = raw.BrandString,
            ExpectedValue = wmiName,
            Severity = "Critical"
        };

        // When CPUID gave no brand, the result is only a Notice and wmiName is shown as is, even
        // if it too is empty.
        if (string.IsNullOrEmpty(raw.BrandString))
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description = $"CPUの内部名称を直接読み取ることができませんでした。\nWindows の表示では「{wmiName}」となっています。\n\n推定情報：これはCPU自体の問題ではなく、一部の環境でCPUIDから\n名称を取得できない場合に表示されます。";
            return item;
        }

        // Upper-cases both names and collapses double spaces in one pass; a run of three spaces
        // still becomes two, so such names match only through their model keys.
        var rawNorm = raw.BrandString.Replace("  ", " ").Trim().ToUpperInvariant();
        var wmiNorm = wmiName.Replace("  ", " ").Trim().ToUpperInvariant();

        // Keys are the first model-number token of each name. Example: both "AMD RYZEN 7 7840HS
        // ..." strings yield "7840HS", so the item passes even when the suffixes after the model
        // differ.
        var rawKey = ExtractCpuKey(rawNorm);
        var wmiKey = ExtractCpuKey(wmiNorm);

        // An exact match of the normalised names also passes when no key could be extracted.
        if ((!string.IsNullOrEmpty(rawKey) && rawKey == wmiKey) || rawNorm == wmiNorm)
        {
            item.Status = ValidationStatus.Ok;
            item.Severity = "Info";
            item.Description = $"CPUの内部データを直接読み取ったところ、\n「{raw.BrandString}」という名称が記録されており、\nWindows の表示と一致しています。";

            // A name match is still escalated to Warning/Critical when CpuExpectations finds that
            // the brand does not fit the CPUID vendor.
            if (!CpuExpectations.IsBrandVendorConsistent(raw.VendorString, raw.BrandString))
            {
                item.Status = ValidationStatus.Warning;
                item.Severity = "Critical";
                item.Description =
                    "CPUの内部名称とメーカー情報の照合結果が一致しません。\n\n" +
                    $"  内部名称：「{raw.BrandString}」\n" +
                    $"  メーカー（CPUID）：{raw.VendorString}\n\n" +
                    "※参考情報です。表記の省略や取得環境の違いで差が出ることがあります。";
            }
        }
        else if (!string.IsNullOrEmpty(rawKey) && !string.IsNullOrEmpty(wmiKey))
        {
            // A mismatch counts as Critical only when both names produced a key; two model numbers
            // that differ point to a real naming conflict.
            item.Status = ValidationStatus.Warning;
            item.Severity = "Critical";
            item.Description =
                $"Windows の表示では「{wmiName}」となっていますが、\n" +
                $"CPU の内部データを直接読み取ると「{raw.BrandString}」と記録されています。\n\n" +
                "照合結果が一致していません。\n" +
                "※参考情報です。表記の省略や取得環境の違いで差が出ることがあります。";
        }
        else
        {
            // Reached when one key is empty and the full names differ, for example when no WMI
            // name was available, so the wmiKey is empty.
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description =
                $"CPUの内部名称：「{raw.BrandString}」\n" +
                $"Windowsの表示：「{wmiName}」\n\n" +
                "推定情報：完全一致ではありませんが、省略表記の違いである可能性が高く、\n型番の主要部分は一致していると考えられます。念のためご確認ください。";
        }

        return item;
    }

    /// <summary>
    /// Searches the brand string for generic placeholder names and sample markers. Any hit gives a
    /// Notice and never anything stronger; no brand gives Info.
    /// </summary>
    private ValidationItem CheckEngineeringSample(CpuRawData raw)
    {
        var item = new ValidationItem
        {
            Category = "CPU名称",
            Title = "量産前チップ（ES/QS）特有の表記の確認",
            Severity = "Notice"
        };

        if (string.IsNullOrEmpty(raw.BrandString))
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.RawValue = "取得できませんでした";
            item.Description = "CPUの内部名称を読み取れなかったため、この確認をスキップしました。";
            return item;
        }

        var brand = raw.BrandString;
        var upper = brand.ToUpperInvariant();
        item.RawValue = brand;

        // Intel ES判定: 汎用表記的な書き方（末尾に '0000' がある場合も含む）
        bool intelGenericBrand = Regex.IsMatch(upper,
            @"GENUINE\s+INTEL\(R\)\s+CPU(\s+0000)?\s*@");

        // Each pattern runs on the upper-cased brand. The " ES " and " QS " tests need a space on
        // both sides, so a brand ending in "ES" does not count.
        bool amdGenericBrand = Regex.IsMatch(upper,
            @"AUTHENTIC\s+AMD.*\s+CPU(\s+0000)?\s*@") ||
            upper.Contains("AMD ENG SAMPLE") ||
            upper.Contains("AMD ENGINEERING SAMPLE") ||
            upper.Contains("AMD QUALIFICATION SAMPLE") ||
            upper.Contains("AMD CUSTOM APU") ||
            upper.Contains("UNKNOWN PROCESSOR");

        bool knownEsQsPattern =
            upper.Contains("ENGINEERING SAMPLE") ||
            upper.Contains("QUALIFICATION SAMPLE") ||
            upper.Contains(" ENG SAMPLE") ||
            upper.Contains(" ES ") ||
            upper.Contains(" QS ");

        // Any one of the three pattern groups is enough; the vendor string is not consulted, so an
        // AMD-style marker in an Intel brand still triggers.
        if (intelGenericBrand || amdGenericBrand || knownEsQsPattern)
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description =
                "CPUの内部名称が、量産前サンプル（ES/QS）に見られる汎用表記になっています。\n\n" +
                $"  読み取った内部名称：「{brand}」\n\n" +
                "※参考情報です。環境やチップの段階によってこの表記になることがあります。\n" +
                "表示内容のみを根拠に交渉や問い合わせを行わないでください。";
        }
        else
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description =
                "CPUの内部名称に、量産前サンプル特有の汎用的な表記は見つかりませんでした。\n\n" +
                "※ Intel／AMD ともに、既知の ES/QS パターン（Engineering Sample 等）を確認しています。";
        }

        return item;
    }

    /// <summary>
    /// Reports the CPUID vendor directly: Ok for Intel or AMD, Notice when it is empty, and Warning
    /// for any other string.
    /// </summary>
    private ValidationItem CheckVendor(CpuRawData raw)
    {
        var item = new ValidationItem
        {
            Category = "CPU名称",
            Title = "CPUメーカーの確認",
            RawValue = raw.VendorString,
            Severity = "Info"
        };

        switch (raw.VendorString)
        {
            case "GenuineIntel":
                item.Status = ValidationStatus.Ok;
                item.Description = "このCPUは Intel 製です。内部データから直接確認できました。";
                break;
            case "AuthenticAMD":
                item.Status = ValidationStatus.Ok;
                item.Description = "このCPUは AMD 製です。内部データから直接確認できました。";
                break;
            // An empty vendor means CPUID was not read, for example without X86Base support, and
            // is treated as a read failure, not as a mismatch.
            case "":
                item.Status = ValidationStatus.Notice;
                item.Severity = "Notice";
                item.Description = "CPUメーカーを内部データから読み取れませんでした。\n\n推定情報：これはCPU自体の問題ではなく、単に内部データを\n取得できなかったことを示しています。";
                break;
            default:
                item.Status = ValidationStatus.Warning;
                item.Severity = "Warning";
                item.Description =
                    $"CPUメーカーを内部データから読み取ると「{raw.VendorString}」でした。\n" +
                    "通常 Intel（GenuineIntel）または AMD（AuthenticAMD）が表示されます。\n" +
                    "仮想環境上で動作している場合、このような表示になることがあります。";
                break;
        }

        return item;
    }

    /// <summary>
    /// Always shows family, model and stepping. A database hit raises the item to Ok and appends
    /// the entry name; a vendor/family conflict then overrides either result with Warning/Critical.
    /// </summary>
    private ValidationItem CheckFamilyModel(CpuRawData raw)
    {
        string value = $"Family {raw.Family} / Model {raw.Model} / Stepping {raw.Stepping}";
        var item = new ValidationItem
        {
            Category = "CPU内部番号",
            Title = "CPU 内部番号（Family / Model）",
            RawValue = value,
            Status = ValidationStatus.Info,
            Severity = "Info",
            Description =
                "CPUには型番の他に、内部で使われる番号が記録されています。\n" +
                "この番号は通常書き換えができないため、CPU世代の照合に使用します（仮想化環境では値が変更される場合があります）。\n\n" +
                $"読み取り値：{value}\n" +
                $"ベンダー：{raw.VendorString}"
        };

        // LookupDb needs both family and model inside an entry's range; a miss leaves the item at
        // Info with no comparison.
        var db = LookupDb(raw);
        if (db is not null)
        {
            item.Description += $"\n照合結果：{db.name}";
            item.Status = ValidationStatus.Ok;
        }

        // This check runs even without a database entry, because it depends only on
        // CpuExpectations and the raw vendor and family.
        if (!CpuExpectations.IsVendorFamilyConsistent(raw.VendorString, raw.Family))
        {
            item.Status = ValidationStatus.Warning;
            item.Severity = "Critical";
            item.Description +=
                "\n\nメーカー情報と内部番号（Family）の照合結果が通常と異なります。\n" +
                $"  ベンダー：{raw.VendorString}\n" +
                $"  Family：{raw.Family}\n\n" +
                "※参考情報です。仮想化環境や未登録の型番では差が出ることがあります。";
        }

        return item;
    }

    /// <summary>
    /// Totals the per-core L1 and L2 caches over trustedCores and shows L3 once as shared. It flags
    /// Warning/Critical only when an expected cache size from CpuExpectations differs from a value
    /// that was read.
    /// </summary>
    private ValidationItem CheckCache(CpuRawData raw, int trustedCores)
    {
        var item = new ValidationItem
        {
            Category = "CPU性能データ",
            Title = "キャッシュ容量の確認",
            Severity = "Info"
        };

        // Guards the multiplication against zero or negative cores; ValidateAsync already passes
        // at least 1.
        int cores = Math.Max(1, trustedCores);

        var sb = new StringBuilder();
        if (raw.L1DataCacheKB > 0)
        {
            // Example: 48 KB L1D with 8 cores shows 384 KB in total.
            int totalL1d = raw.L1DataCacheKB * cores;
            sb.AppendLine($"  L1 データキャッシュ：{totalL1d} KB（全コア合計／1コアあたり {raw.L1DataCacheKB} KB ×{cores}）");
        }

        if (raw.L1InstCacheKB > 0)
        {
            int totalL1i = raw.L1InstCacheKB * cores;
            sb.AppendLine($"  L1 命令キャッシュ：{totalL1i} KB（全コア合計／1コアあたり {raw.L1InstCacheKB} KB ×{cores}）");
        }

        if (raw.L2CacheKB > 0)
        {
            int totalL2 = raw.L2CacheKB * cores;
            // Example: 1280 KB L2 × 8 = 10240 KB, shown as 10.0 MB.
            sb.AppendLine($"  L2 キャッシュ：{totalL2 / 1024.0:F1} MB（全コア合計／1コアあたり {raw.L2CacheKB} KB ×{cores}）");
        }

        if (raw.L3CacheKB > 0)
        {
            sb.AppendLine($"  L3 キャッシュ：{raw.L3CacheKB / 1024.0:F1} MB（CPU全体で共有）");
        }

        string cacheText = sb.ToString().TrimEnd();
        item.RawValue = cacheText;

        string coreNote = "";
        // The note appears whenever the CPUID core count differs from the adopted count, for
        // example CPUID 16 against 8 adopted.
        if (raw.PhysicalCores > 0 && raw.PhysicalCores != cores)
        {
            coreNote =
                $"\n\n※ CPUIDのトポロジー解析では{raw.PhysicalCores}という値が得られましたが、\n　 物理コア数として採用できる値ではないと判断し、\n　 Windowsの管理情報に基づく{cores}コアを採用して上記の計算を行っています。";
        }

        // When both L2 and L3 are zero, the item returns a Notice before any database comparison;
        // an L1-only reading also ends here.
        if (raw.L3CacheKB == 0 && raw.L2CacheKB == 0)
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description = "キャッシュ容量を読み取れませんでした。\nこのCPUアーキテクチャでは取得できない場合があります。\n\n推定情報：これはCPU自体の問題ではなく、単に内部データを\n取得できなかったことを示しています。";
            return item;
        }

        var db = LookupDb(raw);
        // The expectation can come from a database entry or from vendor defaults; only fields
        // above zero on both sides are compared, so a missing expectation never causes a mismatch.
        var spec = CpuExpectations.Resolve(db, raw.VendorString);

        var mismatches = new List<string>();
        // Each mismatch is listed separately, so two wrong sizes give two bullet lines in one
        // Warning/Critical item.
        if (spec?.HasCacheSpec == true)
        {
            if (spec.Value.L1DataKB > 0 && raw.L1DataCacheKB > 0 &&
                raw.L1DataCacheKB != spec.Value.L1DataKB)
                mismatches.Add($"L1データ（読取 {raw.L1DataCacheKB} KB / 期待 {spec.Value.L1DataKB} KB・1コアあたり）");

            if (spec.Value.L1InstKB > 0 && raw.L1InstCacheKB > 0 &&
                raw.L1InstCacheKB != spec.Value.L1InstKB)
                mismatches.Add($"L1命令（読取 {raw.L1InstCacheKB} KB / 期待 {spec.Value.L1InstKB} KB・1コアあたり）");

            if (spec.Value.L2KB > 0 && raw.L2CacheKB > 0 &&
                raw.L2CacheKB != spec.Value.L2KB)
                mismatches.Add($"L2（読取 {raw.L2CacheKB} KB / 期待 {spec.Value.L2KB} KB・1コアあたり）");

            if (spec.Value.L3KB > 0 && raw.L3CacheKB > 0 &&
                raw.L3CacheKB != spec.Value.L3KB)
                mismatches.Add($"L3（読取 {raw.L3CacheKB / 1024.0:F1} MB / 期待 {spec.Value.L3KB / 1024.0:F1} MB・共有）");
        }

        // A single mismatch is enough to make the whole item Warning/Critical.
        if (mismatches.Count > 0)
        {
            item.Status = ValidationStatus.Warning;
            item.Severity = "Critical";
            item.ExpectedValue = db is not null ? $"期待値（{db.name}）と照合" : "期待値との照合";
            item.Description =
                "CPUの内部番号から期待されるキャッシュ容量と、読み取った値が一致しません。\n\n" +
                string.Join("\n", mismatches.Select(m => $"  ・{m}")) +
                $"\n\n{cacheText}\n\n" +
                "キャッシュ容量の照合結果が期待値と一致しません。\n" +
                "※参考情報です。仮想化環境やDB未登録型番では差が出ることがあります。" +
                coreNote;
        }
        else
        {
            // Ok needs an actual cache specification; without one, matching reads stay at Info.
            item.Status = (spec?.HasCacheSpec == true) ? ValidationStatus.Ok : ValidationStatus.Info;
            item.Description =
                "CPUの内部に持っている高速なメモリ（キャッシュ）の容量です。\n" +
                "型番ごとに固定値で、通常は書き換えができません（仮想化環境では値が変更される場合があります）。\n" +
                "L1・L2はコアごとに専用、L3は全コアで共有という構造のため、\n" +
                "L1・L2は「全コア合計」に換算して表示しています。\n\n" +
                cacheText +
                ((spec?.HasCacheSpec == true && db is not null)
                    ? $"\n\n内部番号（{db.name}）から期待されるキャッシュ容量と整合しています。"
                    : "") +
                $"\n\n照合結果にずれがある場合も、環境要因で差が出ることがあります（参考）。" +
                coreNote;
        }

        return item;
    }

    /// <summary>
    /// AMD Zen 等で PhysicalCores が論理プロセッサ数や SMT 倍率を含む場合に
    /// 物理コア数を推定する（WMI から採用できない場合のフォールバック）
    /// </summary>
    private static int TryInferAmdPhysicalCores(CpuRawData raw)
    {
        // Returns 0, meaning "no answer", for non-AMD CPUs and whenever the CPUID physical count
        // is zero or less.
        if (raw.VendorString != "AuthenticAMD") return 0;

        int cpuidPhysical = raw.PhysicalCores;
        int logical = raw.LogicalCores;

        // A threads-per-core value outside 1 to 8 is ignored, so only the later rules apply.
        int threadsPerCore = IsPlausibleAmdThreadsPerCore(raw.AmdThreadsPerCore)
            ? raw.AmdThreadsPerCore
            : 0;
        // Accepts CPUID cores when cores × threads equals the logical count. Example: 8 × 2 = 16
        // with 16 logical returns 8.
        if (cpuidPhysical > 0 && threadsPerCore > 0)
        {
            int fromSplit = cpuidPhysical * threadsPerCore;
            if (fromSplit == logical) return cpuidPhysical;
        }

        // When CPUID reported logical processors as cores, it divides them back: 16 = 16 with 2
        // threads per core gives 8. A remainder blocks this rule.
        if (cpuidPhysical == logical && threadsPerCore >= 2 && logical % threadsPerCore == 0)
        {
            int inferred = logical / threadsPerCore;
            if (inferred > 0) return inferred;
        }

        // Otherwise the CPUID count is returned unchanged.
        if (cpuidPhysical <= 0) return 0;

        return cpuidPhysical;
    }

    /// <summary>
    /// Used both here and in CheckCoreCount to decide whether the Fn8000_0008 thread count is shown
    /// or used at all.
    /// </summary>
    private static bool IsPlausibleAmdThreadsPerCore(int threadsPerCore) =>
        threadsPerCore >= 1 && threadsPerCore <= 8;

    /// <summary>
    /// Reports AVX2 and AVX-512 support and compares it with the CpuExpectations result; without an
    /// expectation the item stays Info.
    /// </summary>
    private ValidationItem CheckInstructionSets(CpuRawData raw)
    {
        var item = new ValidationItem
        {
            Category = "CPU性能データ",
            Title = "対応命令セットの確認",
            Severity = "Info",
            Status = ValidationStatus.Info
        };

        List<string> supported = new();
        if (raw.HasAvx2) supported.Add("AVX2");
        if (raw.HasAvx512) supported.Add("AVX-512");

        item.RawValue = supported.Count > 0
            ? string.Join(" / ", supported)
            : "AVX2 非対応（または取得不可）";

        var sb = new StringBuilder();
        sb.AppendLine("このCPUが対応している命令セットを確認しました。");
        sb.AppendLine("命令セットは型番ごとに固定で、通常は書き換えができません（仮想化環境では値が変更される場合があります）。");
        sb.AppendLine();
        sb.AppendLine($"AVX2：{(raw.HasAvx2 ? "対応" : "非対応")}");
        sb.AppendLine($"AVX-512：{(raw.HasAvx512 ? "対応" : "非対応")}");

        // Uses the same database entry and expectation resolution as CheckCache, so both checks
        // pass or fail on the same entry.
        var db = LookupDb(raw);
        var spec = CpuExpectations.Resolve(db, raw.VendorString);
        if (spec.HasValue)
        {
            bool avx2Mismatch = raw.HasAvx2 != spec.Value.ExpectAvx2;
            bool avx512Mismatch = raw.HasAvx512 != spec.Value.ExpectAvx512;
            // The AMD mobile exemption applies only when AVX-512 alone disagrees; if AVX2 also
            // disagrees, both flags are reported.
            bool ignoreAmdMobileAvx512 =
                avx512Mismatch &&
                !avx2Mismatch &&
                IsAmdMobileAvx512CpuIdUnreliable(db, raw.VendorString);

            // Either flag left unexempted makes the item Warning/Critical, and the description is
            // rebuilt to list only the flags that disagree.
            if (avx2Mismatch || (avx512Mismatch && !ignoreAmdMobileAvx512))
            {
                item.Status = ValidationStatus.Warning;
                item.Severity = "Critical";
                item.ExpectedValue = db is not null ? $"期待値（{db.name}）" : "期待値";

                sb.Clear();
                sb.AppendLine("CPUの内部番号から期待される命令セットと、読み取った値が一致しません。");
                sb.AppendLine();
                if (avx2Mismatch)
                    sb.AppendLine($"AVX2：読取 {(raw.HasAvx2 ? "対応" : "非対応")} / 期待 {(spec.Value.ExpectAvx2 ? "対応" : "非対応")}");
                if (avx512Mismatch && !ignoreAmdMobileAvx512)
                    sb.AppendLine($"AVX-512：読取 {(raw.HasAvx512 ? "対応" : "非対応")} / 期待 {(spec.Value.ExpectAvx512 ? "対応" : "非対応")}");
                sb.AppendLine();
                sb.Append("命令セットの照合結果が期待値と一致しません。\n※参考情報です。環境やマイクロコードで差が出ることがあります。");
            }
            else
            {
                // The Zen 4 remark is tested before the mobile exemption, so a Zen 4 mobile entry
                // whose CPUID shows AVX-512 gets only the Zen 4 note.
                item.Status = ValidationStatus.Ok;
                sb.AppendLine();
                sb.Append($"内部番号（{db!.name}）から期待される命令セットと整合しています。");
                if (raw.HasAvx512 && db.name.Contains("Zen 4", StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendLine();
                    sb.Append("※ Zen 4世代ではAVX-512対応が公称仕様に含まれる場合があります（参考）。");
                }
                else if (ignoreAmdMobileAvx512)
                {
                    sb.AppendLine();
                    sb.Append("※ AMDモバイルでは取得環境によりCPUID上のAVX-512フラグが参考値になる場合があります。");
                }
            }
        }

        // The low-power example text is added only when there is no expectation at all, so it
        // never mixes with a mismatch report.
        if (!raw.HasAvx2 && !spec.HasValue)
        {
            sb.AppendLine();
            sb.AppendLine("AVX2 非対応のCPUには、省電力・組み込み向けの設計が含まれます。");
            sb.Append("（例：Intel Atom / Celeron N / Pentium Silver 系）");
        }

        item.Description = sb.ToString().TrimEnd();
        return item;
    }

    /// <summary>
    /// True only for AMD entries whose database name contains "Mobile" and one of "Zen 3", "Zen 4"
    /// or "Zen 5", compared case-sensitively.
    /// </summary>
    private static bool IsAmdMobileAvx512CpuIdUnreliable(CpuDbEntry? dbEntry, string vendor)
    {
        if (dbEntry is null || vendor != "AuthenticAMD") return false;

        return dbEntry.name.Contains("Mobile", StringComparison.Ordinal) &&
               (dbEntry.name.Contains("Zen 3", StringComparison.Ordinal) ||
                dbEntry.name.Contains("Zen 4", StringComparison.Ordinal) ||
                dbEntry.name.Contains("Zen 5", StringComparison.Ordinal));
    }

    /// <summary>
    /// Turns the HypervisorKind set in ValidateAsync into an item. Only a confirmed virtual machine
    /// gives a Warning; the hypervisor bit alone stays Info.
    /// </summary>
    private ValidationItem CheckHypervisor(CpuRawData raw)
    {
        var item = new ValidationItem
        {
            Category = "動作環境",
            Title = "ハイパーバイザーの検出"
        };

        // The switch has no default branch, so any other enum value leaves Status, Severity and
        // RawValue as the new item set them.
        switch (raw.HypervisorKind)
        {
            case HypervisorType.Physical:
                item.Status = ValidationStatus.Ok;
                item.Severity = "Info";
                item.RawValue = "物理ハードウェア上で動作中";
                item.Description = "このPCは物理的なハードウェア上で直接動作していることが確認できました。\n仮想環境によるCPU情報の書き換えは検出されていません。";
                break;

            case HypervisorType.PossiblyVirtual:
                item.Status = ValidationStatus.Info;
                item.Severity = "Info";
                item.RawValue = "ハイパーバイザーを検出（仮想マシン上での動作は未確定）";
                item.Description =
                    "CPUの内部フラグに「ハイパーバイザーが存在する」というマークが立っています。\n\n" +
                    "推定情報：最近のWindows 11搭載PCの多くは、出荷時点で\n" +
                    "「メモリ整合性（VBS）」というセキュリティ機能が標準で有効になっています。\n" +
                    "今回の検出も、おそらくこの機能が原因である可能性が高く、\n" +
                    "CPUや仮想化環境そのものに問題があるわけではないと考えられます。\n\n" +
                    "このフラグは、ほかにも次のような場合に立つことがあります：\n" +
                    "  ・WSL2（Windows Subsystem for Linux）を使用中\n" +
                    "  ・Hyper-Vの機能が部分的に有効\n\n" +
                    "このフラグはハイパーバイザーの存在のみを示すものであり、\n実際に仮想マシン上で動作しているかどうかは断定できません。";
                break;

            case HypervisorType.VirtualMachine:
                item.Status = ValidationStatus.Warning;
                item.Severity = "Warning";
                item.RawValue = "仮想マシン上で動作中（確定）";
                item.Description =
                    "このPCは仮想マシン（Microsoft Hyper-V）上で動作していることが確認されました。\n\n" +
                    "仮想環境では、CPU情報がホストとは異なる値に\n設定されていることがあります。\n" +
                    "この画面の検証結果は、実際の物理CPUと異なる場合があります。\n\n" +
                    "通常のPCとして購入した場合は、この表示は出ないはずです。";
                break;
        }

        return item;
    }

    /// <summary>
    /// Compares CPUID core counts with WMI. When the topology data is unreliable, WMI values
    /// replace it and the item stays Info; otherwise it compares directly.
    /// </summary>
    private ValidationItem CheckCoreCount(CpuRawData raw, int wmiCores, int wmiLogical)
    {
        var item = new ValidationItem
        {
            Category = "CPU構成",
            Title = "コア数の照合"
        };

        // On Intel, LogicalCores here may already be the leaf 0B value put in by
        // ValidateIntelLeaf0BReliability.
        int physicalToUse = raw.PhysicalCores;
        int logicalToUse = raw.LogicalCores;
        bool usedWmiFallback = false;

        // The WMI fallback needs a WMI core count; without one, the CPUID values are shown even
        // when they are unreliable.
        if (!raw.Leaf0BReliable && wmiCores > 0)
        {
            physicalToUse = wmiCores;
            logicalToUse = wmiLogical;
            usedWmiFallback = true;
        }

        item.RawValue = usedWmiFallback
            ? $"Windowsの管理情報を採用（物理{physicalToUse}コア / 論理{logicalToUse}スレッド）"
            : $"CPUID：物理{physicalToUse}コア / 論理{logicalToUse}スレッド";

        item.ExpectedValue = wmiCores > 0
            ? $"Windows表示：物理{wmiCores}コア / 論理{wmiLogical}スレッド"
            : "（Inspector未連携のため Windows 表示値なし）";

        // With no WMI core count, nothing can be compared, so the result is Info with the CPUID
        // values.
        if (wmiCores == 0)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description = $"CPU内部データから読み取ったコア数：\n  物理コア：{physicalToUse}コア\n  論理スレッド：{logicalToUse}スレッド\n\n（Windows の表示値との照合は Inspector 連携時のみ行われます）";
            return item;
        }

        if (usedWmiFallback)
        {
            // The fallback branch always returns Info, never Warning, and shows the rejected CPUID
            // values with their score for diagnosis.
            string cpuidLabel = raw.VendorString == "AuthenticAMD" ? "CPUIDトポロジースコア" : "Leaf0Bスコア";
            string amdExtra = "";
            if (raw.VendorString == "AuthenticAMD" && IsPlausibleAmdThreadsPerCore(raw.AmdThreadsPerCore))
                amdExtra = $"\n  Fn8000_0008 コアあたりスレッド数：{raw.AmdThreadsPerCore}";

            // Flags the case where the CPUID physical count equals the logical count and WMI
            // logical, and WMI shows 2 threads per core. Example: WMI 8/16 with CPUID physical 16
            // and Leaf0BLogical 16.
            if (raw.PhysicalCores == raw.Leaf0BLogical && wmiCores > 0 &&
                wmiLogical == raw.PhysicalCores && wmiCores * 2 == wmiLogical)
            {
                amdExtra += "\n\n推定情報：CPUIDの物理コア数に論理プロセッサ数相当の値が読み取れた可能性があります。仮想化レイヤーやトポロジー取得方式の影響が考えられます（原因は未確定）。";
            }

            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description =
                "CPUIDのトポロジー解析では、物理コア数として採用できない値が得られたため、\n" +
                "Windowsの管理情報（WMI）の値を採用しました。\n\n" +
                $"  採用値（WMI）：物理{wmiCores}コア / 論理{wmiLogical}スレッド\n" +
                $"  CPUIDトポロジー解析の取得値：物理{raw.PhysicalCores} / 論理{raw.Leaf0BLogical}（{cpuidLabel}：{raw.Leaf0BScore}）{amdExtra}\n\n" +
                "原因は未確定です。CPUIDトポロジーの解析方式、論理プロセッサ数との混同、\nまたは仮想化レイヤーによる情報提示の影響が考えられます。\n\n" +
                "採用した値はCPUの公称仕様と一致しており、CPUの異常ではありません。";
            return item;
        }

        // A zero on the CPUID side counts as agreement, so only a non-zero value that differs from
        // WMI escalates to Warning/Critical.
        bool coreOk = physicalToUse == wmiCores || physicalToUse == 0;
        bool logOk = logicalToUse == wmiLogical || logicalToUse == 0;

        if (coreOk && logOk)
        {
            item.Status = ValidationStatus.Ok;
            item.Severity = "Info";
            item.Description = $"CPUの内部データとWindowsの表示が一致しています。\n\n  物理コア：{wmiCores}コア\n  論理スレッド：{wmiLogical}スレッド";
        }
        else
        {
            item.Status = ValidationStatus.Warning;
            item.Severity = "Critical";
            item.Description =
                $"CPUのコア数の照合結果が一致しません。\n\n" +
                $"  CPU内部データ：物理{physicalToUse}コア / 論理{logicalToUse}スレッド\n" +
                $"  Windowsの表示：物理{wmiCores}コア / 論理{wmiLogical}スレッド\n\n" +
                "コア数はBIOSや仮想化設定で制限・報告が変わることがあります。\n※参考情報です。表示のみを根拠に交渉や問い合わせを行わないでください。";
        }

        return item;
    }

    /// <summary>
    /// Compares the GPU generation expected for this CPU's database entry with generations found
    /// three ways: the PCI device ID table, the Intel model table and keywords in the adapter name.
    /// </summary>
    private ValidationItem CheckIGpuArch(CpuRawData raw, GpuWmiInfo gpuInfo)
    {
        // The label adds the PCI vendor:device pair when IDs were parsed, so users see which
        // adapter was compared.
        string rawIGpu = gpuInfo.Name;
        string wmiIGpuLabel = rawIGpu;
        if (gpuInfo.HasPciId)
            wmiIGpuLabel += $" [PCI {gpuInfo.PciIdLabel}]";

        var item = new ValidationItem
        {
            Category = "グラフィックス整合性",
            Title = "グラフィックス世代の照合",
            RawValue = wmiIGpuLabel,
            Severity = "Critical"
        };

        var db = LookupDb(raw);

        // An empty GPU name returns Info before the database lookup is used.
        if (string.IsNullOrEmpty(rawIGpu))
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description = "グラフィックス情報を取得できませんでした。\n外部GPUのみ搭載のPCでは取得できない場合があります。";
            return item;
        }

        // Without a database entry there is no expected generation, so the item ends at Info.
        if (db is null)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description = $"搭載グラフィックス：{wmiIGpuLabel}\n\nこのCPUの内部番号に対応するデータが照合テーブルに見つかりませんでした。\n照合をスキップします。";
            return item;
        }

        string expectedArch = db.igpuArch;
        item.ExpectedValue = $"期待アーキテクチャ：{expectedArch}（{db.name}）";

        string archFromDeviceId = DetectGpuArchFromDeviceId(gpuInfo.VendorId, gpuInfo.DeviceId);
        // Depends only on CPUID family and model, not on the adapter, so for a listed Intel model
        // it can pass even when WMI picked a discrete card.
        string archFromCpu = InferIGpuArchFromCpu(raw);
        string detectedArch = DetectGpuArch(NormalizeGpuName(rawIGpu));

        // Each source counts only when it yielded a value and IsArchCompatible accepts it against
        // the database's igpuArch text.
        bool idMatch = !string.IsNullOrEmpty(archFromDeviceId) && IsArchCompatible(expectedArch, archFromDeviceId);
        bool cpuMatch = !string.IsNullOrEmpty(archFromCpu) && IsArchCompatible(expectedArch, archFromCpu);
        bool nameMatch = !string.IsNullOrEmpty(detectedArch) && IsArchCompatible(expectedArch, detectedArch);

        // Any one agreeing source is enough for Ok; the message names the device ID first, then
        // the name, and falls back to the CPU model.
        if (idMatch || cpuMatch || nameMatch)
        {
            string matchDesc = idMatch
                ? $"PCI Device ID（{gpuInfo.PciIdLabel}）からグラフィックス世代を特定しました。"
                : nameMatch
                    ? "グラフィックス名称から世代を特定しました。"
                    : "CPU内部番号から期待されるグラフィックス世代と整合しています。";

            item.Status = ValidationStatus.Ok;
            item.Severity = "Info";
            item.Description =
                $"搭載グラフィックス：{wmiIGpuLabel}\n" +
                $"このCPU世代（{db.name}）に期待されるグラフィックス世代：{expectedArch}\n\n" +
                matchDesc +
                "\nグラフィックス世代とCPU内部番号が整合しています。";
        }
        else if (string.IsNullOrEmpty(archFromDeviceId) && string.IsNullOrEmpty(detectedArch) && string.IsNullOrEmpty(archFromCpu))
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description =
                $"搭載グラフィックス：{wmiIGpuLabel}\n" +
                $"期待アーキテクチャ：{expectedArch}（{db.name}）\n\n" +
                "グラフィックス名称およびPCI Device IDのいずれからもアーキテクチャを特定できませんでした。\n" +
                (gpuInfo.HasPciId ? $"（読み取ったPCI ID：{gpuInfo.PciIdLabel} は照合テーブル未登録）\n" : "") +
                "外部GPUを搭載している場合や、ドライバ未導入の場合に発生します。";
        }
        else
        {
            // For the mismatch text, the guessed generation is taken in a different order: device
            // ID, then CPU model, then name keywords.
            string detectedArchDisplay = !string.IsNullOrEmpty(archFromDeviceId) ? archFromDeviceId
                                        : !string.IsNullOrEmpty(archFromCpu) ? archFromCpu
                                        : detectedArch;
            item.Status = ValidationStatus.Warning;
            item.Severity = "Critical";
            item.Description =
                $"搭載グラフィックス：{wmiIGpuLabel}（{detectedArchDisplay}世代と推定）\n" +
                $"CPU内部番号から期待される世代：{expectedArch}（{db.name}）\n\n" +
                "グラフィックス世代の照合結果が一致しません。\n\n" +
                "※参考情報です。外部GPU・ドライバ未導入・DB未登録などで差が出ることがあります。";
        }

        return item;
    }

    /// <summary>
    /// Compares the fastest PCIe link speed found with the generation in the database entry. A
    /// slower link gives at most a Notice, because the attached device may be the limit.
    /// </summary>
    private ValidationItem CheckPcieGen(CpuRawData raw)
    {
        var item = new ValidationItem
        {
            Category = "バス世代整合性",
            Title = "PCIe 世代の確認"
        };

        var db = LookupDb(raw);

        // Any exception from PcieInspector becomes an empty list, which takes the same Info path
        // as finding no endpoints.
        List<PcieInspector.PcieEndpoint> endpoints;
        try
        {
            endpoints = PcieInspector.GetPcieEndpoints();
        }
        catch
        {
            endpoints = new List<PcieInspector.PcieEndpoint>();
        }

        if (endpoints.Count == 0)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.RawValue = "取得できませんでした";
            item.Description =
                "実際にこのPC上でネゴシエーションされているPCIeのリンク世代を取得できませんでした。\n" +
                "管理者権限で実行すると取得できる場合があります。" +
                (db is not null ? $"\n\n（このCPUの内部番号から期待される PCIe 世代：Gen {db.pcieGen}　{db.name}）" : "");
            return item;
        }

        // Sorted by the link speed now in use, so "best" is the fastest active link, and the
        // details list only the first five links.
        var sorted = endpoints
            .OrderByDescending(e => e.CurrentLinkSpeed)
            .ToList();
        var best = sorted.First();

        var detailLines = new StringBuilder();
        foreach (var ep in sorted.Take(5))
        {
            detailLines.AppendLine($"  ・{ep.Name}：Gen{ep.CurrentLinkSpeed}（x{ep.CurrentLinkWidth}） / 対応上限：Gen{ep.MaxLinkSpeed}（x{ep.MaxLinkWidth}）");
        }

        item.RawValue = $"実際に検出された最高世代：Gen {best.CurrentLinkSpeed}";

        if (db is null)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description =
                "このCPUの照合データが見つからないため、期待値との比較は行いません。\n\n" +
                "実際に検出されたPCIeリンク：\n" +
                detailLines.ToString().TrimEnd();
            return item;
        }

        item.ExpectedValue = $"期待 PCIe 世代：Gen {db.pcieGen}（{db.name}）";

        // Ok needs only one link at or above the expected generation; the other links do not lower
        // the result.
        if (best.CurrentLinkSpeed >= db.pcieGen)
        {
            item.Status = ValidationStatus.Ok;
            item.Severity = "Info";
            item.Description =
                "実際にこのPC上で動作しているPCIeのリンク世代を確認したところ、\n" +
                "このCPU世代に期待される世代と整合していました。\n\n" +
                $"このCPU世代（{db.name}）に期待される世代：Gen {db.pcieGen}\n\n" +
                "実際に検出されたPCIeリンク：\n" +
                detailLines.ToString().TrimEnd();
        }
        else
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            // A best link already at its own maximum points to the device; otherwise the message
            // lists board, BIOS and slot limits as likely causes.
            string reason = best.CurrentLinkSpeed == best.MaxLinkSpeed
                ? $"推定情報：検出された機器（{best.Name}）は、対応上限自体がGen{best.MaxLinkSpeed}です。\nつまりこの機器は今、自分が出せる最高速度で動作しており、\nマザーボードやCPU側に制限されているわけではありません。\nCPU世代から期待される速度より低いのは、この機器自体の仕様によるもので、\nCPUや本体に問題があるわけではないと考えられます。"
                : "推定情報：以下が原因の可能性があり、CPU照合の参考としてご確認ください：\n  ・接続されている機器（SSD/拡張カード等）自体がそのCPU世代より低い規格である\n  ・マザーボードやBIOSの設定によって世代が制限されている\n  ・配線・スロットの仕様上の制限";
            item.Description =
                "実際にこのPC上で動作しているPCIeのリンク世代が、\n" +
                "このCPU世代から期待される世代より低い結果でした。\n\n" +
                $"このCPU世代（{db.name}）に期待される世代：Gen {db.pcieGen}\n" +
                $"実際に検出された最高世代：Gen {best.CurrentLinkSpeed}\n\n" +
                "実際に検出されたPCIeリンク：\n" +
                detailLines.ToString().TrimEnd() +
                $"\n\n{reason}\n\n「このマシンで実際に使える速度」の参考情報としてご確認ください。";
        }

        return item;
    }

    /// <summary>
    /// Loads every logical processor for about four seconds while sampling two Windows performance
    /// counters. It keeps the peak of each and adds one clock item to the result.
    /// </summary>
    private void RunActualClockCheck(CpuValidationResult result, uint wmiClockMHz)
    {
        var raw = result.RawData;
        bool usedFrequencyCounter = false;
        bool usedPerfCounter = false;
        double maxRawClock = 0;
        double maxPerf = 0;

        // Each counter is created on its own; a missing one is simply skipped, and the item is
        // Info only when both are missing.
        PerformanceCounter? clockCounter = null;
        PerformanceCounter? perfCounter = null;
        try
        {
            clockCounter = new PerformanceCounter(
                "Processor Information", "Processor Frequency", "_Total");
            usedFrequencyCounter = true;
        }
        catch
        {
        }

        try
        {
            perfCounter = new PerformanceCounter(
                "Processor Information", "% Processor Performance", "_Total");
            usedPerfCounter = true;
        }
        catch
        {
        }

        var item = new ValidationItem
        {
            Category = "CPU性能データ",
            Title = "推定動作クロックの確認"
        };

        // Marks the clock counters unavailable and returns before any load is started.
        if (!usedFrequencyCounter && !usedPerfCounter)
        {
            raw.ClockCounterAvailable = false;
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.RawValue = "取得できませんでした";
            item.Description =
                "この Windows 環境では、CPU の実際の動作クロックを取得する機能\n" +
                "（パフォーマンスカウンタ：Processor Information）が利用できませんでした。\n" +
                "管理者権限で実行すると取得できる場合があります。";
            result.Items.Add(item);
            return;
        }

        // 短い初回サンプル取得（念のため）
        try { clockCounter?.NextValue(); } catch { }
        // A PerformanceCounter rate value needs an earlier sample, so these first reads make the
        // later samples valid.
        try { perfCounter?.NextValue(); } catch { }
        // The pause lets the priming samples settle before the load tasks are started.
        Thread.Sleep(300);

        using var cts = new CancellationTokenSource();
        // One load task per logical processor, so the counters see all cores busy and boost clocks
        // can appear.
        int threadCount = Math.Max(1, Environment.ProcessorCount);

        var tasks = new Task[threadCount];
        for (int i = 0; i < threadCount; i++)
        {
            // Each task repeats a 200000-step integer multiply-add in batches until the shared
            // token is cancelled; cancellation is seen only between batches.
            tasks[i] = Task.Run(() =>
            {
                unchecked
                {
                    long accumulator = 1;
                    while (!cts.IsCancellationRequested)
                    {
                        for (long j = 0; j < 200000; j++)
                        {
                            accumulator = accumulator * 6364136223846793005L + 1442695040888963407L;
                        }
                        // The accumulator is read after each batch, which gives the computed value
                        // an observable use.
                        if (accumulator == 0) break;
                    }
                }
            });
        }

        // Samples the counters about every 150 ms for 4000 ms and keeps only the maximum of each,
        // so brief peaks count, not averages.
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < 4000)
        {
            try
            {
                if (clockCounter != null)
                {
                    double v = clockCounter.NextValue();
                    if (v > maxRawClock) maxRawClock = v;
                }
            }
            catch
            {
            }

            try
            {
                if (perfCounter != null)
                {
                    double p = perfCounter.NextValue();
                    if (p > maxPerf) maxPerf = p;
                }
            }
            catch
            {
            }

            Thread.Sleep(150);
        }

        // Stops the load. The wait is capped at 800 ms, and any tasks still running by then finish
        // their current batch on their own.
        cts.Cancel();
        try { Task.WaitAll(tasks, 800); } catch { }

        clockCounter?.Dispose();
        perfCounter?.Dispose();

        // Set to true once a counter existed, even if both peaks stayed at zero.
        raw.ClockCounterAvailable = true;
        raw.MeasuredPerformancePercent = maxPerf;

        bool validFrequency = usedFrequencyCounter && maxRawClock > 0;
        bool validPerf = usedPerfCounter && maxPerf > 0;

        // Prefers the performance percentage times the WMI base clock: 175% of 2400 MHz gives 4200
        // MHz. The raw frequency counter is used only when that product is not available.
        double? estimatedClock = null;
        if (validPerf && wmiClockMHz > 0)
        {
            estimatedClock = wmiClockMHz * maxPerf / 100.0;
        }
        else if (validFrequency)
        {
            estimatedClock = maxRawClock;
        }

        raw.MeasuredClockMHz = estimatedClock ?? 0;

        var sb = new StringBuilder();
        string clockText = estimatedClock.HasValue ? $"{estimatedClock.Value:F0} MHz" : "取得不可";
        string pctText = validPerf ? $"{maxPerf:F0}%" : "取得不可";
        string rawText = validFrequency ? $"{maxRawClock:F0} MHz" : "取得不可";

        // Flags a raw frequency within 5% of the base clock while the percentage is more than 15
        // points from 100. Example: 2395 against 2400 at 175% shows the counter looks fixed.
        bool discrepancy = validFrequency && validPerf && wmiClockMHz > 0 &&
            Math.Abs(maxPerf - 100.0) > 15.0 &&
            Math.Abs(maxRawClock - wmiClockMHz) < wmiClockMHz * 0.05;

        string discrepancyNote = discrepancy
            ? $"\n\n※ 参考：Processor Frequencyカウンタの生値は{rawText}でしたが、\n　 基準クロック比（{pctText}）と整合していません。\n　 このカウンタはプラットフォームによっては実際の変動を反映せず、\n　 固定値を返す場合があるため、推定動作クロックの算出には使用していません。"
            : "";

        // RawValue always contains the "基準クロック比" label, which BuildSummary searches for to decide
        // whether reference info is shown.
        item.RawValue = $"推定動作クロック（負荷時）：{clockText}（基準クロック比 {pctText}）";

        // Without a WMI base clock there is no ratio, so the item is Info, even when a raw
        // frequency was measured.
        if (wmiClockMHz == 0)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.ExpectedValue = "（Inspector未連携のため Windows 表示クロックなし）";
            item.Description =
                "負荷をかけた状態でのCPUの実際の動作クロックを測定しました。\n\n" +
                $"  推定動作クロック：{clockText}\n" +
                $"  基準クロックに対する比率：{pctText}\n\n" +
                "Windows の表示クロックとの照合は Inspector 連携時のみ行われます。" + discrepancyNote;
            result.Items.Add(item);
            return;
        }

        item.ExpectedValue = $"Windows表示の基準クロック：{wmiClockMHz} MHz";

        if (estimatedClock == null)
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description =
                "CPUの推定動作クロックを測定できませんでした。\n" +
                "このWindows環境ではパフォーマンスカウンタからの値取得に失敗しています。\n\n" +
                "推定情報：これはCPU自体の問題ではなく、一部のWindows環境で\n計測機能が利用できないために発生します。";
            result.Items.Add(item);
            return;
        }

        // The ratio bands are: below 0.5 Warning, below 0.65 Notice, below 1.15 Info, and above
        // that Ok. Example: 4200 / 2400 = 1.75 gives Ok with the boost note.
        double ratio = estimatedClock.Value / wmiClockMHz;
        if (ratio < 0.5)
        {
            item.Status = ValidationStatus.Warning;
            item.Severity = "Warning";
            item.Description =
                $"負荷をかけた状態でも、CPUの動作クロックがWindows表示の基準クロックに比べて\n" +
                $"大幅に低い状態でした。\n\n" +
                $"  推定動作クロック：{clockText}（基準クロック比 {pctText}）\n" +
                $"  Windows表示の基準クロック：{wmiClockMHz} MHz\n\n" +
                "これは以下が原因の可能性があります：\n" +
                "  ・BIOS/ファームウェアによるクロック制限（ダウンクロック）\n" +
                "  ・サーマルスロットリング（冷却不足）\n" +
                "  ・電源設定（省電力モード）\n\n" +
                "CPU型番の照合を直接示すものではありませんが、性能が制限されている可能性があります。\n" +
                "電源プランを「高パフォーマンス」に変更し、再度確認することをお勧めします。" +
                discrepancyNote;
        }
        else if (ratio < 0.65)
        {
            item.Status = ValidationStatus.Notice;
            item.Severity = "Notice";
            item.Description =
                $"負荷をかけた状態でのCPU動作クロックが、Windows表示の基準クロックよりやや低めでした。\n\n" +
                $"  推定動作クロック：{clockText}（基準クロック比 {pctText}）\n" +
                $"  Windows表示の基準クロック：{wmiClockMHz} MHz\n\n" +
                "推定情報：電源設定や熱設計の範囲内での変動である可能性が高く、\n問題ではない場合が多いです。" + discrepancyNote;
        }
        else if (ratio < 1.15)
        {
            item.Status = ValidationStatus.Info;
            item.Severity = "Info";
            item.Description =
                $"負荷をかけた状態でCPU動作クロックを測定しました。\n\n" +
                $"  推定動作クロック：{clockText}（基準クロック比 {pctText}）\n" +
                $"  Windows表示の基準クロック：{wmiClockMHz} MHz\n\n" +
                "推定情報：測定方式・電源設定・熱制御・バッテリー駆動などの影響を受けます。\nこの値だけでは性能異常を判定できません。" + discrepancyNote;
        }
        else
        {
            item.Status = ValidationStatus.Ok;
            item.Severity = "Info";
            string boostInference = "\n\n推定情報：推定動作クロックが基準クロックを大きく上回っているのは、\nCPUの「" + GetBoostFeatureName(raw.VendorString) + "」が有効になった可能性があります。";
            item.Description =
                $"負荷をかけた状態でのCPU動作クロックを測定しました。\n\n" +
                $"  推定動作クロック：{clockText}（基準クロック比 {pctText}）\n" +
                $"  Windows表示の基準クロック：{wmiClockMHz} MHz" + boostInference + discrepancyNote;
        }

        result.Items.Add(item);
    }

    /// <summary>
    /// Picks the boost feature's name for the text from the CPUID vendor; unknown vendors get a
    /// generic term.
    /// </summary>
    private static string GetBoostFeatureName(string vendor) => vendor switch
    {
        "AuthenticAMD" => "ブースト動作（AMD Precision Boost 2）",
        "GenuineIntel" => "ターボブースト",
        _ => "ブースト動作"
    };

    /// <summary>
    /// Measures integer throughput with batches of 100000 multiply-adds, once on one thread and
    /// once across parallel tasks, for two seconds each; the scores are for reference only.
    /// </summary>
    private void RunBench(CpuValidationResult result, int trustedCores)
    {
        long singleCount = 0;
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < 2000)
        {
            unchecked
            {
                long a = 1;
                for (long i = 0; i < 100000; i++)
                    a = a * 6364136223846793005L + 1442695040888963407L;
                singleCount++;
                if (a == 0) break;
            }
        }
        sw.Stop();
        // Each batch is 100000 operations, that is 100 K, so batches × 100 / seconds gives
        // Kops/sec: 300 batches in 2.0 s give 15000.
        result.SingleThreadScore = singleCount * 100.0 / sw.Elapsed.TotalSeconds;

        // The task count follows the adopted physical cores and is capped at the logical processor
        // count only when it exceeds twice that. Example: 64 cores with 16 logical become 16,
        // while 24 with 16 stay 24.
        int taskCount = Math.Max(1, trustedCores);
        int logicalProcessors = Environment.ProcessorCount;
        if (taskCount > logicalProcessors * 2) taskCount = logicalProcessors;

        long mtTotal = 0;
        var tasks = new Task[taskCount];
        sw = Stopwatch.StartNew();
        for (int i = 0; i < taskCount; i++)
        {
            // Each task times its own two seconds, while the outer stopwatch also covers task
            // start-up, so the divisor can be slightly above 2 s.
            tasks[i] = Task.Run(() =>
            {
                long local = 0;
                var inner = Stopwatch.StartNew();
                while (inner.ElapsedMilliseconds < 2000)
                {
                    unchecked
                    {
                        long a = 1;
                        for (long j = 0; j < 100000; j++)
                            a = a * 6364136223846793005L + 1442695040888963407L;
                        local++;
                        if (a == 0) break;
                    }
                }
                // Every task adds its count atomically once at the end, so the shared total needs
                // no lock.
                Interlocked.Add(ref mtTotal, local);
            });
        }
        Task.WaitAll(tasks);
        sw.Stop();
        // Uses the same batch-to-Kops conversion as the single-thread score, summed across all
        // tasks.
        result.MultiThreadScore = mtTotal * 100.0 / sw.Elapsed.TotalSeconds;

        result.BenchDescription =
            $"シングルスレッド性能：{result.SingleThreadScore:F0} Kops/sec\n" +
            $"マルチスレッド性能：{result.MultiThreadScore:F0} Kops/sec（並列度{taskCount}）\n\n" +
            "【測定条件】\n" +
            "  演算内容：64bit整数の線形合同法（LCG）\n" +
            "  演算種別：整数のみ（浮動小数点・SIMDなし）\n" +
            "  ウォームアップ：0秒（なし）\n" +
            "  測定時間：シングル/マルチ各2秒\n" +
            "  測定回数：1回（再測定・平均化なし）\n" +
            "  採用値：1回測定のスループット（Kops/sec）\n" +
            "  マルチスレッド：物理コア数と同数のタスクを起動（コア固定割当なし）\n\n" +
            "※ これは参考値です。環境・温度・電源設定・バックグラウンド負荷によって変動します。\n　 型番の真偽判定には使用していません。";
    }

    /// <summary>
    /// Chooses the overall status and text from the counts in ValidateAsync. Every non-zero case
    /// becomes Notice, so OverallStatus is never Warning or Critical.
    /// </summary>
    private void BuildSummary(CpuValidationResult result)
    {
        int c = result.CriticalCount;
        int w = result.WarningCount;
        int n = result.NoticeCount;

        // With no findings, the result depends on the clock item: an Info clock item whose
        // RawValue has the ratio label turns the summary into Info, and otherwise it is Ok.
        if (c == 0 && w == 0 && n == 0)
        {
            bool hasClockReference = result.Items.Any(i => i.Title == "推定動作クロックの確認" &&
                                                            i.Status == ValidationStatus.Info &&
                                                            i.RawValue.Contains("基準クロック比", StringComparison.Ordinal));
            if (hasClockReference)
            {
                result.OverallStatus = ValidationStatus.Info;
                result.SummaryTitle = "参考情報があります";
                result.SummaryBody = "推定動作クロックなど、参考として記載した測定値があります。\nこの値だけでは性能異常を判定できません。\n\n詳細は下記の検証項目をご確認ください。\n\n※本結果は参考情報です。";
            }
            else
            {
                result.OverallStatus = ValidationStatus.Ok;
                result.SummaryTitle = "照合上、大きなずれは見つかりませんでした";
                result.SummaryBody = "確認した項目では、CPU情報に大きな矛盾は検出されませんでした。\n表示されているCPU型番と、内部データは整合していると考えられます。\n\n※本結果は参考情報です。";
            }
            return;
        }

        // Critical findings take precedence over warnings, and warnings over notices; only the top
        // category is described, with its count.
        if (c > 0)
        {
            result.OverallStatus = ValidationStatus.Notice;
            result.SummaryTitle = c == 1
                ? "参考：照合で確認したい項目があります"
                : $"参考：照合で確認したい項目が {c} 件あります";
            result.SummaryBody =
                "いくつかの項目で、表示情報と内部データの照合結果が一致しませんでした。\n\n" +
                "これは必ずしも問題を意味しません。VBS・電源設定・未登録型番・取得できない情報などで\n差が出ることがあります。\n\n" +
                "詳細は下記の検証項目をご確認ください。\n\n" +
                "※本結果は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。";
        }
        else if (w > 0)
        {
            result.OverallStatus = ValidationStatus.Notice;
            result.SummaryTitle = "参考：一部の情報を取得できませんでした";
            result.SummaryBody =
                "CPU自体に問題があるという意味ではありません。\n\n" +
                $"{w}項目で、情報を完全には取得できませんでした。\n" +
                "詳細は下記の検証項目をご確認ください。\n\n" +
                "管理者権限で再実行すると取得できる場合があります。\n\n" +
                "※本結果は参考情報です。";
        }
        else
        {
            result.OverallStatus = ValidationStatus.Notice;
            result.SummaryTitle = "参考：念のため確認したい項目があります";
            result.SummaryBody =
                "重大な問題を示すものではありません。\n\n" +
                $"{n}項目で、念のため確認を推奨する内容が見つかりました。\n" +
                "詳細は下記の検証項目をご確認ください。\n\n" +
                "多くの場合、CPU自体の問題ではなく追加の対応は不要です。\n\n" +
                "※本結果は参考情報です。";
        }
    }

    // ============================================================
    // ヘルパーメソッド
    // ============================================================

    private void LoadDatabase()
    {
        try
        {
            // The file is looked for next to the application's base directory; a missing file
            // leaves _db as it was and skips all database-based comparisons.
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CpuDatabase.json");
            if (!File.Exists(dbPath)) return;
            string json = File.ReadAllText(dbPath);
            // Property names match case-insensitively; any read or parse error is swallowed, so
            // _db keeps its previous value or null.
            _db = JsonSerializer.Deserialize<CpuDatabase>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch { }
    }

    private CpuDbEntry? LookupDb(CpuRawData raw)
    {
        if (_db is null) return null;
        // Any vendor other than GenuineIntel, including an empty one, is looked up in the AMD
        // list.
        var entries = raw.VendorString == "GenuineIntel" ? _db.intel : _db.amd;
        // The first entry with the same family and the model in its inclusive range wins, so
        // overlapping ranges depend on their order in the JSON.
        return entries.FirstOrDefault(e =>
            e.family == raw.Family &&
            raw.Model >= e.modelMin &&
            raw.Model <= e.modelMax);
    }

    /// <summary>
    /// Returns the first space-separated token of three or more characters that any pattern matches
    /// anywhere, or "" when none does. Callers pass upper-cased text, which is why the patterns use
    /// capital letters.
    /// </summary>
    private string ExtractCpuKey(string name)
    {
        // Intel: i5-13500HX,  Ultra 5 125H 等
        // AMD:   Ryzen 7 7840H, Ryzen 5 3450U 等
        var parts = name.Split(' ');
        foreach (var p in parts)
        {
            // The whole token is returned, not the matched part. Example: "I5-13500HX" matches via
            // "13500H" but is kept whole, so it differs from "I5-13500H".
            if (p.Length >= 3)
            {
                // 4桁以上の型番、またはハイフン含む型番
                if (Regex.IsMatch(p, @"[NI]\d{3,4}") ||
                    Regex.IsMatch(p, @"\d{4,5}[UHG]") ||
                    Regex.IsMatch(p, @"I\d-\w+") ||
                    Regex.IsMatch(p, @"\d{4,5}"))
                    return p;
            }
        }
        return "";
    }

    /// <summary>
    /// CPU内部番号から内蔵GPU世代を推定する（PCI Device ID未登録時のフォールバック）
    /// WMI のグラフィックス名に頼らず、CPUID の Family/Model で判定する
    /// </summary>
    private string InferIGpuArchFromCpu(CpuRawData raw)
    {
        // Only Intel family 6 is mapped; AMD and other families return "", so on them cpuMatch in
        // CheckIGpuArch is always false.
        if (raw.VendorString != "GenuineIntel") return "";
        if (raw.Family != 6) return "";

        // The strings returned are the same short generation tokens that IsArchCompatible searches
        // for, such as "xeGen12" or "hdUhd"; unlisted models return "".
        return raw.Model switch
        {
            55 => "gen7",
            76 or 92 => "hd400",
            42 or 58 => "hd23000",  // Sandy/Ivy Bridge
            60 or 69 => "hd4400",   // Haswell
            61 => "hd5500",   // Broadwell
            78 or 94 or 122 or 142 or 158 or 165 => "hdUhd",   // Skylake / Coffee Lake / Comet Lake 等
            126 or 150 or 156 => "xeGen11", // Ice Lake 等
            140 or 141 or 151 or 154 or 167 or 170 or 175 or 181 or 183 or 185 or 189 or 190 or 198 => "xeGen12", // Tiger Lake 以降
            _ => ""
        };
    }

    /// <summary>
    /// PCI Device ID からアーキテクチャを判定
    /// </summary>
    private string DetectGpuArchFromDeviceId(ushort vendorId, ushort deviceId)
    {
        // A zero ID, or a database without a device-ID table, gives "" and not a lookup.
        if (vendorId == 0 || deviceId == 0 || _db?.igpuDeviceIds is null)
            return "";

        // Keys are four upper-case hex digits each, joined by a colon: vendor 0x1002 with device
        // 0x00AB gives "1002:00AB".
        string key = $"{vendorId:X4}:{deviceId:X4}";
        if (_db.igpuDeviceIds.TryGetValue(key, out string? arch))
            return arch;
        return "";
    }

    /// <summary>
    /// Removes "(TM)" and "(R)" in any case and collapses double spaces once: "Intel(R) UHD
    /// Graphics" becomes "Intel UHD Graphics".
    /// </summary>
    private static string NormalizeGpuName(string gpuName)
    {
        return gpuName.Replace("(TM)", "", StringComparison.OrdinalIgnoreCase)
                      .Replace("(R)", "", StringComparison.OrdinalIgnoreCase)
                      .Replace("  ", " ", StringComparison.Ordinal)
                      .Trim();
    }

    /// <summary>
    /// Returns the first generation key with any keyword found as a case-insensitive substring of
    /// the name, or "" when the database has no keyword table.
    /// </summary>
    private string DetectGpuArch(string gpuName)
    {
        if (_db?.igpuKeywords is null) return "";
        string upper = gpuName.ToUpperInvariant();
        // Keys are tried in enumeration order and the first hit wins, so a broad keyword under an
        // earlier key can shadow a more specific one later.
        foreach (var kv in _db.igpuKeywords)
        {
            foreach (string kw in kv.Value)
            {
                if (upper.Contains(kw.ToUpperInvariant())) return kv.Key;
            }
        }
        return "";
    }

    /// <summary>
    /// Matches descriptive expected text from the database against short detected tokens using
    /// upper-case substring tests. Example: "Iris Xe (Gen12)" contains GEN12 and "xeGen12" contains
    /// XEGEN12, so they match.
    /// </summary>
    private bool IsArchCompatible(string expected, string detected)
    {
        // An empty detected value never matches, which also covers sources that yielded nothing.
        if (string.IsNullOrEmpty(detected)) return false;

        string e = expected.ToUpperInvariant();
        string d = detected.ToUpperInvariant();

        // AMD Vega
        if (e.Contains("VEGA") && d.Contains("VEGA")) return true;
        // AMD RDNA2
        if (e.Contains("RDNA2") && d.Contains("RDNA2")) return true;
        // AMD RDNA3（765M/780M ともに RDNA3 扱い）
        if (e.Contains("RDNA3"))
            if (d.Contains("RDNA3") || d.Contains("RDNA35")) return true;
        // Intel Gen11
        if (e.Contains("GEN11") && d.Contains("XEGEN11")) return true;
        // Intel Iris Xe Gen12
        if (e.Contains("GEN12") && d.Contains("XEGEN12")) return true;
        // Intel Arc Xe HPG → Gen12 種別として扱う
        if (e.Contains("ARC") && d.Contains("XEGEN12")) return true;
        // Intel HD Graphics 500 → HD400 世代 (Apollo Lake)
        if (e.Contains("HD GRAPHICS 500"))
            if (d.Contains("HD400") || d.Contains("HD500")) return true;
        // Intel HD Graphics 400 → HD400 世代
        if (e.Contains("HD GRAPHICS 400") && d.Contains("HD400")) return true;
        // Intel HD Graphics 5500
        if (e.Contains("5500") && d.Contains("HD5500")) return true;
        // Intel HD Graphics 4400
        if (e.Contains("4400") && d.Contains("HD4400")) return true;
        // Intel HD Graphics 2000
        if (e.Contains("2000") && d.Contains("HD23000")) return true;
        // Intel UHD Graphics（Gen11 / Gen12）
        if (e.Contains("UHD GRAPHICS (GEN11)") && d.Contains("XEGEN11")) return true;
        if (e.Contains("UHD GRAPHICS (GEN12)") && d.Contains("XEGEN12")) return true;
        // Intel HD Graphics 520/530 ベースの UHD 6xx
        if (e.Contains("HD/UHD") || e.Contains("UHD GRAPHICS 6"))
            if (d.Contains("HDUHD")) return true;

        return false;
    }

    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    private void Report(string msg) => ProgressChanged?.Invoke(msg);
}
