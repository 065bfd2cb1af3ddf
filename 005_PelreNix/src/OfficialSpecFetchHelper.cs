/*
 * Moves maker-site lookup results in and out of SystemInfo: runs the combined lookup at the end of
 * a scan, writes the NVMe and memory results into the snapshot fields (with upgrade advice), and
 * rebuilds the typed results from those fields when a stored snapshot is shown again.
 */
using System.IO;

namespace PelreNix;

public static class OfficialSpecFetchHelper
{
    /// <summary>診断時に公式サイト照合を試行する（失敗時は未照合のまま）。</summary>
    public static async Task TryFetchDuringScanAsync(SystemInfo info)
    {
        // Either checked flag stops the scan-time lookup, so results already set on info are kept.
        if (info == null || info.OfficialSpecChecked || info.MemoryOfficialSpecChecked)
            return;
        // Without connectivity, the method returns and both checked flags stay false.
        if (!NetworkConnectivityHelper.IsInternetLikelyAvailable())
            return;

        // Both data files must sit in the application base directory; if either is absent, nothing
        // is looked up.
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var dbPath = Path.Combine(baseDir, "OfficialSpecManufacturerDB.json");
        var patternsPath = Path.Combine(baseDir, "NvmeDetectionPatterns.json");
        if (!File.Exists(dbPath) || !File.Exists(patternsPath))
            return;

        try
        {
            var service = new OfficialSpecLookupService(dbPath, patternsPath);
            // Both results are applied only after the lookup returns, so an exception thrown by
            // the service leaves both parts unchecked.
            var (nvme, memory) = await service.LookupBothForSystemAsync(info, OfficialSpecFetchOptions.Scan);
            ApplyNvmeResult(info, nvme);
            ApplyMemoryResult(info, memory);
        }
        catch
        {
            // 未照合のまま続行
        }
    }

    /// <summary>
    /// Marks the NVMe part checked whatever the status, so an Unknown result also counts as looked
    /// up; null result fields are stored as empty strings.
    /// </summary>
    public static void ApplyNvmeResult(SystemInfo info, OfficialSpecResult result)
    {
        info.OfficialSpecChecked = true;
        info.OfficialSpecStatus = result.ToUrlParamValue();
        info.OfficialSpecMessage = result.ToDisplayText(info.SsdBusType);
        info.OfficialSpecSourceUrl = result.SourceUrl ?? "";
        info.OfficialSpecManufacturer = result.ManufacturerDisplayName ?? "";
        info.OfficialSpecSearchTerm = result.SearchTermUsed ?? "";
        info.OfficialSpecSearchMethod = result.SearchMethod ?? "";
        // NVMe advice is given only when the current drive is SATA, matched without regard to
        // case; a SataOnly verdict gives advice on any bus, and Unknown gives none.
        info.OfficialSpecUpgradeAdvice = result.Status switch
        {
            OfficialSpecStatus.NvmeCapable when string.Equals(info.SsdBusType, "SATA", StringComparison.OrdinalIgnoreCase)
                => "【公式情報】NVMe SSD対応の記載があります。NVMe SSDへの換装を検討できます（要本人確認）。",
            OfficialSpecStatus.SataOnly => "【公式情報】SATA SSD専用の可能性があります。換装にはSATA SSDを選んでください（要本人確認）。",
            _ => ""
        };
        // Merged into the existing SSD advice instead of replacing it; because AppendAdvice skips
        // text already present, applying the same result twice adds it once.
        info.SsdUpgradeAdvice = AppendAdvice(info.SsdUpgradeAdvice, info.OfficialSpecUpgradeAdvice);
    }

    public static void ApplyMemoryResult(SystemInfo info, MemoryMaxCapacityResult result)
    {
        info.MemoryOfficialSpecChecked = true;
        info.MemoryOfficialMaxCapacityGb = result.ToUrlParamValue();
        info.MemoryOfficialMessage = result.ToDisplayText();
        info.MemoryOfficialSourceUrl = result.SourceUrl ?? "";
        info.MemoryOfficialManufacturer = result.ManufacturerDisplayName ?? "";
        info.MemoryOfficialSearchTerm = result.SearchTermUsed ?? "";
        info.MemoryOfficialSearchMethod = result.SearchMethod ?? "";

        // Takes the first run of digits in the RAM total, so "16 GB" gives 16; text with no digits
        // gives 0, and then any ceiling that was found counts as larger.
        var m = System.Text.RegularExpressions.Regex.Match(info.RamTotal ?? "", @"\d+");
        int currentGb = m.Success ? int.Parse(m.Value) : 0;
        // Advice needs a ceiling above the current amount: 32 against 16 advises, 16 against 16
        // does not.
        info.MemoryOfficialUpgradeAdvice = result.Found && result.MaxCapacityGb is { } max && max > currentGb
            ? $"【公式情報】最大{max}GBまで増設できる可能性があります（要本人確認）。"
            : "";
        info.RamUpgradeAdvice = AppendAdvice(info.RamUpgradeAdvice, info.MemoryOfficialUpgradeAdvice);
    }

    /// <summary>
    /// The status strings must match those written by ToUrlParamValue, and anything else maps back
    /// to Unknown; MatchedPhrase and Region stay unset, and the stored display message goes into
    /// ErrorMessage.
    /// </summary>
    public static OfficialSpecResult ToOfficialSpecResult(SystemInfo info) => new()
    {
        Status = info.OfficialSpecStatus switch
        {
            "nvme_capable" => OfficialSpecStatus.NvmeCapable,
            "sata_only" => OfficialSpecStatus.SataOnly,
            _ => OfficialSpecStatus.Unknown
        },
        SourceUrl = info.OfficialSpecSourceUrl,
        ManufacturerDisplayName = info.OfficialSpecManufacturer,
        SearchTermUsed = info.OfficialSpecSearchTerm,
        SearchMethod = info.OfficialSpecSearchMethod,
        ErrorMessage = info.OfficialSpecMessage
    };

    public static MemoryMaxCapacityResult ToMemoryMaxCapacityResult(SystemInfo info)
    {
        // The stored value is either a number or "unknown", so a parse failure means not found and
        // the capacity stays null.
        var found = int.TryParse(info.MemoryOfficialMaxCapacityGb, out var gb);
        return new MemoryMaxCapacityResult
        {
            Found = found,
            MaxCapacityGb = found ? gb : null,
            SourceUrl = info.MemoryOfficialSourceUrl,
            ManufacturerDisplayName = info.MemoryOfficialManufacturer,
            SearchTermUsed = info.MemoryOfficialSearchTerm,
            SearchMethod = info.MemoryOfficialSearchMethod,
            ErrorMessage = info.MemoryOfficialMessage
        };
    }

    /// <summary>
    /// A null existing value returns empty when there is no advice. Otherwise the check is by
    /// substring: existing "A\nB" with advice "B" is returned unchanged, an empty existing value
    /// returns the advice alone, and any other value is joined to the advice with a newline.
    /// </summary>
    private static string AppendAdvice(string existing, string advice)
    {
        if (string.IsNullOrWhiteSpace(advice) || (existing ?? "").Contains(advice)) return existing ?? "";
        return string.IsNullOrWhiteSpace(existing) ? advice : existing + "\n" + advice;
    }
}
