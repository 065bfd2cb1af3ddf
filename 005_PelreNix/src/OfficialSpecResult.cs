/*
 * Typed results of the maker-site lookup: the NVMe/SATA verdict and the stated memory ceiling,
 * each with where it came from, plus the fetch limits a lookup runs under (full or scan-time).
 */
namespace PelreNix;

/// <summary>
/// The NVMe/SATA verdict together with where it came from; Status stays Unknown until it is set.
/// </summary>
public class OfficialSpecResult
{
    public OfficialSpecStatus Status { get; set; } = OfficialSpecStatus.Unknown;
    public string? MatchedPhrase { get; set; }
    public string? SourceUrl { get; set; }
    public string? Region { get; set; }
    public string? ManufacturerDisplayName { get; set; }
    public string? SearchTermUsed { get; set; }
    public string? SearchMethod { get; set; }
    public string? ErrorMessage { get; set; }

    /// <summary>currentBusType (e.g. "SATA") adds an upgrade hint to an NVMe verdict.</summary>
    public string ToDisplayText(string? currentBusType)
    {
        var maker = ManufacturerDisplayName ?? "メーカー";
        // For Unknown, a set ErrorMessage replaces the default sentence, so the failure text
        // reaches the display; a null MatchedPhrase leaves the quotes empty.
        var text = Status switch
        {
            OfficialSpecStatus.NvmeCapable => $"{maker}公式サイトに「{MatchedPhrase}」の記載があり、NVMe SSDに対応している可能性があります。※参考情報です。要本人確認。",
            OfficialSpecStatus.SataOnly => $"{maker}公式サイトに「{MatchedPhrase}」の記載があり、SATA SSD専用の可能性があります。※参考情報です。要本人確認。",
            _ => ErrorMessage ?? "公式サイトで対応状況を確認できませんでした。"
        };
        // The bus match ignores case, so "sata" also adds the hint; the other verdicts never add
        // it.
        if (Status == OfficialSpecStatus.NvmeCapable && string.Equals(currentBusType, "SATA", StringComparison.OrdinalIgnoreCase))
            text += " 現在のSATA SSDからNVMe SSDへの換装で高速化できる可能性があります。";
        return text;
    }

    /// <summary>
    /// These strings are what OfficialSpecFetchHelper stores and later maps back to Status.
    /// </summary>
    public string ToUrlParamValue() => Status switch
    {
        OfficialSpecStatus.NvmeCapable => "nvme_capable",
        OfficialSpecStatus.SataOnly => "sata_only",
        _ => "unknown"
    };
}

/// <summary>
/// A ceiling counts only when Found and MaxCapacityGb are both set; Found with a null capacity
/// displays and stores as unknown.
/// </summary>
public class MemoryMaxCapacityResult
{
    public bool Found { get; set; }
    public int? MaxCapacityGb { get; set; }
    public string? SourceUrl { get; set; }
    public string? Region { get; set; }
    public string? ManufacturerDisplayName { get; set; }
    public string? SearchTermUsed { get; set; }
    public string? SearchMethod { get; set; }
    public string? ErrorMessage { get; set; }

    public string ToDisplayText()
        => Found && MaxCapacityGb is { } gb
            ? $"{ManufacturerDisplayName ?? "メーカー"}公式サイトによると最大{gb}GBまで搭載できる可能性があります。※参考情報です。要本人確認。"
            : ErrorMessage ?? "公式サイトで最大メモリ容量を確認できませんでした。";

    /// <summary>
    /// Found with 64 gives "64", which int.TryParse in OfficialSpecFetchHelper reads back as found.
    /// </summary>
    public string ToUrlParamValue() => Found && MaxCapacityGb is { } gb ? gb.ToString() : "unknown";
}

/// <summary>Full is for the detail window buttons; Scan keeps the end-of-scan lookup short.</summary>
public sealed class OfficialSpecFetchOptions
{
    public bool FastScan { get; init; }
    /// <summary>
    /// These defaults are the Full values, and Scan overrides each one.
    /// </summary>
    public int MaxProductLinks { get; init; } = 3;
    public int RequestTimeoutSeconds { get; init; } = 12;
    public int BroadSearchBudgetSeconds { get; init; } = 60;
    public int EarlyExitScore { get; init; } = 300;

    public static OfficialSpecFetchOptions Full { get; } = new();
    /// <summary>
    /// Compared with Full, Scan cuts the request timeout from 12 to 6 seconds, product links from 3
    /// to 1, the broad search budget from 60 to 20 seconds, and EarlyExitScore from 300 to 200.
    /// </summary>
    public static OfficialSpecFetchOptions Scan { get; } = new()
    {
        FastScan = true, MaxProductLinks = 1, RequestTimeoutSeconds = 6, BroadSearchBudgetSeconds = 20, EarlyExitScore = 200
    };
}
