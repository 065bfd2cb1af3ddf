/*
 * Validates a PC's installed memory in three stages that share one instance. RunPreDiag reads
 * module and capacity data over WMI into a MemoryPreDiag, flagging capacity, generation and clock
 * differences, with generation checked against an optional memory type handed over from the
 * inspection tool. RunPatternTestAsync sizes a test window from free memory and allocates pinned
 * buffers split into bands. It then writes patterns to a 1024-cell grid, reads them back, and
 * records the run's conditions in LastTestRun. BuildSummary should follow both, since it reads
 * LastTestRun and the cell results, runs a copy-bandwidth measurement and produces the Japanese
 * verdict text; static helpers estimate run times and build display labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Management;
using System.Text.RegularExpressions;
using CALRIVAN.MemoryDiagnostics;

namespace HG_Memory_Validator
{
    public class MemoryValidator
    {
        /// <summary>
        /// VirtualLock and VirtualUnlock bracket each pinned test buffer (see TestRegion and
        /// AllocateTestRegions); SetProcessWorkingSetSize and GetCurrentProcess are called only
        /// from GetAvailableTestMemory.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)] static extern bool VirtualLock(nint lpAddress, nuint dwSize);
        [DllImport("kernel32.dll", SetLastError = true)] static extern bool VirtualUnlock(nint lpAddress, nuint dwSize);
        [DllImport("kernel32.dll", SetLastError = true)] static extern bool SetProcessWorkingSetSize(nint hProcess, nuint dwMinimumWorkingSetSize, nuint dwMaximumWorkingSetSize);
        [DllImport("kernel32.dll")] static extern nint GetCurrentProcess();

        /// <summary>
        /// Number of result cells per run; band counts are reduced to a divisor of this so each
        /// region holds the same whole number of cells, and RunSinglePattern walks exactly this
        /// many cells per pattern.
        /// </summary>
        const int GRID_CELLS = 1024;
        /// <summary>
        /// Kept out of the test window: subtracted from free memory before sizing, and also used as
        /// the minimum Quick window in ComputeTestWindowBytes.
        /// </summary>
        const long RESERVE_BYTES        = 256L * 1024 * 1024;
        /// <summary>
        /// Applied only in Wide mode, after its 25%-of-usable share is computed; e.g. 500 GiB
        /// usable would want 125 GiB and is cut to this cap.
        /// </summary>
        const long WIDE_WINDOW_MAX_BYTES = 96L * 1024 * 1024 * 1024; // ワイドスポット上限（約96 GiB）
        /// <summary>
        /// Floor on cell size: AllocateTestRegions makes each region at least this times its cell
        /// count, and BuildSummary uses it to estimate tested bytes when no run info exists.
        /// </summary>
        const long MIN_CELL_BYTES = 4096; // 4 KiB minimum per cell
        /// <summary>
        /// Slice size for the write/read-back loop; the scratch arrays in RunSinglePattern and
        /// TestSingleCell have this size, so a larger cell is checked slice by slice.
        /// </summary>
        const int PATTERN_CHUNK_BYTES = 1024 * 1024; // 1 MiB chunks for pattern compare
        /// <summary>
        /// Five percent, used as the capacity mismatch threshold in RunPreDiag,
        /// NormalizeOnboardFirmwareCapacity and BuildCapacityAssessmentText, and as the per-band
        /// overhead factor in EstimateWideDuration.
        /// </summary>
        const double CAPACITY_TOLERANCE = 0.05;

        /// <summary>
        /// Used only by the duration estimates; they must stay equal to the pattern list lengths in
        /// GetModeConfig, or the estimates drift from the real work.
        /// </summary>
        const int QuickPatternCount = 4; // WalkingBit, Checkerboard, Random, MarchC
        const int DetailPatternCount = 5; // + SlidingDiag

        /// <summary>直近のパターンテスト条件（結果の正直な表示・再実行判定用）。</summary>
        public MemoryTestRunInfo? LastTestRun { get; private set; }

        /// <summary>
        /// Raised from the thread-pool task inside RunPatternTestAsync, so WPF handlers must
        /// dispatch to the UI thread; CellUpdated passes the same live list that later patterns
        /// keep changing.
        /// </summary>
        public event Action<List<MemoryCellResult>>? CellUpdated;
        public event Action<string>? StatusChanged;
        public event Action<double>? ProgressChanged;

        // ── 引き継ぎペイロード妥当性チェック ─────────────────

        public static bool IsValidInspectorHandoff(MemoryHandoffPayload? h)
        {
            // A handoff counts as linked only when it names a memory type; clock, voltage and
            // bench values alone are not enough, and BuildSummary skips the spec comparison
            // otherwise.
            if (h == null) return false;
            return !IsMissingHandoffValue(h.MemoryType);
        }

        /// <summary>
        /// Binary gigabytes with one decimal: 17179869184 bytes gives 16.0 GiB.
        /// </summary>
        public static string FormatGiB(long bytes) => $"{bytes / (double)(1024L * 1024 * 1024):F1} GiB";

        public static string BuildInspectorBenchNote(MemoryHandoffPayload? h)
        {
            // Returns an empty string when there is no positive read figure; a write figure is
            // appended only when it is also positive, and both are rounded to whole MB/s.
            if (h == null || h.BenchReadMBs <= 0) return "";
            var extra = h.BenchWriteMBs > 0 ? $" / 書き込み {h.BenchWriteMBs:F0} MB/s" : "";
            return $"CALRIVAN PC Inspector 実測：読み込み {h.BenchReadMBs:F0} MB/s{extra}（本検証では再計測しません）";
        }

        /// <summary>
        /// The three counts are inserted as given; the text tells the user that flaky cells do not
        /// imply fake memory and points to the detail mode for a closer look.
        /// </summary>
        public static string BuildPatternRecheckExplanation(int flaky, int pass, int total) =>
            $"テスト領域 {total} か所のうち {pass} か所は正常でしたが、{flaky} か所で散発的なエラー（パスによって結果が変わる）が検出されました。\n\n" +
            "これはメモリが偽物であることを意味するものではありません。\n" +
            "熱や負荷の影響で一時的に不安定になっている可能性があります。\n" +
            "詳細テスト（CPU負荷あり・5パス）を実行すると、より正確に判断できます。";

        /// <summary>
        /// One-line banner form of the explanation above, built from the same three counts.
        /// </summary>
        public static string BuildPatternRecheckBannerLine(int flaky, int pass, int total) =>
            $"{total}か所中{pass}か所は正常です。{flaky}か所の散発的エラーは再確認をお勧めしますが、メモリが偽物である可能性は低いです。";

        public static string  BuildDetailTestRecommendPlainText(MemoryValidationSummary s)
        {
            // Detail runs get no extra suggestion; Wide runs are pointed to Detail; Quick and any
            // other mode are pointed to Wide or Detail.
            var detailOpt = s.TestMode == MemoryTestMode.Detail
                ? ""
                : s.TestMode == MemoryTestMode.Wide
                    ? "詳細テスト（5パス・CPU負荷あり）を実行すると、熱依存の散発的エラーを検出できる可能性が高まります。"
                    : "ワイドスポットまたは詳細テストを実行すると、より広いメモリ領域を検査できます。";

            // Prefers the label recorded for the run and falls back to one built from mode and
            // pass count when it is empty.
            var executed = !string.IsNullOrEmpty(s.TestModeLabel) ? s.TestModeLabel : ModeDisplayNameWithPasses(s.TestMode, s.PassCount);
            // An allocation failure replaces the whole result text, since the cell counts carry no
            // meaning when no pattern was run.
            if (s.TestAllocationFailed)
            {
                return "【いまの結果】\n" +
                       executed + "は完了できませんでした。\n" +
                       (!string.IsNullOrEmpty(s.TestAllocationReason)
                           ? s.TestAllocationReason + "\n"
                           : "メモリ領域の確保に失敗したため、パターンテストを実行できませんでした。\n") +
                       "\n" +
                       "【推奨】\n" +
                       "他のアプリを閉じてから、同じモードで再試行してください。";
            }

            // The coverage clause appears only when CoveragePercent is positive, and the no-error
            // sentence only when there are neither failed nor flaky cells, so a flaky-only result
            // says neither.
            return "【いまの結果】\n" +
                   $"{executed}で {s.TotalCells} か所を検査しました" +
                   (s.CoveragePercent > 0 ? $"（空きメモリの約 {s.CoveragePercent:F0}% ／ {s.TestWindowGiB:F1} GiB の範囲・{s.BandCount} 検査領域）" : "") +
                   "。" +
                   ((s.FailCells == 0 && s.FlakyCells == 0) ? "明確なエラーは見つかりませんでした。" : "") +
                   "\n\n" +
                   "【任意の次のステップ】\n" +
                   detailOpt + (string.IsNullOrEmpty(detailOpt) ? "" : "\n") +
                   "問題がなければ、必ずしも実施する必要はありません。";
        }

        /// <summary>
        /// Any mode other than Wide or Detail is labelled as the quick check.
        /// </summary>
        public static string ModeDisplayName(MemoryTestMode mode) => mode switch
        {
            MemoryTestMode.Wide => "ワイドスポット",
            MemoryTestMode.Detail => "詳細テスト",
            _ => "クイックチェック"
        };

        public static string ModeDisplayNameWithPasses(MemoryTestMode mode, int passes) =>
            $"{ModeDisplayName(mode)}（{passes}パス）";

        /// <summary>
        /// Same formula as the quick estimate, but each band adds 5% overhead and 35 s are fixed.
        /// Example with no handoff (6000 MB/s) and a 4 GiB Wide window: 2 bands, 4×1024×4×2 = 32768
        /// MB, /6000 ≈ 5.46 s ×1.1 ≈ 6.0 s +35 ≈ 41 s, i.e. 0.51 to 1.16 minutes, which
        /// FormatDurationRange prints as 1〜2分.
        /// </summary>
        public static string EstimateWideDuration(long availableBytes, MemoryHandoffPayload? handoff)
        {
            var w = ComputeTestWindowBytes(MemoryTestMode.Wide, availableBytes);
            var bands = ComputeBandCount(MemoryTestMode.Wide, w);
            var gib = w / (double)(1024L * 1024 * 1024);
            var mbPerPass = gib * 1024 * QuickPatternCount * 2;
            var mbps = EstimateTestMbps(handoff);
            var sec = mbPerPass / mbps * (1 + bands * CAPACITY_TOLERANCE) + 35;
            return FormatDurationRange(sec / 60 * 0.75, sec / 60 * 1.7);
        }

        /// <summary>
        /// Forces at least half a minute and a span of at least half a minute, then rounds outward
        /// to whole minutes below an hour or to whole hours otherwise; equal bounds print as one
        /// approximate value. Example: 70 to 150 minutes becomes 1.17 to 2.5 hours, shown as 1〜3時間.
        /// </summary>
        public static string FormatDurationRange(double minMinutes, double maxMinutes)
        {
            minMinutes = Math.Max(0.5, minMinutes);
            maxMinutes = Math.Max(minMinutes + 0.5, maxMinutes);
            if (maxMinutes < 60)
            {
                // Example: 0.5 to 1.0 minutes gives lo 1 (floor 0 raised to 1) and hi 1, so the
                // result is 約1分.
                var lo = Math.Max(1, (int)Math.Floor(minMinutes));
                var hi = Math.Max(lo, (int)Math.Ceiling(maxMinutes));
                return lo < hi ? $"{lo}〜{hi}分" : $"約{hi}分";
            }

            var hMin = minMinutes / 60;
            var hMax = maxMinutes / 60;
            var loH = Math.Max(1, (int)Math.Floor(hMin));
            var hiH = Math.Max(loH, (int)Math.Ceiling(hMax));
            return loH < hiH ? $"{loH}〜{hiH}時間" : $"約{hiH}時間";
        }

        /// <summary>検証ページ表示用：いま検査に使える空きメモリ（予約分を差し引き）。</summary>
        public static long QueryAvailableTestBytes() =>
            Math.Max(GetAvailableTestMemory() - RESERVE_BYTES, 0);

        /// <summary>
        /// Uses 75% of the handoff's read speed when one is given, else a fixed 6000 MB/s; all
        /// three duration estimates divide by this.
        /// </summary>
        private static double EstimateTestMbps(MemoryHandoffPayload? handoff)
        {
            if (handoff != null && handoff.BenchReadMBs > 0)
                return handoff.BenchReadMBs * 0.75;
            return 6000;
        }

        /// <summary>
        /// Counts each pattern as one write and one read-back of the whole window for a single
        /// pass, then adds 25 s. Example at 6000 MB/s with a 2 GiB window: 16384 MB / 6000 ≈ 2.7 s
        /// + 25 ≈ 27.7 s, so 0.32 to 0.69 minutes, printed as 約1分.
        /// </summary>
        public static string EstimateQuickCheckDuration(long availableBytes, MemoryHandoffPayload? handoff)
        {
            var window = ComputeTestWindowBytes(MemoryTestMode.Quick, availableBytes);
            var gib = window / (double)(1024L * 1024 * 1024);
            var mbPerPass = gib * 1024 * QuickPatternCount * 2;
            var mbps = EstimateTestMbps(handoff);
            var sec = mbPerPass / mbps + 25;
            return FormatDurationRange(sec / 60 * 0.7, sec / 60 * 1.5);
        }

        /// <summary>
        /// Five patterns over five passes, each written and read back, plus 4% per band and 90 s
        /// fixed. Example at 6000 MB/s with a 14 GiB window and 8 bands: 716800 MB / 6000 ≈ 119.5 s
        /// ×1.32 ≈ 157.7 s +90 ≈ 247.7 s, i.e. 3.3 to 6.6 minutes, printed as 3〜7分.
        /// </summary>
        public static string EstimateDetailDuration(long availableBytes, MemoryHandoffPayload? handoff)
        {
            var window = ComputeTestWindowBytes(MemoryTestMode.Detail, availableBytes);
            var bands = ComputeBandCount(MemoryTestMode.Detail, window);
            var gib = window / (double)(1024L * 1024 * 1024);
            var mbPerPass = gib * 1024 * DetailPatternCount * 5 * 2;
            var mbps = EstimateTestMbps(handoff);
            var sec = mbPerPass / mbps * (1 + bands * 0.04) + 90;
            return FormatDurationRange(sec / 60 * 0.8, sec / 60 * 1.6);
        }

        /// <summary>
        /// Treats blank text and the three placeholder strings the handoff uses for not-acquired or
        /// not-measured values as absent.
        /// </summary>
        private static bool IsMissingHandoffValue(string? s) =>
            string.IsNullOrWhiteSpace(s) || s is "未取得" or "未計測" or "計測不可";

        /// <summary>
        /// Detail runs five passes with CPU stress and adds SlidingDiag; every other mode runs one
        /// pass of the first four patterns without stress. The first listed pattern is the one
        /// RecheckBorderlineCells reuses.
        /// </summary>
        private static (int passes, bool withCpuStress, TestPattern[] patterns) GetModeConfig(MemoryTestMode mode)
        {
            if (mode == MemoryTestMode.Detail)
                return (5, true,
                    [TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC, TestPattern.SlidingDiag]);
            return (1, false,
                [TestPattern.WalkingBit, TestPattern.Checkerboard, TestPattern.Random, TestPattern.MarchC]);
        }

        /// <summary>空きメモリと実行モードから、パターン検査範囲を決める。</summary>
        private static long ComputeTestWindowBytes(MemoryTestMode mode, long usableBytes)
        {
            // Negative input is clamped to zero, and 16 KiB or less yields an empty window, which
            // RunPatternTestAsync reports as insufficient memory.
            usableBytes = Math.Max(0, usableBytes);
            if (usableBytes <= 16 * 1024)
                return 0;

            // Example with 16 GiB usable: Quick wants max(256 MiB, 1.92 GiB) = 1.92 GiB, Wide
            // max(512 MiB, 4 GiB) = 4 GiB, Detail 14.08 GiB; the final Min keeps the floors from
            // exceeding what is usable, e.g. 200 MiB usable gives a 200 MiB Quick window.
            long want = mode switch
            {
                MemoryTestMode.Quick => Math.Max(RESERVE_BYTES, (long)(usableBytes * 0.12)),
                MemoryTestMode.Wide => Math.Max(512L * 1024 * 1024, (long)(usableBytes * 0.25)),
                MemoryTestMode.Detail => (long)(usableBytes * 0.88),
                _ => usableBytes / 2
            };

            if (mode == MemoryTestMode.Wide)
                want = Math.Min(want, WIDE_WINDOW_MAX_BYTES);

            return Math.Min(want, usableBytes);
        }

        /// <summary>検査領域の本数を、実行モードと検査範囲の大きさから決める。</summary>
        private static int ComputeBandCount(MemoryTestMode mode, long windowBytes)
        {
            // Larger windows get more bands; example: a 20 GiB Wide window is at least 16 and
            // below 64 GiB, so 4 bands, and a 14 GiB Detail window gets 8.
            var gib = windowBytes / (double)(1024L * 1024 * 1024);
            int target;
            switch (mode)
            {
                case MemoryTestMode.Quick:
                    target = gib >= 8 ? 4 : 2;
                    break;
                case MemoryTestMode.Wide:
                    target = gib >= 64 ? 8 : gib >= 16 ? 4 : 2;
                    break;
                case MemoryTestMode.Detail:
                    target = gib >= 32 ? 16 : gib >= 8 ? 8 : 4;
                    break;
                default:
                    target = 4;
                    break;
            }
            var bands = target;
            // Halving keeps the count a divisor of GRID_CELLS, so GRID_CELLS / bands is a whole
            // number of cells per region; the result is at least 1.
            while (bands > 1 && GRID_CELLS % bands != 0)
                bands /= 2;
            return Math.Max(1, bands);
        }

        private static int ParseSlotSpeedMHz(string? speed)
        {
            // Takes the first run of digits, so "3200 MHz" yields 3200; no digits, or a number too
            // large for int, gives 0, which callers treat as unknown.
            var m = Regex.Match(speed ?? "", @"\d+");
            return m.Success && int.TryParse(m.Value, out var mhz) ? mhz : 0;
        }

        /// <summary>
        /// Prefers the operational speed already set on the slot and falls back to parsing its
        /// Speed text.
        /// </summary>
        private static int ParseSlotOperationalMtPerSec(MemorySlotInfo slot) =>
            slot.OperationalSpeedMts > 0 ? slot.OperationalSpeedMts : ParseSlotSpeedMHz(slot.Speed);

        private static string BuildSlotDisplayName(string? deviceLocator, string? bankLabel,
            int index, IReadOnlyList<MemorySlotInfo> existing)
        {
            // A blank locator becomes a one-based slot label; a bank label that differs from the
            // locator, ignoring case, is appended after a slash.
            var loc = string.IsNullOrWhiteSpace(deviceLocator) ? $"スロット {index + 1}" : deviceLocator.Trim();
            var bank = bankLabel?.Trim() ?? "";
            if (!string.IsNullOrEmpty(bank) && !string.Equals(bank, loc, StringComparison.OrdinalIgnoreCase))
                loc = $"{loc} / {bank}";
            // If that name is already taken by an earlier slot, the one-based index label is used
            // with the raw locator in parentheses, so duplicate locators from WMI still produce
            // different names.
            if (existing.Any(s => string.Equals(s.Slot, loc, StringComparison.OrdinalIgnoreCase)))
                loc = $"スロット {index + 1}（{deviceLocator?.Trim()}）";
            return loc;
        }

        /// <summary>空きメモリを領域ごとに確保する。Pinned + VirtualLock を各領域に適用する。</summary>
        private sealed class TestRegion : IDisposable
        {
            /// <summary>
            /// Buffer is the managed test array; Handle pins it so its address stays fixed for
            /// VirtualLock; Locked records whether the lock call succeeded, so Dispose unlocks only
            /// what was locked.
            /// </summary>
            public byte[] Buffer = [];
            public GCHandle Handle;
            public bool Locked;

            public void Dispose()
            {
                // Unlock errors are swallowed so the pin handle is still freed below.
                if (Locked && Handle.IsAllocated)
                {
                    try { VirtualUnlock(Handle.AddrOfPinnedObject(), (nuint)Buffer.Length); } catch { }
                }
                if (Handle.IsAllocated) Handle.Free();
            }
        }

        private static List<TestRegion> AllocateTestRegions(
            int bandCount, long windowBytes, long usableBytes)
        {
            // Repeats the divisor normalisation of ComputeBandCount so the cell-to-region mapping
            // stays whole for any bandCount passed in.
            bandCount = Math.Max(1, bandCount);
            while (bandCount > 1 && GRID_CELLS % bandCount != 0)
                bandCount /= 2;

            // Region size is the per-band share, raised to hold GRID_CELLS / bandCount cells of
            // MIN_CELL_BYTES, then capped by an even share of usable memory and a bound 1 MiB
            // under the int array limit. Example: a 26.4 GiB Detail window in 8 bands wants 3.3
            // GiB each but gets just under 2 GiB, so less than requested is tested;
            // RunPatternTestAsync reads the real size back from the buffer lengths.
            var perBand = windowBytes / bandCount;
            var minForRegion = MIN_CELL_BYTES * (GRID_CELLS / bandCount);
            var desired = Math.Max(perBand, minForRegion);
            var maxPerRegion = Math.Min(int.MaxValue - 1024 * 1024, Math.Max(minForRegion, usableBytes / bandCount));
            var regionSize = Math.Min(desired, maxPerRegion);
            var regions = new List<TestRegion>(bandCount);

            // .NET配列のサイズ上限（約2 GiB）を超えないよう、各領域のサイズを制限して確保する。
            var chunkSize = (int)Math.Min(regionSize, int.MaxValue);
            for (var i = 0; i < bandCount; i++)
            {
                // From the second region on, a forced blocking full collection and a finalizer
                // wait run first, so garbage in the process is reclaimed before the next large
                // array is requested.
                if (i > 0)
                {
                    GC.Collect(2, GCCollectionMode.Forced, blocking: true);
                    GC.WaitForPendingFinalizers();
                }
                var region = new TestRegion();
                try
                {
                    region.Buffer = new byte[chunkSize];
                    region.Handle = GCHandle.Alloc(region.Buffer, GCHandleType.Pinned);
                    var ptr = region.Handle.AddrOfPinnedObject();
                    // The region is kept whether or not the lock succeeds; Locked only decides
                    // whether Dispose calls VirtualUnlock.
                    region.Locked = VirtualLock(ptr, (nuint)region.Buffer.Length);
                    regions.Add(region);
                }
                catch (OutOfMemoryException)
                {
                    // A partial result is accepted: once at least one region exists the loop stops
                    // and the test runs over fewer regions; if the very first allocation runs out
                    // of memory, the exception goes to the caller.
                    region.Dispose();
                    if (regions.Count >= 1)
                        break;
                    throw;
                }
            }

            if (regions.Count == 0)
                throw new OutOfMemoryException("テスト用メモリを確保できませんでした。");

            return regions;
        }

        // ── メモリ事前診断 ─────────────────────────────────

        /// <summary>WMI からメモリ構成を取得し、容量・規格・クロックの事前診断を行う。</summary>
        public MemoryPreDiag RunPreDiag(string? inspectorMemType = null)
        {
            // Every query and parse runs inside one try with an empty catch, so a WMI failure
            // returns whatever has been filled in so far rather than throwing.
            var diag = new MemoryPreDiag();
            try
            {
                using var osearch = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                // If several rows come back the last one wins; this total is what Windows reports
                // as physical memory and is compared below with the sum of module capacities.
                foreach (ManagementObject obj in osearch.Get())
                {
                    diag.TotalInstalledBytes = Convert.ToInt64(obj["TotalPhysicalMemory"]);
                    diag.WindowsRecognized = FormatGiB(diag.TotalInstalledBytes);
                }

                using var msearch = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
                foreach (ManagementObject obj in msearch.Get())
                {
                    // The index is taken before the slot is added, so it is zero-based per WMI
                    // row, and BuildSlotDisplayName sees only earlier slots.
                    var slotIndex = diag.Slots.Count;
                    var deviceLocator = obj["DeviceLocator"]?.ToString() ?? "";
                    var bankLabel = obj["BankLabel"]?.ToString() ?? "";
                    var slot = new MemorySlotInfo
                    {
                        Slot = BuildSlotDisplayName(deviceLocator, bankLabel, slotIndex, diag.Slots),
                        Manufacturer = obj["Manufacturer"]?.ToString()?.Trim() ?? "不明",
                        PartNumber = obj["PartNumber"]?.ToString()?.Trim() ?? "不明",
                        SerialNumber = obj["SerialNumber"]?.ToString()?.Trim() ?? "不明",
                        CapacityBytes = Convert.ToInt64(obj["Capacity"] ?? 0L)
                    };

                    // Failed parses leave both speeds at zero, and ApplyWmiSpeeds receives them as
                    // they are.
                    uint wmiCfg = 0, wmiMax = 0;
                    uint.TryParse(obj["ConfiguredClockSpeed"]?.ToString(), out wmiCfg);
                    uint.TryParse(obj["Speed"]?.ToString(), out wmiMax);

                    // Both codes are passed so the SMBIOS value can be preferred (see
                    // DecodeMemoryType); the form factor decode then needs the decoded type name.
                    uint typeCode = Convert.ToUInt32(obj["MemoryType"] ?? 0u);
                    uint smBios = Convert.ToUInt32(obj["SMBIOSMemoryType"] ?? 0u);
                    slot.MemoryType = DecodeMemoryType(typeCode, smBios);
                    uint ffCode = Convert.ToUInt32(obj["FormFactor"] ?? 0u);
                    slot.FormFactor = DecodeFormFactor(ffCode, slot.MemoryType);
                    try
                    {
                        // ConfiguredVoltage is in millivolts, so 1200 becomes "1.20 V"; zero or a
                        // conversion error gives the unknown label, and BuildSummary later parses
                        // the number back out of this text.
                        var v = Convert.ToUInt32(obj["ConfiguredVoltage"] ?? 0u);
                        slot.Voltage = v > 0 ? $"{v / 1000.0:F2} V" : "不明";
                    }
                    catch { slot.Voltage = "不明"; }

                    MemorySpeedHelper.ApplyWmiSpeeds(slot, wmiCfg, wmiMax);
                    diag.Slots.Add(slot);
                    // Summed from each module's reported capacity, this declared total is what
                    // gets compared with TotalInstalledBytes.
                    diag.TotalSpdDeclaredBytes += slot.CapacityBytes;
                }

                // Onboard is decided first because NormalizeOnboardFirmwareCapacity acts only on
                // onboard layouts, and it in turn must run before the assessment text and mismatch
                // check below read TotalSpdDeclaredBytes.
                diag.IsOnboardMemory = diag.Slots.Count > 0 &&
                    (diag.Slots.All(IsOnboardMemorySlot) ||
                     MemorySpeedHelper.IsOnboardChannelSplitLayout(diag.Slots));
                NormalizeOnboardFirmwareCapacity(diag);
                diag.PhysicalLayoutSummary = BuildPhysicalLayoutSummary(diag);
                diag.SpeedInterpretationNote = MemorySpeedHelper.BuildSpeedInterpretationNote(diag.Slots) ?? "";
                diag.CapacityAssessmentInfo = BuildCapacityAssessmentText(diag.TotalInstalledBytes, diag.TotalSpdDeclaredBytes);

                if (diag.TotalInstalledBytes > 0 && diag.TotalSpdDeclaredBytes > 0)
                {
                    // The gap is measured relative to the module total; example: 16 GiB declared
                    // and 15.2 GiB usable is a 0.8 GiB gap, exactly 5%, not above the tolerance,
                    // so no mismatch is flagged.
                    double diff = Math.Abs(diag.TotalInstalledBytes - diag.TotalSpdDeclaredBytes);
                    double ratio = diff / diag.TotalSpdDeclaredBytes;
                    if (ratio > CAPACITY_TOLERANCE)
                    {
                        diag.CapacityMismatch = true;
                        var windowsGb = FormatGiB(diag.TotalInstalledBytes);
                        var declaredGb = FormatGiB(diag.TotalSpdDeclaredBytes);
                        diag.CapacityMismatchReason =
                            $"メモリチップ自身は合計 {declaredGb} と申告していますが、" +
                            $"Windowsが実際に認識している容量は {windowsGb} です。\n" +
                            $"差異が {ratio * 100:F0}% あり、誤差の許容範囲（5%）を超えています。\n" +
                            $"※参考情報です。OSの予約領域や構成の違いでも差が出ることがあります。";
                    }
                }

                // Compares only generation digits, so "LPDDR5" and "DDR5" both give 5 and agree; a
                // type with no digit after DDR, or an unknown one, yields 0 and is skipped rather
                // than counted as a mismatch.
                if (!IsMissingHandoffValue(inspectorMemType) && diag.Slots.Count > 0)
                {
                    var inspType = inspectorMemType!;
                    var inspGen = ExtractDdrGen(inspType.ToUpper());
                    var mismatched = new List<string>();
                    foreach (var slot in MemoryPreDiagDisplayHelper.GetSpecCheckSlots(diag))
                    {
                        var slotGen = ExtractDdrGen(slot.MemoryType.ToUpper());
                        if (slotGen > 0 && inspGen > 0 && slotGen != inspGen)
                            mismatched.Add($"{slot.Slot}={slot.MemoryType}");
                    }
                    if (mismatched.Count > 0)
                    {
                        diag.TypeMismatch = true;
                        diag.TypeMismatchReason =
                            $"CALRIVAN PC Inspector では「{inspType}」と報告されていましたが、" +
                            $"次のスロットで異なる世代が検出されました：{string.Join("、", mismatched)}。\n" +
                            $"※参考情報です。表記の違いや取得できないスロットでも差が出ることがあります。";
                    }
                }

                // Onboard memory and single-slot systems skip the speed comparison; unknown speeds
                // (0) are dropped, and a mismatch is flagged only when two or more distinct known
                // speeds remain, listed in ascending order.
                if (diag.Slots.Count > 1 && !diag.IsOnboardMemory)
                {
                    var clockGroups = diag.Slots
                        .Select(ParseSlotOperationalMtPerSec)
                        .Where(mt => mt > 0)
                        .Distinct()
                        .OrderBy(mt => mt)
                        .ToList();
                    if (clockGroups.Count > 1)
                    {
                        diag.SlotSpeedMismatch = true;
                        diag.SlotSpeedMismatchReason =
                            $"スロット間で動作クロックが異なります（{string.Join(" / ", clockGroups.Select(s => $"{s} MT/s"))}）。" +
                            "増設メモリではよくある構成です。最も遅い速度に合わせて動作します。";
                    }
                }
            }
            catch { }
            return diag;
        }

        /// <summary>
        /// The SMBIOS type code is checked first against the table; only when it matches none of
        /// the listed values is the MemoryType code tried with the same table, and a miss in both
        /// gives the unknown label.
        /// </summary>
        private static string DecodeMemoryType(uint code, uint smBios) => smBios switch
        {
            18 => "DDR", 19 => "DDR2", 24 => "DDR3", 26 => "DDR4",
            27 => "LPDDR", 28 => "LPDDR2", 29 => "LPDDR3", 30 => "LPDDR4",
            34 => "DDR5", 35 => "LPDDR5",
            _ => code switch
            {
                18 => "DDR", 19 => "DDR2", 24 => "DDR3", 26 => "DDR4",
                27 => "LPDDR", 28 => "LPDDR2", 29 => "LPDDR3", 30 => "LPDDR4",
                34 => "DDR5", 35 => "LPDDR5", _ => "不明"
            }
        };

        /// <summary>
        /// Row of Chips is shown as onboard only for LPDDR types, otherwise as SO-DIMM;
        /// IsOnboardMemorySlot and the LPDDR note in BuildSummary look for these strings, so
        /// changing them changes those results.
        /// </summary>
        private static string DecodeFormFactor(uint code, string memoryType) => code switch
        {
            // SMBIOS タイプ 17 では 12 = Row of Chips（基板実装）
            12 => memoryType != null && memoryType.StartsWith("LPDDR")
                ? "オンボード（Row of Chips）"
                : "SO-DIMM",
            8 => "DIMM", 13 => "SRIMM", _ => "不明"
        };

        /// <summary>
        /// Matches the first "DDR" followed by a digit anywhere in the text, so "LPDDR4X" gives 4;
        /// callers upper-case the input first because the match is case-sensitive.
        /// </summary>
        private static int ExtractDdrGen(string s)
        {
            var m = Regex.Match(s, @"DDR(\d)");
            return m.Success && int.TryParse(m.Groups[1].Value, out var g) ? g : 0;
        }

        // ── パターンテスト本体 ────────────────────────────────

        public async Task<List<MemoryCellResult>> RunPatternTestAsync(
            MemoryTestMode mode, CancellationToken ct)
        {
            // All sizing and allocation happen inside Task.Run, so free memory is read when the
            // test actually starts. LastTestRun is replaced before any early return, so a failed
            // allocation still leaves a record that BuildSummary turns into a failure verdict; the
            // returned cells are then untouched.
            var (passes, withCpuStress, patterns) = GetModeConfig(mode);

            StatusChanged?.Invoke("テスト領域を確保中...");
            // One result object per grid cell, created before the background task; the same list
            // is filled by RunSinglePattern, raised through CellUpdated and returned.
            var cells = Enumerable.Range(0, GRID_CELLS)
                .Select(i => new MemoryCellResult { CellIndex = i }).ToList();

            await Task.Run(async () =>
            {
                var availableBytes = GetAvailableTestMemory();
                // Same reserve subtraction as QueryAvailableTestBytes, so the page estimates and
                // the real window are sized on the same basis.
                var usableBytes = Math.Max(0, availableBytes - RESERVE_BYTES);
                var windowBytes = ComputeTestWindowBytes(mode, usableBytes);
                var bandCount = ComputeBandCount(mode, windowBytes);

                LastTestRun = new MemoryTestRunInfo
                {
                    Mode = mode,
                    ModeLabel = ModeDisplayNameWithPasses(mode, passes),
                    PassCount = passes
                };

                if (windowBytes <= 0)
                {
                    LastTestRun.AllocationFailed = true;
                    LastTestRun.FailureReason = "テスト可能な空きメモリが不足しています。";
                    StatusChanged?.Invoke(LastTestRun.FailureReason);
                    return;
                }

                List<TestRegion> regions;
                try
                {
                    regions = AllocateTestRegions(bandCount, windowBytes, usableBytes);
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

                // Uses the number of regions actually allocated, which can be fewer than bandCount
                // after a partial allocation.
                var cellsPerRegion = GRID_CELLS / regions.Count;
                var actualWindow = regions.Sum(r => (long)r.Buffer.Length);
                // Coverage is measured against all free memory, not the reserve-reduced figure,
                // and capped at 100; example: 4 GiB allocated with 16 GiB free reports 25%.
                var coverage = availableBytes > 0
                    ? Math.Min(100.0, actualWindow * 100.0 / availableBytes)
                    : 0;

                LastTestRun.BandCount = regions.Count;
                LastTestRun.AvailableBytes = availableBytes;
                LastTestRun.WindowBytes = actualWindow;
                LastTestRun.TestedBytes = actualWindow;
                LastTestRun.CoveragePercent = coverage;

                StatusChanged?.Invoke(
                    $"{ModeDisplayName(mode)}：{regions.Count} 検査領域・{FormatGiB(actualWindow)} を確保" +
                    $"（空きの約 {coverage:F0}%）");

                Task? cpuTask = null;
                CancellationTokenSource? cpuCts = null;
                // Stress runs on a linked token so it stops either when the caller cancels or when
                // the pattern loop ends below.
                if (withCpuStress)
                {
                    cpuCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    cpuTask = Task.Run(() => CpuStressLoop(cpuCts.Token), cpuCts.Token);
                    StatusChanged?.Invoke("CPU負荷スレッド起動（熱依存エラー誘発）");
                }

                Exception? patternTestError = null;
                try
                {
                    var patternList = patterns.ToList();
                    // Progress counts pattern runs, not bytes; example: Detail has 5 passes × 5
                    // patterns = 25 steps, so each finished pattern adds 0.04.
                    var totalWork = passes * patternList.Count;
                    var done = 0;

                    for (int pass = 0; pass < passes; pass++)
                    {
                        ct.ThrowIfCancellationRequested();
                        foreach (var pattern in patternList)
                        {
                            ct.ThrowIfCancellationRequested();
                            StatusChanged?.Invoke(
                                $"パス {pass + 1}/{passes}　パターン：{PatternName(pattern)}");
                            RunSinglePattern(regions, cellsPerRegion, pattern, pass, cells, ct);
                            done++;
                            ProgressChanged?.Invoke((double)done / totalWork);
                        }
                    }
                    // After all passes, cells with exactly one failure and at least one pass are
                    // retried with the first pattern and then every pattern; this precedes the
                    // final state loop, so a retry passing throughout turns a would-be flaky cell
                    // into a pass.
                    RecheckBorderlineCells(regions, cellsPerRegion, patternList[0], cells, ct);
                }
                catch (Exception ex)
                {
                    // The error is held rather than rethrown so the regions are released and the
                    // stress task stopped first; this includes cancellation.
                    patternTestError = ex;
                }
                finally
                {
                    foreach (var r in regions)
                        r.Dispose();
                }

                // The stress task is cancelled and awaited after the buffers are freed; its
                // exceptions, including cancellation, are ignored.
                cpuCts?.Cancel();
                if (cpuTask != null)
                {
                    try { await cpuTask; } catch { }
                }
                cpuCts?.Dispose();

                // Rethrows with the original stack trace, so callers see the pattern-loop
                // exception itself, for example OperationCanceledException.
                if (patternTestError != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(patternTestError).Throw();

                // The final state comes from the counts, not from the last pattern's state: both
                // passes and fails make a cell Flaky, only fails make it Fail, only passes make it
                // Pass, and an untested cell keeps its initial state.
                foreach (var c in cells)
                {
                    if (c.FailCount > 0 && c.PassCount > 0)
                        c.State = CellState.Flaky;
                    else if (c.FailCount > 0) c.State = CellState.Fail;
                    else if (c.PassCount > 0) c.State = CellState.Pass;
                }

                StatusChanged?.Invoke("パターンテスト完了");
            }, ct);

            return cells;
        }

        private void RecheckBorderlineCells(
            List<TestRegion> regions, int cellsPerRegion, TestPattern pattern,
            List<MemoryCellResult> cells, CancellationToken ct)
        {
            for (var cellIndex = 0; cellIndex < cells.Count; cellIndex++)
            {
                var cell = cells[cellIndex];
                // Only the borderline case of exactly one failure alongside some passes is
                // retried; cells with two or more failures, or with no passes, keep their counts.
                if (cell.FailCount != 1 || cell.PassCount < 1)
                    continue;
                // The first pattern in both mode lists is WalkingBit, whose bytes do not depend on
                // passIndex; 99 matters only if that order changes. Every pattern is then retried
                // at pass 0 and 99, so a failure under a later pattern is retried with it too; only
                // when all retries succeed does the single failure move into the pass count.
                if (TestSingleCell(regions, cellsPerRegion, cellIndex, pattern, passIndex: 99, ct)
                    && Enum.GetValues<TestPattern>().All(p =>
                        TestSingleCell(regions, cellsPerRegion, cellIndex, p, passIndex: 0, ct)
                        && TestSingleCell(regions, cellsPerRegion, cellIndex, p, passIndex: 99, ct)))
                {
                    cell.FailCount--;
                    cell.PassCount++;
                }
            }
        }

        /// <summary>
        /// Walks all GRID_CELLS cells in order, mapping each to a region and byte range, writing
        /// the pattern a slice at a time and copying it back for comparison. The first mismatching
        /// slice fails the cell; each cell gets one pass or fail count per call, and its State
        /// reflects only this pattern until RunPatternTestAsync recomputes it.
        /// </summary>
        private void RunSinglePattern(
            List<TestRegion> regions, int cellsPerRegion,
            TestPattern pattern, int passIndex,
            List<MemoryCellResult> cells,
            CancellationToken ct)
        {
            if (regions.Count == 0 || cellsPerRegion <= 0)
                return;

            // Scratch buffers are reused for every cell and slice in this call.
            var chunk = new byte[PATTERN_CHUNK_BYTES];
            var compare = new byte[PATTERN_CHUNK_BYTES];

            for (int cellIndex = 0; cellIndex < GRID_CELLS; cellIndex++)
            {
                ct.ThrowIfCancellationRequested();
                // Example with 4 regions of 1 GiB: cellsPerRegion is 256, so cell 300 is cell 44
                // of region 1, with 4 MiB per cell starting at 176 MiB. The Min clamp sends
                // indices past the last full group to the last region when the region count does
                // not divide GRID_CELLS, where the modulo starts again from zero.
                var regionIndex = Math.Min(cellIndex / cellsPerRegion, regions.Count - 1);
                var cellInRegion = cellIndex % cellsPerRegion;
                var region = regions[regionIndex];
                var bytesPerCell = region.Buffer.Length / cellsPerRegion;
                var cellStart = cellInRegion * bytesPerCell;

                // A region too small to give each cell at least one byte, or a range past its end,
                // counts as a failure rather than being skipped.
                if (bytesPerCell <= 0 || cellStart + bytesPerCell > region.Buffer.Length)
                {
                    cells[cellIndex].FailCount++;
                    cells[cellIndex].State = CellState.Fail;
                    continue;
                }

                bool pass = true;
                // Cells larger than one chunk are handled in 1 MiB slices; example: a 4 MiB cell
                // is four slices, and when a size is not a multiple of 1 MiB the last len is the
                // remainder.
                for (int sliceStart = 0; sliceStart < bytesPerCell; sliceStart += PATTERN_CHUNK_BYTES)
                {
                    var len = Math.Min(PATTERN_CHUNK_BYTES, bytesPerCell - sliceStart);
                    FillPatternChunk(chunk, pattern, cellIndex, passIndex, sliceStart, len);

                    try
                    {
                        Buffer.BlockCopy(chunk, 0, region.Buffer, cellStart + sliceStart, len);
                        Buffer.BlockCopy(region.Buffer, cellStart + sliceStart, compare, 0, len);
                        // The read-back goes into a separate array, so the comparison checks what
                        // the region holds rather than the source bytes.
                        if (!chunk.AsSpan(0, len).SequenceEqual(compare.AsSpan(0, len)))
                        {
                            pass = false;
                            break;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown; any other exception during copy or compare
                        // counts as a failed cell.
                        throw;
                    }
                    catch
                    {
                        pass = false;
                        break;
                    }
                }

                if (pass)
                {
                    cells[cellIndex].PassCount++;
                    cells[cellIndex].State = CellState.Pass;
                }
                else
                {
                    cells[cellIndex].FailCount++;
                    cells[cellIndex].State = CellState.Fail;
                }

                // UI updates are batched every 32 cells, the last cell included; with 1024 cells
                // that is 32 events per pattern.
                if (cellIndex % 32 == 31 || cellIndex == 1023)
                    CellUpdated?.Invoke(cells);
            }
        }

        /// <summary>
        /// The output depends only on the arguments, so TestSingleCell can regenerate the same
        /// bytes for a retry. WalkingBit sets one bit chosen by cellIndex mod 8 (cell 3 gives
        /// 0x08); Checkerboard alternates 0x55 and 0xAA by cell parity; MarchC fills zeros on even
        /// passes and 0xFF on odd ones, so a single-pass run writes zeros only.
        /// </summary>
        private static void FillPatternChunk(byte[] buf, TestPattern pattern, int cellIndex, int passIndex, int sliceOffset, int length)
        {
            switch (pattern)
            {
                case TestPattern.WalkingBit:
                {
                    var bit = (byte)(1 << (cellIndex % 8));
                    buf.AsSpan(0, length).Fill(bit);
                    break;
                }
                case TestPattern.Checkerboard:
                {
                    var val = cellIndex % 2 == 0 ? (byte)0x55 : (byte)0xAA;
                    buf.AsSpan(0, length).Fill(val);
                    break;
                }
                case TestPattern.Random:
                {
                    // The seed combines cell, pass and slice offset, so each slice of each cell
                    // gets its own reproducible sequence.
                    var rng = new Random(cellIndex * 31337 + passIndex * 65537 + sliceOffset);
                    rng.NextBytes(buf.AsSpan(0, length));
                    break;
                }
                case TestPattern.MarchC:
                {
                    var val = passIndex % 2 == 0 ? (byte)0x00 : (byte)0xFF;
                    buf.AsSpan(0, length).Fill(val);
                    break;
                }
                case TestPattern.SlidingDiag:
                {
                    // The set bit moves by one per byte, shifted by the slice start and the cell
                    // index, so the diagonal continues across slice boundaries; example: cell 1,
                    // slice offset 0, byte 2 gets 1 << 3 = 0x08.
                    for (int i = 0; i < length; i++)
                        buf[i] = (byte)(1 << ((i + sliceOffset + cellIndex) % 8));
                    break;
                }
            }
        }

        /// <summary>
        /// 単一セルのパターンテスト
        /// </summary>
        /// <returns>テスト成功（true）または失敗（false）</returns>
        private bool TestSingleCell(
            List<TestRegion> regions, int cellsPerRegion,
            int cellIndex, TestPattern pattern, int passIndex,
            CancellationToken ct)
        {
            // Same cell mapping and slice loop as RunSinglePattern, for one cell, but it returns
            // on the first mismatch instead of updating counts, and checks cancellation per slice
            // rather than per cell.
            var chunk = new byte[PATTERN_CHUNK_BYTES];
            var compare = new byte[PATTERN_CHUNK_BYTES];

            var regionIndex = Math.Min(cellIndex / cellsPerRegion, regions.Count - 1);
            var cellInRegion = cellIndex % cellsPerRegion;
            var region = regions[regionIndex];
            var bytesPerCell = region.Buffer.Length / cellsPerRegion;
            var cellStart = cellInRegion * bytesPerCell;

            if (bytesPerCell <= 0 || cellStart + bytesPerCell > region.Buffer.Length)
                return false;

            for (int sliceStart = 0; sliceStart < bytesPerCell; sliceStart += PATTERN_CHUNK_BYTES)
            {
                ct.ThrowIfCancellationRequested();
                var len = Math.Min(PATTERN_CHUNK_BYTES, bytesPerCell - sliceStart);
                FillPatternChunk(chunk, pattern, cellIndex, passIndex, sliceStart, len);

                try
                {
                    Buffer.BlockCopy(chunk, 0, region.Buffer, cellStart + sliceStart, len);
                    Buffer.BlockCopy(region.Buffer, cellStart + sliceStart, compare, 0, len);
                    if (!chunk.AsSpan(0, len).SequenceEqual(compare.AsSpan(0, len)))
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

        private static void CpuStressLoop(CancellationToken ct)
        {
            // Spins on floating-point square roots on a single task until cancelled, checking the
            // token on every iteration so it stops promptly; the computed value is not used.
            double x = 1.0;
            while (!ct.IsCancellationRequested)
            {
                for (int i = 0; i < 100_000 && !ct.IsCancellationRequested; i++)
                    x = Math.Sqrt(x * 1.0000001 + i);
            }
        }

        /// <summary>
        /// GC とプロセスのワーキングセットのトリムを行ってから、空き物理メモリ（バイト）を取得する。
        /// 取得できない場合は 512 MiB を返す。
        /// </summary>
        private static long GetAvailableTestMemory()
        {
            try
            {
                // Collect, run finalizers, collect again, so objects released by finalizers are
                // reclaimed before the working-set call and the free-memory query.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                SetProcessWorkingSetSize(GetCurrentProcess(), nuint.Zero, nuint.Zero);
                using var s = new ManagementObjectSearcher("SELECT FreePhysicalMemory FROM Win32_OperatingSystem");
                foreach (ManagementObject obj in s.Get())
                    return Convert.ToInt64(obj["FreePhysicalMemory"]) * 1024;
            }
            catch { }
            // Reached on any exception or when the query returns no row; callers subtract
            // RESERVE_BYTES, leaving 256 MiB usable in that case.
            return 512L * 1024 * 1024;
        }

        // ── メモリ帯域測定（Copy方式）────────────────────

        /// <summary>
        /// メモリ間コピーによるスループット計測（Copy方式・参考値）。
        /// ※ 方式： RAM 同士の直接コピー、CPUキャッシュの影響を受けやすい。大幅に低い値が出ても規格の問題とは限らない
        /// </summary>
        public double MeasureBandwidth(CancellationToken ct = default)
        {
            // Any failure, including cancellation via ThrowIfCancellationRequested or running out
            // of memory for the two arrays, returns 0, which BuildSummary treats as no usable
            // measurement.
            try
            {
                // Two 256 MiB arrays; the source is filled from a fixed seed and one untimed copy
                // runs first, so the timed copies work on arrays that have already been written
                // once.
                const int sz = 256 * 1024 * 1024;
                var src = new byte[sz];
                var dst = new byte[sz];
                new Random(42).NextBytes(src);
                Buffer.BlockCopy(src, 0, dst, 0, sz);
                double total = 0;
                // Each iteration copies 256 MiB there and back, 0.5 GiB in all; example: 0.05 s
                // per iteration gives 10 GiB/s, and the result is the mean of three such rates.
                for (int i = 0; i < 3; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    var sw = Stopwatch.StartNew();
                    Buffer.BlockCopy(src, 0, dst, 0, sz);
                    Buffer.BlockCopy(dst, 0, src, 0, sz);
                    sw.Stop();
                    // 2回のコピーで合計 sz×2 バイト（0.5 GiB）を転送
                    total += (sz * 2.0 / (1024.0 * 1024 * 1024)) / sw.Elapsed.TotalSeconds;
                }
                _ = src[0];
                return total / 3;
            }
            catch { return 0; }
        }

        /// <summary>帯域の期待値。(下限, 上限, 表示ラベル)</summary>
        private static (double low, double high, string label) GetExpectedBandwidth(string memType, int operationalMtPerSec)
        {
            // The helper's theoretical figure is used first, and the fixed table only when that is
            // zero or less. LPDDR names are tested before their DDR counterparts because "LPDDR5"
            // also contains "DDR5".
            var mt = memType.ToUpperInvariant();
            var theory = MemorySpeedHelper.TheoryBandwidthGBs(memType, operationalMtPerSec);
            if (theory <= 0)
            {
                theory = mt switch
                {
                    var s when s.Contains("LPDDR5") => 25.6,
                    var s when s.Contains("DDR5")   => 38.4,
                    var s when s.Contains("LPDDR4") => 12.8,
                    var s when s.Contains("DDR4")   => 17.0,
                    var s when s.Contains("DDR3")   => 12.8,
                    var s when s.Contains("DDR2")   => 6.4,
                    _ => 0
                };
            }
            if (theory <= 0) return (0, 0, "不明");

            // The expected range is 50–90% of theory for DDR and 35–85% for LPDDR; example: DDR4
            // at the fallback 17.0 GB/s gives 8.5 to 15.3 GB/s.
            bool isLpddr = mt.Contains("LPDDR");
            var opNote = operationalMtPerSec > 0 ? $"{operationalMtPerSec} MT/s 想定" : "MT/s 未設定";
            return (theory * (isLpddr ? 0.35 : 0.5), theory * (isLpddr ? 0.85 : 0.9), $"{memType}（理論値 {theory:F1} GB/s・{opNote}）");
        }

        // ── メモリ診断総合結果 ──────────────

        /// <summary>事前診断結果とパターンテスト結果から検証結果サマリを作成する。Fail=確定不安定、Flaky=散発エラー（パスで変化）。</summary>
        public MemoryValidationSummary BuildSummary(
            MemoryPreDiag preDiag,
            List<MemoryCellResult> cells,
            string? inspectorMemType = null,
            MemoryHandoffPayload? handoff = null)
        {
            // Reads LastTestRun, so it must follow RunPatternTestAsync to describe that run; it
            // also calls MeasureBandwidth synchronously, allocating 512 MiB and timing copies on
            // the calling thread.
            var s = new MemoryValidationSummary();
            var tr = LastTestRun;
            // This is the pass count of the last run (1 when none), used in the failure text.
            var patternCount = tr?.PassCount ?? 1;

            s.WindowsBytes = preDiag.TotalInstalledBytes;
            s.SpdDeclaredBytes = preDiag.TotalSpdDeclaredBytes;
            s.CapacityFraud = preDiag.CapacityMismatch;
            s.CapacityReason = preDiag.CapacityMismatchReason;

            s.DetectedType = preDiag.Slots.Count > 0 ? preDiag.Slots[0].MemoryType : "不明";
            s.InspectorType = inspectorMemType ?? "";
            s.TypeFraud = preDiag.TypeMismatch;
            s.TypeReason = preDiag.TypeMismatchReason;

            s.TotalCells = cells.Count;
            s.PassCells = cells.Count(c => c.State == CellState.Pass);
            s.FailCells = cells.Count(c => c.State == CellState.Fail);
            s.FlakyCells = cells.Count(c => c.State == CellState.Flaky);
            s.PassCount = patternCount;

            if (tr != null)
            {
                s.TestMode = tr.Mode;
                s.TestModeLabel = tr.ModeLabel;
                s.BandCount = tr.BandCount;
                s.TestWindowGiB = tr.WindowBytes / (double)(1024L * 1024 * 1024);
                s.CoveragePercent = tr.CoveragePercent;
                s.AvailableBytesAtTest = tr.AvailableBytes;
                s.TestedBytes = tr.TestedBytes;
            }
            else
            {
                // Without run info, tested bytes are estimated as tested cells times the 4 KiB
                // minimum, so 1024 tested cells report 4 MiB.
                s.TestedBytes = cells.Count(c => c.PassCount > 0 || c.FailCount > 0) * MIN_CELL_BYTES;
            }

            s.IsInspectorLinked = IsValidInspectorHandoff(handoff);

            // オンボード LPDDR の規格名確度に関する注記
            var memType = preDiag.Slots.Count > 0 && preDiag.Slots[0].MemoryType != "不明"
                ? preDiag.Slots[0].MemoryType
                : (handoff?.MemoryType ?? s.DetectedType);
            // The type comes from the first slot unless unknown, then from the handoff, then from
            // the detected label; LPDDR combined with an onboard layout or form factor triggers
            // the note that the exact variant cannot be confirmed.
            bool typeIsLpddr = memType.ToUpperInvariant().Contains("LPDDR");
            bool typeIsOnboard = preDiag.IsOnboardMemory ||
                (preDiag.Slots.Count > 0 &&
                 (preDiag.Slots[0].FormFactor.Contains("オンボード") || preDiag.Slots[0].FormFactor.Contains("Row of Chips")));
            if (typeIsLpddr && typeIsOnboard)
            {
                s.TypeCertaintyNote =
                    "このメモリはオンボード（はんだ付け）のLPDDR系メモリです。オンボードメモリはSMBus/I2C経由でのSPD直接読み取りが物理的に存在しないため、「" +
                    memType +
                    "」が無印規格か拡張規格（X付き）かをソフトウェアのみで確実に区別することはできません。" +
                    "本検証で表示している規格名はWindowsが報告する代表的な世代名であり、内部の電圧バリエーション（例：通常版/X版）までは確定できません。" +
                    "これは本ツールに限らず、すべてのソフトウェア診断ツールに共通する制約です。";
            }

            // ★ 引き継ぎがある場合のスペック照合
            if (s.IsInspectorLinked && preDiag.Slots.Count > 0)
            {
                // Runs only for a linked handoff, whose MemoryType IsValidInspectorHandoff has
                // already checked is non-blank, so the null-forgiving access here rests on that
                // check.
                var mismatches = new List<string>();
                var inspMemType = handoff!.MemoryType.ToUpperInvariant();
                // Onboard LPDDR is inferred from the preliminary layout, any slot's form factor,
                // or the handoff's form factor text or raw code 12; it relaxes the clock
                // comparison below.
                bool isOnboardLpddr = inspMemType.Contains("LPDDR") &&
                    (preDiag.IsOnboardMemory ||
                     preDiag.Slots.Any(slot => slot.FormFactor.Contains("オンボード") || slot.FormFactor.Contains("Row of Chips")) ||
                     (!string.IsNullOrEmpty(handoff.FormFactor) &&
                      (handoff.FormFactor.Contains("オンボード") || handoff.FormFactor.Contains("Row of Chips") || handoff.FormFactor == "12")));

                foreach (var slot in MemoryPreDiagDisplayHelper.GetSpecCheckSlots(preDiag))
                {
                    var slotMemType = slot.MemoryType.ToUpperInvariant();
                    // Types agree when either contains the other, so "LPDDR5" and "LPDDR5X" match;
                    // empty or unknown slot types are not compared.
                    if (!string.IsNullOrEmpty(slotMemType) && slotMemType != "不明" &&
                        !slotMemType.Contains(inspMemType) && !inspMemType.Contains(slotMemType))
                        mismatches.Add($"規格不一致: Inspector={handoff.MemoryType} / SPD={slot.MemoryType}");

                    // Example without onboard LPDDR: inspector 3200 and slot 2666 differ by 534,
                    // more than 15% of 3200 (480), so a clock difference is recorded; a zero on
                    // either side counts as consistent.
                    var slotClockMhz = ParseSlotOperationalMtPerSec(slot);
                    if (!AreMemorySpeedsConsistent(
                            handoff.MemoryType,
                            handoff.ClockMHz,
                            slotClockMhz,
                            isOnboardLpddr))
                        mismatches.Add($"クロック差: SPD={slotClockMhz} MT/s / Inspector={handoff.ClockMHz} MT/s");

                    // The slot voltage is parsed back from the "1.20 V" text built in RunPreDiag
                    // using the invariant culture, and checked against the handoff's type, not the
                    // slot's.
                    if (handoff.VoltageV > 0 && slot.Voltage != "不明")
                    {
                        var m = Regex.Match(slot.Voltage, @"[\d\.]+");
                        if (m.Success && double.TryParse(m.Value, System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out var slotV))
                        {
                            if (!IsVoltageValidForType(handoff.MemoryType, slotV))
                                mismatches.Add($"電圧異常: {slot.Voltage}");
                        }
                    }
                }
                // The handoff's own clock and voltage are also checked against the ranges for its
                // stated type, independently of any slot.
                if (handoff.ClockMHz > 0 && !IsClockValidForType(handoff.MemoryType, handoff.ClockMHz))
                    mismatches.Add($"クロック異常: {handoff.MemoryType} で {handoff.ClockMHz} MHz は規格外");
                if (handoff.VoltageV > 0 && !IsVoltageValidForType(handoff.MemoryType, handoff.VoltageV))
                    mismatches.Add($"電圧異常: {handoff.MemoryType} で {handoff.VoltageV:F2}V は規格外");

                // These checks use only handoff values: LPDDR reported as DIMM is flagged, and
                // DDR4 or DDR5 reported as onboard (text or raw code 12) is flagged; other types
                // reported as onboard are not.
                if (!string.IsNullOrEmpty(handoff.FormFactor))
                {
                    bool inspIsLpddr = inspMemType.Contains("LPDDR");
                    bool inspIsOnboard = handoff.FormFactor.Contains("オンボード") || handoff.FormFactor == "12";
                    bool inspIsDimm = handoff.FormFactor.Contains("DIMM");

                    if (inspIsLpddr && inspIsDimm)
                        mismatches.Add("FormFactor不一致: LPDDRはオンボードのはずがDIMMと報告");
                    if (!inspIsLpddr && inspIsOnboard)
                    {
                        if (inspMemType.Contains("DDR4") || inspMemType.Contains("DDR5"))
                            mismatches.Add("FormFactor不一致: DDR4/DDR5はDIMMのはずがオンボードと報告");
                    }
                }

                // All findings are joined into one reason string; with none, SpecFraud stays
                // unset.
                if (mismatches.Count > 0)
                {
                    s.SpecFraud = true;
                    s.SpecFraudReason = string.Join(" / ", mismatches);
                }
            }

            // ── 帯域計測（参考値） ────────────────────────
            var measuredGBs = MeasureBandwidth();
            // MeasureBandwidth returns 0 on failure, which sends the note to the plain branch
            // below.
            s.MeasuredBandwidthGBs = measuredGBs;
            int opMt = preDiag.Slots.Count > 0 ? ParseSlotOperationalMtPerSec(preDiag.Slots[0]) : 0;
            var (expLow, _, expLabel) = GetExpectedBandwidth(memType, opMt);

            if (expLow > 0 && measuredGBs > 0)
            {
                // pct is relative to the expected lower bound; example: 2.0 GB/s against an 8.5
                // GB/s floor is 24%, below 30, so the cache-effect caveat is added.
                var pct = measuredGBs / expLow * 100;
                var basicNote = $"{expLabel} / 実測: {measuredGBs:F1} GB/s（期待下限比 {pct:F0}%）";
                if (pct < 30)
                {
                    s.BandwidthNote = basicNote + "\n" +
                        "※この計測方法（メモリ間コピー）はCPUキャッシュの影響を受けやすく、実際のDRAM帯域を正確には測れません。" +
                        "大幅に低い値が出ても規格の問題とは限りません。参考値としてのみご覧ください。";
                }
                else
                {
                    s.BandwidthNote = basicNote + "\n" +
                        "※参考値。環境・負荷・キャッシュ効果により大きく変動します。";
                }
            }
            else
            {
                s.BandwidthNote = $"実測: {measuredGBs:F1} GB/s ※参考値。環境・負荷により大きく変動します";
            }

            // Inspector側が別のベンチ値（読み込み/書き込み）を渡した場合は、
            // 計測方式が異なる可能性がある旨を追記する（比較の代わりに正直な注記）。
            if (handoff != null && handoff.BenchReadMBs > 0)
            {
                // Inspector figures are placed in front of the note rather than compared with the
                // measured value.
                var insp = $"Inspector実測: 読み込み {handoff.BenchReadMBs:F0} MB/s";
                if (handoff.BenchWriteMBs > 0) insp += $" / 書き込み {handoff.BenchWriteMBs:F0} MB/s";
                s.BandwidthNote = string.IsNullOrEmpty(s.BandwidthNote)
                    ? $"{insp} ※参考値"
                    : $"{insp}\n{s.BandwidthNote}";
            }
            // Bandwidth never produces a fraud verdict here; it stays a reference note.
            s.BandwidthFraud = false;
            s.BandwidthReason = "";

            // パターンテスト結果による総合判定
            if (s.FailCells > 0)
            {
                // Verdict order matters: hard failures win even if allocation also failed, then an
                // allocation failure, then a run with no tested cells, and only then flaky cells,
                // which suggest a recheck without marking a fault.
                s.PatternFraud = true;
                s.PatternReason =
                    $"複数のテストパターンを {patternCount} パス実行した結果、{s.FailCells} か所のメモリ領域で" +
                    $"書き込んだデータが正しく読み戻せませんでした。\n" +
                    $"この領域のメモリチップは正常に動作していない可能性があります。";
                if (s.FlakyCells > 0)
                    s.PatternReason += "\n\n" +
                        $"また {s.FlakyCells} か所で散発的なエラー（パスによって結果が変わる）が検出されました。\n" +
                        $"熱や電圧の不安定さによる一時的な誤動作の可能性があります。";
            }
            else if (tr?.AllocationFailed == true)
            {
                s.TestAllocationFailed = true;
                s.TestAllocationReason = string.IsNullOrEmpty(tr.FailureReason)
                    ? "メモリ領域の確保に失敗したため、パターンテストを実行できませんでした。"
                    : tr.FailureReason;
                s.PatternFraud = true;
                s.PatternReason = s.TestAllocationReason;
            }
            else if (s.PassCells == 0 && s.FailCells == 0 && s.FlakyCells == 0 && s.TotalCells > 0)
            {
                // Reached when no allocation failure is recorded, or no run info exists, yet no
                // cell was tested; an empty cell list does not land here because TotalCells must
                // be positive.
                s.TestAllocationFailed = true;
                s.TestAllocationReason = "パターンテストが実行されませんでした（全セル未テスト）。";
                s.PatternFraud = true;
                s.PatternReason = s.TestAllocationReason;
            }
            else if (s.FlakyCells > 0)
            {
                // A flaky-only result leaves PatternFraud false.
                s.PatternRecheckSuggested = true;
                s.PatternReason = BuildPatternRecheckExplanation(s.FlakyCells, s.PassCells, s.TotalCells);
            }
            return s;
        }

        /// <summary>
        /// Unrecognised types pass. LPDDR5, whose label also covers LPDDR5X at 8533, is tested
        /// before DDR5 with its own upper bound, and LPDDR4 before DDR4 because "LPDDR4" also
        /// contains "DDR4". Example: DDR4 at 2666 passes, at 6000 fails.
        /// </summary>
        private static bool IsClockValidForType(string memType, int clockMHz)
        {
            var mt = memType.ToUpperInvariant();
            if (mt.Contains("LPDDR5"))
                return clockMHz >= 3200 && clockMHz <= 8533;
            if (mt.Contains("DDR5"))
                return clockMHz >= 3200 && clockMHz <= 8400;
            if (mt.Contains("LPDDR4"))
                return clockMHz >= 1600 && clockMHz <= 4266;
            if (mt.Contains("DDR4"))
                return clockMHz >= 1600 && clockMHz <= 5333;
            if (mt.Contains("DDR3"))
                return clockMHz >= 800 && clockMHz <= 2133;
            if (mt.Contains("DDR2"))
                return clockMHz >= 400 && clockMHz <= 1066;
            return true;
        }

        private static bool IsVoltageValidForType(string memType, double voltageV)
        {
            // Order matters because the names contain one another: LPDDR5 before DDR5, LPDDR4X
            // before LPDDR4 before DDR4, DDR3L before DDR3; unknown types pass. Example: DDR3L at
            // 1.35 V passes its own range, and DDR4 at 1.20 V passes.
            var mt = memType.ToUpperInvariant();
            if (mt.Contains("LPDDR5")) return voltageV >= 0.45 && voltageV <= 1.30;
            if (mt.Contains("LPDDR4X")) return voltageV >= 0.90 && voltageV <= 1.20;
            if (mt.Contains("LPDDR4")) return voltageV >= 1.00 && voltageV <= 1.30;
            if (mt.Contains("DDR5")) return voltageV >= 1.00 && voltageV <= 1.30;
            if (mt.Contains("DDR4")) return voltageV >= 1.00 && voltageV <= 1.50;
            if (mt.Contains("DDR3L")) return voltageV >= 1.20 && voltageV <= 1.50;
            if (mt.Contains("DDR3")) return voltageV >= 1.35 && voltageV <= 1.65;
            if (mt.Contains("DDR2")) return voltageV >= 1.60 && voltageV <= 2.00;
            return true;
        }

        private static bool AreMemorySpeedsConsistent(
            string memType, int inspectorMhz, int slotMhz, bool isOnboardLpddr)
        {
            // A missing value on either side counts as consistent. For onboard LPDDR, two values
            // that are each within the type's range agree however far apart; otherwise a ratio up
            // to 1.25 is allowed, e.g. 6400 vs 5500 is 1.16. Other memory allows 15% of the
            // inspector value.
            if (inspectorMhz <= 0 || slotMhz <= 0) return true;
            if (isOnboardLpddr)
            {
                if (IsClockValidForType(memType, inspectorMhz) && IsClockValidForType(memType, slotMhz))
                    return true;
                var ratio = (double)Math.Max(inspectorMhz, slotMhz) / Math.Min(inspectorMhz, slotMhz);
                return ratio <= 1.25;
            }
            return Math.Abs(slotMhz - inspectorMhz) <= inspectorMhz * 0.15;
        }

        private static bool IsOnboardMemorySlot(MemorySlotInfo slot)
        {
            // Any one of three signs suffices: an onboard form factor from DecodeFormFactor, the
            // helper's channel-split check, or an onboard marker in the slot name.
            if (slot.FormFactor.Contains("オンボード", StringComparison.Ordinal))
                return true;
            if (MemorySpeedHelper.IsControllerChannelSplitSlot(slot))
                return true;
            return slot.Slot.Contains("on board", StringComparison.OrdinalIgnoreCase)
                   || slot.Slot.Contains("オンボード", StringComparison.Ordinal);
        }

        /// <summary>
        /// オンボード LPDDR でスロット合計がファームウェア報告のみで膨張し、
        /// 有効搭載容量より大きい一般的なケースを警告扱いにしない（12+12 / 12+8 等）。
        /// </summary>
        private static void NormalizeOnboardFirmwareCapacity(MemoryPreDiag diag)
        {
            // Acts only on onboard layouts with at least two entries whose sum exceeds the usable
            // total by more than 5%. Example: two 8 GiB entries and 7.7 GiB usable give 16 >
            // 8.085; both are equal and 8 ≥ 7.7, so the declared total becomes 7.7 GiB and no
            // mismatch follows.
            if (!diag.IsOnboardMemory || diag.TotalInstalledBytes <= 0 || diag.Slots.Count < 2)
                return;
            if (diag.TotalSpdDeclaredBytes <= diag.TotalInstalledBytes * (1 + CAPACITY_TOLERANCE))
                return;

            var uniform = diag.Slots[0].CapacityBytes;
            if (uniform <= 0 || diag.Slots.Any(s => s.CapacityBytes != uniform))
                return;

            // Mixed sizes, or a uniform size smaller than the usable total, leave the declared
            // total unchanged.
            if (uniform >= diag.TotalInstalledBytes)
                diag.TotalSpdDeclaredBytes = diag.TotalInstalledBytes;
        }

        internal static string BuildPhysicalLayoutSummary(MemoryPreDiag diag)
        {
            // No slots gives the not-acquired label; otherwise an onboard layout is checked before
            // the replaceable slots are counted.
            if (diag.Slots.Count == 0)
                return "未取得";

            if (diag.IsOnboardMemory || MemorySpeedHelper.IsOnboardChannelSplitLayout(diag.Slots))
                return "オンボード構成（基板実装・ファームウェアはチャンネル分割で報告）";

            return $"交換用スロット（ファームウェア報告）：{diag.Slots.Count}";
        }

        internal static string BuildCapacityAssessmentText(long installedBytes, long firmwareBytes)
        {
            // Both values must be positive. Equal values, a gap of at most 5% of the firmware
            // figure, and a larger gap each get their own text. Example: 16.0 GiB firmware and
            // 15.8 GiB usable is a gap of about 1.25%, described as normal reservation.
            if (installedBytes <= 0 || firmwareBytes <= 0)
                return "未取得：容量照合に必要な値が不足しています。";

            var usableGb = FormatGiB(installedBytes);
            var fwGb = FormatGiB(firmwareBytes);

            if (installedBytes == firmwareBytes)
                return $"Windows使用可能容量とファームウェア報告容量は同値です（{usableGb}）。";

            var gap = Math.Abs(firmwareBytes - installedBytes);
            var gapGb = FormatGiB(gap);
            var pct = gap * 100.0 / firmwareBytes;

            if (pct <= CAPACITY_TOLERANCE * 100)
            {
                return $"ファームウェア報告（搭載として報告）：{fwGb}、Windows使用可能：{usableGb}。" +
                       $"差（約{gapGb}・{pct:F1}%）はGPU・ハードウェア予約などで説明できる一般的な範囲です。";
            }

            return $"ファームウェア報告：{fwGb}、Windows使用可能：{usableGb}（差 {pct:F0}%）。" +
                   "※参考情報です。差が大きい場合は構成や予約領域の影響を確認してください。";
        }

        internal static string FormatMemoryTypeForDisplay(MemorySlotInfo slot)
        {
            // Unknown types show as not acquired. An LPDDR5 name without an X is shown as a
            // probable LPDDR5-family estimate when the voltage text starts with "0.5" or the part
            // number has a particular prefix; otherwise the reported name is returned unchanged.
            var t = slot.MemoryType;
            if (string.IsNullOrWhiteSpace(t) || t == "不明")
                return "未取得";

            if (t.Contains("LPDDR5", StringComparison.OrdinalIgnoreCase) &&
                !t.Contains('X', StringComparison.OrdinalIgnoreCase))
            {
                var looksLikeLpddr5XFamily =
                    slot.Voltage.StartsWith("0.5", StringComparison.Ordinal) ||
                    slot.PartNumber.StartsWith("K3KL", StringComparison.OrdinalIgnoreCase);
                if (looksLikeLpddr5XFamily)
                    return "推定情報：LPDDR5系（LPDDR5Xの可能性あり／SMBIOS上は" + t + "）";
            }

            return t;
        }

        /// <summary>
        /// Display names for the status line; any value not listed falls back to the enum name.
        /// </summary>
        private static string PatternName(TestPattern p) => p switch
        {
            TestPattern.WalkingBit    => "Walking Bit",
            TestPattern.Checkerboard  => "Checkerboard",
            TestPattern.Random        => "Random",
            TestPattern.MarchC        => "March C-",
            TestPattern.SlidingDiag   => "Sliding Diagonal",
            _                         => p.ToString()
        };
    }
}
