/*
 * Holds the user-editable settings and keeps them as indented UTF-8 JSON in Settings/settings.json
 * beside the executable, or at a path set by the test hooks, with each property stored under its
 * JsonPropertyName key. Load returns defaults when the file is absent, unreadable or invalid,
 * while Save shows a failure in a message box instead of throwing. ApplyMask rewrites a SystemInfo
 * in place according to the mask flags, and CleanupTempFiles deletes fixed temporary file names
 * only when MinimizeTrace is on. DiagnosticOverallStatusPresenter picks the summary label from
 * either the live assessment or the legacy status.
 */
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using PelreNix.Assessment;

namespace PelreNix
{
    /// <summary>
    /// アプリケーションの設定情報を保持するクラスです。
    /// プライバシー保護のための伏字設定、テーマ、保存先フォルダなどの 
    /// ユーザー設定可能な値を一元管理し、JSONファイルへの保存と読み込みをサポートします。
    /// </summary>
    public class AppSettings
    {
        /// <summary>現在のデザインテーマ ("Dark" もしくは "Light")。</summary>
        [JsonPropertyName("theme")]
        public string Theme { get; set; } = "Dark";

        /// <summary>レポートの保存先ディレクトリ。空の場合は <see cref="Environment.SpecialFolder.MyDocuments"/> を使用。</summary>
        [JsonPropertyName("reportFolder")]
        public string ReportFolder { get; set; } = "";

        /// <summary>レポートの出力フォーマット ("Text" または "HTML")。</summary>
        [JsonPropertyName("reportFormat")]
        public string ReportFormat { get; set; } = "HTML";

        /// <summary>診断レポートの既定言語 ("ja-JP" または "en-US")。</summary>
        [JsonPropertyName("reportLanguage")]
        public string ReportLanguage { get; set; } = "ja-JP";

        /// <summary>システム情報のプライバシー保護用設定：ユーザー名を伏字（****等）にする。</summary>
        [JsonPropertyName("maskUserName")]
        public bool MaskUserName { get; set; } = false;

        /// <summary>プライバシー保護用設定：ローカルネットワーク内のIPアドレスを伏字にする。</summary>
        [JsonPropertyName("maskIpAddress")]
        public bool MaskIpAddress { get; set; } = false;

        /// <summary>診断開始時の既定モード ("Auto" または "Expert")。</summary>
        [JsonPropertyName("defaultMode")]
        public string DefaultMode { get; set; } = "Auto";

        /// <summary>PC名・ドメイン等、社内端末識別の伏字設定。</summary>
        [JsonPropertyName("maskPcName")]
        public bool MaskPcName { get; set; } = false;

        /// <summary>MACアドレス（Wi-Fi等）の伏字設定。</summary>
        [JsonPropertyName("maskMacAddress")]
        public bool MaskMacAddress { get; set; } = false;

        /// <summary>一時ファイルの最小化（診断終了時にベンチやSMART解析の一時ファイルをクリーンアップ）。</summary>
        [JsonPropertyName("minimizeTrace")]
        public bool MinimizeTrace { get; set; } = false;

        /// <summary>中古PC比較ウィンドウの入力値。</summary>
        [JsonPropertyName("specCompare")]
        public SpecCompareInput SpecCompare { get; set; } = new();

        /// <summary>ハードウェア評価のv2 UIを使用するか。</summary>
        [JsonPropertyName("useHardwareAssessmentV2Ui")]
        public bool UseHardwareAssessmentV2Ui { get; set; } = true;

        /// <summary>スナップショットのv2スキーマを使用するか。</summary>
        [JsonPropertyName("useSnapshotSchemaV2")]
        public bool UseSnapshotSchemaV2 { get; set; } = true;

        /// <summary>
        /// Redirects every later Load and Save to filePath; a null or whitespace path is ignored by
        /// SettingsFilePath, which then uses the default location.
        /// </summary>
        internal static void SetSettingsFilePathForTesting(string? filePath)
        {
            _settingsFilePathOverride = filePath;
        }

        internal static void ResetSettingsFilePathForTesting()
        {
            _settingsFilePathOverride = null;
        }

        // ---- Load / Save ----

        private static string? _settingsFilePathOverride;

        /// <summary>
        /// Resolves the path on each access; on the default path the getter also creates the
        /// Settings folder, so even a read through Load can create it.
        /// </summary>
        private static string SettingsFilePath
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_settingsFilePathOverride))
                    return _settingsFilePathOverride;

                var dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings");
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
                return System.IO.Path.Combine(dir, "settings.json");
            }
        }

        /// <summary>現在の設定内容を実行フォルダ内の Settings/settings.json に保存する。</summary>
        public void Save()
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                var json = JsonSerializer.Serialize(this, options);
                var path = SettingsFilePath;

                // Creates the target folder here as well because an override path may point into a
                // folder that does not exist yet.
                var dir = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrWhiteSpace(dir))
                    System.IO.Directory.CreateDirectory(dir);

                File.WriteAllText(path, json, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Any failure in serializing or writing ends here; the settings stay only in
                // memory and the caller gets no return value or exception.
                _ = MessageBox.Show("設定の保存に失敗しました。\n" + ex.Message, "CALRIVAN PC Inspector");
            }
        }

        /// <summary>
        /// Converts the stored ReportLanguage string through ReportLanguageCodec.Parse.
        /// </summary>
        public ReportLanguage GetReportLanguage()
        {
            return ReportLanguageCodec.Parse(ReportLanguage);
        }

        /// <summary>実行フォルダ内の Settings/settings.json から設定を読み込む。失敗時はデフォルト設定を返却。</summary>
        public static AppSettings Load()
        {
            try
            {
                // Default options match keys case-sensitively against the JsonPropertyName names,
                // and any key missing from the file keeps its initializer, e.g. a file without
                // useSnapshotSchemaV2 yields true.
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    // A file holding only the JSON literal null deserializes to null, which is
                    // replaced by a fresh default instance.
                    return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
                }
            }
            catch (Exception)
            {
            }

            // Reached when the file is missing or when any read or parse exception was swallowed
            // above.
            return new AppSettings();
        }

        /// <summary>取得したシステム情報に対し、伏字化を適用する</summary>
        public void ApplyMask(SystemInfo? info)
        {
            if (info == null) return;

            // ユーザー名の伏字
            if (MaskUserName)
            {
                // The current account name is replaced wherever it appears, ignoring case, e.g.
                // with user user1 the path C:\Users\USER1\app.exe becomes C:\Users\****\app.exe.
                var userName = Environment.UserName;
                if (!string.IsNullOrEmpty(userName))
                {
                    var replacement = "****";
                    info.OsName = MaskString(info.OsName, userName, replacement);

                    foreach (var p in info.Processes)
                        p.Path = MaskString(p.Path, userName, replacement);

                    foreach (var s in info.StartupItems)
                        s.Path = MaskString(s.Path, userName, replacement);

                    foreach (var svc in info.Services)
                        svc.Path = MaskString(svc.Path, userName, replacement);
                }
            }

            // PC名の伏字
            if (MaskPcName)
            {
                // Only these six hardware identity fields are searched for the machine name; the
                // paths masked above are not touched by this flag.
                var pcName = System.Environment.MachineName;
                if (!string.IsNullOrEmpty(pcName))
                {
                    var replacement = "****";
                    info.PcMaker = MaskString(info.PcMaker, pcName, replacement);
                    info.PcModel = MaskString(info.PcModel, pcName, replacement);
                    info.SystemProductName = MaskString(info.SystemProductName, pcName, replacement);
                    info.SystemProductVendor = MaskString(info.SystemProductVendor, pcName, replacement);
                    info.BaseBoardModel = MaskString(info.BaseBoardModel, pcName, replacement);
                    info.SmbiosAssetTag = MaskString(info.SmbiosAssetTag, pcName, replacement);
                }
            }

            // IPアドレス等の伏字
            if (MaskIpAddress)
            {
                // Whole values are overwritten rather than searched: the DNS server and every
                // connection's remote address are replaced whatever they hold, while a proxy of なし
                // stays なし so an absent proxy still reads as absent.
                string replacement = "***.***.***";
                info.DnsServer = replacement;
                info.ProxyAddress = info.ProxyAddress != "なし" ? replacement : "なし";
                
                foreach (var conn in info.Connections)
                    conn.RemoteAddress = replacement;
            }
        }

        /// <summary>大文字小文字を無視して文字列を伏字化する補助メソッド</summary>
        private static string MaskString(string source, string target, string replacement)
        {
            // An empty target would make Replace throw, so a null or empty source or target
            // returns the source unchanged.
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
                return source;

            // Replaces every occurrence, ignoring case, e.g. source DESK-01 Pro with target
            // desk-01 gives **** Pro.
            return source.Replace(target, replacement, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>設定に基づいて診断で作成した一時ファイルをクリーンアップする</summary>
        public void CleanupTempFiles()
        {
            if (!MinimizeTrace) return;

            try
            {
                var tempPath = System.IO.Path.GetTempPath();
                // Only these names and the hg_bench_tmp*.dat wildcard in the user temp folder are
                // removed.
                var patterns = new[] { "hg_bench_tmp*.dat", "hg_smart_diag.txt", "hg_smart_attrs.txt" };
                foreach (var pattern in patterns)
                {
                    var files = System.IO.Directory.GetFiles(tempPath, pattern);
                    foreach (var f in files)
                    {
                        // A failed delete, such as a file still held open, is ignored so the
                        // remaining files are still tried.
                        try { System.IO.File.Delete(f); }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// With a live assessment and the v2 UI enabled, checks run in order and the first hit wins:
    /// any confirmation reason, then any unconfirmed item, then a warning in any of the five
    /// categories; otherwise the legacy status decides. For example, no confirmation reasons but
    /// two unconfirmed items give (一部未確認, true) before categories are computed.
    /// </summary>
    internal static class DiagnosticOverallStatusPresenter
    {
        /// <summary>
        /// 診断サマリの総合状態ラベルを解決する。
        /// v2 UI有効時はライブ評価結果（確認理由・未確認項目・カテゴリ警告）から判定し、
        /// それ以外は従来の診断ステータスから判定する。
        /// </summary>
        public static (string Text, bool Fail) Resolve(
            Assessment.ScanAssessmentContext context,
            SystemInfo info,
            RulePackEvaluation eval,
            DiagnosticProfile profile)
        {
            // All three conditions must hold; a missing or null live result, or a disabled v2 UI,
            // drops through to the legacy DiagnosticStatusHelper path.
            if (Assessment.HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var assessment)
                && assessment != null
                && Assessment.HardwareAssessmentUiPresenter.IsV2UiEnabled)
            {
                if (assessment.ConfirmationReasons.Count > 0)
                    return ("確認項目あり", true);

                if (assessment.UnconfirmedItems.Count > 0)
                    return ("一部未確認", true);

                // Category status is computed only after both assessment lists are empty, so that
                // work is skipped when an earlier check has already decided.
                var categories = Assessment.AssessmentScanUiHelper.ComputeCategoryStatus(context, info, eval, profile);
                if (categories.WindowsWarn
                    || categories.LicenseWarn
                    || categories.SecurityWarn
                    || categories.NetworkWarn
                    || categories.PerformanceWarn)
                    return ("確認項目あり", true);

                return ("重大警告なし", false);
            }

            var legacyStatus = DiagnosticStatusHelper.Compute(info, eval, profile);
            return legacyStatus.AnyWarn
                ? ("確認項目あり", true)
                : ("重大警告なし", false);
        }
    }
}
