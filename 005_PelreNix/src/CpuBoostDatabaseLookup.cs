/*
 * Matches a CPU name against a spec table loaded once from CpuBoostDatabase.json beside the
 * executable. A model code is extracted by trying a list of regexes in order, upper-cased, and
 * used as a case-insensitive key; a hit becomes a CpuBoostLookupResult whose TDP, launch and
 * memory fields fall back to inference when the table leaves them zero or blank. On a miss,
 * ClassifyMiss and the description and miss-string methods give the reason using the same order of
 * checks: no CPU name, no extractable model code, or code not in the table. The table is cached in
 * static fields under a lock and can be cleared for tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace PelreNix
{
    /// <summary>
    /// One row of the JSON table; numeric fields left at 0 and a blank LaunchDisplay mean not
    /// recorded and are filled from inference in TryLookup, while MaxBoostGhz and BaseClockGhz are
    /// taken as stored.
    /// </summary>
    internal sealed class CpuBoostDbEntry
    {
        [JsonPropertyName("modelCode")]
        public string ModelCode { get; set; } = "";

        [JsonPropertyName("vendor")]
        public string Vendor { get; set; } = "";

        [JsonPropertyName("maxBoostGhz")]
        public double MaxBoostGhz { get; set; }

        /// <summary>メーカー公称のベースクロック（任意）。</summary>
        [JsonPropertyName("baseClockGhz")]
        public double? BaseClockGhz { get; set; }

        [JsonPropertyName("defaultTdpW")]
        public int DefaultTdpW { get; set; }

        [JsonPropertyName("cTdpMinW")]
        public int CTdpMinW { get; set; }

        [JsonPropertyName("cTdpMaxW")]
        public int CTdpMaxW { get; set; }

        [JsonPropertyName("launchDisplay")]
        public string LaunchDisplay { get; set; }

        [JsonPropertyName("maxMemoryGb")]
        public int MaxMemoryGb { get; set; }

        [JsonPropertyName("source")]
        public string Source { get; set; } = "メーカー公称";
    }

    internal sealed class CpuBoostDatabase
    {
        [JsonPropertyName("version")]
        public int Version { get; set; }

        [JsonPropertyName("entries")]
        public List<CpuBoostDbEntry> Entries { get; set; } = new();
    }

    /// <summary>
    /// Result handed to callers; MaxMemorySourceKind is offline_db, offline_inference, or empty
    /// when no memory limit is known.
    /// </summary>
    public sealed class CpuBoostLookupResult
    {
        public string ModelCode { get; init; } = "";
        public string Vendor { get; init; } = "";
        public double MaxBoostGhz { get; init; }
        public double? BaseClockGhz { get; init; }
        /// <summary>
        /// Rounds to whole MHz with halves away from zero, e.g. 4.7 GHz gives 4700.
        /// </summary>
        public int MaxBoostMhz => (int)Math.Round(MaxBoostGhz * 1000, MidpointRounding.AwayFromZero);
        public string Source { get; init; } = "";
        public int DefaultTdpW { get; init; }
        public int CTdpMinW { get; init; }
        public int CTdpMaxW { get; init; }
        public string LaunchDisplay { get; init; }
        public int MaxMemoryGb { get; init; }
        public string MaxMemorySourceKind { get; init; } = "";
        /// <summary>
        /// For example MaxBoostGhz 4.5 and ModelCode 1234U give 参考情報：最大4.50
        /// GHz（メーカー公称・1234U・オフラインDB）.
        /// </summary>
        public string DisplayHint => CpuBoostDisplayHelper.FormatHint(MaxBoostGhz, ModelCode, "オフラインDB");
    }

    /// <summary>
    /// CpuBoostDatabase.json から型番で公称ブースト/TDP を照合する。
    /// UI 表示用の DisplayHint は「参考情報：」プレフィックス付きで返す。
    /// </summary>
    public static class CpuBoostDatabaseLookup
    {
        // AMD Ryzen の型番抽出（例: "Ryzen 7 9800X3D"）
        private static readonly Regex AmdModelRegex = new(
            @"\bRyzen\s+(?:AI\s+)?\d+\s+(\d{4}[A-Z]{0,3})\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Intel Core i3/i5/i7/i9 の型番抽出（例: "Core i7-14700K"）
        private static readonly Regex IntelCoreModelRegex = new(
            @"\bi[3579]-(\d{4,5}[A-Z]{0,3})\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Intel Core Ultra の型番抽出（例: "Core Ultra 7 155H"）
        private static readonly Regex IntelUltraModelRegex = new(
            @"\bUltra\s+\d+\s+(\d{3}[A-Z]{0,3})\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Intel Atom エッジ／Celeron・Pentium Silver のブランド付き N 型番
        private static readonly Regex IntelBrandedAtomRegex = new(
            @"(?:Celeron|Pentium)(?:\s*(?:\(R\)|®))?\s*(?:Silver|Gold)?\s*(N\d{3,4}[A-Z]?)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Intel N 型番（例: "N100"）
        private static readonly Regex IntelAtomNRegex = new(
            @"\b(N\d{3,4}[A-Z]?)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // 旧世代デスクトップ Pentium Gold G の型番（例: "Pentium Gold G4400"）
        private static readonly Regex IntelBudgetDesktopRegex = new(
            @"\b(?:Pentium|Celeron)(?:\s*(?:\(R\)|®))?\s*(?:(?:Gold|Silver)\s+)?(G\d{4})\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Celeron J シリーズの型番（例: "Celeron J4125"）
        private static readonly Regex IntelCeleronJRegex = new(
            @"\b(J\d{4}[A-Z]?)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Tried top to bottom and the first successful match wins, so reordering can change which
        /// code is picked; group 1 holds the code, e.g. Intel(R) Core(TM) i7-14700K gives 14700K
        /// and AMD Ryzen 5 5600X 6-Core Processor gives 5600X.
        /// </summary>
        private static readonly (Regex Regex, int Group)[] ModelExtractors =
        {
            (AmdModelRegex, 1),
            (IntelCoreModelRegex, 1),
            (IntelUltraModelRegex, 1),
            (IntelBrandedAtomRegex, 1),
            (IntelAtomNRegex, 1),
            (IntelBudgetDesktopRegex, 1),
            (IntelCeleronJRegex, 1),
        };

        /// <summary>
        /// Null until the first lookup; afterwards a case-insensitive map keyed by trimmed,
        /// upper-cased model codes, empty when the file is missing or unreadable.
        /// </summary>
        private static Dictionary<string, CpuBoostDbEntry> _byModelCode;
        /// <summary>
        /// Set before the file is read, so a missing or broken file is not retried until
        /// ResetCacheForTests.
        /// </summary>
        private static bool _loadAttempted;
        private static readonly object LoadLock = new();

        /// <summary>
        /// TryLookup の代替。DB に見つからない場合は *未取得* を返す。
        /// </summary>
        public static string ResolveBoostClockHint(string cpuName)
        {
            // A false return and a null result both fall back to the reason-specific miss string.
            if (!TryLookup(cpuName, out var found) || found == null)
                return ResolveOfficialClockMissValue(cpuName, isBoost: true);

            return found.DisplayHint;
        }

        /// <summary>ベースクロックの公式照合に失敗した場合の表示文字列（レポート用）。</summary>
        public static string ResolveOfficialBaseClockUnconfirmed(string cpuName)
        {
            return ResolveOfficialClockMissValue(cpuName, isBoost: false);
        }

        /// <summary>
        /// 公称クロックの照合失敗を区別する（CPU名なし／型番抽出失敗／DB未登録）。
        /// </summary>
        public static CpuOfficialClockMissKind ClassifyMiss(string cpuName)
        {
            // Checks follow the same order as ResolveOfficialClockMissValue; None is returned only
            // when TryLookup finds the code.
            if (string.IsNullOrWhiteSpace(cpuName) || cpuName == "未取得")
                return CpuOfficialClockMissKind.CpuNameMissing;

            if (!TryExtractModelCode(cpuName, out _))
                return CpuOfficialClockMissKind.ModelExtractionFailed;

            if (!TryLookup(cpuName, out _))
                return CpuOfficialClockMissKind.DatabaseNotRegistered;

            return CpuOfficialClockMissKind.None;
        }

        /// <summary>公称ベース／ブースト行に付く補足説明。</summary>
        public static string ResolveCombinedInformationalDescription(CpuOfficialClockMissKind kind)
        {
            // In this and the two methods below, the discard arm covers None and any other kind.
            return kind switch
            {
                CpuOfficialClockMissKind.ModelExtractionFailed =>
                    "CPU型番から公称ベース／ブーストを特定できませんでした。",
                CpuOfficialClockMissKind.DatabaseNotRegistered =>
                    "CPU型番は特定できましたが、公称値データベースに未登録です。",
                CpuOfficialClockMissKind.CpuNameMissing =>
                    "CPU名が取得できなかったため、公称クロックを照合できませんでした。",
                _ => "CPU公称クロックの照合が完了していません。"
            };
        }

        public static string ResolveBoostInformationalDescription(CpuOfficialClockMissKind kind)
        {
            return kind switch
            {
                CpuOfficialClockMissKind.ModelExtractionFailed =>
                    "CPU型番から公称ブーストを特定できませんでした。",
                CpuOfficialClockMissKind.DatabaseNotRegistered =>
                    "CPU型番は特定できましたが、公称ブーストはデータベースに未登録です。",
                CpuOfficialClockMissKind.CpuNameMissing =>
                    "CPU名が取得できなかったため、公称ブーストを照合できませんでした。",
                _ => "CPU最大ブースト周波数は照合されていません。"
            };
        }

        public static string ResolveBaseInformationalDescription(CpuOfficialClockMissKind kind)
        {
            return kind switch
            {
                CpuOfficialClockMissKind.ModelExtractionFailed =>
                    "CPU型番から公称ベースクロックを特定できませんでした。",
                CpuOfficialClockMissKind.DatabaseNotRegistered =>
                    "CPU型番は特定できましたが、公称ベースクロックはデータベースに未登録です。",
                CpuOfficialClockMissKind.CpuNameMissing =>
                    "CPU名が取得できなかったため、公称ベースクロックを照合できませんでした。",
                _ => "CPU公式ベースクロックは照合されていません。"
            };
        }

        public static bool TryLookup(string cpuName, out CpuBoostLookupResult result)
        {
            result = null;
            // result stays null on every false return.
            if (!TryExtractModelCode(cpuName, out var modelCode))
                return false;

            EnsureLoaded();
            if (_byModelCode == null || !_byModelCode.TryGetValue(modelCode, out var entry))
                return false;

            // Inference runs for every hit but is used only where the table holds zero or blank,
            // e.g. a DefaultTdpW of 0 with an inferred 15 yields 15 through PickInt.
            var inferred = CpuOfficialSpecInference.Infer(entry.ModelCode, entry.Vendor);

            var resolvedMaxMemory = entry.MaxMemoryGb > 0
                ? entry.MaxMemoryGb
                : CpuMaxMemoryInference.InferGb(entry.ModelCode, entry.Vendor);
            // A positive table value gives offline_db, otherwise a positive inferred value gives
            // offline_inference, and zero from both leaves the kind empty with MaxMemoryGb 0.
            var resolvedMaxMemorySource = entry.MaxMemoryGb > 0
                ? "offline_db"
                : resolvedMaxMemory > 0
                    ? "offline_inference"
                    : "";

            result = new CpuBoostLookupResult
            {
                ModelCode = entry.ModelCode,
                Vendor = entry.Vendor,
                MaxBoostGhz = entry.MaxBoostGhz,
                BaseClockGhz = entry.BaseClockGhz,
                Source = entry.Source,
                DefaultTdpW = PickInt(entry.DefaultTdpW, inferred.DefaultTdpW),
                CTdpMinW = PickInt(entry.CTdpMinW, inferred.CTdpMinW),
                CTdpMaxW = PickInt(entry.CTdpMaxW, inferred.CTdpMaxW),
                LaunchDisplay = PickString(entry.LaunchDisplay, inferred.LaunchDisplay),
                MaxMemoryGb = resolvedMaxMemory,
                MaxMemorySourceKind = resolvedMaxMemorySource
            };
            return true;
        }

        private static int PickInt(int dbValue, int inferredValue)
        {
            // Zero and negative table values count as missing.
            return dbValue > 0 ? dbValue : inferredValue;
        }

        private static string PickString(string dbValue, string inferredValue)
        {
            return string.IsNullOrWhiteSpace(dbValue) ? inferredValue : dbValue;
        }

        internal static bool TryExtractModelCode(string cpuName, out string modelCode)
        {
            modelCode = "";
            // The placeholder 未取得 is rejected just like an empty name.
            if (string.IsNullOrWhiteSpace(cpuName) || cpuName == "未取得")
                return false;

            foreach (var (regex, group) in ModelExtractors)
            {
                var m = regex.Match(cpuName);
                if (m.Success)
                {
                    // Upper-casing makes i7-14700k and i7-14700K produce the same key.
                    modelCode = m.Groups[group].Value.ToUpperInvariant();
                    return true;
                }
            }

            return false;
        }

        /// <summary>照合失敗時の公式クロック表示（理由別）。</summary>
        private static string ResolveOfficialClockMissValue(string cpuName, bool isBoost)
        {
            // Three outcomes: 未取得 for no name, an estimate-not-possible string when no model code
            // can be extracted, and a not-registered string otherwise, since callers reach this
            // only after the lookup failed.
            if (string.IsNullOrWhiteSpace(cpuName) || cpuName == "未取得")
                return "未取得";

            if (!TryExtractModelCode(cpuName, out _))
            {
                return isBoost
                    ? "未取得：公称ブースト（型番からの推定不可）"
                    : "未取得：公称クロック（型番からの推定不可）";
            }

            return isBoost ? "未取得：公称値データベース未登録" : "未取得：公称クロック（データベース未登録）";
        }

        private static void EnsureLoaded()
        {
            lock (LoadLock)
            {
                if (_loadAttempted)
                    return;

                _loadAttempted = true;
                _byModelCode = new Dictionary<string, CpuBoostDbEntry>(StringComparer.OrdinalIgnoreCase);

                try
                {
                    // The table is read from the application base directory, not the working
                    // directory.
                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CpuBoostDatabase.json");
                    if (!File.Exists(path))
                        return;

                    var json = File.ReadAllText(path);
                    var db = System.Text.Json.JsonSerializer.Deserialize<CpuBoostDatabase>(json);
                    if (db?.Entries == null)
                        return;

                    foreach (var entry in db.Entries)
                    {
                        if (string.IsNullOrWhiteSpace(entry.ModelCode))
                            continue;
                        // Keys are trimmed and upper-cased and the entry is rewritten to match; a
                        // duplicate model code replaces the earlier row, so the last one in the
                        // file wins.
                        var key = entry.ModelCode.Trim().ToUpperInvariant();
                        entry.ModelCode = key;
                        _byModelCode[key] = entry;
                    }
                }
                catch
                {
                    // Any failure, including one partway through the loop, leaves an empty table
                    // rather than a partial one.
                    _byModelCode = new Dictionary<string, CpuBoostDbEntry>(StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Clears the cache so the next lookup reloads the file.
        /// </summary>
        internal static void ResetCacheForTests()
        {
            lock (LoadLock)
            {
                _byModelCode = null;
                _loadAttempted = false;
            }
        }
    }

    /// <summary>
    /// GHz is shown with two decimals and ・要実機確認 is appended on request, e.g. FormatHint(4.7,
    /// "155H", SourceIntelArk, true) gives 参考情報：最大4.70 GHz（メーカー公称・155H・Intel ARK・要実機確認）.
    /// </summary>
    internal static class CpuBoostDisplayHelper
    {
        public const string SourceOffline = "オフラインDB";
        public const string SourceAmdOfficial = "AMD公式";
        public const string SourceIntelArk = "Intel ARK";

        public static string FormatHint(double ghz, string modelCode, string sourceLabel, bool requiresVerification = false)
        {
            var verification = requiresVerification ? "・要実機確認" : "";
            return $"参考情報：最大{ghz:F2} GHz（メーカー公称・{modelCode}・{sourceLabel}{verification}）";
        }

        /// <summary>
        /// Same layout as FormatHint, labelled as a base clock.
        /// </summary>
        public static string FormatBaseHint(double ghz, string modelCode, string sourceLabel, bool requiresVerification = false)
        {
            var verification = requiresVerification ? "・要実機確認" : "";
            return $"参考情報：ベース{ghz:F2} GHz（メーカー公称・{modelCode}・{sourceLabel}{verification}）";
        }
    }
}
