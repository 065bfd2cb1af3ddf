/*
 * Turns a scan's SystemInfo into query parameters for an upgrade-guide web page and opens the
 * result in the default browser. Each public Open method builds a string dictionary keyed by guide
 * field, passes it to BuildUrl and then to OpenBrowser. The memory and SSD pages both carry the
 * memory, SSD, shared PC and identity blocks, and differ in hgpage and in which official spec the
 * caller may supply. Any missing spec is rebuilt from the scan's stored fields. Values that
 * normalize to "unknown" or are blank are dropped from the final query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace PelreNix;

/// <summary>SSD / メモリ / ライセンスのアップグレードガイド URL を組み立てる</summary>
public static class UpgradeGuideHelper
{
    /// <summary>
    /// Every URL starts from this base; BuildUrl appends '?' and the encoded pairs directly after
    /// it.
    /// </summary>
    private const string BaseUrl = "https://guide.example/upgrade-guide/";
    /// <summary>
    /// Used by TruncateForUrl: longer free text keeps 179 characters plus "…", so the result is
    /// exactly 180 characters.
    /// </summary>
    private const int MaxUrlTextLength = 180;

    /// <summary>
    /// A null official spec here is resolved later from the scan's stored memory fields inside
    /// AppendMemGuideParams.
    /// </summary>
    public static void OpenMemoryGuide(
        SystemInfo info,
        MemoryMaxCapacityResult? officialMemSpec = null,
        PcType pcType = PcType.None)
    {
        OpenBrowser(BuildUrl(BuildMemoryGuideParams(info, officialMemSpec, pcType)));
    }

    public static void OpenSsdGuide(
        SystemInfo info,
        PcType pcType = PcType.None,
        OfficialSpecResult? officialSpec = null)
    {
        OpenBrowser(BuildUrl(BuildSsdGuideParams(info, pcType, officialSpec)));
    }

    public static void OpenLicenseGuide(SystemInfo info)
    {
        // The license page sends only the page key and the normalized license channel; an
        // unrecognized channel becomes "unknown" and is dropped, leaving just hgpage.
        OpenBrowser(BuildUrl(new Dictionary<string, string>
        {
            ["hgpage"] = "lic",
            ["lic"] = NormalizeLicense(info.LicenseType)
        }));
    }

    /// <summary>
    /// Returns the map without opening a browser; the memory block gets the caller's spec, while
    /// the SSD block below receives null and resolves its NVMe spec from info.
    /// </summary>
    public static Dictionary<string, string> BuildMemoryGuideParams(
        SystemInfo info,
        MemoryMaxCapacityResult? officialMemSpec = null,
        PcType pcType = PcType.None)
    {
        var p = new Dictionary<string, string>
        {
            ["hgpage"] = "mem"
        };
        AppendMemGuideParams(p, info, officialMemSpec, pcType);
        AppendSsdGuideParams(p, info, officialSpec: null, pcType: pcType);
        AppendSharedPcGuideParams(p, info, pcType);
        AppendIdentityGuideParams(p, info);
        return p;
    }

    /// <summary>
    /// Mirror of the memory builder: the caller's spec goes to the SSD block, and the memory block
    /// resolves its own spec from info.
    /// </summary>
    public static Dictionary<string, string> BuildSsdGuideParams(
        SystemInfo info,
        PcType pcType = PcType.None,
        OfficialSpecResult? officialSpec = null)
    {
        var p = new Dictionary<string, string>
        {
            ["hgpage"] = "ssd"
        };
        AppendSsdGuideParams(p, info, officialSpec, pcType);
        AppendMemGuideParams(p, info, officialMemSpec: null, pcType: pcType);
        AppendSharedPcGuideParams(p, info, pcType);
        AppendIdentityGuideParams(p, info);
        return p;
    }

    // ── mem / ssd params（診断スキャン由来） ─────────────────────────────────

    private static void AppendMemGuideParams(
        Dictionary<string, string> p,
        SystemInfo info,
        MemoryMaxCapacityResult? officialMemSpec = null,
        PcType pcType = PcType.None)
    {
        // Resolving here guarantees a non-null spec for the ToUrlParamValue and SourceUrl reads
        // below.
        officialMemSpec ??= ResolveMemoryOfficialSpec(info);
        string memType = "unknown", memForm = "unknown", memSpeed = "unknown", memMaker = "unknown", memGb;

        // Type, speed and maker come from the first slot only; with no slots they stay "unknown"
        // and BuildUrl omits them.
        if (info.MemorySlots != null && info.MemorySlots.Count > 0)
        {
            var first = info.MemorySlots[0];
            memType  = NormalizeMemType(first.MemoryType);
            // A form factor recorded on info takes precedence over the first slot's value.
            memForm  = NormalizeFormFactor(string.IsNullOrWhiteSpace(info.RamFormFactor) ? first.FormFactor : info.RamFormFactor);
            memSpeed = ExtractNumber(first.Speed);
            if (!string.IsNullOrWhiteSpace(first.Manufacturer) && first.Manufacturer != "未取得")
                memMaker = first.Manufacturer;
        }

        // ExtractNumber keeps only the first run of digits, e.g. "16 GB" → "16", and "15.8 GB" →
        // "15".
        memGb = ExtractNumber(info.RamTotal);

        string memMaxGb = ExtractNumber(info.RamMaxCapacity);
        string memTargetGb = ComputeMemTargetGb(info, officialMemSpec, memGb, memMaxGb);

        p["mem_type"]       = memType;
        p["mem_form"]       = memForm;
        p["mem_speed"]      = memSpeed;
        p["mem_gb"]         = memGb;
        // Negative slot counts mean the value was not read, so they become "unknown" and are
        // omitted; zero is a real count and is sent.
        p["mem_slots_free"] = info.RamSlotFree >= 0 ? info.RamSlotFree.ToString() : "unknown";
        p["mem_slots_used"] = info.RamSlotUsed >= 0 ? info.RamSlotUsed.ToString() : "unknown";
        p["mem_slots_total"]= info.RamSlotTotal >= 0 ? info.RamSlotTotal.ToString() : "unknown";
        p["mem_max_gb"]     = memMaxGb;
        p["mem_target_gb"]  = memTargetGb;
        p["mem_maker"]      = memMaker;
        p["mem_max_gb_official"] = officialMemSpec.ToUrlParamValue();
        p["mem_max_official_source"] = RawOrUnknown(officialMemSpec.SourceUrl);
        // The spec's own display name wins; the stored manufacturer from info is the fallback.
        p["mem_official_manufacturer"] = RawOrUnknown(
            officialMemSpec.ManufacturerDisplayName ?? info.MemoryOfficialManufacturer);
        AppendOfficialMemoryParams(p, info, officialMemSpec);
    }

    private static void AppendSsdGuideParams(
        Dictionary<string, string> p,
        SystemInfo info,
        OfficialSpecResult? officialSpec = null,
        PcType pcType = PcType.None)
    {
        // Same fallback as the memory block: without a checked official lookup this yields a
        // default result.
        officialSpec ??= ResolveNvmeOfficialSpec(info);

        // The physical capacity is preferred over the OS-visible total, which is what
        // ComputeSsdUpgradeSearchGb expects (903 GB visible vs 1,024 GB physical).
        string ssdGb = ExtractNumber(
            !string.IsNullOrWhiteSpace(info.DiskPhysicalTotal) && info.DiskPhysicalTotal != "未取得"
                ? info.DiskPhysicalTotal
                : info.DiskTotal);
        string formFactor = info.SsdFormFactor ?? "unknown";

        // A SATA drive with no specific form factor is guessed from the PC type: MiniPc or Laptop
        // gives m2 (tested first, so Laptop|Desktop also gives m2), Desktop alone gives 2.5inch,
        // and anything else keeps sata.
        if (NormalizeSsdInterface(info.SsdBusType) == "sata" && (formFactor == "unknown" || formFactor == "sata"))
        {
            if (pcType.HasFlag(PcType.MiniPc) || pcType.HasFlag(PcType.Laptop))
                formFactor = "m2";
            else if (pcType.HasFlag(PcType.Desktop))
                formFactor = "2.5inch";
            else
                formFactor = "sata";
        }

        p["ssd_if"]     = NormalizeSsdInterface(info.SsdBusType);
        p["ssd_gb"]     = ssdGb;
        p["ssd_upgrade_gb"] = ComputeSsdUpgradeSearchGb(ssdGb);
        p["ssd_health"] = NormalizeSsdHealth(info.SmartStatus);
        p["ssd_form"]   = formFactor;
        p["ssd_model"]  = RawOrUnknown(info.DiskModel);
        p["ssd_maker"]  = RawOrUnknown(info.DiskMaker);
        // Filled from the same RamTotal as mem_gb, so the SSD block carries the RAM size even when
        // read alone.
        p["ram_gb"]     = ExtractNumber(info.RamTotal);
        p["official_nvme_status"] = officialSpec.ToUrlParamValue();
        p["official_nvme_source"] = RawOrUnknown(officialSpec.SourceUrl);
        p["official_nvme_region"] = RawOrUnknown(officialSpec.Region);
        p["official_nvme_manufacturer"] = RawOrUnknown(
            officialSpec.ManufacturerDisplayName ?? info.OfficialSpecManufacturer);
        AppendOfficialNvmeParams(p, info, officialSpec);
        // Receives the already-extracted capacity so the life hint's capacity fallback uses the
        // same number as ssd_gb.
        AppendSsdSmartGuideParams(p, info, ssdGb);
    }

    private static void AppendSsdSmartGuideParams(
        Dictionary<string, string> p,
        SystemInfo info,
        string ssdGb)
    {
        // Zero or unparsable counters collapse to "unknown", and unlike the fixed keys above these
        // keys are then not added at all.
        string cycles = CompactSmartNumber(info.SmartPowerCycles);
        string hours = CompactSmartNumber(info.SmartPowerOnHours);
        string written = CompactSmartDisplay(info.SmartTotalWritten);
        string read = CompactSmartDisplay(info.SmartTotalRead);

        if (cycles != "unknown") p["ssd_smart_cycles"] = cycles;
        if (hours != "unknown") p["ssd_smart_hours"] = hours;
        if (written != "unknown") p["ssd_smart_written"] = written;
        if (read != "unknown") p["ssd_smart_read"] = read;

        // Rounded to whole gigabytes, e.g. 1234.6 → "1235"; zero or less leaves the key out.
        if (info.SmartTotalWrittenGB > 0)
            p["ssd_smart_written_gb"] = ((int)Math.Round(info.SmartTotalWrittenGB)).ToString();
        if (info.SmartTbwTb > 0)
            p["ssd_tbw_tb"] = info.SmartTbwTb.ToString("F0");

        // Free text is whitespace-collapsed and capped so a long summary cannot inflate the URL.
        if (!string.IsNullOrWhiteSpace(info.SmartWearSummary) && info.SmartWearSummary != "未取得")
            p["ssd_wear_summary"] = TruncateForUrl(info.SmartWearSummary);

        string temp = RawOrUnknown(info.DiskTemperature);
        if (temp != "unknown") p["ssd_temp"] = temp;

        // A null hint (nothing notable and nothing read) leaves ssd_life_hint out.
        string lifeHint = BuildSsdLifeHint(info, ssdGb);
        if (!string.IsNullOrWhiteSpace(lifeHint))
            p["ssd_life_hint"] = TruncateForUrl(lifeHint);
    }

    /// <summary>SMART 数値から、ガイド側へ渡す簡潔な解説文（未取得項目のみのときは null）</summary>
    private static string? BuildSsdLifeHint(SystemInfo info, string ssdGb)
    {
        // Sentences are collected in a fixed order: SMART status, power-on hours, power cycles,
        // write volume, then NVMe Percentage Used.
        var parts = new List<string>();

        string health = NormalizeSsdHealth(info.SmartStatus);
        if (health == "warn")
            parts.Add("診断時のSMARTでは健康状態に注意が必要と報告されています。重要データのバックアップを優先し、換装の検討時期を早めてもよいかもしれません");
        else if (health == "caution")
            parts.Add("診断時のSMARTは「要確認」です。バックアップを維持し、劣化指標の経過を確認してください");

        // Unreadable hours parse to 0 and fall below both thresholds; 50000 hours would print as
        // 約5年8ヶ月.
        int hours = ParseSmartNumber(info.SmartPowerOnHours);
        if (hours >= 50000)
            parts.Add($"通算使用時間はおよそ{FormatHoursForHint(hours)}に達しており、経年による劣化が進んでいる可能性があります");
        else if (hours >= 25000)
            parts.Add("通算使用時間は長めの部類です。故障予告なく書き込みエラーが出ることもあるため、定期的なバックアップがおすすめです");

        int cycles = ParseSmartNumber(info.SmartPowerCycles);
        if (cycles >= 10000)
            parts.Add("電源投入回数が多めです。頻繁なシャットダウンやスリープの繰り返しも、寿命の一因になることがあります");

        double writtenGb = info.SmartTotalWrittenGB;
        // The capacity-based check below runs only when the official TBW value is not positive.
        int ssdGbInt = ParseGb(ssdGb);
        double officialTbwGb = SsdHealthHelper.GetOfficialTbwGb(info);
        if (writtenGb > 0 && officialTbwGb > 0)
        {
            if (writtenGb >= officialTbwGb)
                parts.Add("総書き込み量は公称TBWの目安を超えている可能性があります。動画編集や大容量の入れ替えを日常的に行う場合は、早めの換装を検討してもよいかもしれません");
            else if (writtenGb >= officialTbwGb * 0.55)
                parts.Add("総書き込み量は中〜やや多めです。現状の使い方を続けるなら、バックアップの習慣化をおすすめします");
        }
        else if (writtenGb > 0 && ssdGbInt > 0)
        {
            // Example for a 512 GB drive: the upper threshold is 179,200 and the middle one is
            // 98,560, both compared against written GB.
            double ratio = ssdGbInt * 0.35 * 1000; // 容量あたりの経験的TBW目安（小容量ほど相対的に小さくなりがち）
            if (writtenGb >= ratio)
                parts.Add("総書き込み量は多めに見えます。動画編集や大容量の入れ替えを日常的に行う場合は、早めの換装を検討してもよいかもしれません");
            else if (writtenGb >= ratio * 0.55)
                parts.Add("総書き込み量は中〜やや多めです。現状の使い方を続けるなら、バックアップの習慣化をおすすめします");
        }

        // Values from 70 through 254 print the reported percentage; 255 or more gets a fixed
        // message instead of the number.
        if (info.SmartPercentageUsed >= 70 && info.SmartPercentageUsed < 255)
            parts.Add($"NVMeの寿命指標（Percentage Used）は{info.SmartPercentageUsed}%です。バックアップの習慣化と経過観察をおすすめします");
        else if (info.SmartPercentageUsed >= 255)
            parts.Add("NVMeの寿命指標（Percentage Used）が255%以上と報告されています。重要データのバックアップを優先してください");

        // With no warnings, a reassuring line is returned only if status is good and at least one
        // counter was actually read; otherwise null.
        if (parts.Count == 0)
        {
            if (health == "good" && (hours > 0 || cycles > 0 || writtenGb > 0))
                return "取得した主要SMART項目に重大な警告はありません。診断時点の参考情報であり、将来の故障を保証するものではありません";
            return null;
        }

        // The parts carry no trailing "。", so joining with "。" punctuates them, and this closing
        // part already ends with one.
        parts.Add("いずれも診断時点の参考情報です。");
        return string.Join("。", parts);
    }

    private static string FormatHoursForHint(int hours)
    {
        // 8760 is hours per 365-day year and 730 is a twelfth of that; e.g. 50000 → 5 years,
        // remainder 6200 → 8 months.
        if (hours < 8760) return $"{hours:N0}時間";
        int years = hours / 8760;
        int monthsRemainder = (hours % 8760) / 730;
        if (monthsRemainder > 0)
            return $"約{years}年{monthsRemainder}ヶ月（{hours:N0}時間）";
        return $"約{years}年（{hours:N0}時間）";
    }

    private static int ParseSmartNumber(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return 0;
        // Thousands separators are removed before the first digit run is taken, e.g. "1,234 回" →
        // 1234; a run too long for int fails TryParse and gives 0.
        var m = System.Text.RegularExpressions.Regex.Match(raw.Replace(",", ""), @"\d+");
        return m.Success && int.TryParse(m.Value, out int v) ? v : 0;
    }

    /// <summary>0 や欠損はガイド側で非表示にできるよう unknown に丸める</summary>
    private static string CompactSmartNumber(string? raw)
    {
        // Zero is treated the same as missing, so the guide never shows a counter of 0.
        int value = ParseSmartNumber(raw);
        return value <= 0 ? "unknown" : value.ToString();
    }

    private static string CompactSmartDisplay(string? raw)
    {
        // Unlike the numeric counters, these keep their display text (units included), only
        // trimmed.
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        return raw.Trim();
    }

    /// <summary>ssd / mem 両方で使う PC メーカー・型番・BIOS</summary>
    private static void AppendSharedPcGuideParams(Dictionary<string, string> p, SystemInfo info, PcType pcType)
    {
        string pcMaker = PcIdentityHelper.EffectivePcMaker(info);
        string pcModel = PcIdentityHelper.EffectivePcModel(info);

        p["pc_maker"]   = RawOrUnknown(pcMaker);
        p["pc_model"]   = RawOrUnknown(pcModel);
        p["board_maker"] = RawOrUnknown(info.BaseBoardMaker);
        p["board_model"] = RawOrUnknown(info.BaseBoardModel);
        p["cpu_name"]   = RawOrUnknown(info.CpuName);
        // Multiple flags are sent as one comma-separated value.
        p["pc_type"]    = FormatPcType(pcType);
    }

    private static void AppendOfficialMemoryParams(
        Dictionary<string, string> p,
        SystemInfo info,
        MemoryMaxCapacityResult officialMemSpec)
    {
        // Without a checked lookup none of the official_mem_* detail keys are written.
        if (!info.MemoryOfficialSpecChecked)
            return;

        p["official_mem_checked"] = "1";
        if (!string.IsNullOrWhiteSpace(info.MemoryOfficialSearchTerm))
            p.TryAdd("spec_search_term", info.MemoryOfficialSearchTerm!);
        if (!string.IsNullOrWhiteSpace(info.MemoryOfficialSearchMethod))
            p.TryAdd("spec_search_method", info.MemoryOfficialSearchMethod!);

        // A stored message wins; otherwise a sentence is synthesized only when the spec was found
        // with a capacity, e.g. 32 → 最大32GB.
        string? summary = !string.IsNullOrWhiteSpace(info.MemoryOfficialMessage)
            ? info.MemoryOfficialMessage
            : officialMemSpec.Found && officialMemSpec.MaxCapacityGb is { } gb
                ? $"公式サイトによると最大{gb}GBの可能性（要実機確認）"
                : null;
        if (!string.IsNullOrWhiteSpace(summary))
            p["official_mem_summary"] = TruncateForUrl(summary);

        if (!string.IsNullOrWhiteSpace(info.MemoryOfficialUpgradeAdvice))
            p["official_mem_advice"] = TruncateForUrl(info.MemoryOfficialUpgradeAdvice);
    }

    private static void AppendOfficialNvmeParams(
        Dictionary<string, string> p,
        SystemInfo info,
        OfficialSpecResult officialSpec)
    {
        // Same gating as the memory block; without a checked lookup the NVMe detail keys are
        // absent.
        if (!info.OfficialSpecChecked)
            return;

        p["official_nvme_checked"] = "1";
        if (!string.IsNullOrWhiteSpace(info.OfficialSpecSearchTerm))
            p.TryAdd("spec_search_term", info.OfficialSpecSearchTerm!);
        if (!string.IsNullOrWhiteSpace(info.OfficialSpecSearchMethod))
            p.TryAdd("spec_search_method", info.OfficialSpecSearchMethod!);

        string? summary = !string.IsNullOrWhiteSpace(info.OfficialSpecMessage)
            ? info.OfficialSpecMessage
            : null;
        if (!string.IsNullOrWhiteSpace(summary))
            p["official_nvme_summary"] = TruncateForUrl(summary);

        if (!string.IsNullOrWhiteSpace(info.OfficialSpecUpgradeAdvice))
            p["official_nvme_advice"] = TruncateForUrl(info.OfficialSpecUpgradeAdvice);
    }

    /// <summary>
    /// 検索候補では実容量（1TB / 2TB）を使う。
    /// 例: OS 903GB・物理 1,024GB → "1024"
    /// </summary>
    private static string ComputeSsdUpgradeSearchGb(string currentGb)
    {
        // Rounds up to the next standard size: 903 → "1024", 1024 → "1024", 200 → "256"; anything
        // above 4096 is capped at "4096", and 0 gives "unknown".
        int gb = ParseGb(currentGb);
        if (gb <= 0)
            return "unknown";

        int[] buckets = [256, 512, 1024, 2048, 4096];
        foreach (int b in buckets)
        {
            if (gb <= b)
                return b.ToString();
        }

        return buckets[^1].ToString();
    }

    private static int ParseGb(string raw)
    {
        // "unknown" and blank parse to 0, which the callers treat as "no value".
        if (string.IsNullOrWhiteSpace(raw) || raw == "unknown") return 0;
        var m = System.Text.RegularExpressions.Regex.Match(raw, @"\d+");
        return m.Success && int.TryParse(m.Value, out int v) ? v : 0;
    }

    private static string ComputeMemTargetGb(SystemInfo info, MemoryMaxCapacityResult? official, string currentGb, string biosMaxGb)
    {
        // An official maximum is preferred over the BIOS-reported one; e.g. current 8, official 32
        // gives "32", and no official value with BIOS 16 gives "16".
        int currentVal = ParseGb(currentGb);
        int officialMax = official is { Found: true, MaxCapacityGb: { } max } ? max : 0;
        int biosMax = ParseGb(biosMaxGb);
        int effectiveMax = officialMax > 0 ? officialMax : biosMax;

        // If the maximum is not above the current size, the current size is returned as the
        // target.
        if (effectiveMax > currentVal && currentVal > 0)
            return effectiveMax.ToString();
        // Any official maximum above a positive current size has already returned, so in effect
        // this branch only fires when the current size is unknown (0) and no slot is free.
        if (info.RamSlotFree == 0 && officialMax > currentVal && officialMax > 0)
            return officialMax.ToString();

        return currentVal > 0 ? currentVal.ToString() : "unknown";
    }

    private static string TruncateForUrl(string text)
    {
        // Newlines and runs of spaces become single spaces before the length check.
        var compact = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
        if (compact.Length <= MaxUrlTextLength)
            return compact;
        return compact[..(MaxUrlTextLength - 1)] + "…";
    }

    private static string FormatPcType(PcType pcType)
    {
        // Flags are listed in a fixed order, e.g. Laptop|Business → "laptop,business".
        if (pcType == PcType.None) return "unknown";
        var list = new List<string>();
        if (pcType.HasFlag(PcType.MiniPc)) list.Add("minipc");
        if (pcType.HasFlag(PcType.Laptop)) list.Add("laptop");
        if (pcType.HasFlag(PcType.Desktop)) list.Add("desktop");
        if (pcType.HasFlag(PcType.Gaming)) list.Add("gaming");
        if (pcType.HasFlag(PcType.Business)) list.Add("business");
        if (pcType.HasFlag(PcType.UsedPc)) list.Add("usedpc");
        return list.Count > 0 ? string.Join(",", list) : "unknown";
    }

    private static void AppendIdentityGuideParams(Dictionary<string, string> p, SystemInfo info)
    {
        // Tokens are added only when non-blank, so these keys may be absent.
        string cpuToken = PcIdentityHelper.ExtractCpuModelToken(info.CpuName);
        if (!string.IsNullOrWhiteSpace(cpuToken))
            p["cpu_token"] = cpuToken;

        string biosToken = PcIdentityHelper.ExtractBiosSearchToken(info.BiosVersion);
        if (!string.IsNullOrWhiteSpace(biosToken))
            p["bios_token"] = biosToken;
    }

    private static OfficialSpecResult ResolveNvmeOfficialSpec(SystemInfo info)
    {
        if (!info.OfficialSpecChecked)
            return new OfficialSpecResult();

        var result = new OfficialSpecResult
        {
            Status = info.OfficialSpecStatus switch
            {
                "nvme_capable" => OfficialSpecStatus.NvmeCapable,
                "sata_only" => OfficialSpecStatus.SataOnly,
                _ => OfficialSpecStatus.Unknown
            },
            SourceUrl = info.OfficialSpecSourceUrl,
            Region = "",
            ManufacturerDisplayName = info.OfficialSpecManufacturer,
            SearchTermUsed = info.OfficialSpecSearchTerm,
            SearchMethod = info.OfficialSpecSearchMethod
        };
        return result;
    }

    private static MemoryMaxCapacityResult ResolveMemoryOfficialSpec(SystemInfo info)
    {
        if (!info.MemoryOfficialSpecChecked)
            return new MemoryMaxCapacityResult();

        var result = new MemoryMaxCapacityResult
        {
            SourceUrl = info.MemoryOfficialSourceUrl,
            ManufacturerDisplayName = info.MemoryOfficialManufacturer,
            SearchTermUsed = info.MemoryOfficialSearchTerm,
            SearchMethod = info.MemoryOfficialSearchMethod
        };
        // Only a plain integer string counts as found, e.g. "64" sets 64, while "64GB" leaves
        // Found false.
        if (info.MemoryOfficialMaxCapacityGb != "unknown" &&
            int.TryParse(info.MemoryOfficialMaxCapacityGb, out var gb))
        {
            result.Found = true;
            result.MaxCapacityGb = gb;
        }
        return result;
    }

    // ── URL builder ──────────────────────────────────────────────────────────

    private static string BuildUrl(Dictionary<string, string> parameters)
    {
        // If every value is skipped, the URL ends with a bare '?'.
        var sb = new StringBuilder(BaseUrl);
        sb.Append('?');
        bool first = true;
        foreach (var kv in parameters)
        {
            // This is where every "unknown" written by the append helpers disappears from the
            // query.
            if (string.IsNullOrWhiteSpace(kv.Value) || kv.Value == "unknown") continue;
            if (!first) sb.Append('&');
            sb.Append(Uri.EscapeDataString(kv.Key));
            sb.Append('=');
            // EscapeDataString percent-encodes Japanese text as UTF-8 and escapes '&', '=' and ','
            // inside values.
            sb.Append(Uri.EscapeDataString(kv.Value));
            first = false;
        }
        return sb.ToString();
    }

    private static void OpenBrowser(string url)
    {
        // UseShellExecute must be true for a URL to open in the default browser on .NET; any
        // launch failure is swallowed, so the user sees nothing.
        try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
        catch { /* ignore */ }
    }

    // ── Normalization helpers ─────────────────────────────────────────────────

    private static string ExtractNumber(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        var m = System.Text.RegularExpressions.Regex.Match(raw, @"[\d]+");
        return m.Success ? m.Value : "unknown";
    }

    private static string RawOrUnknown(string? raw)
        => string.IsNullOrWhiteSpace(raw) || raw == "未取得" ? "unknown" : raw;

    private static string NormalizeMemType(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        // LPDDR is tested before DDR because "lpddr5" also contains "ddr5"; "LPDDR4X" yields
        // lpddr4.
        var s = raw.ToLower().Replace("-", "").Replace(" ", "");
        if (s.Contains("lpddr5")) return "lpddr5";
        if (s.Contains("lpddr4")) return "lpddr4";
        if (s.Contains("ddr5") ) return "ddr5";
        if (s.Contains("ddr4") ) return "ddr4";
        if (s.Contains("ddr3") ) return "ddr3";
        return "unknown";
    }

    private static string NormalizeFormFactor(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        var s = raw.ToLower().Replace("-", "").Replace(" ", "");
        // Hyphens and spaces are stripped first, so "SO-DIMM" matches sodimm, which must be tested
        // before dimm because it contains it.
        if (s.Contains("onboard") || s.Contains("オンボード") || s.Contains("はんだ") || s.Contains("embedded")) return "onboard";
        if (s.Contains("sodimm")) return "sodimm";
        if (s.Contains("dimm") )  return "dimm";
        return "unknown";
    }

    private static string NormalizeSsdInterface(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        var s = raw.ToLower();
        // Checks run in order, so a string mentioning both NVMe and SATA yields nvme.
        if (s.Contains("nvme")) return "nvme";
        if (s.Contains("sata")) return "sata";
        if (s.Contains("ide"))  return "ide";
        if (s.Contains("usb"))  return "usb";
        return "unknown";
    }

    private static string NormalizeSsdHealth(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        var s = raw.ToLower();
        // Good is tested first, and caution before warn, so text containing both "異常" and "確認"
        // yields caution.
        if (s.Contains("正常") || s.Contains("good") || s.Contains("良好")) return "good";
        if (s.Contains("要確認") || s.Contains("caution") || s.Contains("確認")) return "caution";
        if (s.Contains("warn") || s.Contains("危険") || s.Contains("異常")) return "warn";
        return "unknown";
    }

    private static string NormalizeLicense(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得") return "unknown";
        var s = raw.ToLower();
        // KMS is tested before the volume check, so a "VOLUME_KMSCLIENT" channel yields kms.
        if (s.Contains("retail")) return "retail";
        if (s.Contains("kms")) return "kms";
        if (s.Contains("mak") || s.Contains("volume")) return "mak";
        if (s.Contains("oem")) return "oem";
        return "unknown";
    }
}
