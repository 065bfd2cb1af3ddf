/*
 * Decides which result categories get a warning flag, and builds the warning messages and SMART
 * notes shown with them. Compute uses rule-pack results when the evaluation has any and falls back
 * to raw SystemInfo fields when it has none. In both cases it adds drive and memory validator
 * checks that no pack can switch off. BuildWarnMessages turns the resulting status and the pack
 * flags into short texts. The SMART helpers parse text counters from SystemInfo and compare read
 * speed, write volume and power-cycle rate with fixed thresholds.
 */
using CALRIVAN.MemoryDiagnostics;
using PelreNix.Assessment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelreNix
{
    /// <summary>
    /// 診断結果カテゴリごとの ⚠ フラグ状態。
    /// ルールパック有無に関わらず同一の基準で計算する。
    /// </summary>
    public sealed class ScanCategoryStatus
    {
        public bool HardwareWarn    { get; init; }
        public bool StorageWarn     { get; init; }
        public bool WindowsWarn     { get; init; }
        public bool LicenseWarn     { get; init; }
        public bool SecurityWarn    { get; init; }
        public bool NetworkWarn     { get; init; }
        public bool PerformanceWarn { get; init; }

        /// <summary>
        /// StorageWarn is not in this list, but Compute always folds it into HardwareWarn. A status
        /// built by Compute therefore still reports storage problems here.
        /// </summary>
        public bool AnyWarn =>
            HardwareWarn || WindowsWarn || LicenseWarn ||
            SecurityWarn || NetworkWarn || PerformanceWarn;
    }

    public static class DiagnosticStatusHelper
    {
        // ----------------------------------------------------------------
        // 状態の計算（単一の唯一の基準）
        // ----------------------------------------------------------------

        public static ScanCategoryStatus Compute(SystemInfo info, RulePackEvaluation? eval,
            DiagnosticProfile? profile = null)
        {
            // A pack counts only when the evaluation exists and produced at least one result.
            // Without one, security, network and storage use the SystemInfo fallbacks. Hardware,
            // Windows and performance stay off unless the direct checks further down raise them.
            bool hasPack = eval is { Results.Count: > 0 };

            bool licenseWarn = LicenseAssessmentPresenter.ShouldShowCardWarn(info, eval);

            // With a pack, results in the Startup category also count as security. Without a pack,
            // any Defender text other than exactly 有効, including null, raises security.
            bool secWarn = hasPack
                ? HasFlag(eval!, "Security", "Startup")
                : info.DefenderStatus != "有効";

            // SystemView が検出した不審な自動起動・証明書は常にセキュリティに反映する
            if (info.StartupWarn || info.CertWarn) secWarn = true;

            bool netWarn = hasPack
                ? HasFlag(eval!, "Network")
                : info.NetworkWarn;

            // ハードウェアカードへのフラグ: パック評価
            bool hwWarn = hasPack &&
                HasFlag(eval!, "Hardware", "Temperature", "Memory", "Battery");

            bool storWarn = hasPack
                ? HasFlag(eval!, "Storage")
                : false;

            bool winWarn = hasPack && HasFlag(eval!, "Windows");

            bool perfWarn = hasPack && HasFlag(eval!, "Benchmark");

            // HGMemoryValidator の判定内容（直接条件）はハードウェアカード自身の
            // フラグとして反映する。ルールパック（rules.json の validator_warn 等）
            // に依存せず、ハードウェアカードの状態キーを常に自律的に立てる。
            var driveWarnings = GetDriveValidatorWarnings(info);
            // Both validator lists are recomputed here rather than taken from the pack. So a SMART
            // status such as Caution, or a slow read, marks storage and hardware even when the
            // pack has no Storage rule.
            var memWarnings   = HGMemoryValidatorLauncher.GetLaunchWarnings(info);
            if (driveWarnings.Count > 0) { storWarn = true; hwWarn = true; }
            if (memWarnings.Count > 0)   { hwWarn   = true; }

            // SMART 健康状態の警告直接チェック（パックなし時）
            if (!hasPack)
            {
                if (IsSmartStatusWarning(info.SmartStatus))
                    storWarn = true;

                // ベンチマーク NVMe 速度低下チェック（パックなし時）
                if (IsBenchReadSlow(info))
                    perfWarn = true;
            }

            // HardwareWarn also carries every storage warning, so a storage-only problem flags
            // both cards.
            return new ScanCategoryStatus
            {
                HardwareWarn    = hwWarn || storWarn,
                StorageWarn     = storWarn,
                WindowsWarn     = winWarn,
                LicenseWarn     = licenseWarn,
                SecurityWarn    = secWarn,
                NetworkWarn     = netWarn,
                PerformanceWarn = perfWarn,
            };
        }

        // ----------------------------------------------------------------
        // 診断ページ含む警告メッセージリスト
        // ----------------------------------------------------------------

        public static List<string> BuildWarnMessages(
            ScanCategoryStatus status, RulePackEvaluation? eval, SystemInfo info)
        {
            var msgs = new List<string>();

            // Only the first three flags are used. Each adds at most its first flag-type action
            // message, and a flag whose message is null or empty adds nothing.
            if (eval != null && eval.FlagCount > 0)
            {
                foreach (var flag in eval.Flags.Take(3))
                {
                    var msg = flag.Actions.FirstOrDefault(a => a.Type == "flag")?.Message;
                    if (!string.IsNullOrEmpty(msg))
                        msgs.Add(msg);
                }
            }

            // Security details are added after the pack messages, so their substring checks can
            // skip topics a pack message already covers.
            AppendSecurityDetailMessages(msgs, status, info);

            // The generic per-category lines appear only when nothing specific was collected.
            // Storage has no generic line of its own and is reported through HardwareWarn.
            if (msgs.Count == 0)
            {
                if (status.LicenseWarn)     msgs.Add("ライセンスで確認推奨の項目があります");
                if (status.SecurityWarn)    msgs.Add("セキュリティで確認推奨の項目があります");
                if (status.NetworkWarn)     msgs.Add("ネットワークで確認推奨の項目があります");
                if (status.HardwareWarn)    msgs.Add("ハードウェアで確認推奨の項目があります");
                if (status.PerformanceWarn) msgs.Add("基本性能で確認推奨の項目があります");
            }

            return msgs;
        }

        /// <summary>
        /// A detail is added only while security is flagged and no earlier message mentions its
        /// topic. So a pack message about startup, Defender or certificates suppresses the built-in
        /// line.
        /// </summary>
        private static void AppendSecurityDetailMessages(
            List<string> msgs, ScanCategoryStatus status, SystemInfo info)
        {
            if (!status.SecurityWarn) return;

            if (info.StartupWarn && !string.IsNullOrEmpty(info.StartupWarnReason))
            {
                if (!msgs.Any(m => m.Contains("自動起動", StringComparison.Ordinal)))
                    msgs.Add("自動起動に確認推奨：" + info.StartupWarnReason);
            }

            // This line depends only on the Defender text. It is added whenever security is
            // flagged for any reason and the text is not exactly 有効.
            if (info.DefenderStatus != "有効")
            {
                if (!msgs.Any(m => m.Contains("Defender", StringComparison.OrdinalIgnoreCase)))
                    msgs.Add("Windows Defender が無効です");
            }

            if (info.CertWarn && !string.IsNullOrEmpty(info.CertWarnReason))
            {
                if (!msgs.Any(m => m.Contains("証明書", StringComparison.Ordinal)))
                    msgs.Add("証明書に確認推奨：" + info.CertWarnReason);
            }
        }

        /// <summary>ドライブバリデーターが警告するべき状態かどうか（HasFlagの代替）</summary>
        public static List<string> GetDriveValidatorWarnings(SystemInfo info)
        {
            var driveWarn = new List<string>();
            if (IsSmartStatusWarning(info.SmartStatus))
                driveWarn.Add($"SMART健康状態が「{info.SmartStatus}」です");

            // The regex takes the first run of digits, so 1234.5 MB/s gives 1234. The bus type
            // comes from SsdBusType unless that is blank or 未取得, in which case DiskInterface is
            // used. A null or unrecognised interface gets the 400 MB/s nominal speed.
            if (!string.IsNullOrEmpty(info.BenchDiskRead) && info.BenchDiskRead != "未計測" && info.BenchDiskRead != "計測不可")
            {
                var m = Regex.Match(info.BenchDiskRead, @"[\d]+");
                if (m.Success && double.TryParse(m.Value, out var spd))
                {
                    var busType = !string.IsNullOrWhiteSpace(info.SsdBusType) && info.SsdBusType != "未取得"
                        ? info.SsdBusType : info.DiskInterface;
                    var ifaceStr = busType ?? "";
                    double nominal = ifaceStr.Contains("NVMe", StringComparison.OrdinalIgnoreCase) ? 2000
                                  : ifaceStr.Contains("USB", StringComparison.OrdinalIgnoreCase)  ? 150 : 400;
                    // Warns below a third of the nominal speed: under 660 for NVMe (2000), under
                    // 49.5 for USB (150) and under 132 otherwise (400). So 500 MB/s on NVMe warns
                    // and 700 does not. A parsed 0 also warns here.
                    if (spd < nominal * 0.33)
                        driveWarn.Add($"読み込み速度（{spd:F0} MB/s）が規格を大幅に下回っています");
                }
            }
            return driveWarn;
        }

        /// <summary>ドライブバリデーターに渡す電源投入回数（参考扱い）の注釈</summary>
        public static List<string> GetDriveValidatorAdvisoryNotes(SystemInfo info)
        {
            var notes = new List<string>();
            // At most one note is produced, and only when the SMART history looks unrealistic.
            if (IsSuspiciousSmartHistory(info))
                notes.Add(BuildPowerCycleAdvisoryNote(info));
            return notes;
        }

        public static string BuildPowerCycleAdvisoryNote(SystemInfo info)
        {
            var cycles = ParseSmartLong(info.SmartPowerCycles);
            // A positive count is quoted with thousands separators. A 0 from missing or unparsable
            // data leaves the number out.
            if (cycles > 0)
                return $"SSDから報告された源源サイクル数は{cycles:N0}回です。"
                    + "この値はPCの起動回数と一致しない場合があります。";

            return "SSDから報告された源源サイクル数は、PCの起動回数と一致しない場合があります。";
        }

        private static bool IsBenchReadSlow(SystemInfo info)
        {
            // Same speed test as GetDriveValidatorWarnings, except that a parsed 0 is not treated
            // as slow. A null reading becomes an empty string, which fails the match and returns
            // false.
            var m = Regex.Match(info.BenchDiskRead ?? "", @"[\d]+");
            if (!m.Success || !double.TryParse(m.Value, out var read)) return false;

            var busType = !string.IsNullOrWhiteSpace(info.SsdBusType) && info.SsdBusType != "未取得"
                ? info.SsdBusType : info.DiskInterface;
            var iface   = busType ?? "";
            double nominal = iface.Contains("NVMe", StringComparison.OrdinalIgnoreCase) ? 2000
                           : iface.Contains("USB",  StringComparison.OrdinalIgnoreCase) ? 150 : 400;

            return read > 0 && read < nominal * 0.33;
        }

        private static long ParseSmartLong(string? raw)
        {
            // Null, blank, 未取得, text with no digits, or a number too large for long all give 0,
            // which callers treat as unknown. Commas are removed first, so 12,345 parses as 12345.
            if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return 0;
            var m = Regex.Match(raw.Replace(",", ""), @"\d+");
            return m.Success && long.TryParse(m.Value, out var v) ? v : 0;
        }

        /// <summary>
        /// 通電時間・電源投入回数・書き込み量の組み合わせから、現実的でない値かどうか。
        /// 通電時間に対する書き込み量や電源投入回数の比率が極端に高い場合のみ参考注釈に回す。
        /// </summary>
        public static bool IsSuspiciousSmartHistory(SystemInfo info)
        {
            var powerHours = ParseSmartLong(info.SmartPowerOnHours);
            var cycles     = ParseSmartLong(info.SmartPowerCycles);
            // A positive numeric SmartTotalWrittenGB is rounded and used first. Otherwise the text
            // field is parsed.
            var writeGb    = info.SmartTotalWrittenGB > 0
                ? (long)Math.Round(info.SmartTotalWrittenGB)
                : ParseSmartLong(info.SmartTotalWritten);

            // The write-rate test runs first because it needs no cycle count.
            if (IsSuspiciousSmartWriteRate(powerHours, writeGb))
                return true;

            if (powerHours <= 0 || cycles <= 0) return false;

            double cyclesPerHour = (double)cycles / powerHours;

            // Example: 50 hours with 700 cycles is 14 per hour, which is suspicious because the
            // drive has run under 72 hours. 1000 hours with 90000 cycles is 90 per hour, which is
            // suspicious at any age.
            if (powerHours < 72  && cyclesPerHour > 12) return true;
            if (cyclesPerHour > 80) return true;

            return false;
        }

        /// <summary>
        /// 通電時間に対して書き込み量が極端に大きい場合のみ参考注釈に回す。
        /// </summary>
        private static bool IsSuspiciousSmartWriteRate(long powerHours, long writeGb)
        {
            if (powerHours <= 0 || writeGb <= 0) return false;

            double gbPerHour = (double)writeGb / powerHours;

            // Examples: 100 h and 60000 GB is 600 GB/h, over the limit of 500. 1000 h and 120000
            // GB is 120 GB/h, over 100. 5000 h and 300000 GB is 60 GB/h, over 50.
            if (powerHours < 200)  return gbPerHour > 500;
            if (powerHours < 2000) return gbPerHour > 100;
            return gbPerHour > 50;
        }

        /// <summary>通電時間・電源投入回数の組み合わせを参考的に説明する文字列</summary>
        public static string BuildSuspiciousSmartHistoryNote(SystemInfo info)
        {
            var powerHours = ParseSmartLong(info.SmartPowerOnHours);
            var cycles     = ParseSmartLong(info.SmartPowerCycles);

            // The note quotes only cycles and hours. When either is 0, the generic sentence is
            // returned, even if the write-rate test is what flagged the history.
            if (powerHours > 0 && cycles > 0)
            {
                double cyclesPerHour = (double)cycles / powerHours;
                return $"源源投入回数{cycles:N0}回／通源時間{powerHours:N0}時間"
                    + $"（1時間あたり{cyclesPerHour:F1}回）の組み合わせが参考上気になる値です。";
            }

            return "SMART履歴の組み合わせが参考上気になる値です。";
        }

        /// <summary>
        /// True when any result in one of the named categories has a flag action. Category names
        /// are compared ignoring case, but the action type must be exactly flag.
        /// </summary>
        public static bool HasFlag(RulePackEvaluation eval, params string[] categories)
            => eval.Results.Any(r =>
                categories.Any(c => r.Category.Equals(c, StringComparison.OrdinalIgnoreCase)) &&
                r.Actions.Any(a => a.Type == "flag"));

        /// <summary>SMART 健康状態が警告対象かを判定</summary>
        public static bool IsSmartStatusWarning(string? status)
        {
            if (string.IsNullOrWhiteSpace(status)) return false;
            // Matches whole trimmed values with case, so Caution warns but caution does not. Null
            // or blank never warns.
            var s = status.Trim();
            return s == "Caution" || s == "Bad" || s == "注意" ||
                   s == "危険" || s == "要確認";
        }
    }
}
