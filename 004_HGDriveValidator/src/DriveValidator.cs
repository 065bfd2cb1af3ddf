/*
 * Tests whether a Windows drive really stores what it claims. It lists ready fixed and removable
 * drives and adds WMI model and interface details, benchmarks sequential speed, writes random data
 * into temporary files on the drive, reads it back uncached to compare SHA-256 hashes, and turns
 * all findings into a Japanese-language ValidationSummary. The spot check places 1,000 random 4
 * KiB probes either in one file (quick) or in 3–5 band files separated by spacer files (wide); the
 * full scan writes and verifies 200 MB block files in batches of ten. Every test works under a
 * GUID-named path at the drive root and deletes it in a finally block. BuildSummary reads the
 * LastSpot* properties left by the latest spot check on the same instance, and the static estimate
 * helpers reuse the same sizing functions to predict run times.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HG_Drive_Validator
{
    /// <summary>
    /// The LastSpot* properties are shared by every run on an instance, so two checks running at
    /// once on one instance would overwrite each other's values.
    /// </summary>
    public class DriveValidator
    {
        // ====================================================
        // 定数
        // ====================================================

        private const int SPOT_COUNT = 1000;
        /// <summary>
        /// Size of one spot probe, and also the alignment used for probe offsets and for the
        /// uncached read buffer, so changing it changes both the probe size and the alignment
        /// requirement.
        /// </summary>
        private const int SPOT_BLOCK_BYTES = 4096;
        /// <summary>
        /// Also the size of the array ReadFileUnbuffered fills and the unit behind the full-scan GB
        /// figures in BuildSummary.
        /// </summary>
        private const long FULL_BLOCK_BYTES = 200L * 1024 * 1024; // フルスキャン：200MB
        /// <summary>
        /// Used for the read-speed check and, in BuildSummary, for the write side of the read/write
        /// asymmetry check.
        /// </summary>
        private const double SLOW_RATIO = 0.33;  // 期待値比33%未満はFraud
        /// <summary>
        /// Compared against a relative error, so 0.05 means a 5% difference from the theoretical
        /// GiB size is still accepted.
        /// </summary>
        private const double CAPACITY_TOLERANCE = 0.08; // GBとGiBのずれ許容範囲（8%・1024/1000方式）
        // スポット Fraud 判定（フルスキャンにエスカレートしない最低条件）
        private const int SPOT_FRAUD_MIN_FAILS = 2;
        /// <summary>
        /// The rate threshold lets a single failure count as confirmed when few probes were
        /// verified; BuildSummary applies it to verified probes only.
        /// </summary>
        private const double SPOT_FRAUD_MIN_RATE = 0.002;
        /// <summary>
        /// ComputeWideBandCount returns 3 bands below 128 GiB free, 4 bands up to 256 GiB and 5
        /// bands from 256 GiB.
        /// </summary>
        private const int WIDE_BAND_MIN = 3;
        private const int WIDE_BAND_MAX = 5;
        private const long WIDE_WINDOW_MAX_BYTES = 100L * 1024 * 1024 * 1024; // ワイドスポット範囲の上限：100GiB
        /// <summary>
        /// Chunk size for the sequential fill at the start of each wide band, and also the smallest
        /// per-band fill size.
        /// </summary>
        private const int WIDE_FILL_CHUNK_BYTES = 4 * 1024 * 1024;
        /// <summary>
        /// Upper bound for one spacer file between wide bands; the lower bound of 64 MiB is set in
        /// ComputeWideSpacerBytes.
        /// </summary>
        private const long WIDE_SPACER_MAX_BYTES = 1024L * 1024 * 1024;
        // 速度期待値（MB/s）
        private const double EXPECT_NVME = 2000.0;
        private const double EXPECT_SATA = 400.0;
        private const double EXPECT_USB3 = 300.0;
        private const double EXPECT_EMMC = 200.0;

        // P/Invoke
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile(
            string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(
            IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// Bound to ReadFile with a raw pointer so the destination can be a manually aligned
        /// unmanaged buffer, which reads through a FILE_FLAG_NO_BUFFERING handle need.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "ReadFile")]
        private static extern bool ReadFileAligned(
            IntPtr hFile, IntPtr lpBuffer, uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(IntPtr hFile);

        /// <summary>
        /// The benchmark write pass uses GENERIC_WRITE with write-through, and the uncached reads
        /// use GENERIC_READ with NO_BUFFERING.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_NONE = 0x00000000;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Also cast into FileOptions for the spot verification stream, because FileOptions has no
        /// named member for this flag.
        /// </summary>
        private const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
        private const uint FILE_FLAG_WRITE_THROUGH = 0x80000000;
        private const uint FILE_FLAG_SEQUENTIAL = 0x08000000;
        /// <summary>
        /// CreateFile reports failure with this value, not with a null handle.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        // 標準的なNANDフラッシュ容量（GB）リスト
        private static readonly long[] StandardCapacityGb = { 64, 128, 240, 250, 256, 480, 500, 512, 960, 1000, 1024, 2000, 2048, 4000, 4096 };

        // 進捗通知イベント
        public event Action<SpotResult>? SpotProgress;
        /// <summary>
        /// Raised once for each verified full-scan block, in verification order.
        /// </summary>
        public event Action<BlockResult>? FullScanProgress;
        public event Action<string>? StatusChanged;
        /// <summary>
        /// The arguments are a phase name (write, fill or verify), a current count and a total;
        /// during fill the counts are band numbers, otherwise they are probe counts.
        /// </summary>
        public event Action<string, int, int>? SpotPhaseProgress;
        /// <summary>
        /// Set by the most recent spot check and read by BuildSummary; each run overwrites them.
        /// </summary>
        public long LastSpotWindowBytes { get; private set; }
        /// <summary>
        /// Defaults to 1, so a summary built before any spot check reports one band.
        /// </summary>
        public int LastSpotBandCount { get; private set; } = 1;
        /// <summary>
        /// Counts the fill, spacer and probe bytes actually written, in bytes.
        /// </summary>
        public long LastSpotBytesWritten { get; private set; }
        public long LastSpotFreeBytes { get; private set; }
        public SpotCheckMode LastSpotMode { get; private set; }

        /// <summary>
        /// Every mode other than Wide gets the quick-check label.
        /// </summary>
        public static string SpotModeDisplayName(SpotCheckMode mode) =>
            mode == SpotCheckMode.Wide ? "ワイドスポット" : "クイックチェック";

        /// <summary>実際に書き込んだスポット量を約○ GiB 形式で表示する。</summary>
        public static string FormatSpotBytesWritten(double giB)
        {
            // Values of 0.1 GiB and up are shown in GiB and smaller ones in MB, so 0.004 GiB
            // becomes about 4 MB. Below 0.5 MB the dash is returned, which
            // BuildFullScanRecommendPlainText treats as nothing to report.
            if (giB >= 0.1)
                return $"約 {giB:F1} GiB";
            double mb = giB * 1024.0;
            if (mb >= 0.5)
                return $"約 {mb:F0} MB";
            return "—";
        }

        /// <summary>
        /// Prefers the measured write speed, then 65% of the measured read speed, then 35% of the
        /// reference read speed. For example, an NVMe drive with no benchmark yields 2000 × 0.35 =
        /// 700 MB/s.
        /// </summary>
        public static double EstimateWriteMBps(DriveCandidate drive)
        {
            if (drive.BenchWriteMBs > 0)
                return drive.BenchWriteMBs;
            if (drive.BenchReadMBs > 0)
                return drive.BenchReadMBs * 0.65;
            return ExpectedSpeed(NormalizeInterface(drive.Interface)) * 0.35;
        }

        /// <summary>
        /// Forces at least half a minute and a spread of at least half a minute. Below 60 minutes
        /// it prints minutes, otherwise whole hours: 70 and 150 minutes become 1.17 and 2.5 hours,
        /// printed as 1〜3時間. A range that collapses to one value prints as 約N.
        /// </summary>
        public static string FormatDurationRange(double minMinutes, double maxMinutes)
        {
            minMinutes = Math.Max(0.5, minMinutes);
            maxMinutes = Math.Max(minMinutes + 0.5, maxMinutes);
            if (maxMinutes < 60)
            {
                int lo = Math.Max(1, (int)Math.Floor(minMinutes));
                int hi = Math.Max(lo, (int)Math.Ceiling(maxMinutes));
                return lo < hi ? $"{lo}〜{hi}分" : $"約{hi}分";
            }
            double hMin = minMinutes / 60.0;
            double hMax = maxMinutes / 60.0;
            int loH = Math.Max(1, (int)Math.Floor(hMin));
            int hiH = Math.Max(loH, (int)Math.Ceiling(hMax));
            return loH < hiH ? $"{loH}〜{hiH}時間" : $"約{hiH}時間";
        }

        /// <summary>
        /// Assumes about 16 MB of probe traffic, scaled by 2.5, plus 25 s of fixed overhead. At 400
        /// MB/s that is 25.1 s, about 0.42 min; the 0.29–0.67 min range is widened by
        /// FormatDurationRange to 0.5–1.0 and printed as 約1分.
        /// </summary>
        public static string EstimateQuickCheckDuration(DriveCandidate drive)
        {
            const double writeMbEstimate = 16.0;
            double mbps = EstimateWriteMBps(drive);
            double seconds = (writeMbEstimate / mbps) * 2.5 + 25.0;
            double minutes = seconds / 60.0;
            return FormatDurationRange(minutes * 0.7, minutes * 1.6);
        }

        /// <summary>
        /// Reuses the sizing helpers of RunWideSpotCheckAsync so the estimate follows the real fill
        /// and spacer sizes; spacers are counted once per gap between bands, hence bands − 1.
        /// </summary>
        public static string EstimateWideSpotDuration(DriveCandidate drive)
        {
            long freeBytes = drive.FreeBytes;
            // Takes the larger of the cached and the live free space; if DriveInfo throws, the
            // cached value is kept.
            try { freeBytes = Math.Max(freeBytes, new DriveInfo(drive.DriveRoot).TotalFreeSpace); } catch { }
            int bands = ComputeWideBandCount(freeBytes);
            long windowBytes = ComputeWideSpotWindowBytes(drive.TotalBytes, freeBytes);
            long fillTotal = ComputeWideFillBytesPerBand(freeBytes, bands) * bands;
            long spacerTotal = ComputeWideSpacerBytes(freeBytes, windowBytes, bands) * Math.Max(0, bands - 1);
            const double probeReadWriteMb = 3.0;
            double mbps = EstimateWriteMBps(drive);
            double writeMb = (fillTotal / (1024.0 * 1024.0)) + (spacerTotal / (1024.0 * 1024.0)) + probeReadWriteMb;
            // Adds 15% to the raw write time plus 40 s of fixed overhead, then spreads the result
            // from 0.75× to 1.8×.
            double seconds = writeMb / mbps * 1.15 + 40.0;
            double minutes = seconds / 60.0;
            return FormatDurationRange(minutes * 0.75, minutes * 1.8);
        }

        /// <summary>
        /// Subtracts the 500 MiB that RunFullScanAsync leaves free, then converts GiB to MB. For
        /// example, 100 GiB free at 400 MB/s gives about 99.5 × 1024 / 400 × 1.35 + 60 ≈ 404 s,
        /// about 6.7 min, printed as 5〜11分.
        /// </summary>
        public static string EstimateFullScanDuration(DriveCandidate drive)
        {
            long freeBytes = drive.FreeBytes;
            try { freeBytes = Math.Max(freeBytes, new DriveInfo(drive.DriveRoot).TotalFreeSpace); } catch { }
            const long margin = 500L * 1024 * 1024;
            freeBytes = Math.Max(0, freeBytes - margin);
            double gib = freeBytes / (1024.0 * 1024.0 * 1024.0);
            double mbps = EstimateWriteMBps(drive);
            double seconds = (gib * 1024.0) / mbps * 1.35 + 60.0;
            double minutes = seconds / 60.0;
            return FormatDurationRange(minutes * 0.8, minutes * 1.6);
        }

        // ====================================================
        // ドライブ候補の取得
        // ====================================================

        public List<DriveCandidate> GetDriveCandidates()
        {
            var candidates = new List<DriveCandidate>();

            // Only ready fixed and removable drives are listed; optical, network and RAM drives
            // are skipped.
            foreach (var di in DriveInfo.GetDrives())
            {
                if (!di.IsReady) continue;
                if (di.DriveType != DriveType.Fixed && di.DriveType != DriveType.Removable) continue;

                // DriveLetter drops the trailing backslash and colon, so C:\ becomes C;
                // TryFillWmiInfo adds the colon back to build the WMI DeviceID.
                var dc = new DriveCandidate
                {
                    DriveLetter = di.Name.TrimEnd('\\', ':'),
                    DriveRoot = di.Name,
                    TotalBytes = di.TotalSize,
                    FreeBytes = di.TotalFreeSpace
                };

                // If the WMI lookup fails, the candidate keeps its DriveInfo values, and its model
                // and interface stay as set here.
                TryFillWmiInfo(dc);
                candidates.Add(dc);
            }

            return candidates;
        }

        /// <summary>
        /// Walks two WMI associations, from logical disk to partition and from partition to
        /// physical disk, and copies details from the first disk found. It returns right after
        /// that, so further partitions or disks are not examined.
        /// </summary>
        private void TryFillWmiInfo(DriveCandidate c)
        {
            try
            {
                string logicalDiskDeviceId = c.DriveLetter + ":";
                string query = $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{logicalDiskDeviceId}'}} " +
                               $"WHERE AssocClass = Win32_LogicalDiskToPartition";

                using var searcher = new ManagementObjectSearcher(query);
                foreach (ManagementObject partition in searcher.Get())
                {
                    // RelativePath is the object key that forms the next ASSOCIATORS OF query; an
                    // empty path cannot be queried.
                    string partitionPath = partition.Path?.RelativePath ?? "";
                    if (string.IsNullOrWhiteSpace(partitionPath)) continue;

                    string diskQuery = $"ASSOCIATORS OF {{{partitionPath}}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    using var diskSearcher = new ManagementObjectSearcher(diskQuery);
                    foreach (ManagementObject disk in diskSearcher.Get())
                    {
                        string model = disk["Model"]?.ToString() ?? "";
                        string mediaType = disk["MediaType"]?.ToString() ?? "";
                        string ifaceType = disk["InterfaceType"]?.ToString() ?? "";

                        c.Model = model;
                        // The detected text is passed through NormalizeInterface so that stored
                        // values use the same labels that ExpectedSpeed matches.
                        c.Interface = NormalizeInterface(DetectInterface(model, ifaceType, mediaType));
                        c.DeclaredGbFromModel = ExtractGbFromModel(model);
                        return;
                    }
                }
            }
            catch { /* WMI取得失敗は無視 */ }
        }

        /// <summary>
        /// The order settles overlaps: NVMe is tested first, and because EMMC contains MMC, any MMC
        /// text yields eMMC before USB or SATA are checked. An interface type mentioning IDE maps
        /// to SATA. Otherwise 不明 is returned, which NormalizeInterface passes through unchanged.
        /// </summary>
        public static string DetectInterface(string model, string interfaceType, string mediaType)
        {
            string combined = (model + interfaceType + mediaType).ToUpper();

            if (combined.Contains("NVME") || combined.Contains("NVM EXPRESS")) return "NVMe";
            if (combined.Contains("EMMC") || combined.Contains("MMC")) return "eMMC";
            if (combined.Contains("USB")) return "USB";
            if (combined.Contains("SATA")) return "SATA";
            if (interfaceType.ToUpper().Contains("IDE")) return "SATA";
            return "不明";
        }

        /// <summary>
        /// An exact membership test in StandardCapacityGb, so a value such as 1536 from 1.5TB is
        /// not accepted.
        /// </summary>
        private static bool IsStandardCapacityGb(long gb) =>
            Array.IndexOf(StandardCapacityGb, gb) >= 0;

        /// <summary>WMI の仕様バイト数を、標準マーケ容量セットへマッピングする（1000/1024 の丸め込み）。</summary>
        public static long InferMarketingGbFromBytes(long totalBytes)
        {
            if (totalBytes <= 0) return 0;
            // Compares the size in binary GiB with each listed size converted from decimal GB and
            // keeps the closest one within tolerance, or returns 0 if none qualifies. For example,
            // 500,107,862,016 bytes is 465.76 GiB, which is within 8% of 480 (447.03), 500
            // (465.66) and 512 (476.84); 500 wins with the smallest error.
            double gib = totalBytes / (1024.0 * 1024.0 * 1024.0);
            long bestGb = 0;
            double bestErr = double.MaxValue;
            foreach (long gb in StandardCapacityGb)
            {
                double theoGib = gb * 1_000_000_000.0 / (1024.0 * 1024.0 * 1024.0);
                double err = Math.Abs(gib - theoGib) / theoGib;
                if (err <= CAPACITY_TOLERANCE && err < bestErr)
                {
                    bestErr = err;
                    bestGb = gb;
                }
            }
            return bestGb;
        }

        /// <summary>
        /// Rounds the physical size to whole GiB before comparing. A declared 256 GB (238.42 GiB)
        /// matches 256,060,514,304 bytes (238.48 GiB, rounded to 238) with about 0.2% error; zero
        /// or negative inputs never match.
        /// </summary>
        private static bool CapacityGbMatchesPhysical(long declaredGb, long totalBytes)
        {
            if (declaredGb <= 0 || totalBytes <= 0) return false;
            long physicalGb = (long)Math.Round(totalBytes / (1024.0 * 1024.0 * 1024.0));
            double theoPhysicalGib = declaredGb * 1_000_000_000.0 / (1024.0 * 1024.0 * 1024.0);
            if (theoPhysicalGib <= 0) return false;
            double err = Math.Abs(theoPhysicalGib - physicalGb) / theoPhysicalGib;
            return err <= CAPACITY_TOLERANCE;
        }

        /// <summary>
        /// 型番の「NGB」表記と実容量が食い違うケースでは、型番だけで判定しない。
        /// </summary>
        public static long ResolveDeclaredCapacityGb(string model, long totalBytes)
        {
            long modelGb = ExtractGbFromModel(model);
            long inferredGb = InferMarketingGbFromBytes(totalBytes);

            // Chooses, in order: the model-name size if it agrees with the physical size, then the
            // size inferred from bytes, then the model-name size even though it disagrees, which
            // callers report as a mismatch. A result of 0 means neither source gave a size.
            if (modelGb > 0 && CapacityGbMatchesPhysical(modelGb, totalBytes))
                return modelGb;

            if (inferredGb > 0)
                return inferredGb;

            return modelGb;
        }

        public static long ExtractGbFromModel(string model)
        {
            // Spaces are removed first, so 1 TB and 1TB parse the same way.
            if (string.IsNullOrWhiteSpace(model)) return 0;

            string m = model.ToUpperInvariant().Replace(" ", "");

            // 例: "256GB", "1TB", "512G", "1T"
            var match = System.Text.RegularExpressions.Regex.Match(m, @"(\d+(?:\.\d+)?)(TB|GB|G|T)(?:\D|$)");
            // Only the first regex match is considered, and the unit must be followed by a
            // non-digit or the end. TB and T are multiplied by 1024, so 1TB becomes 1024 and 2T
            // becomes 2048, both entries in StandardCapacityGb; values not in the list fall
            // through to the H pattern.
            if (match.Success && double.TryParse(match.Groups[1].Value, out double val))
            {
                long gb = match.Groups[2].Value.StartsWith("T") ? (long)(val * 1024.0) : (long)val;
                if (IsStandardCapacityGb(gb)) return gb;
            }

            // 例: 256H9 / 512H（NGB スタイルの略称。96H など 2 桁の型番は除外）
            match = System.Text.RegularExpressions.Regex.Match(m, @"(\d{3,4})H(?:[A-Z]|\d|$)");
            // Needs three or four digits before H, and the number must still be in the standard
            // list.
            if (match.Success && long.TryParse(match.Groups[1].Value, out long hGb) && IsStandardCapacityGb(hGb))
                return hGb;

            return 0;
        }

        /// <summary>
        /// The order differs from DetectInterface: USB is checked before MMC here, and any text
        /// containing ATA, including PATA, maps to SATA. Unrecognised text is returned trimmed
        /// rather than as 不明.
        /// </summary>
        public static string NormalizeInterface(string? iface)
        {
            if (string.IsNullOrWhiteSpace(iface)) return "不明";
            string u = iface.Trim().ToUpperInvariant();
            if (u.Contains("NVME")) return "NVMe";
            if (u.Contains("USB")) return "USB";
            if (u.Contains("EMMC") || u.Contains("MMC")) return "eMMC";
            if (u.Contains("SATA") || u.Contains("IDE") || u.Contains("ATA")) return "SATA";
            return iface.Trim();
        }

        /// <summary>
        /// Matches whole trimmed labels exactly, in English or Japanese; values such as Good, empty
        /// or null are not warnings.
        /// </summary>
        public static bool IsSmartStatusWarning(string? status)
        {
            if (string.IsNullOrWhiteSpace(status)) return false;
            var s = status.Trim();
            return s == "Caution" || s == "Bad" || s == "注意" || s == "危険" || s == "要確認";
        }

        /// <summary>
        /// The threshold tightens with age: above 500 GB/h under 200 hours, above 100 GB/h under
        /// 2,000 hours, and above 50 GB/h after that. So 60,000 GB in 1,000 hours (60 GB/h) passes,
        /// while the same rate at 3,000 hours is flagged.
        /// </summary>
        internal static bool IsSuspiciousSmartWriteRate(long powerHours, long writeGb)
        {
            if (powerHours <= 0 || writeGb <= 0) return false;
            double gbPerHour = (double)writeGb / powerHours;
            if (powerHours < 200)
                return gbPerHour > 500;
            if (powerHours < 2000)
                return gbPerHour > 100;
            return gbPerHour > 50;
        }

        /// <summary>
        /// Also flags frequent power cycling: more than 12 cycles per hour within the first 72
        /// hours, or more than 80 per hour at any age. For example, 700 cycles in 50 hours is 14
        /// per hour and is flagged.
        /// </summary>
        internal static bool IsSuspiciousSmartHistory(long powerHours, long powerCycles, long writeGb)
        {
            if (IsSuspiciousSmartWriteRate(powerHours, writeGb))
                return true;
            if (powerHours > 0 && powerCycles > 0)
            {
                double cyclesPerHour = (double)powerCycles / powerHours;
                if (powerHours < 72 && cyclesPerHour > 12) return true;
                if (cyclesPerHour > 80) return true;
            }
            return false;
        }

        /// <summary>スポットで読み戻し失敗が 1 件等のとき — ドライブ全体の Fraud と断定しない説明。</summary>
        public static string BuildSpotRecheckExplanation(int fail, int pass, int tested)
        {
            // The pass and fail counts cover tested probes only; BuildSummary passes tested = pass
            // + fail, so NoSpace points are not included.
            return $"【結果】{tested}か所中 {pass}か所は正常、{fail}か所だけ読み戻しに失敗しました。\n\n" +
                   "【これは偽物SSDですか？】\nいいえ。この程度であれば、SSDが偽物であるとは言えません。\n" +
                   "Windowsの処理やウイルス対策ソフトの影響で、まれに一時的な読み戻し失敗が起こることがあります。\n\n" +
                   "【次にすること】\n・もう一度スポットチェックを実行してください（2回目で正常になることがほとんどです）\n" +
                   "・それでも気になる場合のみ、ステージ2（フルスキャン）をお試しください";
        }

        /// <summary>サマリーのバナー用の一行。</summary>
        public static string BuildSpotRecheckBannerLine(int fail, int pass, int tested) =>
            $"{tested}か所中{pass}か所は正常です。{fail}か所の再確認が必要ですが、SSDが偽物である可能性は低いです。";

        /// <summary>
        /// フルスキャン推奨ボックス本文（PDF等。HTMLタグなし）。
        /// 「サンプル検査＝空き領域のすべてではない／フルスキャンは任意」を言い切ります。
        /// </summary>
        public static string BuildFullScanRecommendPlainText(ValidationSummary s, double freeGiB)
        {
            // Reads only the spot fields of the summary. freeGiB comes from the caller;
            // EvaluateFullScanRecommendation passes the candidate's cached free space, not the
            // space measured during the check.
            var sb = new StringBuilder();
            sb.AppendLine("【いまの結果】");
            if (s.SpotTotal > 0)
            {
                // The area count is shown only when there was more than one band, which happens
                // only in wide checks.
                string bandNote = s.SpotBandCount > 1 ? $"・{s.SpotBandCount} エリア" : "";
                sb.AppendLine($"{s.SpotModeLabel}で、空き領域 {freeGiB:F0} GiB のうち約 {s.SpotCoveragePercent:F0}% " +
                              $"（{s.SpotWindowGiB:F1} GiB の範囲{bandNote}）をサンプル検査しました。");
                string written = FormatSpotBytesWritten(s.SpotBytesWrittenGiB);
                // The written-amount line is left out when FormatSpotBytesWritten returns the
                // dash, meaning under 0.5 MB was written.
                if (written != "—")
                {
                    string wideNote = s.SpotMode == SpotCheckMode.Wide ? "（クイックより広く検査しています）" : "";
                    sb.AppendLine($"実際の書き込み量は {written} です{wideNote}。");
                }
                // The all-clear line needs at least one verified probe, so a run where every point
                // was NoSpace gets no verdict line.
                if (s.SpotPass + s.SpotFail > 0 && s.SpotFail == 0)
                    sb.AppendLine("サンプル検査では問題は見つかりませんでした。");
            }
            else
            {
                sb.AppendLine("サンプル検査は実施していません。");
            }

            sb.AppendLine();
            sb.AppendLine("【これで十分？】");
            sb.AppendLine("サンプル検査は「いろいろな場所を点検」したものです。空き領域のすべてを確認したわけではありません。");
            sb.AppendLine();
            sb.AppendLine("【さらに確認したい場合】");
            sb.AppendLine("フルスキャンを実行すると、空き領域のほぼすべてに書き込んで照合します（最終確認・任意）。");
            sb.AppendLine();
            sb.AppendLine("【実施しなくてもよい場合】");
            sb.AppendLine("今回の結果で安心できれば、このままで問題ありません。");

            // TrimEnd removes the newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>アプリ独自の参考速度帯の説明（固定「正解」ではない旨を含む）。</summary>
        public static string FormatExpectedSpeedReferenceBand(string? iface)
        {
            // Describes the same per-interface values that ExpectedSpeed returns, including the
            // SATA value used for unknown interfaces.
            return NormalizeInterface(iface) switch
            {
                "NVMe" => $"アプリ独自の参考帯（NVMe想定・約 {EXPECT_NVME:F0} MB/s・固定基準ではありません）",
                "SATA" => $"アプリ独自の参考帯（SATA想定・約 {EXPECT_SATA:F0} MB/s・固定基準ではありません）",
                "USB" => $"アプリ独自の参考帯（USB想定・約 {EXPECT_USB3:F0} MB/s・固定基準ではありません）",
                "eMMC" => $"アプリ独自の参考帯（eMMC想定・約 {EXPECT_EMMC:F0} MB/s・固定基準ではありません）",
                _ => $"アプリ独自の参考帯（接続方式不明・約 {EXPECT_SATA:F0} MB/s・固定基準ではありません）"
            };
        }

        public static double ExpectedSpeed(string? iface) => NormalizeInterface(iface) switch
        {
            "NVMe" => EXPECT_NVME,
            "SATA" => EXPECT_SATA,
            "USB" => EXPECT_USB3,
            "eMMC" => EXPECT_EMMC,
            _ => EXPECT_SATA
        };

        /// <summary>
        /// Returns Recommend true and Optional false when at least one concrete concern exists.
        /// Returns Recommend true and Optional true when only the sample-coverage note applies.
        /// Otherwise returns false with an empty reason.
        /// </summary>
        public static (bool Recommend, string Reason, bool Optional) EvaluateFullScanRecommendation(
            DriveCandidate drive,
            ValidationSummary? spotSummary = null)
        {
            var reasons = new List<string>();
            var iface = NormalizeInterface(drive.Interface);

            if (iface == "USB")
                reasons.Add("USB接続のドライブです");

            // DriveInfo can throw for an invalid or unavailable root, and the removable check is
            // then skipped.
            try
            {
                var di = new DriveInfo(drive.DriveRoot);
                if (di.DriveType == DriveType.Removable)
                    reasons.Add("リムーバブルドライブです");
            }
            catch { }

            // Repeats the capacity-mismatch test of BuildSummary so that both methods report on
            // the same drives.
            long declGb = ResolveDeclaredCapacityGb(drive.Model, drive.TotalBytes);
            if (declGb > 0 && !CapacityGbMatchesPhysical(declGb, drive.TotalBytes))
            {
                long actualGb = (long)Math.Round(drive.TotalBytes / (1024.0 * 1024 * 1024));
                double gibDecGb = (declGb * 1_000_000_000.0) / (1024.0 * 1024 * 1024);
                double ratio = Math.Abs(gibDecGb - actualGb) / gibDecGb;
                if (ratio > CAPACITY_TOLERANCE)
                    reasons.Add($"型番表記 {declGb}GB と実容量 {actualGb}GiB に差があります（{ratio * 100:F0}%）");
            }

            if (IsSmartStatusWarning(drive.SmartStatus))
                reasons.Add($"SMART健康状態が「{drive.SmartStatus}」です");

            // A read speed of zero means there is no benchmark result and is skipped. A SATA
            // drive, for example, is flagged below 400 × 0.33 = 132 MB/s.
            if (drive.BenchReadMBs > 0)
            {
                double expected = ExpectedSpeed(iface);
                if (drive.BenchReadMBs < expected * SLOW_RATIO)
                    reasons.Add($"読み込み速度（{drive.BenchReadMBs:F0} MB/s）が規格期待値を大幅に下回っています");
            }

            // This free space is the value cached on the candidate.
            double freeGiB = drive.FreeBytes / (1024.0 * 1024 * 1024);
            string sampleNote;
            // The spot-based note applies only when a spot check produced results and no full scan
            // was run. Without it, drives with at least 32 GiB free get the generic note and
            // smaller drives get none.
            if (spotSummary != null && spotSummary.SpotTotal > 0 && !spotSummary.FullScanPerformed)
            {
                sampleNote = BuildFullScanRecommendPlainText(spotSummary, freeGiB);
            }
            else if (freeGiB >= 32)
            {
                sampleNote = "【いまの結果】まだサンプル検査は実施していません。\n" +
                             "【これで十分？】クイック／ワイドスポットは空きの一部だけを点検します。\n" +
                             "【さらに確認したい場合】空き全体の最終確認はフルスキャンです（任意・数十分かかることがあります）。";
            }
            else
            {
                sampleNote = "";
            }

            if (reasons.Count > 0)
            {
                // Reasons are joined with the Japanese full stop, and the sample note follows on a
                // new line.
                var reason = string.Join("。", reasons) + "。フルスキャンでの追加確認をお勧めします。";
                if (!string.IsNullOrEmpty(sampleNote))
                    reason += "\n" + sampleNote;
                return (true, reason, false);
            }

            if (!string.IsNullOrEmpty(sampleNote))
                return (true, sampleNote, true);

            return (false, "", false);
        }

        // ====================================================
        // スポットチェック（1,000点ランダム・分散領域書き込み→シャッフル照合）
        // ====================================================
        //
        // クイック：1 ファイル。
        // ワイドスポット：3〜5 エリア（エリア間にスペーサーを書き込んで分散）。
        // 空き s と物理容量 D に対し、広さ W とエリア本数 N の目安:
        //   クイック:  W_q = max(512MiB, min(clamp(D/2, 512MiB, 8GiB), max(512MiB, s−256MiB)))
        //   ワイド:    N = 3 (s<128GiB), 4 (128〜256), 5 (≥256)
        //              W_w = min(max(16GiB, s*0.25−256MiB), 100GiB, max(16GiB, D/2), max(16GiB, s−256MiB))
        //              window = max(W_w, W_q)
        // 1000点はエリアごとに分割（端数は先頭から1点ずつ加算）。1点 = 4 KiB。

        public async Task<List<SpotResult>> RunSpotCheckAsync(DriveCandidate drive, SpotCheckMode mode, CancellationToken ct)
        {
            // Mode and band count are set before dispatch because RunWideSpotCheckAsync reads
            // LastSpotBandCount and RunSpotProbeFileAsync reads LastSpotMode for its labels. The
            // band count uses the candidate's cached free space, while the window sizes use the
            // live value.
            LastSpotMode = mode;
            LastSpotBandCount = mode == SpotCheckMode.Wide
                ? ComputeWideBandCount(drive.FreeBytes)
                : 1;

            return mode == SpotCheckMode.Wide
                ? await RunWideSpotCheckAsync(drive, ct)
                : await RunQuickSpotCheckAsync(drive, ct);
        }

        /// <summary>
        /// Runs one band that covers the whole quick window with all 1,000 points. It works inside
        /// a GUID-named folder at the drive root, and the finally block deletes that folder even on
        /// cancellation or error.
        /// </summary>
        private async Task<List<SpotResult>> RunQuickSpotCheckAsync(DriveCandidate drive, CancellationToken ct)
        {
            StatusChanged?.Invoke("クイックチェック準備中...");

            string tempDir = Path.Combine(drive.DriveRoot, "HG_DV_SPOT_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            string probePath = Path.Combine(tempDir, "spot_probe.bin");

            var results = new List<SpotResult>(SPOT_COUNT);
            // This cryptographic generator supplies probe data, offsets and the verification
            // shuffle for the run.
            var rng = RandomNumberGenerator.Create();

            try
            {
                // Sizes come from a fresh DriveInfo rather than from the candidate, so the window
                // reflects the space free at this moment.
                long driveBytes = new DriveInfo(drive.DriveRoot).TotalSize;
                long freeBytes = new DriveInfo(drive.DriveRoot).TotalFreeSpace;
                LastSpotFreeBytes = freeBytes;

                // The quick window is half the drive clamped to 512 MiB–8 GiB, limited by free
                // space minus 256 MiB but never below 512 MiB.
                long probeWindow = ComputeQuickSpotWindowBytes(driveBytes, freeBytes);
                LastSpotWindowBytes = probeWindow;
                LastSpotBytesWritten = 0;

                var quickBands = new (string Path, long BaseOffset, long WindowBytes, int PointCount)[]
                {
                    (probePath, 0L, probeWindow, SPOT_COUNT)
                };

                return await RunSpotProbeFileAsync(drive, ct, results, rng, tempDir, quickBands, probeWindow);
            }
            finally
            {
                try { Directory.Delete(tempDir, true); } catch { /* 削除失敗は無視 */ }
            }
        }

        /// <summary>
        /// Splits the wide window into LastSpotBandCount equal bands, each with its own file and
        /// its share of the 1,000 points; fill and spacer sizes come from the same free-space
        /// reading.
        /// </summary>
        private async Task<List<SpotResult>> RunWideSpotCheckAsync(DriveCandidate drive, CancellationToken ct)
        {
            StatusChanged?.Invoke("ワイドスポット準備中...");

            string tempDir = Path.Combine(drive.DriveRoot, "HG_DV_WIDE_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            var results = new List<SpotResult>(SPOT_COUNT);
            var rng = RandomNumberGenerator.Create();

            try
            {
                long driveBytes = new DriveInfo(drive.DriveRoot).TotalSize;
                long freeBytes = new DriveInfo(drive.DriveRoot).TotalFreeSpace;
                LastSpotFreeBytes = freeBytes;
                long totalWindow = ComputeWideSpotWindowBytes(driveBytes, freeBytes);
                LastSpotWindowBytes = totalWindow;

                int bandCount = LastSpotBandCount;
                // Each band gets an equal share of the window, at least 16 KiB, so a 49.75 GiB
                // window over 4 bands gives about 12.4 GiB per band.
                long bandWindow = Math.Max(16L * 1024, totalWindow / bandCount);
                // Leftover points go one each to the first bands: with 3 bands, 1000 / 3 is 333
                // remainder 1, so the bands get 334, 333 and 333 points.
                int pointsPerBand = SPOT_COUNT / bandCount;
                int remainder = SPOT_COUNT % bandCount;

                var bands = new List<(string Path, long BaseOffset, long WindowBytes, int PointCount)>(bandCount);
                for (int i = 0; i < bandCount; i++)
                {
                    int pc = pointsPerBand + (i < remainder ? 1 : 0);
                    string path = Path.Combine(tempDir, $"band_{i:D2}.bin");
                    // BaseOffset places bands end to end in a virtual space of totalWindow bytes.
                    // It only feeds the cell index, because each band file is addressed from its
                    // own offset 0.
                    long baseOffset = i * bandWindow;
                    bands.Add((path, baseOffset, bandWindow, pc));
                }

                // With 200 GiB free and 4 bands, the fill is 4% of 200 GiB, 8 GiB in total or 2
                // GiB per band. Spacer space is 200 − 49.75 − 0.5 GiB spread over 3 gaps and
                // quartered, about 12.5 GiB, which is clamped to 1 GiB.
                long fillPerBand = ComputeWideFillBytesPerBand(freeBytes, bandCount);
                long spacerTotal = ComputeWideSpacerBytes(freeBytes, totalWindow, bandCount);
                LastSpotBytesWritten = 0;

                return await RunSpotProbeFileAsync(
                    drive,
                    ct,
                    results,
                    rng,
                    tempDir,
                    bands,
                    totalWindow,
                    fillPerBand,
                    spacerTotal);
            }
            finally
            {
                try { Directory.Delete(tempDir, true); } catch { /* 削除失敗は無視 */ }
            }
        }

        /// <summary>
        /// Does the work for both modes. For each band it may write a spacer file, then creates and
        /// presizes the band file, may fill its start sequentially, and writes random 4 KiB probes
        /// at distinct aligned offsets while keeping their hashes. After all bands it reads every
        /// probe back in shuffled order and pads the results with NoSpace entries up to SPOT_COUNT.
        /// </summary>
        private async Task<List<SpotResult>> RunSpotProbeFileAsync(
            DriveCandidate drive,
            CancellationToken ct,
            List<SpotResult> results,
            RandomNumberGenerator rng,
            string tempDir,
            IReadOnlyList<(string Path, long BaseOffset, long WindowBytes, int PointCount)> bands,
            long totalWindowBytes,
            long fillBytesPerBand = 0,
            long spacerBytesBetweenBands = 0)
        {
            // Span of the whole window, used only to map a probe's global offset onto one of 1,024
            // display cells.
            long maxSpan = Math.Max(SPOT_BLOCK_BYTES, totalWindowBytes - SPOT_BLOCK_BYTES);
            const int blockAlign = SPOT_BLOCK_BYTES;

            const int chunkSize = SPOT_BLOCK_BYTES;
            var allProbes = new List<(int cellIndex, string filePath, long offset, byte[] hash, double writeMs)>();

            int bandIndex = 0;
            foreach (var band in bands)
            {
                if (band.PointCount <= 0) continue;

                // Spacers are written before every band except the first, as separate files, so
                // spacer data is written between one band's file and the next.
                if (bandIndex > 0 && spacerBytesBetweenBands > 0)
                {
                    long beforeSpacer = LastSpotBytesWritten;
                    long spacerWritten = await WriteSpacerDataAsync(tempDir, bandIndex, spacerBytesBetweenBands, rng, ct);
                    LastSpotBytesWritten = beforeSpacer + spacerWritten;
                }

                string probePath = band.Path;
                long bandWindow = band.WindowBytes;
                // Keeps the last 4 KiB of the band out of the draw, so an aligned probe always
                // ends inside the presized file.
                long bandMaxSpan = Math.Max(blockAlign, bandWindow - blockAlign);
                int pointCount = band.PointCount;

                long[] offsets = GenerateRandomOffsets(rng, bandMaxSpan, pointCount);
                // Rounds each offset down to a 4096-byte boundary so every probe covers exactly
                // one whole block and probes never straddle blocks. An offset whose block another
                // probe already took is drawn again, since the later write would overwrite that
                // probe's data before verification (while the band still has a free block).
                var takenBlocks = new HashSet<long>();
                for (int i = 0; i < offsets.Length; i++)
                {
                    offsets[i] = (offsets[i] / blockAlign) * blockAlign;
                    while (!takenBlocks.Add(offsets[i]) && takenBlocks.Count < bandMaxSpan / blockAlign)
                        offsets[i] = (GenerateRandomOffsets(rng, bandMaxSpan, 1)[0] / blockAlign) * blockAlign;
                }

                // WriteThrough asks Windows to pass each probe write through to the device; the
                // stream buffer is one block, the same size as a probe.
                using (var fs = new FileStream(probePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                    chunkSize, FileOptions.WriteThrough | FileOptions.Asynchronous))
                {
                    // Preallocates the band file to its full window so probe writes land inside an
                    // already-sized file rather than extending it. A band that cannot be presized
                    // is skipped and its points are reported as NoSpace.
                    try
                    {
                        fs.SetLength(bandWindow);
                    }
                    catch (IOException)
                    {
                        bandIndex++;
                        continue;
                    }

                    if (fillBytesPerBand > 0)
                    {
                        // The fill is capped at the band size and starts at position 0 before any
                        // probe is written. Later probe writes then replace the fill bytes in
                        // their own blocks, and the recorded hashes stay valid.
                        long fillTarget = Math.Min(fillBytesPerBand, bandWindow);
                        long beforeFill = LastSpotBytesWritten;
                        long fillWritten = await FillBandSequentialAsync(fs, fillTarget, rng, ct, bandIndex, bands.Count);
                        LastSpotBytesWritten = beforeFill + fillWritten;
                    }

                    for (int i = 0; i < offsets.Length; i++)
                    {
                        ct.ThrowIfCancellationRequested();
                        long localOffset = offsets[i];
                        long offset = band.BaseOffset + localOffset;

                        // With an 8 GiB window, a probe at global offset 2 GiB maps to cell 2 / (8
                        // GiB − 4096 bytes) × 1024 ≈ 256; the clamp keeps rounding at the top end
                        // inside 0–1023.
                        int cellIndex = (int)((double)offset / maxSpan * 1024);
                        cellIndex = Math.Clamp(cellIndex, 0, 1023);

                        // Every probe gets fresh random data, so a block returning another probe's
                        // content cannot match the stored hash.
                        byte[] data = new byte[chunkSize];
                        rng.GetBytes(data);
                        byte[] hash = ComputeSha256(data);

                        // Stops writing this band when under 64 KiB is free. The break leaves only
                        // this band's loop, so later bands are still attempted and unwritten
                        // points become NoSpace.
                        var freeNow = new DriveInfo(drive.DriveRoot).TotalFreeSpace;
                        if (freeNow < 64L * 1024)
                            break;

                        // The timing covers only this single write call and is stored as WriteMs
                        // on the result.
                        var sw = Stopwatch.StartNew();
                        fs.Position = localOffset;
                        await fs.WriteAsync(data, ct);
                        sw.Stop();
                        allProbes.Add((cellIndex, probePath, localOffset, hash, sw.Elapsed.TotalMilliseconds));
                        // Progress is reported against SPOT_COUNT across all bands, so the counter
                        // keeps rising from one band to the next.
                        LastSpotBytesWritten += SPOT_BLOCK_BYTES;
                        var mode = LastSpotMode == SpotCheckMode.Wide ? "ワイドスポット" : "クイックチェック";
                        StatusChanged?.Invoke($"{mode} 書き込み中... {allProbes.Count}/{SPOT_COUNT} 点");
                        SpotPhaseProgress?.Invoke("write", allProbes.Count, SPOT_COUNT);
                    }

                    await fs.FlushAsync(ct);
                }

                bandIndex++;
            }

            // Reached when no probe was written at all, for example when every band failed to
            // presize. The result still has SPOT_COUNT entries, all NoSpace, spread over the cells
            // by k % 1024.
            if (allProbes.Count == 0)
            {
                for (int k = 0; k < SPOT_COUNT; k++)
                {
                    var noSpace = new SpotResult { CellIndex = k % 1024, ByteOffset = 0, State = CellState.NoSpace };
                    results.Add(noSpace);
                    SpotProgress?.Invoke(noSpace);
                }
                StatusChanged?.Invoke("サンプル検査完了（空き領域不足）");
                return results;
            }

            // Verifying in a shuffled order keeps the reads from following the sequence in which
            // the probes were written.
            int[] verifyOrder = Enumerable.Range(0, allProbes.Count).ToArray();
            ShuffleArray(rng, verifyOrder);

            // Holds one read stream per band file; each is opened on first use and disposed in
            // finally.
            var fileStreams = new Dictionary<string, FileStream>();
            try
            {
                // The probes are read back uncached, so they come from the drive and not from the
                // system cache; such reads need a sector-aligned buffer, taken from a pinned array.
                byte[] readArray = GC.AllocateArray<byte>(chunkSize + blockAlign, pinned: true);
                long readAddress = Marshal.UnsafeAddrOfPinnedArrayElement(readArray, 0).ToInt64();
                // Moves ahead to the next 4096 boundary inside the pinned array. If the array
                // starts 100 bytes past a boundary, the slice starts at index 3996, and the extra
                // 4096 bytes allocated ensure the 4096-byte slice still fits.
                Memory<byte> readBuf = readArray.AsMemory((int)((blockAlign - readAddress % blockAlign) % blockAlign), chunkSize);

                for (int v = 0; v < verifyOrder.Length; v++)
                {
                    ct.ThrowIfCancellationRequested();
                    var probe = allProbes[verifyOrder[v]];

                    // The read stream uses buffer size 0 and the no-buffering flag to match the
                    // aligned buffer. It is opened only after every write stream has been closed,
                    // which FileShare.None requires.
                    if (!fileStreams.TryGetValue(probe.filePath, out var fs))
                    {
                        fs = new FileStream(probe.filePath, FileMode.Open, FileAccess.Read, FileShare.None,
                            0, (FileOptions)FILE_FLAG_NO_BUFFERING | FileOptions.Asynchronous);
                        fileStreams[probe.filePath] = fs;
                    }

                    // The result starts as Untested and already carries the write time, so the
                    // timing is kept whatever the verification outcome.
                    var spot = new SpotResult { CellIndex = probe.cellIndex, ByteOffset = probe.offset, State = CellState.Untested, WriteMs = probe.writeMs };
                    try
                    {
                        // readBuf is reused for every probe; that works only because each
                        // verification is awaited before the next one starts.
                        bool ok = await VerifySpotProbeAsync(fs,
                            (probe.cellIndex, probe.offset, probe.hash, probe.writeMs),
                            readBuf, ct);
                        spot.State = ok ? CellState.Pass : CellState.Fail;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so the run stops, while any other error, such
                        // as an I/O failure, counts as a failed probe.
                        throw;
                    }
                    catch
                    {
                        spot.State = CellState.Fail;
                    }

                    results.Add(spot);
                    SpotProgress?.Invoke(spot);
                    SpotPhaseProgress?.Invoke("verify", v + 1, verifyOrder.Length);

                    var mode = LastSpotMode == SpotCheckMode.Wide ? "ワイドスポット" : "クイックチェック";
                    StatusChanged?.Invoke($"{mode} 照合中... {v + 1}/{allProbes.Count} 点");
                }
            }
            finally
            {
                foreach (var fs in fileStreams.Values)
                    fs.Dispose();
            }

            // Pads with NoSpace up to SPOT_COUNT for points skipped because the disk was full or a
            // band could not be presized. When the method returns normally the list has SPOT_COUNT
            // entries; padded entries get offset 0 and cell k % 1024.
            for (int k = allProbes.Count; k < SPOT_COUNT; k++)
            {
                var noSpace = new SpotResult { CellIndex = k % 1024, ByteOffset = 0, State = CellState.NoSpace };
                results.Add(noSpace);
                SpotProgress?.Invoke(noSpace);
            }

            var finishLabel = LastSpotMode == SpotCheckMode.Wide ? "ワイドスポット完了" : "クイックチェック完了";
            StatusChanged?.Invoke(finishLabel);
            return results;
        }

        // ====================================================
        // フルスキャン（200MBブロック・全NAND位置網羅）
        // ====================================================

        public async Task<List<BlockResult>> RunFullScanAsync(DriveCandidate drive, CancellationToken ct, Action<double>? progressCallback = null)
        {
            StatusChanged?.Invoke("フルスキャン準備中...");

            // Blocks are written as separate 200 MiB files in a GUID-named folder, which the
            // finally block removes, including after cancellation or errors.
            string tempDir = Path.Combine(drive.DriveRoot, "HG_DV_FULL_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);

            var results = new List<BlockResult>();
            var rng = RandomNumberGenerator.Create();
            long blockIndex = 0;

            // Free space at the start is the baseline for the fill ratio passed to
            // progressCallback.
            long totalFreeAtStart = new DriveInfo(drive.DriveRoot).TotalFreeSpace;

            try
            {
                // Holds blocks that are written but not yet verified. offset is the running total
                // of bytes written before the block, not a position on the disk.
                var writtenFiles = new List<(string path, byte[] hash, long blockIndex, long offset)>();
                long currentOffset = 0;

                while (true)
                {
                    ct.ThrowIfCancellationRequested();

                    long freeNow = new DriveInfo(drive.DriveRoot).TotalFreeSpace;
                    // Checked before each block; 500L * 1024 * 1024 is 500 MiB, the same margin
                    // that EstimateFullScanDuration subtracts.
                    if (freeNow < 500L * 1024 * 1024) // 残り500MBになったら停止
                        break;

                    string blockFile = Path.Combine(tempDir, $"block_{blockIndex:D6}.bin");
                    // Each block is a fresh random buffer whose SHA-256 is kept, so only the hash
                    // is needed when the file is compared later.
                    byte[] data = new byte[FULL_BLOCK_BYTES];
                    rng.GetBytes(data);

                    byte[] hash;
                    using (var sha = SHA256.Create())
                    {
                        hash = sha.ComputeHash(data);
                    }

                    StatusChanged?.Invoke($"フルスキャン書き込み中... {blockIndex + 1} ブロック " +
                                          $"（{currentOffset / 1_000_000_000.0:F1} GB）");

                    try
                    {
                        await File.WriteAllBytesAsync(blockFile, data, ct);
                        writtenFiles.Add((blockFile, hash, blockIndex, currentOffset));
                    }
                    catch (IOException)
                    {
                        // 書き込み失敗（空き不足）→ 既存ブロックを照合してから終了
                        try { File.Delete(blockFile); } catch { }
                        break;
                    }

                    currentOffset += FULL_BLOCK_BYTES;
                    blockIndex++;

                    // The ratio uses the free space read before this block was written, so 100 GiB
                    // free at the start and 60 GiB now gives 0.4.
                    double fillRatio = 1.0 - (double)freeNow / totalFreeAtStart;
                    progressCallback?.Invoke(fillRatio);

                    // 10ブロック（2GB）ごとにまとめて照合
                    if (writtenFiles.Count >= 10)
                    {
                        // Verification deletes each file after checking it. A failed block ends
                        // the loop at once, and blocks already verified stay in results.
                        bool fraudFound = await VerifyBlocksAsync(writtenFiles, results, ct);
                        writtenFiles.Clear();
                        if (fraudFound)
                        {
                            StatusChanged?.Invoke("⚠ 読み戻し照合に失敗した領域がありました。スキャンを停止します。");
                            break;
                        }
                    }
                }

                // 残りをまとめて照合
                if (writtenFiles.Count > 0)
                {
                    // Verifies the last partial batch, the blocks written since the last group of
                    // ten; its return value is not used because the loop has already ended.
                    await VerifyBlocksAsync(writtenFiles, results, ct);
                }
            }
            finally
            {
                StatusChanged?.Invoke("一時ファイルを削除中...");
                try { Directory.Delete(tempDir, true); } catch { /* 削除失敗は無視 */ }
            }

            StatusChanged?.Invoke("フルスキャン完了");
            return results;
        }

        /// <summary>
        /// Reads each file back uncached, compares its SHA-256 with the stored hash, records Pass
        /// or Fail, deletes the file and raises FullScanProgress. It processes the whole list even
        /// after a failure and returns true if any block failed.
        /// </summary>
        private async Task<bool> VerifyBlocksAsync(
            List<(string path, byte[] hash, long blockIndex, long offset)> files,
            List<BlockResult> results,
            CancellationToken ct)
        {
            bool fraudFound = false;

            foreach (var (path, expectedHash, blockIndex, offset) in files)
            {
                ct.ThrowIfCancellationRequested();

                var block = new BlockResult { BlockIndex = blockIndex, ByteOffset = offset };

                try
                {
                    // The blocking unbuffered read runs on the thread pool; the token only keeps
                    // the task from starting and does not interrupt a read in progress.
                    byte[] readData = await Task.Run(() => ReadFileUnbuffered(path), ct);
                    byte[] readHash;
                    using (var sha = SHA256.Create())
                    {
                        readHash = sha.ComputeHash(readData);
                    }

                    // A short read gives a different hash, so a truncated file also fails.
                    bool match = readHash.AsSpan().SequenceEqual(expectedHash.AsSpan());
                    block.State = match ? CellState.Pass : CellState.Fail;
                    if (!match) fraudFound = true;
                }
                catch
                {
                    // Any error while opening or reading the file marks the block as failed
                    // instead of being rethrown.
                    block.State = CellState.Fail;
                    fraudFound = true;
                }

                // 照合したら即座に削除
                try { File.Delete(path); } catch { }

                results.Add(block);
                FullScanProgress?.Invoke(block);
            }

            return fraudFound;
        }

        // ====================================================
        // サマリー生成
        // ====================================================

        public ValidationSummary BuildSummary(
            DriveCandidate drive,
            List<SpotResult> spotResults,
            List<BlockResult>? fullResults,
            bool fullScanPerformed = false)
        {
            // Combines capacity, speed, SMART, spot and full-scan findings into one summary. The
            // spot window, coverage and written size come from this instance's LastSpot*
            // properties, so they describe its most recent spot check.
            var summary = new ValidationSummary();

            // Normalizes the interface in place, which changes the caller's DriveCandidate.
            drive.Interface = NormalizeInterface(drive.Interface);

            // ① 容量詐欺
            summary.DeclaredBytes = drive.TotalBytes;
            // Both start as the size Windows reports; MeasuredBytes is replaced below by the
            // scanned amount when full-scan results exist.
            summary.MeasuredBytes = drive.TotalBytes; // Windows標準読み取り値

            long declaredGb = ResolveDeclaredCapacityGb(drive.Model, drive.TotalBytes);
            summary.DeclaredGbFromModel = declaredGb;
            // Flagged only when a size was resolved and it differs from the rounded physical GiB
            // by more than 8%.
            if (declaredGb > 0 && !CapacityGbMatchesPhysical(declaredGb, drive.TotalBytes))
            {
                long physicalGb = (long)Math.Round(drive.TotalBytes / (1024.0 * 1024 * 1024));
                double gibDecGb = (declaredGb * 1_000_000_000.0) / (1024.0 * 1024 * 1024);
                double ratio = Math.Abs(gibDecGb - physicalGb) / gibDecGb;
                if (ratio > CAPACITY_TOLERANCE)
                {
                    summary.CapacityFraud = true;
                    summary.CapacityReason =
                        $"SSDの型番「{drive.Model}」には「{declaredGb}GB」という数字が含まれていますが、" +
                        $"実際にWindowsが認識している容量は{physicalGb}GiBです。\n" +
                        $"単位の計算方式の違いで多少数字がずれることはありますが（最大8%）、" +
                        $"このずれは{ratio * 100:F0}%であり、その範囲をはるかに超えています。";
                }
            }

            // ② 速度詐欺
            summary.Interface = drive.Interface;
            summary.ExpectedSpeedMBs = ExpectedSpeed(drive.Interface);
            summary.ActualSpeedMBs = drive.BenchReadMBs;
            // A read speed under a third of the reference is checked first; for SATA the limit is
            // 132 MB/s.
            if (drive.BenchReadMBs > 0 && drive.BenchReadMBs < summary.ExpectedSpeedMBs * SLOW_RATIO)
            {
                summary.SpeedFraud = true;
                string ifaceLabel = drive.Interface switch
                {
                    "NVMe" => "NVMe（高速規格、通常2,000〜7,000 MB/s）",
                    "SATA" => "SATA（通常400〜600 MB/s）",
                    "USB" => "USB 3.x（通常300〜1,000 MB/s）",
                    _ => drive.Interface
                };
                summary.SpeedReason =
                    $"このSSDは{ifaceLabel}という接続方式を使っています。\n" +
                    $"しかし読み込み実測値は{drive.BenchReadMBs:F0} MB/sで、" +
                    $"これは期待値（{summary.ExpectedSpeedMBs:F0} MB/s）の{drive.BenchReadMBs / summary.ExpectedSpeedMBs * 100:F0}%しかありません。\n" +
                    $"内部に低品質な部品が使われているか、表記と実測が大きく異なる参考結果です。";
            }
            else if (drive.BenchWriteMBs > 0 && drive.BenchReadMBs > 0
                     && drive.BenchWriteMBs < summary.ExpectedSpeedMBs * SLOW_RATIO
                     && drive.BenchReadMBs >= summary.ExpectedSpeedMBs * 0.5)
            {
                // Reached only when the read speed was not flagged: a write speed under a third of
                // the reference with a read speed of at least half of it. For SATA, a read of 300
                // MB/s with a write of 100 MB/s qualifies, since 100 < 132 and 300 ≥ 200.
                summary.SpeedFraud = true;
                summary.SpeedReason =
                    $"読み込みは{drive.BenchReadMBs:F0} MB/sと正常ですが、" +
                    $"書き込みは{drive.BenchWriteMBs:F0} MB/sと極端に遅いです（期待値 {summary.ExpectedSpeedMBs:F0} MB/s）。" +
                    "\n読み書きの非対称が大きい参考結果です。環境・キャッシュ・テスト条件の影響を受けます。";
            }

            // ③ SMART取得値の痕跡（参考情報）
            summary.SmartStatus = drive.SmartStatus;
            summary.SmartPowerHours = drive.SmartPowerHours;
            summary.SmartPowerCycles = drive.SmartPowerCycles;
            summary.SmartTotalWriteGB = drive.SmartWriteGB;

            if (IsSmartStatusWarning(drive.SmartStatus))
            {
                summary.SmartSuspicious = true;
                summary.SmartReason = $"SMARTの健康状態が「{drive.SmartStatus}」と報告されています。\nSSDの劣化や異常が進行している可能性があります。";
            }

            // Runs only when hours or cycles are known. The tests below repeat those of
            // IsSuspiciousSmartHistory so that each matched condition gets its own sentence.
            if (drive.SmartPowerHours > 0 || drive.SmartPowerCycles > 0)
            {
                if (IsSuspiciousSmartHistory(drive.SmartPowerHours, drive.SmartPowerCycles, drive.SmartWriteGB))
                {
                    summary.SmartSuspicious = true;
                    var reasons = new List<string>();

                    if (drive.SmartPowerHours > 0 && drive.SmartWriteGB > 0 &&
                        IsSuspiciousSmartWriteRate(drive.SmartPowerHours, drive.SmartWriteGB))
                    {
                        double gbPerHour = (double)drive.SmartWriteGB / drive.SmartPowerHours;
                        reasons.Add(
                            $"使用時間{drive.SmartPowerHours}時間に対し総書き込み量が{drive.SmartWriteGB}GBです。\n" +
                            $"1時間あたり{gbPerHour:F0}GBを書き込んでいる計算になり、" +
                            $"この使用時間帯では通常想定を大きく超えています。");
                    }

                    if (drive.SmartPowerHours > 0 && drive.SmartPowerCycles > 0)
                    {
                        double cyclesPerHour = (double)drive.SmartPowerCycles / drive.SmartPowerHours;
                        if ((drive.SmartPowerHours < 72 && cyclesPerHour > 12) || cyclesPerHour > 80)
                        {
                            reasons.Add(
                                $"電源投入回数{drive.SmartPowerCycles}回／使用時間{drive.SmartPowerHours}時間（1時間あたり{cyclesPerHour:F1}回）の組み合わせが参考上気になる値です。");
                        }
                    }

                    // The disclaimer is added only when a reason sentence was produced, and the
                    // note is placed after any status reason, separated by a blank line.
                    if (reasons.Count > 0)
                    {
                        reasons.Add("※参考情報です。SMART値の解釈は機種や使用状況により異なります。");
                        string smartNote = string.Join("\n", reasons);
                        summary.SmartReason = string.IsNullOrEmpty(summary.SmartReason)
                            ? smartNote
                            : summary.SmartReason + "\n\n" + smartNote;
                    }
                }
            }

            // ④ スポットチェック結果（クイック／ワイドの区別付き）
            summary.SpotMode = LastSpotMode;
            summary.SpotModeLabel = SpotModeDisplayName(LastSpotMode);
            summary.SpotBandCount = LastSpotBandCount;
            summary.SpotTotal = spotResults.Count;
            // These counts come from spotResults, while the window, coverage and written size come
            // from the LastSpot* properties.
            summary.SpotPass = spotResults.Count(r => r.State == CellState.Pass);
            summary.SpotFail = spotResults.Count(r => r.State == CellState.Fail);
            summary.SpotSlow = spotResults.Count(r => r.State == CellState.Slow);
            summary.SpotNoSpace = spotResults.Count(r => r.State == CellState.NoSpace);
            summary.SpotWindowGiB = LastSpotWindowBytes / (1024.0 * 1024 * 1024);
            // Coverage is the window size over free space, capped at 100%, so a 49.75 GiB window
            // with 200 GiB free gives about 25%.
            summary.SpotCoveragePercent = LastSpotFreeBytes > 0
                ? Math.Min(100.0, LastSpotWindowBytes * 100.0 / LastSpotFreeBytes)
                : 0;
            summary.SpotBytesWrittenGiB = LastSpotBytesWritten / (1024.0 * 1024 * 1024);
            summary.SpotMethodNote = LastSpotMode == SpotCheckMode.Wide
                ? $"ワイドスポット：{summary.SpotBandCount} エリア・合計 {summary.SpotWindowGiB:F1} GiB（空きの約 {summary.SpotCoveragePercent:F0}%）に {summary.SpotPass + summary.SpotFail} か所をランダム照合し、約 {summary.SpotBytesWrittenGiB:F1} GiB を実際に書き込みました。" +
                  $" フルスキャンではなくサンプル検査です。"
                : $"クイックチェック：{summary.SpotWindowGiB:F1} GiB（空きの約 {summary.SpotCoveragePercent:F0}%）に {summary.SpotPass + summary.SpotFail} か所をランダム配置し、書き込み後に順序を崩して読み戻し照合しました。";

            if (summary.SpotFail > 0)
            {
                int tested = summary.SpotPass + summary.SpotFail;
                double failRate = tested > 0 ? (double)summary.SpotFail / tested : 0;
                // Scales the failed share of all points, NoSpace included, to the drive size; 10
                // failures out of 1,000 on a 500 GB drive give 5 GB.
                long estimatedBadBytes = summary.SpotFail * drive.TotalBytes / Math.Max(1, summary.SpotTotal);
                // With 1,000 verified probes, one failure is 0.1%, so it only triggers the recheck
                // message. With 400 verified probes, one failure is 0.25% and counts as confirmed.
                bool confirmedFraud = summary.SpotFail >= SPOT_FRAUD_MIN_FAILS
                                      || failRate >= SPOT_FRAUD_MIN_RATE;

                if (confirmedFraud)
                {
                    summary.SpotFraud = true;
                    summary.SpotReason = summary.SpotMethodNote + "\n" +
                        $"{summary.SpotFail}か所（異常率 {failRate * 100:F1}%・推定{estimatedBadBytes / 1_000_000_000.0:F0}GB相当）で" +
                        "書いたデータが読み戻せませんでした。\n" +
                        "※参考情報です。サンプル検査の結果であり、ドライブ全体の状態を断定するものではありません。";
                }
                else
                {
                    summary.SpotRecheckSuggested = true;
                    summary.SpotRecheckReason = BuildSpotRecheckExplanation(
                        summary.SpotFail, summary.SpotPass, tested);
                }
            }

            // ⑤ フルスキャン結果
            summary.FullScanPerformed = fullScanPerformed;

            // Full-scan figures use decimal GB and integer division: 50 blocks are 10,485,760,000
            // bytes, reported as 10 GB.
            if (fullResults != null && fullResults.Count > 0)
            {
                long fullFail = fullResults.Count(r => r.State == CellState.Fail);
                long totalFull = fullResults.Count;

                summary.FullScanTestedGB = (totalFull * FULL_BLOCK_BYTES) / 1_000_000_000;
                summary.FullScanFailGB = (fullFail * FULL_BLOCK_BYTES) / 1_000_000_000;
                summary.MeasuredBytes = totalFull * FULL_BLOCK_BYTES;

                if (fullFail > 0)
                {
                    summary.FullScanFraud = true;
                    summary.FullScanReason =
                        $"空き領域{summary.FullScanTestedGB}GBに200MBずつデータを書き込み、" +
                        $"読み戻して内容を照合しました（SHA-256ハッシュ検証）。\n" +
                        $"{summary.FullScanFailGB}GB分のデータが正しく読み戻せませんでした。\n" +
                        $"この領域には実際のNANDフラッシュメモリが存在しない可能性が高いです。";
                }
            }

            // Skipped after a full scan. The summary itself is passed in so the recommendation
            // text can use its spot figures.
            if (!fullScanPerformed)
            {
                var (recommend, reason, optional) = EvaluateFullScanRecommendation(drive, summary);
                summary.RecommendFullScan = recommend;
                summary.FullScanRecommendReason = reason;
                summary.FullScanRecommendOptional = optional;
            }

            return summary;
        }

        // ====================================================
        // 速度ベンチマーク
        // ====================================================

        public async Task<(double ReadMBs, double WriteMBs)> RunSequentialBenchmarkAsync(
            DriveCandidate drive, CancellationToken ct)
        {
            StatusChanged?.Invoke("速度ベンチマーク準備中...");

            const int bufSize = 1024 * 1024; // 1MB
            // 1,024 writes of 1 MiB make a 1 GiB file per pass, and the five passes are averaged.
            const int blockCount = 1024;      // 1GB ずつ
            const int benchRuns = 5;
            string benchFile = Path.Combine(drive.DriveRoot, "HG_DV_BENCH_" + Guid.NewGuid().ToString("N") + ".bin");

            double totalWriteMbps = 0.0;
            double totalReadMbps = 0.0;
            int completedRuns = 0;

            try
            {
                var writeBuf = new byte[bufSize];
                // Fixed-seed pseudo-random data gives every pass the same content; this data is
                // only timed and never verified.
                new Random(42).NextBytes(writeBuf);

                // An unmanaged buffer with 4 KiB of slack, rounded up to the next 4096 boundary as
                // the unbuffered read handle needs; an address ending in 0x010 moves forward by
                // 0xFF0 bytes.
                IntPtr rawReadBuf = Marshal.AllocHGlobal(bufSize + 4096);
                long rawAddr = rawReadBuf.ToInt64();
                long alignedAddr = (rawAddr + 4095) & ~4095L;
                IntPtr alignedReadBuf = new IntPtr(alignedAddr);

                try
                {
                    for (int run = 0; run < benchRuns; run++)
                    {
                        ct.ThrowIfCancellationRequested();

                        // Each pass does synchronous Win32 I/O and so runs on the thread pool; the
                        // token is checked only between passes.
                        var (writeMbps, readMbps) = await Task.Run(() =>
                            RunSingleBenchPass(benchFile, writeBuf, alignedReadBuf, bufSize, blockCount), ct);

                        totalWriteMbps += writeMbps;
                        totalReadMbps += readMbps;
                        completedRuns++;
                        StatusChanged?.Invoke($"速度ベンチマーク中... {run + 1}/{benchRuns} 回目完了");
                    }
                }
                finally
                {
                    // Freed only after all passes, because every pass reads into the same aligned
                    // buffer.
                    Marshal.FreeHGlobal(rawReadBuf);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                // Any failure other than cancellation discards the partial averages and reports
                // zero for both speeds, which EstimateWriteMBps treats as no benchmark.
                StatusChanged?.Invoke("速度ベンチマークを計測できませんでした。");
                return (0.0, 0.0);
            }
            finally
            {
                try { File.Delete(benchFile); } catch { }
            }

            if (completedRuns == 0)
                return (0.0, 0.0);

            StatusChanged?.Invoke("速度ベンチマーク完了");
            // Returned in (read, write) order, the reverse of the order RunSingleBenchPass uses.
            return (totalReadMbps / completedRuns, totalWriteMbps / completedRuns);
        }

        /// <summary>
        /// Writes the file with write-through and times the loop plus FlushFileBuffers, then reads
        /// it back without buffering until end of file. Both speeds are 1,024 MiB divided by the
        /// elapsed seconds, so 2.5 s gives about 410 MB/s.
        /// </summary>
        private static (double WriteMbps, double ReadMbps) RunSingleBenchPass(
            string benchFile, byte[] writeBuf, IntPtr alignedReadBuf, int bufSize, int blockCount)
        {
            // ---- 書き込みテスト ----
            IntPtr hWrite = CreateFile(
                benchFile, GENERIC_WRITE, FILE_SHARE_NONE, IntPtr.Zero,
                CREATE_ALWAYS, FILE_FLAG_WRITE_THROUGH | FILE_FLAG_SEQUENTIAL,
                IntPtr.Zero);

            if (hWrite == INVALID_HANDLE_VALUE)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            var sw = Stopwatch.StartNew();
            for (int i = 0; i < blockCount; i++)
            {
                // The error code is read before CloseHandle, since that call could otherwise
                // replace the last-error value.
                if (!WriteFile(hWrite, writeBuf, (uint)bufSize, out _, IntPtr.Zero))
                {
                    int err = Marshal.GetLastWin32Error();
                    CloseHandle(hWrite);
                    throw new Win32Exception(err);
                }
            }
            FlushFileBuffers(hWrite);
            sw.Stop();
            CloseHandle(hWrite);

            // blockCount is the number of 1 MiB blocks, so it equals the file size in MiB.
            double writeMbps = blockCount / sw.Elapsed.TotalSeconds;

            // ---- 読み込みテスト ----
            IntPtr hRead = CreateFile(
                benchFile, GENERIC_READ, FILE_SHARE_NONE, IntPtr.Zero,
                OPEN_EXISTING, FILE_FLAG_NO_BUFFERING | FILE_FLAG_SEQUENTIAL,
                IntPtr.Zero);

            if (hRead == INVALID_HANDLE_VALUE)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            sw.Restart();
            uint bytesRead;
            bool readOk;
            // Reads 1 MiB at a time until ReadFile fails or returns zero bytes at end of file.
            do
            {
                readOk = ReadFileAligned(hRead, alignedReadBuf, (uint)bufSize, out bytesRead, IntPtr.Zero);
            } while (readOk && bytesRead > 0);
            sw.Stop();
            CloseHandle(hRead);

            double readMbps = blockCount / sw.Elapsed.TotalSeconds;

            return (writeMbps, readMbps);
        }

        // ====================================================
        // ユーティリティ
        // ====================================================

        private static long[] GenerateRandomOffsets(RandomNumberGenerator rng, long maxSpan, int count)
        {
            // Each offset is drawn from 64 random bits taken from the cryptographic generator.
            var offsets = new long[count];
            var buf = new byte[8];
            for (int i = 0; i < count; i++)
            {
                rng.GetBytes(buf);
                ulong val = BitConverter.ToUInt64(buf, 0);
                // Modulo keeps each offset in [0, maxSpan); the caller passes a band span of at
                // least one block, so the divisor is never zero.
                offsets[i] = (long)(val % (ulong)maxSpan);
            }
            return offsets;
        }

        /// <summary>
        /// A 500 GB drive with 100 GiB free gives half the drive (about 233 GiB) clamped to 8 GiB;
        /// free space minus 256 MiB is larger, so the window is 8 GiB. With 300 MiB free the free
        /// limit rises to its 512 MiB floor, so the window is 512 MiB.
        /// </summary>
        private static long ComputeQuickSpotWindowBytes(long driveBytes, long freeBytes)
        {
            long spotBytes = Math.Clamp(driveBytes / 2, 512L * 1024 * 1024, 8L * 1024 * 1024 * 1024);
            long freeLimit = Math.Max(512L * 1024 * 1024, freeBytes - 256L * 1024 * 1024);
            long window = Math.Min(spotBytes, freeLimit);
            return Math.Max(window, 512L * 1024 * 1024);
        }

        /// <summary>
        /// Targets a quarter of free space minus 256 MiB, between 16 GiB and 100 GiB. This is
        /// limited by half the drive and by free space minus 256 MiB (each at least 16 GiB), and
        /// never goes below the quick window. 200 GiB free on a 500 GB drive gives 49.75 GiB.
        /// </summary>
        private static long ComputeWideSpotWindowBytes(long driveBytes, long freeBytes)
        {
            const long marginBytes = 256L * 1024 * 1024;
            // 空きの約 25%・上限 100GiB、物理の半分まで（クイック以上は保証）
            long wTarget = Math.Min(WIDE_WINDOW_MAX_BYTES,
                Math.Max(16L * 1024 * 1024 * 1024, (long)(freeBytes * 0.25) - marginBytes));
            long cap = Math.Max(16L * 1024 * 1024 * 1024, driveBytes / 2);
            long window = Math.Min(Math.Min(wTarget, cap), Math.Max(16L * 1024 * 1024 * 1024, freeBytes - marginBytes));
            return Math.Max(window, ComputeQuickSpotWindowBytes(driveBytes, freeBytes));
        }

        /// <summary>
        /// Exactly 128 GiB free gives 4 bands, and exactly 256 GiB gives 5.
        /// </summary>
        private static int ComputeWideBandCount(long freeBytes)
        {
            double freeGiB = freeBytes / (1024.0 * 1024 * 1024);
            if (freeGiB >= 256) return WIDE_BAND_MAX;
            if (freeGiB >= 128) return 4;
            return WIDE_BAND_MIN;
        }

        /// <summary>ワイド：各エリア先頭に順次書き込む量</summary>
        private static long ComputeWideFillBytesPerBand(long freeBytes, int bandCount)
        {
            // 空きの約 4%（エリア計で最大12GiB・最低0.75GiB）をエリア数で分割
            long total = Math.Min((long)(freeBytes * 0.04), 12L * 1024 * 1024 * 1024);
            // The total has a 768 MiB floor, and each band gets at least one 4 MiB chunk. For
            // example, 10 GiB free gives 0.4 GiB, raised to 768 MiB, or 256 MiB per band across 3
            // bands.
            total = Math.Max(total, 768L * 1024 * 1024);
            return Math.Max(WIDE_FILL_CHUNK_BYTES, total / Math.Max(1, bandCount));
        }

        /// <summary>
        /// Returns the size of one spacer: free space left after the window and a 512 MiB margin,
        /// split across the bandCount − 1 gaps and quartered, clamped to 64 MiB–1 GiB; a single
        /// band needs none. With no space left over the result is still 64 MiB, and
        /// WriteSpacerDataAsync stops early when the disk runs low.
        /// </summary>
        private static long ComputeWideSpacerBytes(long freeBytes, long totalWindow, int bandCount)
        {
            if (bandCount <= 1) return 0;
            const long marginBytes = 512L * 1024 * 1024;
            long freeForSpacers = Math.Max(0, freeBytes - totalWindow - marginBytes);
            long perSpacer = freeForSpacers / (bandCount - 1) / 4;
            return Math.Clamp(perSpacer, 64L * 1024 * 1024, WIDE_SPACER_MAX_BYTES);
        }

        /// <summary>
        /// Writes targetBytes sequentially from the stream's current position, which is 0 right
        /// after SetLength in the caller, reusing one random 4 MiB chunk; the last write may be
        /// shorter. Status updates are raised every 256 MiB and at the end.
        /// </summary>
        private async Task<long> FillBandSequentialAsync(
            FileStream fs,
            long targetBytes,
            RandomNumberGenerator rng,
            CancellationToken ct,
            int bandIndex,
            int bandCount)
        {
            byte[] chunk = new byte[WIDE_FILL_CHUNK_BYTES];
            rng.GetBytes(chunk);

            long written = 0;
            while (written < targetBytes)
            {
                ct.ThrowIfCancellationRequested();
                int toWrite = (int)Math.Min(chunk.Length, targetBytes - written);
                await fs.WriteAsync(chunk.AsMemory(0, toWrite), ct);
                written += toWrite;

                if ((written % (256L * 1024 * 1024)) == 0 || written == targetBytes)
                {
                    StatusChanged?.Invoke(
                        $"ワイドスポット エリア書き込み中... {bandIndex + 1}/{bandCount} " +
                        $"（{written / (1024.0 * 1024 * 1024):F1} / {targetBytes / (1024.0 * 1024 * 1024):F1} GiB）");
                    SpotPhaseProgress?.Invoke("fill", bandIndex + 1, bandCount);
                }
            }

            return written;
        }

        /// <summary>
        /// Writes one spacer file of up to targetBytes in 32 MiB pieces of repeated random data,
        /// stopping early when free space drops under 128 MiB. It returns the bytes actually
        /// written, which the caller adds to LastSpotBytesWritten; the file stays until the temp
        /// folder is removed.
        /// </summary>
        private async Task<long> WriteSpacerDataAsync(
            string tempDir,
            int spacerIndex,
            long targetBytes,
            RandomNumberGenerator rng,
            CancellationToken ct)
        {
            const int chunkSize = 32 * 1024 * 1024;
            byte[] chunk = new byte[chunkSize];
            rng.GetBytes(chunk);

            string spacerPath = Path.Combine(tempDir, $"_spacer_{spacerIndex:D2}.bin");
            long written = 0;

            using (var fs = new FileStream(spacerPath, FileMode.Create, FileAccess.Write, FileShare.None,
                chunkSize, FileOptions.WriteThrough | FileOptions.Asynchronous))
            {
                while (written < targetBytes)
                {
                    ct.ThrowIfCancellationRequested();

                    // Free space is read on the root of the temp folder's path, which is the drive
                    // under test.
                    var freeNow = new DriveInfo(Path.GetPathRoot(tempDir) ?? tempDir).TotalFreeSpace;
                    if (freeNow < 128L * 1024 * 1024)
                        break;

                    int toWrite = (int)Math.Min(chunkSize, targetBytes - written);
                    await fs.WriteAsync(chunk.AsMemory(0, toWrite), ct);
                    written += toWrite;

                    if ((written % (256L * 1024 * 1024)) == 0 || written == targetBytes)
                    {
                        StatusChanged?.Invoke(
                            $"ワイドスポット エリア移動中... {written / (1024.0 * 1024 * 1024):F1} GiB");
                    }
                }
            }

            return written;
        }

        /// <summary>
        /// Reads the probe's block and compares its SHA-256 with the stored hash, retrying once
        /// after 50 ms. A short read or a mismatch on both attempts returns false; exceptions are
        /// passed on to the caller.
        /// </summary>
        private static async Task<bool> VerifySpotProbeAsync(
            FileStream fs,
            (int cellIndex, long offset, byte[] hash, double writeMs) probe,
            Memory<byte> readBuf,
            CancellationToken ct)
        {
            const int maxAttempts = 2;

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                fs.Position = probe.offset;
                // Reads exactly one block; readBuf is one block long, so the hash covers only the
                // bytes read into it.
                int bytesRead = await fs.ReadAsync(readBuf[..SPOT_BLOCK_BYTES], ct);

                if (bytesRead == SPOT_BLOCK_BYTES &&
                    SHA256.HashData(readBuf.Span).AsSpan().SequenceEqual(probe.hash.AsSpan()))
                {
                    return true;
                }

                if (attempt == 0)
                    await Task.Delay(50, ct);
            }

            return false;
        }

        /// <summary>
        /// Opens the file uncached and reads it in 1 MiB pieces into a 4096-aligned unmanaged
        /// buffer, copying them into a 200 MiB array. It stops at end of file, on a read failure or
        /// when the array is full, then shrinks the array to the bytes read, so a shorter file
        /// gives a shorter array.
        /// </summary>
        private static byte[] ReadFileUnbuffered(string path)
        {
            IntPtr h = CreateFile(path, GENERIC_READ, FILE_SHARE_NONE, IntPtr.Zero,
                OPEN_EXISTING, FILE_FLAG_NO_BUFFERING | FILE_FLAG_SEQUENTIAL, IntPtr.Zero);
            if (h == INVALID_HANDLE_VALUE)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            const int chunk = 1024 * 1024;
            IntPtr raw = Marshal.AllocHGlobal(chunk + 4096);
            try
            {
                IntPtr aligned = new IntPtr((raw.ToInt64() + 4095) & ~4095L);
                var data = new byte[FULL_BLOCK_BYTES];
                int total = 0;
                while (total < data.Length &&
                       ReadFileAligned(h, aligned, chunk, out uint n, IntPtr.Zero) && n > 0)
                {
                    // Copying is capped at the room left in the array, in case the file is longer
                    // than one block.
                    int copy = (int)Math.Min(n, (uint)(data.Length - total));
                    Marshal.Copy(aligned, data, total, copy);
                    total += copy;
                }
                Array.Resize(ref data, total);
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(raw);
                CloseHandle(h);
            }
        }

        private static byte[] ComputeSha256(byte[] data)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }

        /// <summary>
        /// A Fisher–Yates shuffle: each position from the end swaps with a position at or before
        /// it, chosen as a 32-bit random value modulo i + 1.
        /// </summary>
        private static void ShuffleArray<T>(RandomNumberGenerator rng, T[] array)
        {
            var buf = new byte[4];
            for (int i = array.Length - 1; i > 0; i--)
            {
                rng.GetBytes(buf);
                int j = (int)(BitConverter.ToUInt32(buf, 0) % (uint)(i + 1));
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
