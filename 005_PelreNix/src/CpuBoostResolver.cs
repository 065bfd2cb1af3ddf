/*
 * Resolves a CPU's official boost/base clock, TDP, launch and memory limit from the offline table
 * and writes them into SystemInfo, and answers whether the stored values count as verified and
 * which source they came from. The online half reads the maker's official page through
 * CpuBoostSpecParser and falls back to the offline table.
 */
using System.Net.Http;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>Found is false on a miss; IsOffline marks values from CpuBoostDatabase.json.</summary>
public sealed class CpuBoostResolution
{
    public bool Found { get; init; }
    public bool IsOffline { get; init; } = true;
    public string CpuName { get; init; } = "";
    public string DisplayHint { get; init; } = "";
    public string SourceKind { get; init; } = "";
    public string SourceUrl { get; init; } = "";
    public int MaxBoostMhz { get; init; }
    public int BaseClockMhz { get; init; }
    public int MaxMemoryGb { get; init; }
    public string MaxMemorySourceKind { get; init; } = "";
    public CpuBoostLookupResult? Lookup { get; init; }
}

public static class CpuBoostResolver
{
    private const string HintPrefix = "参考情報：最大";

    public static CpuBoostResolution ResolveOffline(string cpuName)
    {
        if (!CpuBoostDatabaseLookup.TryLookup(cpuName, out var found) || found == null)
            return new CpuBoostResolution { CpuName = cpuName ?? "" };

        return new CpuBoostResolution
        {
            Found = true,
            CpuName = cpuName,
            DisplayHint = found.DisplayHint,
            SourceKind = "offline_db",
            MaxBoostMhz = found.MaxBoostMhz,
            BaseClockMhz = found.BaseClockGhz is > 0 ? (int)Math.Round(found.BaseClockGhz.Value * 1000, MidpointRounding.AwayFromZero) : 0,
            MaxMemoryGb = found.MaxMemoryGb,
            MaxMemorySourceKind = found.MaxMemorySourceKind,
            Lookup = found
        };
    }

    /// <summary>
    /// Official spec hosts as "Intel base;AMD base". HG_CPU_SPEC_HOSTS replaces them, so a run can
    /// point the lookup at a local server.
    /// </summary>
    private const string DefaultSpecHosts = "https://ark.intel.com;https://www.amd.com";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(12) };

    /// <summary>
    /// With allowOnline, the maker's official page is read first; the offline table answers on a
    /// miss or error.
    /// </summary>
    public static async Task<CpuBoostResolution> ResolveHybridAsync(string cpuName, bool allowOnline)
    {
        var offline = ResolveOffline(cpuName);
        var online = allowOnline ? await FetchOnlineAsync(cpuName) : null;
        if (online == null)
            return offline;

        return new CpuBoostResolution
        {
            Found = true,
            IsOffline = false,
            CpuName = cpuName,
            DisplayHint = online.DisplayHint,
            SourceKind = online.SourceKind,
            SourceUrl = online.SourceUrl,
            MaxBoostMhz = online.MaxBoostMhz,
            BaseClockMhz = online.BaseClockMhz,
            MaxMemoryGb = online.MaxMemoryGb,
            MaxMemorySourceKind = online.SourceKind,
            // TDP and launch come from the page when it names a TDP, else from the offline table.
            Lookup = online.DefaultTdpW > 0
                ? new CpuBoostLookupResult
                {
                    ModelCode = online.ModelCode, Vendor = online.Vendor, MaxBoostGhz = online.MaxBoostGhz,
                    BaseClockGhz = online.BaseClockGhz, DefaultTdpW = online.DefaultTdpW, CTdpMinW = online.CTdpMinW,
                    CTdpMaxW = online.CTdpMaxW, LaunchDisplay = online.LaunchDisplay, MaxMemoryGb = online.MaxMemoryGb
                }
                : offline.Lookup
        };
    }

    /// <summary>
    /// AMD: the product page named after the Ryzen tier and model code. Intel: the search JSON
    /// picks a product id and its product page is read; when that page gives no boost, the search
    /// title's "up to" clock is used (online_intel_search). Null when no boost clock is found.
    /// </summary>
    private static async Task<CpuBoostOnlineLookupResult?> FetchOnlineAsync(string cpuName)
    {
        if (!CpuBoostDatabaseLookup.TryExtractModelCode(cpuName, out var code))
            return null;
        var hosts = (Environment.GetEnvironmentVariable("HG_CPU_SPEC_HOSTS") ?? DefaultSpecHosts).Split(';');
        var amdTier = Regex.Match(cpuName, @"\bRyzen\s+(?:AI\s+)?(\d+)", RegexOptions.IgnoreCase);

        string vendor, kind, url, page;
        if (amdTier.Success)
        {
            (vendor, kind) = ("AMD", "online_amd");
            url = $"{hosts[^1].TrimEnd('/')}/en/products/cpu/amd-ryzen-{amdTier.Groups[1].Value}-{code.ToLowerInvariant()}";
            page = await GetOrEmptyAsync(url);
        }
        else
        {
            (vendor, kind) = ("Intel", "online_intel_search");
            url = $"{hosts[0].TrimEnd('/')}/content/www/us/en/ark/search.json?q={Uri.EscapeDataString(code)}";
            page = await GetOrEmptyAsync(url);
            if (CpuBoostSpecParser.TrySelectIntelProductId(page, code, out var productId))
            {
                var productUrl = $"{hosts[0].TrimEnd('/')}/content/www/us/en/ark/products/{productId}.html";
                var product = await GetOrEmptyAsync(productUrl);
                if (CpuBoostSpecParser.TryParseMaxBoostGhz(product, code, out _))
                    (kind, url, page) = ("online_intel", productUrl, product);
            }
        }

        if (!CpuBoostSpecParser.TryParseMaxBoostGhz(page, code, out var boost))
            return null;
        CpuBoostSpecParser.TryParseBaseClockGhz(page, code, out var baseGhz);
        CpuBoostSpecParser.TryParseOfficialSpec(page, out var tdp, out var tdpMin, out var tdpMax, out var launch);
        CpuBoostSpecParser.TryParseMaxMemoryGb(page, out var maxMemory);
        return new CpuBoostOnlineLookupResult
        {
            MaxBoostGhz = boost, BaseClockGhz = baseGhz, ModelCode = code, Vendor = vendor, SourceUrl = url,
            SourceKind = kind, DefaultTdpW = tdp, CTdpMinW = tdpMin, CTdpMaxW = tdpMax, LaunchDisplay = launch,
            MaxMemoryGb = maxMemory
        };
    }

    /// <summary>A failed or timed-out request reads as an empty page, which every parser rejects.</summary>
    private static async Task<string> GetOrEmptyAsync(string url)
    {
        try { return await Http.GetStringAsync(url); }
        catch (Exception) { return ""; }
    }

    public static void ApplyTo(SystemInfo info, CpuBoostResolution result)
    {
        if (!result.Found)
        {
            if (!IsVerifiedBoost(info.CpuBoostClockHint))
                info.CpuBoostClockHint = CpuBoostDatabaseLookup.ResolveBoostClockHint(info.CpuName);
            return;
        }

        info.CpuBoostClockHint = result.DisplayHint;
        info.CpuBoostSourceKind = result.SourceKind;
        info.CpuBoostSourceUrl = result.SourceUrl;
        if (result.MaxBoostMhz > 0) info.CpuOfficialBoostClockMhz = result.MaxBoostMhz;
        if (result.BaseClockMhz > 0) info.CpuOfficialBaseClockMhz = result.BaseClockMhz;
        CpuMaxMemoryHelper.ApplyLookup(info, result.MaxMemoryGb, result.MaxMemorySourceKind, result.SourceUrl);
        if (result.Lookup != null) CpuOfficialSpecHelper.ApplyLookupTo(info, result.Lookup);
    }

    /// <summary>照合済みの公称ブースト表示か（未取得・未登録の文言は false）。</summary>
    public static bool IsVerifiedBoost(string? boostHint)
        => !string.IsNullOrWhiteSpace(boostHint) && boostHint.StartsWith(HintPrefix, StringComparison.Ordinal);

    public static bool IsVerifiedBaseClock(SystemInfo info) => info.CpuOfficialBaseClockMhz > 0;

    public static int GetOfficialBoostMhz(SystemInfo info)
        => IsVerifiedBoost(info.CpuBoostClockHint) ? info.CpuOfficialBoostClockMhz : 0;

    public static int GetOfficialBaseMhz(SystemInfo info)
        => IsVerifiedBaseClock(info) ? info.CpuOfficialBaseClockMhz : 0;

    public static string? GetSourceLabel(SystemInfo info) => info.CpuBoostSourceKind switch
    {
        "offline_db" => CpuBoostDisplayHelper.SourceOffline,
        "online_amd" => CpuBoostDisplayHelper.SourceAmdOfficial,
        "online_intel" => CpuBoostDisplayHelper.SourceIntelArk,
        "online_amd_search" or "online_intel_search" => "公式照合",
        _ => null
    };

    public static string? FormatOfficialBaseClockHint(SystemInfo info)
    {
        if (!IsVerifiedBaseClock(info)) return null;
        CpuBoostDatabaseLookup.TryExtractModelCode(info.CpuName, out var modelCode);
        return CpuBoostDisplayHelper.FormatBaseHint(info.CpuOfficialBaseClockMhz / 1000.0, modelCode,
            GetSourceLabel(info) ?? "公式照合", requiresVerification: info.CpuBoostSourceKind.StartsWith("online", StringComparison.Ordinal));
    }
}
