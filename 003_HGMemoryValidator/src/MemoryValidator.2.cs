/*
 * Validates installed memory on Windows in three stages that share LastTestRun. RunPreDiag reads
 * WMI data on installed capacity and on each memory device. RunPatternTestAsync allocates pinned
 * buffers sized from current free memory, then writes and reads back test patterns across a grid
 * of 1024 cells. BuildSummary merges both results with optional handoff values and a copy-based
 * bandwidth measurement into one summary; it reads LastTestRun, so it belongs after the pattern
 * run. Static helpers reuse the same sizing rules for duration estimates and build the Japanese
 * user-facing texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace HG_Memory_Validator
{
    /// <summary>
    /// Instance state is only LastTestRun and the event subscribers; every sizing, decoding and
    /// text helper is static, so estimates and texts can be produced before any test has run.
    /// </summary>
    public class MemoryValidator
    {
        /// <summary>
        /// Number of result cells each pattern pass covers; band counts are halved until they
        /// divide this, so every region holds an equal whole number of cells.
        /// </summary>
        private const int GRID_CELLS = 1024;
        /// <summary>
        /// 256 MiB kept out of the free physical memory before the test window is sized, both in
        /// QueryAvailableTestBytes and in the actual run.
        /// </summary>
        private const long RESERVE_BYTES = 268435456L;
        /// <summary>
        /// Upper bound for the Wide window only, 96 GiB; Quick and Detail are limited just by the
        /// usable bytes.
        /// </summary>
        private const long WIDE_WINDOW_MAX_BYTES = 103079215104L;
        /// <summary>
        /// Per-cell floor of 4 KiB: AllocateTestRegions makes each region at least this times the
        /// cells it holds, and BuildSummary uses it to estimate tested bytes when no run info
        /// exists.
        /// </summary>
        private const long MIN_CELL_BYTES = 4096L;
        /// <summary>
        /// Cells larger than 1 MiB are written and verified in slices of this size, so the scratch
        /// buffers never need to match the cell size.
        /// </summary>
        private const int PATTERN_CHUNK_BYTES = 1048576;
        /// <summary>
        /// Relative gap between the Windows total and the module-declared total above which
        /// RunPreDiag flags a capacity mismatch; 0.05 means more than 5%.
        /// </summary>
        private const double CAPACITY_TOLERANCE = 0.05;
        private const int QuickPatternCount = 4;
        private const int DetailPatternCount = 5;

        /// <summary>
        /// VirtualLock asks Windows to keep the pinned buffer's pages resident; AllocateTestRegions
        /// only records the result and continues with an unlocked region when it returns false.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "VirtualLock", SetLastError = true)]
        private static extern bool VirtualLock(nint lpAddress, nuint dwSize);

        /// <summary>
        /// Called from TestRegion.Dispose, and only for regions whose VirtualLock call succeeded.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "VirtualUnlock", SetLastError = true)]
        private static extern bool VirtualUnlock(nint lpAddress, nuint dwSize);

        /// <summary>
        /// Called with zero sizes on the current process right before free memory is queried in
        /// GetAvailableTestMemory.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true)]
        private static extern bool SetProcessWorkingSetSize(nint hProcess, nuint dwMinimumWorkingSetSize, nuint dwMaximumWorkingSetSize);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
        private static extern nint GetCurrentProcess();

        /// <summary>
        /// Written by RunPatternTestAsync as soon as sizing is known, including when allocation
        /// fails, and read by BuildSummary; null until the first run and replaced by every later
        /// run.
        /// </summary>
        public MemoryTestRunInfo LastTestRun { get; private set; }

        /// <summary>
        /// Raised from the worker task after every 32 cells, passing the same live list that
        /// RunPatternTestAsync later returns, so handlers see counts that are still changing.
        /// </summary>
        public event Action<List<MemoryCellResult>> CellUpdated;
        /// <summary>
        /// Raised from the background task for allocation, pass and pattern progress and for
        /// failures; handlers that touch UI need to marshal to their own thread.
        /// </summary>
        public event Action<string> StatusChanged;
        /// <summary>
        /// Fraction from 0 to 1 of finished pass-pattern steps; with one pass of four patterns each
        /// step adds 0.25, with Detail's 25 steps each adds 0.04.
        /// </summary>
        public event Action<double> ProgressChanged;

        public MemoryValidator()
        {
        }

        /// <summary>
        /// A handoff counts as linked only when it exists and its MemoryType is neither blank nor
        /// one of the placeholder markers; BuildSummary uses this to decide whether the spec
        /// comparison runs.
        /// </summary>
        public static bool IsValidInspectorHandoff(HGMVHandoff h)
        {
            if (h == null) return false;
            return !IsMissingHandoffValue(h.MemoryType);
        }

        public static string FormatGiB(long bytes)
        {
            // Divides by bytes per GiB and keeps one decimal, so 8589934592 bytes becomes 8.0 GiB.
            return $"{bytes / 1.073741824e+09:F1} GiB";
        }

        public static string BuildInspectorBenchNote(HGMVHandoff h)
        {
            // Empty string when no positive read figure exists; the write figure is added only
            // when it is positive as well.
            if (h == null || h.BenchReadMBs <= 0d) return "";
            string writePart = h.BenchWriteMBs > 0d ? $" / 書き込み {h.BenchWriteMBs:F0} MB/s" : "";
            return $"CALRIVAN PC Inspector 実測：読み込み {h.BenchReadMBs:F0} MB/s{writePart}（本検証では再計測しません）";
        }

        public static string BuildPatternRecheckExplanation(int flaky, int pass, int total)
        {
            // Counts are inserted as given without being checked against each other; BuildSummary
            // passes its Flaky, Pass and total tallies.
            return $"テスト領域 {total} か所のうち {pass} か所は正常でしたが、{flaky} か所で散発的なエラー（パスによって結果が変わる）が検出されました。\n\n" +
                   "これはメモリが偽物であることを意味するものではありません。\n熱や負荷の影響で一時的に不安定になっている可能性があります。\n詳細テスト（CPU負荷あり・5パス）を実行すると、より正確に判断できます。";
        }

        public static string BuildPatternRecheckBannerLine(int flaky, int pass, int total)
        {
            // Shorter one-line variant of the recheck text, taking the same three counts in the
            // same order.
            return $"{total}か所中{pass}か所は正常です。{flaky}か所の散発的エラーは再確認をお勧めしますが、メモリが偽物である可能性は低いです。";
        }

        public static string BuildDetailTestRecommendPlainText(MemoryValidationSummary s)
        {
            string nextStep;
            // Detail gets no next step, Wide is pointed towards Detail, and Quick or any other
            // mode towards Wide or Detail.
            if (s.TestMode == MemoryTestMode.Detail)
                nextStep = "";
            else if (s.TestMode == MemoryTestMode.Wide)
                nextStep = "詳細テスト（5パス・CPU負荷あり）を実行すると、熱依存の散発的エラーを検出できる可能性が高まります。";
            else
                nextStep = "ワイドスポットまたは詳細テストを実行すると、より広いメモリ領域を検査できます。";

            // Prefers the label recorded for the run and otherwise rebuilds it from mode and pass
            // count, e.g. Detail with 5 passes gives the detail name followed by the 5-pass
            // suffix.
            string modeLabel = !string.IsNullOrEmpty(s.TestModeLabel)
                ? s.TestModeLabel
                : ModeDisplayNameWithPasses(s.TestMode, s.PassCount);

            // Allocation failure short-circuits the report: no cell counts or coverage are shown,
            // and a stored reason replaces the generic message when present.
            if (s.TestAllocationFailed)
            {
                return "【いまの結果】\n" + modeLabel + "は完了できませんでした。\n" +
                       (!string.IsNullOrEmpty(s.TestAllocationReason)
                           ? s.TestAllocationReason + "\n"
                           : "メモリ領域の確保に失敗したため、パターンテストを実行できませんでした。\n") +
                       "\n【推奨】\n他のアプリを閉じてから、同じモードで再試行してください。";
            }

            // The coverage clause appears only when CoveragePercent is positive, which needs a run
            // that allocated regions; the no-error sentence needs FailCells and FlakyCells both at
            // zero.
            return "【いまの結果】\n" +
                   $"{modeLabel}で {s.TotalCells} か所を検査しました" +
                   (s.CoveragePercent > 0d
                       ? $"（空きメモリの約 {s.CoveragePercent:F0}% ／ {s.TestWindowGiB:F1} GiB の範囲・{s.BandCount} 検査領域）"
                       : "") +
                   "。" +
                   (s.FailCells == 0 && s.FlakyCells == 0 ? "明確なエラーは見つかりませんでした。" : "") +
                   "\n\n【任意の次のステップ】\n" +
                   nextStep +
                   (string.IsNullOrEmpty(nextStep) ? "" : "\n") +
                   "問題がなければ、必ずしも実施する必要はありません。";
        }

        public static string ModeDisplayName(MemoryTestMode mode)
        {
            // Any mode other than Wide and Detail, Quick included, maps to the quick-check name.
            switch (mode)
            {
                case MemoryTestMode.Wide:
                    return "ワイドスポット";
                case MemoryTestMode.Detail:
                    return "詳細テスト";
                default:
                    return "クイックチェック";
            }
        }

        public static string ModeDisplayNameWithPasses(MemoryTestMode mode, int passes)
        {
            return $"{ModeDisplayName(mode)}（{passes}パス）";
        }

        public static string EstimateWideDuration(long availableBytes, HGMVHandoff handoff)
        {
            // Uses the same window and band rules as the run itself, so the estimate follows the
            // real sizing without allocating anything.
            long windowBytes = ComputeTestWindowBytes(MemoryTestMode.Wide, availableBytes);
            int bands = ComputeBandCount(MemoryTestMode.Wide, windowBytes);
            // Window GiB times 1024 gives MB, times 4 for the four patterns of Wide's single pass
            // and times 2 for write plus read-back; a 4 GiB window gives 32768 MB.
            double totalMb = windowBytes / 1.073741824e+09 * 1024d * 4d * 2d;
            double mbps = EstimateTestMbps(handoff);
            // Each band adds 5% and 35 s are added on top. For 16 GiB usable: 32768 MB at 6000
            // MB/s is 5.5 s, times 1.1 plus 35 is about 41 s; 0.75 and 1.7 of 0.68 minutes format
            // as 1 to 2 minutes.
            double seconds = totalMb / mbps * (1d + bands * 0.05) + 35d;
            return FormatDurationRange(seconds / 60d * 0.75, seconds / 60d * 1.7);
        }

        /// <summary>
        /// Clamps the lower bound to at least half a minute and the upper bound to at least half a
        /// minute above it, then rounds outward, lower down and upper up. For example 0.32 and 0.69
        /// minutes become 0.5 and 1.0, so lo and hi are both 1 and the single approximate-minute
        /// form is returned.
        /// </summary>
        public static string FormatDurationRange(double minMinutes, double maxMinutes)
        {
            minMinutes = Math.Max(0.5, minMinutes);
            maxMinutes = Math.Max(minMinutes + 0.5, maxMinutes);

            if (maxMinutes < 60d)
            {
                int lo = Math.Max(1, (int)Math.Floor(minMinutes));
                int hi = Math.Max(lo, (int)Math.Ceiling(maxMinutes));
                if (lo < hi) return $"{lo}〜{hi}分";
                return $"約{hi}分";
            }

            // Hours are used once the upper bound reaches 60 minutes: 90 to 150 minutes becomes
            // 1.5 to 2.5 hours, rounded outward to 1 to 3 hours.
            double minHours = minMinutes / 60d;
            double maxHours = maxMinutes / 60d;
            int loH = Math.Max(1, (int)Math.Floor(minHours));
            int hiH = Math.Max(loH, (int)Math.Ceiling(maxHours));
            if (loH < hiH) return $"{loH}〜{hiH}時間";
            return $"約{hiH}時間";
        }

        public static long QueryAvailableTestBytes()
        {
            // Same usable-bytes rule as RunPatternTestAsync: free physical memory minus the 256
            // MiB reserve, never below zero. It forces garbage collections through
            // GetAvailableTestMemory, so each call has a cost.
            return Math.Max(GetAvailableTestMemory() - RESERVE_BYTES, 0L);
        }

        private static double EstimateTestMbps(HGMVHandoff handoff)
        {
            // A measured read speed from the handoff is discounted to 75%; without one a fixed
            // 6000 MB/s is assumed.
            if (handoff != null && handoff.BenchReadMBs > 0d)
                return handoff.BenchReadMBs * 0.75;
            return 6000d;
        }

        public static string EstimateQuickCheckDuration(long availableBytes, HGMVHandoff handoff)
        {
            // For 16 GiB usable the Quick window is 12%, 1.92 GiB, giving about 15729 MB; at 6000
            // MB/s that is 2.6 s plus 25 s, about 0.46 minutes, shown as 0.7 to 1.5 times that.
            double totalMb = ComputeTestWindowBytes(MemoryTestMode.Quick, availableBytes) / 1.073741824e+09 * 1024d * 4d * 2d;
            double mbps = EstimateTestMbps(handoff);
            double seconds = totalMb / mbps + 25d;
            return FormatDurationRange(seconds / 60d * 0.7, seconds / 60d * 1.5);
        }

        public static string EstimateDetailDuration(long availableBytes, HGMVHandoff handoff)
        {
            long windowBytes = ComputeTestWindowBytes(MemoryTestMode.Detail, availableBytes);
            int bands = ComputeBandCount(MemoryTestMode.Detail, windowBytes);
            // Detail multipliers: 5 passes of 5 patterns, each written and read back, so the
            // factor is 50 instead of Wide's 8.
            double totalMb = windowBytes / 1.073741824e+09 * 1024d * 5d * 5d * 2d;
            double mbps = EstimateTestMbps(handoff);
            // For 16 GiB usable: 14.08 GiB window, 8 bands, 720896 MB, 120 s at 6000 MB/s, times
            // 1.32 plus 90 gives about 249 s; 0.8 and 1.6 of 4.14 minutes round outward to 3 and 7
            // minutes.
            double seconds = totalMb / mbps * (1d + bands * 0.04) + 90d;
            return FormatDurationRange(seconds / 60d * 0.8, seconds / 60d * 1.6);
        }

        private static bool IsMissingHandoffValue(string s)
        {
            // Whitespace and three fixed placeholder strings all count as missing, so a
            // placeholder never takes part in a comparison.
            return string.IsNullOrWhiteSpace(s) || s == "未取得" || s == "未計測" || s == "計測不可";
        }

        private static (int passes, bool withCpuStress, TestPattern[] patterns) GetModeConfig(MemoryTestMode mode)
        {
            // Only Detail gets 5 passes, the CPU stress task and the fifth SlidingDiag pattern;
            // Quick, Wide and any other mode share one pass of four patterns and differ only in
            // window size.
            if (mode == MemoryTestMode.Detail)
            {
                return (5, true, new[]
                {
                    TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random,
                    TestPattern.MarchC, TestPattern.SlidingDiag
                });
            }
            return (1, false, new[]
            {
                TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC
            });
        }

        /// <summary>
        /// Turns usable bytes into the bytes to test for a mode. Up to 16 KiB yields 0, which
        /// RunPatternTestAsync treats as too little memory. Quick takes 12% but at least 256 MiB,
        /// Wide 25% but at least 512 MiB and at most 96 GiB, Detail 88%. The final Min keeps the
        /// floors within what is usable: with 200 MiB usable Quick asks for 256 MiB and gets 200
        /// MiB.
        /// </summary>
        private static long ComputeTestWindowBytes(MemoryTestMode mode, long usableBytes)
        {
            usableBytes = Math.Max(0L, usableBytes);
            if (usableBytes <= 16384L) return 0L;

            long window;
            switch (mode)
            {
                case MemoryTestMode.Quick:
                    window = Math.Max(256L * 1024 * 1024, (long)(usableBytes * 0.12));
                    break;
                case MemoryTestMode.Wide:
                    window = Math.Max(512L * 1024 * 1024, (long)(usableBytes * 0.25));
                    break;
                case MemoryTestMode.Detail:
                    window = (long)(usableBytes * 0.88);
                    break;
                default:
                    window = usableBytes / 2L;
                    break;
            }

            if (mode == MemoryTestMode.Wide)
                window = Math.Min(window, WIDE_WINDOW_MAX_BYTES);

            return Math.Min(window, usableBytes);
        }

        /// <summary>
        /// Picks how many separate regions the window is split into, more for larger windows: a
        /// Detail window of 14.08 GiB gets 8, a Wide window of 4 GiB gets 2. Thresholds are in GiB,
        /// so 8 means 8 × 2^30 bytes.
        /// </summary>
        private static int ComputeBandCount(MemoryTestMode mode, long windowBytes)
        {
            double gib = windowBytes / 1.073741824e+09;
            int bands;
            switch (mode)
            {
                case MemoryTestMode.Quick:
                    bands = gib >= 8d ? 4 : 2;
                    break;
                case MemoryTestMode.Wide:
                    bands = gib >= 64d ? 8 : gib >= 16d ? 4 : 2;
                    break;
                case MemoryTestMode.Detail:
                    bands = gib >= 32d ? 16 : gib >= 8d ? 8 : 4;
                    break;
                default:
                    bands = 4;
                    break;
            }

            // セル数で割り切れる数まで半減させる
            while (bands > 1 && GRID_CELLS % bands != 0)
                bands /= 2;

            // With 1024 cells every listed count already divides evenly, and Max keeps the result
            // at least 1.
            return Math.Max(1, bands);
        }

        private static int ParseSlotSpeedMHz(string speed)
        {
            // Takes the first run of digits anywhere in the string, so "3200" and "3200 MHz" both
            // give 3200; null, no digits or a run too long for int give 0, which callers treat as
            // unknown.
            Match m = Regex.Match(speed ?? "", @"\d+");
            if (!m.Success || !int.TryParse(m.Value, out int mhz)) return 0;
            return mhz;
        }

        /// <summary>
        /// Builds a readable slot name from the WMI locator and bank label. An empty locator
        /// becomes a numbered slot name, and a bank label that differs from the locator is appended
        /// after " / ", e.g. "DIMM 0 / BANK 0". When that name already exists among earlier slots,
        /// compared case-insensitively, the 1-based index with the raw locator in brackets is used
        /// instead.
        /// </summary>
        private static string BuildSlotDisplayName(string deviceLocator, string bankLabel, int index, IReadOnlyList<MemorySlotInfo> existing)
        {
            string name = string.IsNullOrWhiteSpace(deviceLocator) ? $"スロット {index + 1}" : deviceLocator.Trim();
            string bank = bankLabel?.Trim() ?? "";
            if (!string.IsNullOrEmpty(bank) && !string.Equals(bank, name, StringComparison.OrdinalIgnoreCase))
                name = name + " / " + bank;

            if (existing.Any(s => string.Equals(s.Slot, name, StringComparison.OrdinalIgnoreCase)))
                name = $"スロット {index + 1}（{deviceLocator?.Trim()}）";

            return name;
        }

        /// <summary>
        /// Allocates one pinned, possibly locked byte array per band, all of the same size. The
        /// band count is first halved until it divides 1024, as in ComputeBandCount. Each region
        /// wants its share of the window but at least 4 KiB for each cell it will hold, and at most
        /// an equal share of usable bytes or 2146435071 bytes, whichever is smaller.
        /// </summary>
        private static List<TestRegion> AllocateTestRegions(int bandCount, long windowBytes, long usableBytes)
        {
            bandCount = Math.Max(1, bandCount);
            while (bandCount > 1 && GRID_CELLS % bandCount != 0)
                bandCount /= 2;

            long perBand = windowBytes / bandCount;
            long minPerBand = MIN_CELL_BYTES * (GRID_CELLS / bandCount);
            long wanted = Math.Max(perBand, minPerBand);
            // Detail with 64 GiB usable: a 56.32 GiB window over 16 bands wants 3.52 GiB each, but
            // this limit caps every region at 2146435071 bytes, so about 32 GiB is allocated and
            // the reported coverage drops to match.
            long limit = Math.Min(2146435071L, Math.Max(minPerBand, usableBytes / bandCount));
            long regionBytes = Math.Min(wanted, limit);

            var regions = new List<TestRegion>(bandCount);
            // regionBytes is at most 2146435071 here, so the checked cast stays within int.
            int size = checked((int)Math.Min(regionBytes, int.MaxValue));

            for (int i = 0; i < bandCount; i++)
            {
                if (i > 0)
                {
                    // Before each allocation after the first, a forced blocking full collection
                    // with compaction runs, followed by finalizers, before the next large array is
                    // requested.
                    GC.Collect(2, GCCollectionMode.Forced, true);
                    GC.WaitForPendingFinalizers();
                }

                var region = new TestRegion();
                try
                {
                    // The array is pinned for the region's lifetime so the address handed to
                    // VirtualLock stays valid; a failed lock only leaves Locked false.
                    region.Buffer = new byte[size];
                    region.Handle = GCHandle.Alloc(region.Buffer, GCHandleType.Pinned);
                    nint addr = region.Handle.AddrOfPinnedObject();
                    region.Locked = VirtualLock(addr, (nuint)region.Buffer.Length);
                    regions.Add(region);
                }
                catch (OutOfMemoryException)
                {
                    // Running out of memory once at least one region exists ends allocation early
                    // with fewer regions, and RunPatternTestAsync then divides the 1024 cells
                    // among those; failing on the first region is rethrown to the caller.
                    region.Dispose();
                    if (regions.Count >= 1) break;
                    throw;
                }
            }

            if (regions.Count == 0)
                throw new OutOfMemoryException("テスト用メモリを確保できませんでした。");

            return regions;
        }

        /// <summary>
        /// Collects hardware facts without running a test: installed bytes, one MemorySlotInfo per
        /// WMI physical memory row, and capacity, type and speed mismatch flags with reasons. Any
        /// exception ends collection silently and returns what was filled so far, so later fields
        /// such as the layout and capacity texts may keep their defaults. The optional argument is
        /// a type string from the handoff and only drives the generation comparison.
        /// </summary>
        public MemoryPreDiag RunPreDiag(string inspectorMemType = null)
        {
            var diag = new MemoryPreDiag();
            try
            {
                // One row is expected; if several come back, the last one's value wins.
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem").Get())
                {
                    diag.TotalInstalledBytes = Convert.ToInt64(mo["TotalPhysicalMemory"]);
                    diag.WindowsRecognized = FormatGiB(diag.TotalInstalledBytes);
                }

                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory").Get())
                {
                    // The index is the count before this slot is added, so it is 0-based;
                    // BuildSlotDisplayName shows it 1-based.
                    int index = diag.Slots.Count;
                    string locator = mo["DeviceLocator"]?.ToString() ?? "";
                    string bank = mo["BankLabel"]?.ToString() ?? "";
                    // Missing string properties become the unknown marker, and a missing Capacity
                    // counts as 0, so that device adds nothing to the declared total.
                    var slot = new MemorySlotInfo
                    {
                        Slot = BuildSlotDisplayName(locator, bank, index, diag.Slots),
                        Manufacturer = mo["Manufacturer"]?.ToString()?.Trim() ?? "不明",
                        PartNumber = mo["PartNumber"]?.ToString()?.Trim() ?? "不明",
                        SerialNumber = mo["SerialNumber"]?.ToString()?.Trim() ?? "不明",
                        Speed = mo["Speed"]?.ToString() ?? "不明",
                        CapacityBytes = Convert.ToInt64(mo["Capacity"] ?? (object)0L)
                    };

                    // Both the generic and the SMBIOS type code are read; DecodeMemoryType prefers
                    // the SMBIOS one.
                    uint memTypeCode = Convert.ToUInt32(mo["MemoryType"] ?? (object)0);
                    uint smBiosType = Convert.ToUInt32(mo["SMBIOSMemoryType"] ?? (object)0);
                    slot.MemoryType = DecodeMemoryType(memTypeCode, smBiosType);

                    uint formFactorCode = Convert.ToUInt32(mo["FormFactor"] ?? (object)0);
                    // Decoded after MemoryType because form factor code 12 depends on whether the
                    // type starts with LPDDR.
                    slot.FormFactor = DecodeFormFactor(formFactorCode, slot.MemoryType);

                    try
                    {
                        // ConfiguredVoltage is in millivolts, so 1200 becomes "1.20 V"; 0 gives
                        // the unknown marker, and this try keeps an unconvertible value from
                        // ending the whole scan.
                        uint milliVolts = Convert.ToUInt32(mo["ConfiguredVoltage"] ?? (object)0);
                        slot.Voltage = milliVolts > 0u ? $"{milliVolts / 1000d:F2} V" : "不明";
                    }
                    catch
                    {
                        slot.Voltage = "不明";
                    }

                    diag.Slots.Add(slot);
                    diag.TotalSpdDeclaredBytes += slot.CapacityBytes;
                }

                // Onboard only when at least one device exists and every device passes
                // IsOnboardMemorySlot; an empty list counts as not onboard.
                diag.IsOnboardMemory = diag.Slots.Count > 0 && diag.Slots.All(IsOnboardMemorySlot);
                diag.PhysicalLayoutSummary = BuildPhysicalLayoutSummary(diag);
                diag.CapacityAssessmentInfo = BuildCapacityAssessmentText(diag.TotalInstalledBytes, diag.TotalSpdDeclaredBytes);

                // Both totals must be known; the gap is measured relative to the module-declared
                // total, so 8 GiB seen by Windows against 16 GiB declared is 50%, above the 5%
                // tolerance.
                if (diag.TotalInstalledBytes > 0L && diag.TotalSpdDeclaredBytes > 0L)
                {
                    double diff = Math.Abs((double)(diag.TotalInstalledBytes - diag.TotalSpdDeclaredBytes)) / diag.TotalSpdDeclaredBytes;
                    if (diff > CAPACITY_TOLERANCE)
                    {
                        diag.CapacityMismatch = true;
                        string installed = FormatGiB(diag.TotalInstalledBytes);
                        string declared = FormatGiB(diag.TotalSpdDeclaredBytes);
                        diag.CapacityMismatchReason =
                            $"メモリチップ自身は合計 {declared} と申告していますが、" +
                            $"Windowsが実際に認識している容量は {installed} です。\n" +
                            $"差異が {diff * 100d:F0}% あり、誤差の許容範囲（5%）を超えています。\n" +
                            "※参考情報です。OSの予約領域や構成の違いでも差が出ることがあります。";
                    }
                }

                // Compares DDR generation digits rather than full names: LPDDR5X and DDR5 both
                // yield 5 and match, DDR4 against DDR5 does not. Types without a generation digit
                // yield 0 and are skipped on either side.
                if (!IsMissingHandoffValue(inspectorMemType) && diag.Slots.Count > 0)
                {
                    string inspType = inspectorMemType;
                    int inspGen = ExtractDdrGen(inspType.ToUpper());
                    var mismatched = new List<string>();
                    foreach (var slot in diag.Slots)
                    {
                        int slotGen = ExtractDdrGen(slot.MemoryType.ToUpper());
                        if (slotGen > 0 && inspGen > 0 && slotGen != inspGen)
                            mismatched.Add(slot.Slot + "=" + slot.MemoryType);
                    }
                    if (mismatched.Count > 0)
                    {
                        diag.TypeMismatch = true;
                        diag.TypeMismatchReason =
                            $"CALRIVAN PC Inspector では「{inspType}」と報告されていましたが、" +
                            $"次のスロットで異なる世代が検出されました：{string.Join("、", mismatched)}。\n" +
                            "※参考情報です。表記の違いや取得できないスロットでも差が出ることがあります。";
                    }
                }

                if (diag.Slots.Count > 1)
                {
                    // Only distinct positive speeds count, so modules at 3200 and 2666 produce one
                    // message listing "2666 MHz / 3200 MHz" in ascending order; unknown speeds are
                    // ignored.
                    var speeds = diag.Slots
                        .Select(s => ParseSlotSpeedMHz(s.Speed))
                        .Where(mhz => mhz > 0)
                        .Distinct()
                        .OrderBy(mhz => mhz)
                        .ToList();
                    if (speeds.Count > 1)
                    {
                        diag.SlotSpeedMismatch = true;
                        diag.SlotSpeedMismatchReason = "スロット間で動作クロックが異なります（" +
                            string.Join(" / ", speeds.Select(s => $"{s} MHz")) +
                            "）。増設メモリではよくある構成です。最も遅い速度に合わせて動作します。";
                    }
                }
            }
            catch
            {
            }
            return diag;
        }

        private static string DecodeMemoryType(uint code, uint smBios)
        {
            // The SMBIOS code wins when it decodes and the generic code is the fallback, e.g.
            // SMBIOS 0 with generic 24 gives DDR3; unknown in both gives the unknown marker.
            string fromSmBios = DecodeMemoryTypeCode(smBios);
            if (fromSmBios != null) return fromSmBios;
            return DecodeMemoryTypeCode(code) ?? "不明";
        }

        private static string DecodeMemoryTypeCode(uint code)
        {
            switch (code)
            {
                case 18: return "DDR";
                case 19: return "DDR2";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 27: return "LPDDR";
                case 28: return "LPDDR2";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                case 34: return "DDR5";
                case 35: return "LPDDR5";
                // Null for any code not in the table, which lets DecodeMemoryType fall back to the
                // other code.
                default: return null;
            }
        }

        private static string DecodeFormFactor(uint code, string memoryType)
        {
            // Code 12 is treated as onboard only when the decoded type is LPDDR. Otherwise it is
            // shown as SO-DIMM.
            if (code == 12u)
            {
                if (memoryType == null || !memoryType.StartsWith("LPDDR"))
                    return "SO-DIMM";
                return "オンボード（Row of Chips）";
            }
            // Apart from code 12, only codes 8 and 13 get names; every other code is unknown.
            switch (code)
            {
                case 8: return "DIMM";
                case 13: return "SRIMM";
                default: return "不明";
            }
        }

        private static int ExtractDdrGen(string s)
        {
            // Expects an upper-cased string and returns the single digit after the first DDR, so
            // "LPDDR4X" gives 4 and a bare "DDR" gives 0.
            Match m = Regex.Match(s, @"DDR(\d)");
            if (!m.Success || !int.TryParse(m.Groups[1].Value, out int gen)) return 0;
            return gen;
        }

        /// <summary>
        /// Runs the pattern test on a background task and returns the 1024 cell results. Sizing
        /// starts from free memory minus the reserve, regions are allocated, every pass runs every
        /// pattern over every cell, borderline cells are rechecked, and only then is each cell's
        /// final state set from its counts. An allocation shortfall records the failure in
        /// LastTestRun and returns the cells untested. Cancellation surfaces as an exception from
        /// the await after regions are released.
        /// </summary>
        public async Task<List<MemoryCellResult>> RunPatternTestAsync(MemoryTestMode mode, CancellationToken ct)
        {
            var (passes, withCpuStress, patterns) = GetModeConfig(mode);
            StatusChanged?.Invoke("テスト領域を確保中...");
            // Cells are created before the background work starts, so CellUpdated handlers and the
            // caller share this one list.
            var cells = Enumerable.Range(0, GRID_CELLS)
                .Select(i => new MemoryCellResult { CellIndex = i })
                .ToList();

            await Task.Run(async () =>
            {
                // Free memory is measured inside the task, so the collections
                // GetAvailableTestMemory forces run off the calling thread.
                long available = GetAvailableTestMemory();
                long usable = Math.Max(0L, available - RESERVE_BYTES);
                long windowBytes = ComputeTestWindowBytes(mode, usable);
                int bandCount = ComputeBandCount(mode, windowBytes);

                // Recorded before any allocation so BuildSummary can still report mode and pass
                // count when the run stops early.
                LastTestRun = new MemoryTestRunInfo
                {
                    Mode = mode,
                    ModeLabel = ModeDisplayNameWithPasses(mode, passes),
                    PassCount = passes
                };

                // Zero means usable memory was at most 16 KiB; the run ends with every cell
                // untested.
                if (windowBytes <= 0L)
                {
                    LastTestRun.AllocationFailed = true;
                    LastTestRun.FailureReason = "テスト可能な空きメモリが不足しています。";
                    StatusChanged?.Invoke(LastTestRun.FailureReason);
                    return;
                }

                List<TestRegion> regions;
                try
                {
                    // Any exception, including OutOfMemoryException rethrown for the first region,
                    // becomes an allocation failure whose reason names the planned window size.
                    regions = AllocateTestRegions(bandCount, windowBytes, usable);
                }
                catch (Exception ex)
                {
                    LastTestRun.AllocationFailed = true;
                    LastTestRun.FailureReason =
                        $"メモリ領域の確保に失敗しました（{FormatGiB(windowBytes)} 必要）。" +
                        $"\n他のアプリを閉じてから再試行してください。\n（{ex.Message}）";
                    StatusChanged?.Invoke("メモリ領域の確保に失敗しました");
                    return;
                }

                // Cells are split by the regions actually obtained, which may be fewer than
                // requested; with 8 regions each holds 128 cells.
                int cellsPerRegion = GRID_CELLS / regions.Count;
                long allocatedBytes = regions.Sum(r => (long)r.Buffer.Length);
                // Coverage compares allocated bytes with free memory before the reserve was
                // subtracted, capped at 100%: 14.08 GiB out of 16.25 GiB free gives about 87%.
                double coverage = available > 0L ? Math.Min(100d, (double)allocatedBytes / available * 100d) : 0d;

                LastTestRun.BandCount = regions.Count;
                LastTestRun.AvailableBytes = available;
                // Both fields record what was actually allocated, which can be less than the
                // planned window.
                LastTestRun.WindowBytes = allocatedBytes;
                LastTestRun.TestedBytes = allocatedBytes;
                LastTestRun.CoveragePercent = coverage;
                StatusChanged?.Invoke($"{ModeDisplayName(mode)}：{regions.Count} 検査領域・{FormatGiB(allocatedBytes)} を確保（空きの約 {coverage:F0}%）");

                CancellationTokenSource cpuCts = null;
                Task cpuTask = null;
                if (withCpuStress)
                {
                    // The stress task's token is linked to the caller's, so both a user cancel and
                    // the cleanup below stop it.
                    cpuCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    cpuTask = Task.Run(() => CpuStressLoop(cpuCts.Token), cpuCts.Token);
                    StatusChanged?.Invoke("CPU負荷スレッド起動（熱依存エラー誘発）");
                }

                try
                {
                    var patternList = patterns.ToList();
                    // Detail gives 25 steps and every other mode 4; progress is reported after
                    // each step.
                    int totalSteps = passes * patternList.Count;
                    int doneSteps = 0;
                    for (int pass = 0; pass < passes; pass++)
                    {
                        ct.ThrowIfCancellationRequested();
                        foreach (var pattern in patternList)
                        {
                            ct.ThrowIfCancellationRequested();
                            StatusChanged?.Invoke($"パス {pass + 1}/{passes}\u3000パターン：{PatternName(pattern)}");
                            RunSinglePattern(regions, cellsPerRegion, pattern, pass, cells, ct);
                            doneSteps++;
                            ProgressChanged?.Invoke((double)doneSteps / totalSteps);
                        }
                    }
                    // Rechecking uses the mode's first pattern, WalkingBit in every configuration,
                    // and has to run while the regions still exist.
                    RecheckBorderlineCells(regions, cellsPerRegion, patternList[0], cells, ct);
                }
                finally
                {
                    // Regions are released before the stress task is stopped; awaiting it swallows
                    // its cancellation, and the token source is disposed only after the task has
                    // ended.
                    foreach (var region in regions)
                        region.Dispose();
                    cpuCts?.Cancel();
                    if (cpuTask != null)
                    {
                        try { await cpuTask; }
                        catch { }
                    }
                    cpuCts?.Dispose();
                }

                foreach (var cell in cells)
                {
                    // Failures plus passes make Flaky, failures alone Fail, passes alone Pass; a
                    // cell never tested keeps the state it was created with.
                    if (cell.FailCount > 0 && cell.PassCount > 0)
                        cell.State = CellState.Flaky;
                    else if (cell.FailCount > 0)
                        cell.State = CellState.Fail;
                    else if (cell.PassCount > 0)
                        cell.State = CellState.Pass;
                }
                StatusChanged?.Invoke("パターンテスト完了");
            }, ct);

            return cells;
        }

        /// <summary>
        /// A cell with exactly one failure among at least one pass is retried with the first
        /// pattern and then with every pattern. Pass index 99 gives the Random pattern a seed no
        /// normal pass uses. Only when every retry succeeds is that failure converted into a pass,
        /// so the cell ends as Pass instead of Flaky.
        /// </summary>
        private void RecheckBorderlineCells(List<TestRegion> regions, int cellsPerRegion, TestPattern pattern, List<MemoryCellResult> cells, CancellationToken ct)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                // The all-pattern recheck runs only if the first-pattern retry passed. With four
                // patterns in one pass, one failure and three passes is eligible, and a converted
                // cell ends with 0 failures and 4 passes.
                if (cell.FailCount == 1 && cell.PassCount >= 1 && TestSingleCell(regions, cellsPerRegion, i, pattern, 99, ct)
                    && RecheckPassesAllPatterns(regions, cellsPerRegion, i, ct))
                {
                    cell.FailCount--;
                    cell.PassCount++;
                }
            }
        }

        private bool RecheckPassesAllPatterns(List<TestRegion> regions, int cellsPerRegion, int cellIndex, CancellationToken ct)
        {
            // Every TestPattern value is tried with pass indexes 0 and 99, so Random gets two
            // seeds and MarchC writes both 0x00 and 0xFF; the first failure ends the check.
            foreach (TestPattern p in Enum.GetValues(typeof(TestPattern)))
            {
                if (!TestSingleCell(regions, cellsPerRegion, cellIndex, p, 0, ct)) return false;
                if (!TestSingleCell(regions, cellsPerRegion, cellIndex, p, 99, ct)) return false;
            }
            return true;
        }

        /// <summary>
        /// Writes and verifies one pattern over all 1024 cells for one pass, adding exactly one
        /// pass or fail to each cell. The two 1 MiB scratch arrays are reused for every cell and
        /// slice. The State set here only feeds live display and is overwritten by
        /// RunPatternTestAsync after all passes.
        /// </summary>
        private void RunSinglePattern(List<TestRegion> regions, int cellsPerRegion, TestPattern pattern, int passIndex, List<MemoryCellResult> cells, CancellationToken ct)
        {
            if (regions.Count == 0 || cellsPerRegion <= 0) return;

            byte[] written = new byte[PATTERN_CHUNK_BYTES];
            byte[] readBack = new byte[PATTERN_CHUNK_BYTES];

            for (int cellIndex = 0; cellIndex < GRID_CELLS; cellIndex++)
            {
                ct.ThrowIfCancellationRequested();
                // With 8 regions of 128 cells, cell 300 lands in region 2 at position 44. With a
                // count that does not divide 1024, such as 3 regions of 341 cells, cell 1023 gives
                // region 3, clamped to 2, at position 0.
                int regionIndex = cellIndex / cellsPerRegion;
                if (regionIndex >= regions.Count) regionIndex = regions.Count - 1;
                int cellInRegion = cellIndex % cellsPerRegion;
                var region = regions[regionIndex];
                // Integer division drops leftover bytes at the region's end; 1.76 GiB split into
                // 128 cells is about 14.1 MiB per cell, verified in 15 slices.
                int cellBytes = region.Buffer.Length / cellsPerRegion;
                int offset = cellInRegion * cellBytes;

                // A cell with no bytes, or one reaching past the region end, is counted as one
                // failure without touching memory.
                if (cellBytes <= 0 || offset + cellBytes > region.Buffer.Length)
                {
                    cells[cellIndex].FailCount++;
                    cells[cellIndex].State = CellState.Fail;
                    continue;
                }

                bool ok = true;
                for (int slice = 0; slice < cellBytes; slice += PATTERN_CHUNK_BYTES)
                {
                    int len = Math.Min(PATTERN_CHUNK_BYTES, cellBytes - slice);
                    // Expected bytes go into the scratch buffer, are copied into the region and
                    // copied back, and the comparison is against that same scratch buffer, so no
                    // pattern needs regenerating.
                    FillPatternChunk(written, pattern, cellIndex, passIndex, slice, len);
                    try
                    {
                        Buffer.BlockCopy(written, 0, region.Buffer, offset + slice, len);
                        Buffer.BlockCopy(region.Buffer, offset + slice, readBack, 0, len);
                        if (!written.AsSpan(0, len).SequenceEqual(readBack.AsSpan(0, len)))
                        {
                            ok = false;
                            break;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown rather than counted as a memory error; any
                        // other exception marks the cell failed.
                        throw;
                    }
                    catch
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    cells[cellIndex].PassCount++;
                    cells[cellIndex].State = CellState.Pass;
                }
                else
                {
                    cells[cellIndex].FailCount++;
                    cells[cellIndex].State = CellState.Fail;
                }

                // Handlers get the whole list every 32 cells, 32 times per pattern, the last call
                // following cell 1023.
                if (cellIndex % 32 == 31 || cellIndex == GRID_CELLS - 1)
                    CellUpdated?.Invoke(cells);
            }
        }

        /// <summary>
        /// Fills the first length bytes of buf for one slice of a cell. WalkingBit sets one bit
        /// picked by the cell: cell 10 gives 1 &lt;&lt; 2, 0x04. Checkerboard uses 0x55 for even
        /// and 0xAA for odd cells. MarchC alternates 0x00 and 0xFF by pass. SlidingDiag shifts the
        /// bit by byte position, slice offset and cell; slice offsets are multiples of 1 MiB, so
        /// its sequence runs on across slices.
        /// </summary>
        private static void FillPatternChunk(byte[] buf, TestPattern pattern, int cellIndex, int passIndex, int sliceOffset, int length)
        {
            switch (pattern)
            {
                case TestPattern.WalkingBit:
                {
                    byte value = (byte)(1 << cellIndex % 8);
                    buf.AsSpan(0, length).Fill(value);
                    return;
                }
                case TestPattern.Checkerboard:
                {
                    byte value = cellIndex % 2 == 0 ? (byte)0x55 : (byte)0xAA;
                    buf.AsSpan(0, length).Fill(value);
                    return;
                }
                case TestPattern.Random:
                    // The seed depends on cell, pass and slice offset, so identical arguments
                    // reproduce identical bytes and different slices of one cell receive different
                    // seeds.
                    new Random(cellIndex * 31337 + passIndex * 65537 + sliceOffset).NextBytes(buf.AsSpan(0, length));
                    return;
                case TestPattern.MarchC:
                {
                    byte value = passIndex % 2 == 0 ? (byte)0x00 : (byte)0xFF;
                    buf.AsSpan(0, length).Fill(value);
                    return;
                }
                case TestPattern.SlidingDiag:
                    for (int i = 0; i < length; i++)
                        buf[i] = (byte)(1 << (i + sliceOffset + cellIndex) % 8);
                    return;
                default:
                    // An unlisted pattern leaves the buffer holding whatever the previous slice
                    // wrote, and the write and compare still run on it.
                    return;
            }
        }

        /// <summary>
        /// Retests one cell with one pattern and pass index, returning false on the first mismatch,
        /// on an out-of-range cell or on any exception other than cancellation. It uses the same
        /// cell mapping as RunSinglePattern but changes no counts, and allocates its own 1 MiB
        /// scratch buffers on every call.
        /// </summary>
        private bool TestSingleCell(List<TestRegion> regions, int cellsPerRegion, int cellIndex, TestPattern pattern, int passIndex, CancellationToken ct)
        {
            byte[] written = new byte[PATTERN_CHUNK_BYTES];
            byte[] readBack = new byte[PATTERN_CHUNK_BYTES];

            int regionIndex = cellIndex / cellsPerRegion;
            if (regionIndex >= regions.Count) regionIndex = regions.Count - 1;
            int cellInRegion = cellIndex % cellsPerRegion;
            var region = regions[regionIndex];
            int cellBytes = region.Buffer.Length / cellsPerRegion;
            int offset = cellInRegion * cellBytes;

            if (cellBytes <= 0 || offset + cellBytes > region.Buffer.Length) return false;

            for (int slice = 0; slice < cellBytes; slice += PATTERN_CHUNK_BYTES)
            {
                ct.ThrowIfCancellationRequested();
                int len = Math.Min(PATTERN_CHUNK_BYTES, cellBytes - slice);
                FillPatternChunk(written, pattern, cellIndex, passIndex, slice, len);
                try
                {
                    Buffer.BlockCopy(written, 0, region.Buffer, offset + slice, len);
                    Buffer.BlockCopy(region.Buffer, offset + slice, readBack, 0, len);
                    if (!written.AsSpan(0, len).SequenceEqual(readBack.AsSpan(0, len)))
                        return false;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Busy-computes square roots on one thread until cancelled, checking the token on every
        /// inner iteration so it stops promptly; the result is discarded.
        /// </summary>
        private static void CpuStressLoop(CancellationToken ct)
        {
            double x = 1d;
            while (!ct.IsCancellationRequested)
            {
                for (int i = 0; i < 100000 && !ct.IsCancellationRequested; i++)
                    x = Math.Sqrt(x * 1.0000001 + i);
            }
        }

        /// <summary>
        /// Returns free physical memory in bytes. Two collections with finalizers between them and
        /// the working-set call run before the query. WMI reports FreePhysicalMemory in KiB, hence
        /// the factor 1024. Any failure, or an empty result, yields a fixed 512 MiB.
        /// </summary>
        private static long GetAvailableTestMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                SetProcessWorkingSetSize(GetCurrentProcess(), UIntPtr.Zero, UIntPtr.Zero);
                foreach (ManagementBaseObject mo in new ManagementObjectSearcher("SELECT FreePhysicalMemory FROM Win32_OperatingSystem").Get())
                {
                    return Convert.ToInt64(mo["FreePhysicalMemory"]) * 1024L;
                }
            }
            catch
            {
            }
            return 536870912L;
        }

        /// <summary>
        /// Copies between two 256 MiB arrays: one untimed copy first, then three timed rounds of
        /// copying there and back. Each round contributes 0.5 divided by its elapsed seconds, so a
        /// round of 0.05 s adds 10, and the rounds are averaged. Any exception, cancellation and
        /// failed allocation included, returns 0, which BuildSummary treats as no measurement.
        /// </summary>
        public double MeasureBandwidth(CancellationToken ct = default)
        {
            try
            {
                const int size = 268435456;
                byte[] src = new byte[size];
                byte[] dst = new byte[size];
                new Random(42).NextBytes(src);
                Buffer.BlockCopy(src, 0, dst, 0, size);

                double total = 0d;
                for (int i = 0; i < 3; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    var sw = Stopwatch.StartNew();
                    Buffer.BlockCopy(src, 0, dst, 0, size);
                    Buffer.BlockCopy(dst, 0, src, 0, size);
                    sw.Stop();
                    double gigabytes = 0.5;
                    total += gigabytes / sw.Elapsed.TotalSeconds;
                }
                _ = src[0];
                return total / 3d;
            }
            catch
            {
                return 0d;
            }
        }

        /// <summary>
        /// Derives an expected GB/s range from type and the first number in the speed string. LPDDR
        /// types multiply by 4 and accept 35–85% of theory, the other DDR types multiply by 8 and
        /// accept 50–90%. DDR5 at 4800 gives 4800 × 2 × 8 / 1000 = 76.8 GB/s, a range of 38.4 to
        /// 69.1. Without a speed a fixed theory per type is used; LPDDR names are tested before the
        /// DDR names they contain, and an unknown type returns zeros.
        /// </summary>
        private static (double min, double max, string label) GetExpectedBandwidth(string memType, string speedStr)
        {
            int mhz = 0;
            Match m = Regex.Match(speedStr ?? "", @"\d+");
            if (m.Success) int.TryParse(m.Value, out mhz);

            string t = memType.ToUpperInvariant();
            if (t.Contains("LPDDR5"))
            {
                double theory = mhz > 0 ? mhz * 2d * 4d / 1000d : 19.2;
                return (theory * 0.35, theory * 0.85, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            if (t.Contains("DDR5"))
            {
                double theory = mhz > 0 ? mhz * 2d * 8d / 1000d : 38.4;
                return (theory * 0.5, theory * 0.9, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            if (t.Contains("LPDDR4"))
            {
                double theory = mhz > 0 ? mhz * 2d * 4d / 1000d : 12.8;
                return (theory * 0.35, theory * 0.85, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            if (t.Contains("DDR4"))
            {
                double theory = mhz > 0 ? mhz * 2d * 8d / 1000d : 17d;
                return (theory * 0.5, theory * 0.9, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            if (t.Contains("DDR3"))
            {
                double theory = mhz > 0 ? mhz * 2d * 8d / 1000d : 12.8;
                return (theory * 0.5, theory * 0.9, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            if (t.Contains("DDR2"))
            {
                double theory = mhz > 0 ? mhz * 2d * 8d / 1000d : 6.4;
                return (theory * 0.5, theory * 0.9, $"{memType}（理論値 {theory:F1} GB/s）");
            }
            return (0d, 0d, "不明");
        }

        /// <summary>
        /// Combines pre-diagnosis, cell results, the optional handoff and a new bandwidth
        /// measurement into one summary. Run details come from LastTestRun, so they reflect the
        /// most recent RunPatternTestAsync. The bandwidth measurement runs on the calling thread
        /// and allocates two 256 MiB arrays while it lasts.
        /// </summary>
        public MemoryValidationSummary BuildSummary(MemoryPreDiag preDiag, List<MemoryCellResult> cells, string inspectorMemType = null, HGMVHandoff handoff = null)
        {
            var s = new MemoryValidationSummary();
            var run = LastTestRun;
            // Without a recorded run one pass is assumed for the report texts.
            int passCount = run?.PassCount ?? 1;

            s.WindowsBytes = preDiag.TotalInstalledBytes;
            s.SpdDeclaredBytes = preDiag.TotalSpdDeclaredBytes;
            s.CapacityFraud = preDiag.CapacityMismatch;
            s.CapacityReason = preDiag.CapacityMismatchReason;
            // The detected type is taken from the first device only.
            s.DetectedType = preDiag.Slots.Count > 0 ? preDiag.Slots[0].MemoryType : "不明";
            s.InspectorType = inspectorMemType ?? "";
            s.TypeFraud = preDiag.TypeMismatch;
            s.TypeReason = preDiag.TypeMismatchReason;
            s.TotalCells = cells.Count;
            s.PassCells = cells.Count(c => c.State == CellState.Pass);
            s.FailCells = cells.Count(c => c.State == CellState.Fail);
            s.FlakyCells = cells.Count(c => c.State == CellState.Flaky);
            s.PassCount = passCount;

            if (run != null)
            {
                s.TestMode = run.Mode;
                s.TestModeLabel = run.ModeLabel;
                s.BandCount = run.BandCount;
                s.TestWindowGiB = run.WindowBytes / 1.073741824e+09;
                s.CoveragePercent = run.CoveragePercent;
                s.AvailableBytesAtTest = run.AvailableBytes;
                s.TestedBytes = run.TestedBytes;
            }
            else
            {
                // Without run data tested bytes are estimated at 4 KiB per tested cell, so 1024
                // tested cells give 4 MiB.
                s.TestedBytes = cells.Count(c => c.PassCount > 0 || c.FailCount > 0) * MIN_CELL_BYTES;
            }

            s.IsInspectorLinked = IsValidInspectorHandoff(handoff);

            // The first device's type is used unless unknown, then the handoff type, then
            // DetectedType, which in that case is the unknown marker.
            string effectiveType = preDiag.Slots.Count > 0 && preDiag.Slots[0].MemoryType != "不明"
                ? preDiag.Slots[0].MemoryType
                : handoff?.MemoryType ?? s.DetectedType;

            bool isLpddr = effectiveType.ToUpperInvariant().Contains("LPDDR");
            // The LPDDR note is added whatever the test outcome was.
            if (isLpddr)
            {
                s.TypeCertaintyNote = "このメモリはオンボード（はんだ付け）のLPDDR系メモリです。オンボードメモリはSMBus/I2C経由でのSPD直接読み取りが物理的に存在しないため、「" + effectiveType + "」が無印規格か拡張規格（X付き）かをソフトウェアのみで確実に区別することはできません。本検証で表示している規格名はWindowsが報告する代表的な世代名であり、内部の電圧バリエーション（例：通常版/X版）までは確定できません。これは本ツールに限らず、すべてのソフトウェア診断ツールに共通する制約です。";
            }

            if (s.IsInspectorLinked && preDiag.Slots.Count > 0)
            {
                var mismatches = new List<string>();
                // handoff is non-null here because IsInspectorLinked requires it.
                string inspType = handoff.MemoryType.ToUpperInvariant();
                bool inspIsLpddr = inspType.Contains("LPDDR");
                // Onboard if any device's form factor says so, or the handoff form factor names it
                // or equals "12"; combined with an LPDDR handoff type it relaxes the clock
                // comparison below.
                bool isOnboard = preDiag.Slots.Any(slot => slot.FormFactor.Contains("オンボード") || slot.FormFactor.Contains("Row of Chips"))
                    || (!string.IsNullOrEmpty(handoff.FormFactor)
                        && (handoff.FormFactor.Contains("オンボード") || handoff.FormFactor.Contains("Row of Chips") || handoff.FormFactor == "12"));

                foreach (var slot in preDiag.Slots)
                {
                    string slotType = slot.MemoryType.ToUpperInvariant();
                    // Containment is checked in both directions, so LPDDR5 against LPDDR5X passes
                    // while DDR4 against DDR5 fails; unknown slot types are skipped.
                    if (!string.IsNullOrEmpty(slotType) && slotType != "不明" &&
                        !slotType.Contains(inspType) && !inspType.Contains(slotType))
                    {
                        mismatches.Add($"規格不一致({slot.Slot}): Inspector={handoff.MemoryType} / SPD={slot.MemoryType}");
                    }

                    // An unknown slot speed parses to 0, which AreMemorySpeedsConsistent accepts.
                    int slotMhz = ParseSlotSpeedMHz(slot.Speed);
                    if (!AreMemorySpeedsConsistent(handoff.MemoryType, handoff.ClockMHz, slotMhz, inspIsLpddr && isOnboard))
                        mismatches.Add($"クロック差({slot.Slot}): SPD={slotMhz}MHz / Inspector={handoff.ClockMHz}MHz");

                    if (handoff.VoltageV > 0d && slot.Voltage != "不明")
                    {
                        // Slot voltage text such as "1.20 V" is parsed with the invariant culture
                        // and checked against the handoff type's range, only when the handoff also
                        // carries a voltage.
                        Match vm = Regex.Match(slot.Voltage, @"[\d\.]+");
                        if (vm.Success
                            && double.TryParse(vm.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double slotVolt)
                            && !IsVoltageValidForType(handoff.MemoryType, slotVolt))
                        {
                            mismatches.Add("電圧異常(" + slot.Slot + "): " + slot.Voltage);
                        }
                    }
                }

                // The handoff's own clock and voltage are checked against fixed per-type ranges,
                // independent of any slot.
                if (handoff.ClockMHz > 0 && !IsClockValidForType(handoff.MemoryType, handoff.ClockMHz))
                    mismatches.Add("クロック異常: " + handoff.MemoryType + " で " + handoff.ClockMHz.ToString() + " MHz は規格外");

                if (handoff.VoltageV > 0d && !IsVoltageValidForType(handoff.MemoryType, handoff.VoltageV))
                    mismatches.Add("電圧異常: " + handoff.MemoryType + " で " + handoff.VoltageV.ToString("F2") + "V は規格外");

                // Judged from the handoff alone: LPDDR reported as DIMM, or DDR4/DDR5 reported as
                // onboard, adds a mismatch.
                if (!string.IsNullOrEmpty(handoff.FormFactor))
                {
                    bool isLpddrMem = inspType.Contains("LPDDR");
                    bool isOnboardSource = handoff.FormFactor.Contains("オンボード") || handoff.FormFactor == "12";
                    bool isDimmSource = handoff.FormFactor.Contains("DIMM");
                    if (isLpddrMem && isDimmSource)
                        mismatches.Add("FormFactor不一致: LPDDRはオンボードのはずがDIMMと報告");
                    if (!isLpddrMem && isOnboardSource && (inspType.Contains("DDR4") || inspType.Contains("DDR5")))
                        mismatches.Add("FormFactor不一致: DDR4/DDR5はDIMMのはずがオンボードと報告");
                }

                if (mismatches.Count > 0)
                {
                    s.SpecFraud = true;
                    // All mismatch texts are joined with " / " into one reason.
                    s.SpecFraudReason = string.Join(" / ", mismatches);
                }
            }

            double measured = MeasureBandwidth(default);
            s.MeasuredBandwidthGBs = measured;

            string bandwidthType = preDiag.Slots.Count > 0 && preDiag.Slots[0].MemoryType != "不明"
                ? preDiag.Slots[0].MemoryType
                : handoff?.MemoryType ?? s.DetectedType;
            string slotSpeed = preDiag.Slots.Count > 0 ? preDiag.Slots[0].Speed : "";
            var expected = GetExpectedBandwidth(bandwidthType, slotSpeed);
            double expectedMin = expected.min;
            string expectedLabel = expected.label;
            string measuredText = measured.ToString("F1");

            if (expectedMin > 0d && measured > 0d)
            {
                // The ratio is against the lower bound: 15 GB/s against a 38.4 GB/s minimum is
                // about 39%, so the general note is used; below 30% the caching caveat is attached
                // instead.
                double ratio = measured / expectedMin * 100d;
                string line = expectedLabel + " / 実測: " + measuredText + " GB/s（期待下限比 " + ratio.ToString("F0") + "%）";
                if (ratio < 30d)
                    s.BandwidthNote = line + "\n※この計測方法（メモリ間コピー）はCPUキャッシュの影響を受けやすく、実際のDRAM帯域を正確には測れません。大幅に低い値が出ても規格の問題とは限りません。参考値としてのみご覧ください。";
                else
                    s.BandwidthNote = line + "\n※参考値。環境・負荷・キャッシュ効果により大きく変動します。";
            }
            else
            {
                // Unknown type or a failed measurement of 0 leaves only the measured value in the
                // note.
                s.BandwidthNote = "実測: " + measuredText + " GB/s ※参考値。環境・負荷により大きく変動します";
            }

            // A handoff read benchmark is placed in front of the existing note on its own line.
            if (handoff != null && handoff.BenchReadMBs > 0d)
            {
                string benchLine = $"Inspector実測: 読み込み {handoff.BenchReadMBs:F0} MB/s";
                if (handoff.BenchWriteMBs > 0d)
                    benchLine += $" / 書き込み {handoff.BenchWriteMBs:F0} MB/s";
                s.BandwidthNote = string.IsNullOrEmpty(s.BandwidthNote)
                    ? benchLine + " ※参考値"
                    : benchLine + "\n" + s.BandwidthNote;
            }

            // Bandwidth never sets this flag; it only contributes the informational note.
            s.BandwidthFraud = false;
            s.BandwidthReason = "";

            // Precedence: any Fail cell first, then a recorded allocation failure, then all cells
            // untested, then Flaky cells alone. Flaky cells alone do not set PatternFraud; they
            // only request a recheck.
            if (s.FailCells > 0)
            {
                s.PatternFraud = true;
                s.PatternReason = $"複数のテストパターンを {passCount} パス実行した結果、{s.FailCells} か所のメモリ領域で書き込んだデータが正しく読み戻せませんでした。\n" +
                                  "この領域のメモリチップは正常に動作していない可能性があります。";
                if (s.FlakyCells > 0)
                {
                    s.PatternReason = s.PatternReason + "\n\n" +
                                      $"また {s.FlakyCells} か所で散発的なエラー（パスによって結果が変わる）が検出されました。\n" +
                                      "熱や電圧の不安定さによる一時的な誤動作の可能性があります。";
                }
            }
            else if (run?.AllocationFailed == true)
            {
                s.TestAllocationFailed = true;
                s.TestAllocationReason = string.IsNullOrEmpty(run.FailureReason)
                    ? "メモリ領域の確保に失敗したため、パターンテストを実行できませんでした。"
                    : run.FailureReason;
                s.PatternFraud = true;
                s.PatternReason = s.TestAllocationReason;
            }
            else if (s.PassCells == 0 && s.FailCells == 0 && s.FlakyCells == 0 && s.TotalCells > 0)
            {
                // Covers cells that were never tested when no allocation failure was recorded.
                s.TestAllocationFailed = true;
                s.TestAllocationReason = "パターンテストが実行されませんでした（全セル未テスト）。";
                s.PatternFraud = true;
                s.PatternReason = s.TestAllocationReason;
            }
            else if (s.FlakyCells > 0)
            {
                s.PatternRecheckSuggested = true;
                s.PatternReason = BuildPatternRecheckExplanation(s.FlakyCells, s.PassCells, s.TotalCells);
            }

            return s;
        }

        /// <summary>
        /// LPDDR5 is tested before DDR5 with its own upper bound, as the LPDDR5 label also covers
        /// LPDDR5X at 8533. LPDDR4 is tested before DDR4 because of the substring overlap.
        /// Unrecognised types pass.
        /// </summary>
        private static bool IsClockValidForType(string memType, int clockMHz)
        {
            string t = memType.ToUpperInvariant();
            if (t.Contains("LPDDR5"))
                return clockMHz >= 3200 && clockMHz <= 8533;
            if (t.Contains("DDR5"))
                return clockMHz >= 3200 && clockMHz <= 8400;
            if (t.Contains("LPDDR4"))
                return clockMHz >= 1600 && clockMHz <= 4266;
            // Ranges are inclusive, e.g. DDR4 at 3200 passes while 1333 fails; callers skip zero
            // clocks.
            if (t.Contains("DDR4"))
                return clockMHz >= 1600 && clockMHz <= 5333;
            if (t.Contains("DDR3"))
                return clockMHz >= 800 && clockMHz <= 2133;
            if (t.Contains("DDR2"))
                return clockMHz >= 400 && clockMHz <= 1066;
            return true;
        }

        /// <summary>
        /// Checks a voltage against inclusive per-type ranges. More specific names come first
        /// because of substring overlap: LPDDR5 before DDR5, LPDDR4X before LPDDR4, DDR3L before
        /// DDR3. Unknown types pass. DDR4 at 1.20 V passes, DDR3 at 1.20 V fails.
        /// </summary>
        private static bool IsVoltageValidForType(string memType, double voltageV)
        {
            string t = memType.ToUpperInvariant();
            if (t.Contains("LPDDR5"))
                return voltageV >= 0.45 && voltageV <= 1.3;
            if (t.Contains("LPDDR4X"))
                return voltageV >= 0.9 && voltageV <= 1.2;
            if (t.Contains("LPDDR4"))
                return voltageV >= 1.0 && voltageV <= 1.3;
            if (t.Contains("DDR5"))
                return voltageV >= 1.0 && voltageV <= 1.3;
            if (t.Contains("DDR4"))
                return voltageV >= 1.0 && voltageV <= 1.5;
            if (t.Contains("DDR3L"))
                return voltageV >= 1.2 && voltageV <= 1.5;
            if (t.Contains("DDR3"))
                return voltageV >= 1.35 && voltageV <= 1.65;
            if (t.Contains("DDR2"))
                return voltageV >= 1.6 && voltageV <= 2.0;
            return true;
        }

        /// <summary>
        /// True when either clock is unknown. For onboard LPDDR both clocks only need to lie in the
        /// type's valid range, or else within a ratio of 1.25, so LPDDR5 at 6400 against 3200
        /// passes. Otherwise the slot must be within 15% of the handoff clock: 2666 against 3200
        /// differs by 534, above the 480 allowed.
        /// </summary>
        private static bool AreMemorySpeedsConsistent(string memType, int inspectorMhz, int slotMhz, bool isOnboardLpddr)
        {
            if (inspectorMhz <= 0 || slotMhz <= 0) return true;

            if (isOnboardLpddr)
            {
                if (IsClockValidForType(memType, inspectorMhz) && IsClockValidForType(memType, slotMhz))
                    return true;
                return (double)Math.Max(inspectorMhz, slotMhz) / Math.Min(inspectorMhz, slotMhz) <= 1.25;
            }

            return Math.Abs(slotMhz - inspectorMhz) <= inspectorMhz * 0.15;
        }

        private static bool IsOnboardMemorySlot(MemorySlotInfo slot)
        {
            // Onboard if the decoded form factor says so or the slot name contains the onboard
            // marker in English or Japanese.
            if (slot.FormFactor.Contains("オンボード", StringComparison.Ordinal)) return true;
            return slot.Slot.Contains("on board", StringComparison.OrdinalIgnoreCase)
                || slot.Slot.Contains("オンボード", StringComparison.Ordinal);
        }

        internal static string BuildPhysicalLayoutSummary(MemoryPreDiag diag)
        {
            // No devices gives the not-obtained text, an all-onboard set reports zero replaceable
            // slots plus the device count, otherwise the device count is reported as slots.
            if (diag.Slots.Count == 0) return "未取得";
            if (diag.IsOnboardMemory)
                return $"交換用スロット：0／オンボード構成：{diag.Slots.Count}デバイス（ファームウェア報告・チャンネル分割の可能性）";
            return $"交換用スロット（ファームウェア報告）：{diag.Slots.Count}";
        }

        /// <summary>
        /// Compares Windows capacity with firmware-declared capacity as informational text. Unknown
        /// values give a not-obtained message and equality a same-value message. The gap is
        /// relative to the firmware value: 16 GiB declared against 15.6 GiB seen is 2.5%, within
        /// 5%, so it is described as a common reservation gap; larger gaps get the reference-only
        /// wording.
        /// </summary>
        internal static string BuildCapacityAssessmentText(long installedBytes, long firmwareBytes)
        {
            if (installedBytes <= 0L || firmwareBytes <= 0L)
                return "未取得：容量照合に必要な値が不足しています。";

            string installed = FormatGiB(installedBytes);
            string firmware = FormatGiB(firmwareBytes);
            if (installedBytes == firmwareBytes)
                return "Windows使用可能容量とファームウェア報告容量は同値です（" + installed + "）。";

            long diffBytes = Math.Abs(firmwareBytes - installedBytes);
            string diffStr = FormatGiB(diffBytes);
            double diffPercent = (double)diffBytes / firmwareBytes * 100d;
            if (diffPercent <= 5d)
            {
                return $"ファームウェア報告（搭載として報告）：{firmware}、Windows使用可能：{installed}。" +
                       $"差（約{diffStr}・{diffPercent:F1}%）はGPU・ハードウェア予約などで説明できる一般的な範囲です。";
            }
            return $"ファームウェア報告：{firmware}、Windows使用可能：{installed}（差 {diffPercent:F0}%）。" +
                   "※参考情報です。差が大きい場合は構成や予約領域の影響を確認してください。";
        }

        /// <summary>
        /// Returns the type for display, or the not-obtained text when unknown. An LPDDR5 type
        /// without an X is shown as a possible LPDDR5X estimate when the voltage text starts with
        /// "0.5", as RunPreDiag writes for 500 to 599 mV, or when the part number starts with the
        /// prefix checked below.
        /// </summary>
        internal static string FormatMemoryTypeForDisplay(MemorySlotInfo slot)
        {
            string type = slot.MemoryType;
            if (string.IsNullOrWhiteSpace(type) || type == "不明")
                return "未取得";

            if (type.Contains("LPDDR5", StringComparison.OrdinalIgnoreCase) && !type.Contains('X', StringComparison.OrdinalIgnoreCase))
            {
                if (slot.Voltage.StartsWith("0.5", StringComparison.Ordinal)
                    || slot.PartNumber.StartsWith("K3KL", StringComparison.OrdinalIgnoreCase))
                {
                    return "推定情報：LPDDR5系（LPDDR5Xの可能性あり／SMBIOS上は" + type + "）";
                }
            }
            return type;
        }

        private static string PatternName(TestPattern p)
        {
            // Display names for status messages; any other value falls back to the enum name.
            switch (p)
            {
                case TestPattern.WalkingBit: return "Walking Bit";
                case TestPattern.Checkerboard: return "Checkerboard";
                case TestPattern.Random: return "Random";
                case TestPattern.MarchC: return "March C-";
                case TestPattern.SlidingDiag: return "Sliding Diagonal";
                default: return p.ToString();
            }
        }

        /// <summary>
        /// Owns one test buffer, its pin handle and whether VirtualLock succeeded. Dispose unlocks
        /// only a locked region and then frees the pin so the array can be collected; for a region
        /// whose allocation failed the handle is unallocated and Dispose does nothing.
        /// </summary>
        private sealed class TestRegion : IDisposable
        {
            public GCHandle Handle;
            public bool Locked;
            public byte[] Buffer = Array.Empty<byte>();

            public void Dispose()
            {
                if (Locked && Handle.IsAllocated)
                {
                    try
                    {
                        VirtualUnlock(Handle.AddrOfPinnedObject(), (nuint)Buffer.Length);
                    }
                    catch
                    {
                    }
                }
                if (Handle.IsAllocated)
                    Handle.Free();
            }
        }
    }
}
