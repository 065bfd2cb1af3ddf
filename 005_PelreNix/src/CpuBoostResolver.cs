/*
 * Resolves a CPU's official boost/base clock, TDP, launch and memory limit from the offline table
 * and writes them into SystemInfo, and answers whether the stored values count as verified and
 * which source they came from.
 */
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

    /// <summary>オフラインDBで照合する（オンライン照合先はコード上に未定義のため allowOnline は現状オフライン結果のみ）。</summary>
    public static Task<CpuBoostResolution> ResolveHybridAsync(string cpuName, bool allowOnline)
        => Task.FromResult(ResolveOffline(cpuName));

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
