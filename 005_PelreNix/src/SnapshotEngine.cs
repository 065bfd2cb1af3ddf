/*
 * Captures diagnostic results as flat string snapshots and stores each one as an indented JSON
 * file, named by its timestamp id, in a single folder. It can also compare two snapshots field by
 * field. FromSystemInfo copies display values from a SystemInfo and derives the health label. Save
 * and Delete act only on ids that match the timestamp pattern. LoadAll reads the files that
 * SnapshotReadService takes as legacy v1, not the v2 documents a scan saves in the same folder, and
 * orders the results newest first; LoadFirst, LoadPrevious, SaveFirstIfNotExists and
 * ResolveComparisonState all build on it. Compare turns a pair of snapshots into labelled
 * before/after rows.
 */
using PelreNix.Assessment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelreNix
{
    /// <summary>
    /// The property initializers are the values for any field missing from a JSON file, because the
    /// deserializer sets only the properties present. "未取得" marks a value not obtained and "未計測"
    /// one not measured.
    /// </summary>
    public class Snapshot
    {
        public string Id { get; set; } = "";
        public string Label { get; set; } = "診断";
        public string SavedAt { get; set; } = "";
        public string HealthStatus { get; set; } = "良好";
        public string CpuName { get; set; } = "未取得";
        public string CpuCores { get; set; } = "未取得";
        public string RamTotal { get; set; } = "未取得";
        public string RamSpec { get; set; } = "未取得";
        public string DiskModel { get; set; } = "未取得";
        public string DiskTotal { get; set; } = "未取得";
        public string DiskInterface { get; set; } = "未取得";
        public string SsdBusType { get; set; } = "未取得";
        public string PcMakerDisplay { get; set; } = "未取得";
        public string PcModelDisplay { get; set; } = "未取得";
        public string PcIdentityNote { get; set; } = "";
        public string OsName { get; set; } = "未取得";
        public string OsBuild { get; set; } = "未取得";
        public string BiosVersion { get; set; } = "未取得";
        public string LicenseStatus { get; set; } = "未取得";
        public string LicenseType { get; set; } = "未取得";
        public string SecureBoot { get; set; } = "未取得";
        public string TpmVersion { get; set; } = "未取得";
        public string DefenderStatus { get; set; } = "未取得";
        public string DefenderRealtime { get; set; } = "未取得";
        public string ProxyEnabled { get; set; } = "未取得";
        public string HostsStatus { get; set; } = "未取得";
        public string DnsServer { get; set; } = "未取得";
        public string SmartStatus { get; set; } = "未取得";
        public string SmartPowerOnHours { get; set; } = "未取得";
        public string SmartTotalWritten { get; set; } = "未取得";
        public string SmartWearSummary { get; set; } = "未取得";
        public string SsdHealthHeadline { get; set; } = "未取得";
        /// <summary>
        /// Null means no NVMe SMART data was recorded, as decided in FromSystemInfo, so it stays
        /// distinct from a real zero count.
        /// </summary>
        public ulong? SmartNvmeUnsafeShutdowns { get; set; }
        public ulong? SmartNvmeMediaErrors { get; set; }
        public string BenchDiskRead { get; set; } = "未計測";
        public string BenchDiskWriteCache { get; set; } = "未計測";
        public string BenchDiskWriteReal { get; set; } = "未計測";
        public string BenchRamRead { get; set; } = "未計測";
        public string BenchRamWrite { get; set; } = "未計測";
    }

    public class DiffItem
    {
        public string Category { get; set; } = "";
        public string Label { get; set; } = "";
        public string Before { get; set; } = "";
        public string After { get; set; } = "";
        /// <summary>
        /// Uses ordinal string equality, so a difference only in case or spacing still counts as a
        /// change.
        /// </summary>
        public bool IsChanged => Before != After;
    }

    public class SnapshotEngine
    {
        private static readonly JsonSerializerOptions _jsonOpts = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never
        };

        /// <summary>
        /// Matches the id format FromSystemInfo produces: eight digits, an underscore, six digits.
        /// It also keeps separators and dots out of the id, so the path built from it points
        /// directly into the snapshot folder.
        /// </summary>
        private static readonly Regex IdPattern = new Regex(@"^\d{8}_\d{6}$", RegexOptions.CultureInvariant);

        private static readonly SnapshotReadService Reader = new();

        private readonly string _snapshotDir;

        /// <summary>
        /// Without an argument, snapshots live in a Snapshots folder beside the executable.
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public SnapshotEngine(string? snapshotDirectory = null)
        {
            var exeDir = AppDomain.CurrentDomain.BaseDirectory;
            _snapshotDir = snapshotDirectory ?? Path.Combine(exeDir, "Snapshots");
            Directory.CreateDirectory(_snapshotDir);
        }

        /// <summary>SystemInfo からスナップショットを作成する</summary>
        public Snapshot FromSystemInfo(SystemInfo info, string label = "手動保存", RulePackEvaluation? eval = null, DiagnosticProfile? profile = null)
        {
            var st = DiagnosticStatusHelper.Compute(info, eval, profile);
            // The rule pack evaluation and profile are passed through to the status helper. Any
            // warning it reports makes the label "確認推奨"; otherwise it is "良好".
            var health = st.AnyWarn ? "確認推奨" : "良好";
            var dispIface = DisplayInterface(info);

            // The id is local time to the second in fixed width, so ordinal order equals
            // chronological order; two snapshots made in the same second share an id and file. An
            // NVMe counter becomes null only when it is zero or less and no NVMe SMART indicator
            // is present. For example, a count of 0 with all three indicators at -1 is stored as
            // null, while the same 0 with a percentage-used of 5 is kept as 0.
            return new Snapshot
            {
                Id = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                Label = label,
                SavedAt = DateTime.Now.ToString("yyyy/MM/dd HH:mm"),
                HealthStatus = health,
                CpuName = info.CpuName,
                CpuCores = info.CpuCores,
                RamTotal = info.RamTotal,
                RamSpec = info.RamSpec,
                DiskModel = info.DiskModel,
                DiskTotal = info.DiskTotal,
                DiskInterface = dispIface,
                SsdBusType = info.SsdBusType,
                PcMakerDisplay = PcIdentityHelper.DisplayPcMaker(info),
                PcModelDisplay = PcIdentityHelper.DisplayPcModel(info),
                PcIdentityNote = PcIdentityHelper.DisplayPcIdentityNote(info) ?? "",
                OsName = info.OsName,
                OsBuild = info.OsBuild,
                BiosVersion = info.BiosVersion,
                LicenseStatus = info.LicenseStatus,
                LicenseType = info.LicenseType,
                SecureBoot = info.SecureBoot,
                TpmVersion = info.TpmVersion,
                DefenderStatus = info.DefenderStatus,
                DefenderRealtime = info.DefenderRealtime,
                ProxyEnabled = info.ProxyEnabled,
                HostsStatus = info.HostsStatus,
                DnsServer = info.DnsServer,
                SmartStatus = info.SmartStatus,
                SmartPowerOnHours = info.SmartPowerOnHours,
                SmartTotalWritten = info.SmartTotalWritten,
                SmartWearSummary = info.SmartWearSummary,
                SsdHealthHeadline = info.SsdHealthHeadline,
                SmartNvmeUnsafeShutdowns = info.SmartNvmeUnsafeShutdowns <= 0 && !HasNvmeSmartForSnapshot(info) ? null : info.SmartNvmeUnsafeShutdowns,
                SmartNvmeMediaErrors = info.SmartNvmeMediaErrors <= 0 && !HasNvmeSmartForSnapshot(info) ? null : info.SmartNvmeMediaErrors,
                BenchDiskRead = info.BenchDiskRead,
                BenchDiskWriteCache = info.BenchDiskWriteCache,
                BenchDiskWriteReal = info.BenchDiskWriteReal,
                BenchRamRead = info.BenchRamRead,
                BenchRamWrite = info.BenchRamWrite
            };
        }

        /// <summary>
        /// Prefers the SSD bus type when it holds a real value (not blank and not "未取得"); otherwise
        /// falls back to the general disk interface.
        /// </summary>
        private static string DisplayInterface(SystemInfo info)
        {
            if (!string.IsNullOrWhiteSpace(info.SsdBusType) && info.SsdBusType != "未取得")
                return info.SsdBusType;
            return info.DiskInterface;
        }

        /// <summary>
        /// Applies the same preference to a stored snapshot, so the interface row in Compare
        /// matches what FromSystemInfo would show.
        /// </summary>
        private static string DisplaySnapshotInterface(Snapshot snap)
        {
            if (!string.IsNullOrWhiteSpace(snap.SsdBusType) && snap.SsdBusType != "未取得")
                return snap.SsdBusType;
            return snap.DiskInterface;
        }

        /// <summary>
        /// A value of zero or more in any of the three NVMe fields counts as NVMe SMART having been
        /// read; negative values count as absent.
        /// </summary>
        private static bool HasNvmeSmartForSnapshot(SystemInfo info)
        {
            return info.SmartPercentageUsed >= 0 ||
                   info.SmartNvmeAvailableSpare >= 0 ||
                   info.SmartNvmeAvailableSpareThreshold >= 0;
        }

        public void Save(Snapshot snap)
        {
            // Rejects an id that is not in timestamp form before any path is built.
            if (!IdPattern.IsMatch(snap.Id))
                throw new ArgumentException("スナップショット ID が不正です。", nameof(snap));

            var filePath = Path.Combine(_snapshotDir, snap.Id + ".json");
            var json = JsonSerializer.Serialize(snap, _jsonOpts);
            // Overwrites any existing file with the same id.
            File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
        }

        /// <summary>初回診断スナップショットが存在しなければ保存する</summary>
        public void SaveFirstIfNotExists(SystemInfo info, RulePackEvaluation? eval = null, DiagnosticProfile? profile = null)
        {
            var all = LoadAll();
            // Any snapshot labelled "初回診断" suppresses the save, whichever code saved it.
            if (all.Any(s => s.Label == "初回診断")) return;
            Save(FromSystemInfo(info, "初回診断", eval, profile));
        }

        public List<Snapshot> LoadAll()
        {
            var result = new List<Snapshot>();
            // Each file is parsed on its own. Unreadable, malformed or literal-null JSON and any
            // file the reader does not take as legacy v1 are skipped, so the count returned can be
            // lower than the file count; ResolveComparisonState relies on that difference.
            foreach (var file in Directory.GetFiles(_snapshotDir, "*.json"))
            {
                try
                {
                    if (Reader.Read(file).AssessmentKind != SnapshotAssessmentKind.LegacyV1) continue;
                    var json = File.ReadAllText(file, System.Text.Encoding.UTF8);
                    var snap = JsonSerializer.Deserialize<Snapshot>(json, _jsonOpts);
                    if (snap != null) result.Add(snap);
                }
                catch { }
            }
            // Sorts by the Id stored inside each file, not by file name; the reversed comparison
            // puts the newest first.
            result.Sort((a, b) => string.Compare(b.Id, a.Id, StringComparison.Ordinal));
            return result;
        }

        /// <summary>初回診断スナップショット（Label == "初回診断"）を返す。なければ最も古いもの、1 件もなければ null。</summary>
        public Snapshot? LoadFirst()
        {
            var all = LoadAll();
            // The list is newest first, so if several snapshots carry this label, the newest of
            // them is returned.
            var first = all.FirstOrDefault(s => s.Label == "初回診断");
            if (first != null) return first;
            if (all.Count == 0) return null;
            // Re-sorting in ascending order puts the oldest id at index 0.
            all.Sort((a, b) => string.Compare(a.Id, b.Id, StringComparison.Ordinal));
            return all[0];
        }

        /// <summary>1つ前のスナップショットを返す（Snapshots が 2 件未満なら null）。</summary>
        public Snapshot? LoadPrevious()
        {
            var all = LoadAll();
            if (all.Count < 2) return null;
            // Index 0 is the newest snapshot, so index 1 is the one before it.
            return all[1];
        }

        /// <summary>Snapshots フォルダと LoadAll 結果から、比較対象の状態を判定する。</summary>
        public SnapshotComparisonState ResolveComparisonState()
        {
            string[] jsonFiles;
            try
            {
                // A missing or inaccessible folder is reported as a failed comparison instead of
                // throwing. V2 documents are not counted, as LoadAll leaves them out.
                jsonFiles = Directory.GetFiles(_snapshotDir, "*.json")
                    .Where(f => Reader.Read(f).AssessmentKind != SnapshotAssessmentKind.LiveV2).ToArray();
            }
            catch
            {
                return SnapshotComparisonState.ComparisonFailed;
            }

            if (jsonFiles.Length == 0)
                return SnapshotComparisonState.NoPreviousSnapshot;

            var loaded = LoadAll().Count;
            // This counts files that are present but were not parsed. Example: 3 files with none
            // parsed gives ComparisonFailed; 3 with 1 parsed gives NoPreviousSnapshot; 3 with 2
            // parsed gives ComparisonSucceeded despite the unreadable one.
            var unreadable = jsonFiles.Length - loaded;

            if (loaded == 0)
                return unreadable > 0 ? SnapshotComparisonState.ComparisonFailed : SnapshotComparisonState.NoPreviousSnapshot;

            if (loaded < 2)
                return SnapshotComparisonState.NoPreviousSnapshot;

            return SnapshotComparisonState.ComparisonSucceeded;
        }

        public List<DiffItem> Compare(Snapshot before, Snapshot after, bool changedOnly = true)
        {
            // Builds 31 rows in a fixed display order, with the PC maker and model rows filed
            // under the Windows category. HealthStatus, Label, PcIdentityNote and the two NVMe
            // counters are not compared.
            var diffs = new List<DiffItem>();

            void Add(string cat, string label, string b, string a)
            {
                diffs.Add(new DiffItem { Category = cat, Label = label, Before = b, After = a });
            }

            Add("Windows", "PCメーカー", before.PcMakerDisplay, after.PcMakerDisplay);
            Add("Windows", "モデル", before.PcModelDisplay, after.PcModelDisplay);

            Add("ハードウェア", "CPU", before.CpuName, after.CpuName);
            Add("ハードウェア", "コア数", before.CpuCores, after.CpuCores);
            Add("ハードウェア", "メモリ容量", before.RamTotal, after.RamTotal);
            Add("ハードウェア", "メモリ規格", before.RamSpec, after.RamSpec);
            Add("ハードウェア", "SSD モデル", before.DiskModel, after.DiskModel);
            Add("ハードウェア", "SSD 容量", before.DiskTotal, after.DiskTotal);
            Add("ハードウェア", "接続方式", DisplaySnapshotInterface(before), DisplaySnapshotInterface(after));

            Add("Windows", "OS 名", before.OsName, after.OsName);
            Add("Windows", "ビルド番号", before.OsBuild, after.OsBuild);
            Add("Windows", "BIOS バージョン", before.BiosVersion, after.BiosVersion);

            Add("ライセンス", "認証状態", before.LicenseStatus, after.LicenseStatus);
            Add("ライセンス", "種別", before.LicenseType, after.LicenseType);

            Add("セキュリティ", "Secure Boot", before.SecureBoot, after.SecureBoot);
            Add("セキュリティ", "TPM", before.TpmVersion, after.TpmVersion);
            Add("セキュリティ", "Defender", before.DefenderStatus, after.DefenderStatus);
            Add("セキュリティ", "リアルタイム保護", before.DefenderRealtime, after.DefenderRealtime);

            Add("ネットワーク", "Proxy", before.ProxyEnabled, after.ProxyEnabled);
            Add("ネットワーク", "Hosts", before.HostsStatus, after.HostsStatus);
            Add("ネットワーク", "DNS", before.DnsServer, after.DnsServer);

            Add("SMART", "健康状態", before.SmartStatus, after.SmartStatus);
            Add("SMART", "使用時間", before.SmartPowerOnHours, after.SmartPowerOnHours);
            Add("SMART", "総書込量", before.SmartTotalWritten, after.SmartTotalWritten);
            Add("SMART", "寿命目安（参考）", before.SmartWearSummary, after.SmartWearSummary);
            Add("SMART", "SSD参考判断", before.SsdHealthHeadline, after.SsdHealthHeadline);

            Add("ベンチマーク", "SSD 読み込み", before.BenchDiskRead, after.BenchDiskRead);
            Add("ベンチマーク", "SSD 書き込み（最大）", before.BenchDiskWriteCache, after.BenchDiskWriteCache);
            Add("ベンチマーク", "SSD 書き込み（実効）", before.BenchDiskWriteReal, after.BenchDiskWriteReal);
            Add("ベンチマーク", "メモリ 読み込み", before.BenchRamRead, after.BenchRamRead);
            Add("ベンチマーク", "メモリ 書き込み", before.BenchRamWrite, after.BenchRamWrite);

            // Filtering keeps the original row order. With changedOnly false, unchanged rows are
            // returned as well, with IsChanged false.
            if (changedOnly)
                return diffs.Where(d => d.IsChanged).ToList();
            return diffs;
        }

        /// <summary>スナップショットファイルを削除する</summary>
        public void Delete(string id)
        {
            // An id not in timestamp form is ignored without error, unlike Save, which throws. A
            // missing file is also a no-op.
            if (!IdPattern.IsMatch(id))
                return;
            var filePath = Path.Combine(_snapshotDir, id + ".json");
            if (File.Exists(filePath))
                File.Delete(filePath);
        }
    }
}
