/*
 * Estimates an SSD's rated write endurance (TBW) and builds a wear summary for SystemInfo. A JSON
 * catalog beside the executable is loaded once, on first use. Lookup matches the uppercased drive
 * model against catalog patterns, filtered by capacity class. It falls back to a per-capacity
 * estimate table when no pattern matches. Capacities are parsed from display strings and snapped
 * to common marketed sizes, so measured sizes and catalog sizes can be compared. The source labels
 * "公称" (catalog) and "推定" (estimate) set here decide the summary wording and are mapped to source
 * kinds elsewhere.
 */
using System.IO;
using System.Management;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>SSD の TBW（書込耐久上限）参照と SMART 書込量の表示用ヘルパ。</summary>
public static class SsdTbwHelper
{
    /// <summary>
    /// Null when the catalog file is missing or fails to parse; lookups then return an empty result
    /// with TbwTb 0.
    /// </summary>
    private static SsdTbwDatabase? _db;
    /// <summary>
    /// Set before the load is tried, so a missing or broken file is not read again for the rest of
    /// the process.
    /// </summary>
    private static bool _loadAttempted;

    /// <summary>
    /// Marketed sizes in GB that NormalizeCapacityGb snaps nearby values to; when two entries are
    /// equally close, the earlier (smaller) one wins.
    /// </summary>
    private static readonly long[] StandardCapacityGb =
    [
        64, 128, 240, 250, 256, 480, 500, 512, 960, 1000, 1024, 2000, 2048, 4000, 4096
    ];

    /// <summary>SystemInfo に TBW・摩耗サマリを付与する（取得済み SMART 値は上書きしない）。</summary>
    public static void EnrichWearInfo(SystemInfo info)
    {
        var result = Lookup(info.DiskModel, ResolveCapacityGb(info));

        // Only a positive result replaces the stored TBW, so a failed lookup keeps any earlier
        // value; the summary is rebuilt either way.
        if (result.TbwTb > 0)
        {
            info.SmartTbwTb = result.TbwTb;
            info.SmartTbwSource = result.Source;
        }

        info.SmartWearSummary = BuildWearSummary(info);
    }

    /// <summary>テスト向け: 実物理容量とカタログ容量が同一クラスか。</summary>
    internal static bool CapacityTierMatches(int driveCapacityGb, int entryCapacityGb)
    {
        // An unknown size on either side counts as a match, so the capacity filter never excludes
        // an entry on missing data alone.
        if (driveCapacityGb <= 0 || entryCapacityGb <= 0)
        {
            return true;
        }

        var drive = NormalizeCapacityGb(driveCapacityGb);
        var catalog = NormalizeCapacityGb(entryCapacityGb);
        if (drive == catalog)
        {
            return true;
        }

        // The tolerance is the larger of 64 GB and a sixth of the catalog size. 480 against a 500
        // entry differs by 20, within 83, and matches; 256 against 512 differs by 256, beyond 85,
        // and does not.
        return Math.Abs(drive - catalog) <= Math.Max(64, catalog / 6);
    }

    public static SsdTbwLookupResult Lookup(string? model, int capacityGb)
    {
        EnsureLoaded();

        if (_db is null)
        {
            return EstimateOnly(capacityGb);
        }

        var normalized = NormalizeModel(model);
        var normalizedCapacity = NormalizeCapacityGb(capacityGb);

        SsdTbwDbEntry? best = null;
        var bestScore = 0;

        foreach (var entry in _db.Entries)
        {
            if (string.IsNullOrWhiteSpace(entry.Pattern))
            {
                continue;
            }

            // The tier test receives the raw capacity and normalizes both sides itself.
            if (normalizedCapacity > 0 && entry.CapacityGb > 0 &&
                !CapacityTierMatches(capacityGb, entry.CapacityGb))
            {
                continue;
            }

            // Patterns are uppercased to match NormalizeModel's output, and the test is a plain
            // substring match.
            var pattern = entry.Pattern.Trim().ToUpperInvariant();
            if (!normalized.Contains(pattern, StringComparison.Ordinal))
            {
                continue;
            }

            // The longest matching pattern wins as the most specific; a later match of equal
            // length does not replace an earlier one.
            if (pattern.Length <= bestScore)
            {
                continue;
            }

            best = entry;
            bestScore = pattern.Length;
        }

        if (best is not null)
        {
            return new SsdTbwLookupResult
            {
                TbwTb = best.TbwTb,
                Source = "公称",
                MatchedNote = best.Note
            };
        }

        // No pattern matched, which includes an empty model because it contains no non-empty
        // pattern, so the capacity estimate is used.
        return EstimateOnly(capacityGb);
    }

    public static string BuildWearSummary(SystemInfo info)
    {
        var parts = new List<string>();

        // The written amount prefers the numeric GB figure; otherwise it shows the raw text unless
        // that is the not-available marker.
        if (info.SmartTotalWrittenGB > 0)
        {
            parts.Add($"{info.SmartTotalWrittenGB:N0} GB");
        }
        else if (info.SmartTotalWritten != "未取得")
        {
            parts.Add(info.SmartTotalWritten);
        }

        if (info.SmartTbwTb > 0)
        {
            var tbwLabel = info.SmartTbwSource == "公称" ? "公称" : "推定";
            var tbwPart = $"{tbwLabel} {FormatTbw(info.SmartTbwTb)} TBW";

            if (info.SmartTotalWrittenGB > 0)
            {
                // Written GB is divided by 1000 to get TB and compared with TBW. For example,
                // 50,000 GB against 600 TBW gives 50 / 600 × 100 ≈ 8.3, shown as about 8%. Ratios
                // under 0.1 add no percentage.
                var ratio = (info.SmartTotalWrittenGB / 1000.0) / info.SmartTbwTb * 100.0;
                if (ratio is >= 0.1 and <= 999)
                {
                    tbwPart += $"（約{ratio:F0}%・参考）";
                }
                else if (ratio > 999)
                {
                    tbwPart += "（100%超・参考）";
                }
            }

            // An estimated TBW comes from capacity alone, so the text marks it as needing
            // confirmation.
            if (info.SmartTbwSource == "推定")
            {
                tbwPart += "・要確認";
            }

            parts.Add(tbwPart);
        }

        // A negative value means there is no NVMe percentage-used reading; 255 and above share one
        // capped phrase.
        if (info.SmartPercentageUsed >= 0)
        {
            var nvmeUsed = info.SmartPercentageUsed >= 255
                ? "寿命 255%以上 使用（NVMe・参考）"
                : $"寿命 {info.SmartPercentageUsed}% 使用（NVMe・参考）";
            parts.Add(nvmeUsed);
        }

        if (parts.Count == 0)
        {
            return "未取得";
        }

        return string.Join(" / ", parts);
    }

    /// <summary>オプション寿命ヒント用の TBW（GB 換算）。公称・推定いずれか。</summary>
    public static double GetTbwGbForHint(SystemInfo info)
    {
        // TB is multiplied by 1000 to get GB, the same factor BuildWearSummary divides by.
        if (info.SmartTbwTb > 0)
        {
            return info.SmartTbwTb * 1000.0;
        }

        var lookup = Lookup(info.DiskModel, ResolveCapacityGb(info));
        if (lookup.TbwTb <= 0)
        {
            return 0;
        }

        return lookup.TbwTb * 1000.0;
    }

    /// <summary>
    /// Picks the largest capacity key in the table that is not above the normalized size. With keys
    /// 250, 500 and 1000, a 512 GB drive uses the 500 entry. A size below every key, or a
    /// non-positive table value, gives an empty result; unparsable keys are skipped.
    /// </summary>
    private static SsdTbwLookupResult EstimateOnly(int capacityGb)
    {
        EnsureLoaded();
        var normalized = NormalizeCapacityGb(capacityGb);
        if (normalized <= 0 || _db is null)
        {
            return new SsdTbwLookupResult();
        }

        var bestKey = 0;
        var bestTbw = 0;
        foreach (var kvp in _db.EstimateByCapacityGb)
        {
            if (!int.TryParse(kvp.Key, out var keyGb))
            {
                continue;
            }

            if (keyGb <= normalized && keyGb >= bestKey)
            {
                bestKey = keyGb;
                bestTbw = kvp.Value;
            }
        }

        if (bestTbw <= 0)
        {
            return new SsdTbwLookupResult();
        }

        return new SsdTbwLookupResult
        {
            TbwTb = bestTbw,
            Source = "推定"
        };
    }

    private static void EnsureLoaded()
    {
        if (_loadAttempted)
        {
            return;
        }

        _loadAttempted = true;
        try
        {
            // The catalog is read from the application's base directory, not the working
            // directory.
            var path = Path.Combine(AppContext.BaseDirectory, "SsdTbwDatabase.json");
            if (!File.Exists(path))
            {
                return;
            }

            var json = File.ReadAllText(path);
            _db = JsonSerializer.Deserialize<SsdTbwDatabase>(json);
        }
        catch
        {
            _db = null;
        }
    }

    private static int ResolveCapacityGb(SystemInfo info)
    {
        // The physical size is preferred, with the DiskTotal string as a fallback.
        var gb = ParseCapacityGb(info.DiskPhysicalTotal);
        if (gb > 0)
        {
            return gb;
        }

        gb = ParseCapacityGb(info.DiskTotal);
        return gb > 0 ? gb : 0;
    }

    internal static int ParseCapacityGb(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得")
        {
            return 0;
        }

        // Commas and spaces are removed and the text is uppercased before taking the first number
        // and an optional unit. "1.82 TB" becomes 1.82 × 1024 ≈ 1864, which normalizes to 2000. A
        // number with no recognized unit is taken as GB.
        var m = Regex.Match(raw.ToUpperInvariant().Replace(",", "").Replace(" ", ""),
            @"(\d+(?:\.\d+)?)(TB|GB|GIB|T)?");
        if (!m.Success)
        {
            return 0;
        }

        if (!double.TryParse(m.Groups[1].Value, out var value))
        {
            return 0;
        }

        var unit = m.Groups[2].Value;
        var gb = unit switch
        {
            "TB" or "T" => (int)Math.Round(value * 1024),
            "GB" or "GIB" or "G" or "" => (int)Math.Round(value),
            _ => 0
        };

        return NormalizeCapacityGb(gb);
    }

    /// <summary>
    /// Snaps a size to the nearest marketed size when it is within the larger of 32 GB and a
    /// seventh of that size; otherwise the size is returned unchanged. 476 becomes 480, but 3000
    /// stays 3000 because its nearest size, 2048, is 952 away against a 292 limit.
    /// </summary>
    private static int NormalizeCapacityGb(int gb)
    {
        if (gb <= 0)
        {
            return 0;
        }

        if (Array.IndexOf(StandardCapacityGb, gb) >= 0)
        {
            return gb;
        }

        var closest = 0;
        var minDiff = int.MaxValue;
        foreach (var std in StandardCapacityGb)
        {
            var diff = Math.Abs((int)std - gb);
            if (diff < minDiff)
            {
                minDiff = diff;
                closest = (int)std;
            }
        }

        if (closest > 0 && Math.Abs(closest - gb) <= Math.Max(32, closest / 7))
        {
            return closest;
        }

        return gb;
    }

    private static string NormalizeModel(string? model)
    {
        if (string.IsNullOrWhiteSpace(model))
        {
            return "";
        }

        // Runs of whitespace collapse to one space, so a pattern with single spaces still matches
        // a model string with doubled spaces.
        return Regex.Replace(model.ToUpperInvariant(), @"\s+", " ").Trim();
    }

    /// <summary>
    /// Values of 10 or more print with no decimals and smaller values with one: 600 gives "600" and
    /// 3.5 gives "3.5".
    /// </summary>
    private static string FormatTbw(double tbwTb)
    {
        if (tbwTb >= 100)
        {
            return $"{tbwTb:F0}";
        }

        if (tbwTb >= 10)
        {
            return $"{tbwTb:F0}";
        }

        return $"{tbwTb:F1}";
    }
}
