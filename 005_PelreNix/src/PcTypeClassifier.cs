/*
 * Assigns PcType flags from collected system data by running independent checks and OR-ing each
 * hit, so one machine can be Laptop, Gaming and UsedPc at once. Mini PC detection reads enclosure
 * chassis types through WMI and falls back to brand keywords in the resolved maker and model.
 * Gaming detection weighs model branding, CPU suffixes and TDP. Business detection looks at
 * license channel, OS edition and model line, and used detection reads SMART counters. Desktop is
 * decided last, only when neither a battery nor a mini PC was found.
 */
using System.Management;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// 収集したハードウェア・OS・ログ情報から PC の種類を判定する。
/// </summary>
internal static class PcTypeClassifier
{
    public static PcType DetectPcType(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);

        var result = PcType.None;

        if (IsMiniPc(info))
            result |= PcType.MiniPc;

        // A battery alone marks a laptop, so a battery-powered mini PC gets both flags.
        if (info.Battery.HasBattery)
            result |= PcType.Laptop;

        if (IsGamingPc(info))
            result |= PcType.Gaming;

        if (IsBusinessPc(info))
            result |= PcType.Business;

        if (IsUsedPc(info))
            result |= PcType.UsedPc;

        // Must run after the mini check. A battery-less mini PC gets MiniPc but not Desktop, while
        // a battery-less tower gets Desktop.
        if (!info.Battery.HasBattery && !result.HasFlag(PcType.MiniPc))
            result |= PcType.Desktop;

        return result;
    }

    public static bool IsGamingPc(SystemInfo info)
    {
        var cpu = (info.CpuName ?? "").Trim();

        // Uses the resolved model, so gaming branding is found even when the SMBIOS model is a
        // placeholder. A brand match overrides every CPU rule below.
        var model = (PcIdentityHelper.EffectivePcModel(info) ?? info.PcModel ?? "").Trim();
        if (HasGamingBrandModel(model))
            return true;

        // Mobile efficiency SKUs must not match the TDP-only or i7-brand heuristics.
        if (CpuBoostDatabaseLookup.TryExtractModelCode(cpu, out var code))
        {
            var upper = code.ToUpperInvariant();
            // HX and HS suffixes count as gaming regardless of TDP, e.g. 7940HS.
            if (upper.EndsWith("HX", StringComparison.Ordinal) || upper.EndsWith("HS", StringComparison.Ordinal))
                return true;

            // A five-character U code such as 1255U rules gaming out before the name patterns run,
            // so Core i7-1255U is not gaming.
            if (IsMobileEfficiencyModelCode(upper))
                return false;
        }

        if (IsEfficiencyMobileCpu(info))
            return false;

        // Otherwise a Ryzen 7/9, Core i7/i9, Core Ultra 7/9, or K/KF desktop part counts as
        // gaming.
        return HasHighPerformanceCpuName(cpu);
    }

    public static bool IsUsedPc(SystemInfo info)
    {
        // The parse result is ignored here. On failure powerOnHours stays 0, so the hour rules
        // below do not fire.
        TryExtractNumber(info.SmartPowerOnHours, out var powerOnHours);
        // More than 1000 power-on hours marks the PC as used by itself.
        if (powerOnHours > 1000)
            return true;

        // Total written is compared as a bare number, in whatever unit the SMART string carries.
        if (TryExtractNumber(info.SmartTotalWritten, out var totalWritten) && totalWritten > 5000)
            return true;

        // When SsdHealthHelper flags the power cycle count as suspicious, the method returns false
        // before the cycle rule is tried.
        if (SsdHealthHelper.IsSuspiciousPowerCycles(info))
            return false;

        // Needs more than 500 cycles and at least 200 hours together, e.g. 600 cycles with 150
        // hours is not marked used.
        if (TryExtractNumber(info.SmartPowerCycles, out var powerCycles)
            && powerCycles > 500
            && powerOnHours >= 200)
        {
            return true;
        }

        return false;
    }

    private static bool IsMiniPc(SystemInfo info)
    {
        // A matching chassis type decides the result without looking at names.
        if (HasMiniPcChassisType())
            return true;

        var maker = (PcIdentityHelper.EffectivePcMaker(info) ?? "").ToLowerInvariant();
        var model = (PcIdentityHelper.EffectivePcModel(info) ?? info.PcModel ?? "").ToLowerInvariant();
        var combined = $"{maker} {model}";

        // Keywords are matched as substrings of the lowercase maker and model joined by a space,
        // so nucbox inside a longer model name also matches.
        string[] miniPcKeywords =
        [
            "chuwi", "beelink", "minisforum", "gmk", "t-bao", "tbao",
            "acemagic", "trigkey", "kamrui", "ninkear", "geekom",
            "mele", "szbox", "chatreey", "ouvis", "blackview", "n-one",
            "firebat", "nipogi", "minipc", "herobox", "larkbox", "gxone", "nucbox",
        ];

        return miniPcKeywords.Any(combined.Contains);
    }

    private static bool HasMiniPcChassisType()
    {
        try
        {
            // Every enclosure and every chassis value is checked, and one match is enough.
            using var searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure");
            using var results = searcher.Get();
            foreach (ManagementObject obj in results)
            {
                using var owned = obj;
                if (obj["ChassisTypes"] is not { } types)
                    continue;

                foreach (var t in (Array)types)
                {
                    var value = Convert.ToInt32(t);
                    // Only the values 5 and 35 to 37 count as mini PC chassis types.
                    if (value == 5 || value is >= 35 and <= 37)
                        return true;
                }
            }
        }
        catch
        {
            // 判定不可時は型番由来の判定のみ
        }

        return false;
    }

    private static bool IsBusinessPc(SystemInfo info)
    {
        // Any one signal is enough: a volume or enterprise license channel, an Enterprise or Pro
        // for Workstations OS name, or a business model line.
        var license = (info.LicenseChannel ?? "").ToLowerInvariant();
        var osName = (info.OsName ?? "").ToLowerInvariant();
        // Uses the raw PcModel, not the resolved one.
        var model = (info.PcModel ?? "").ToLowerInvariant();

        bool keyLicense = license.Contains("volume") || license.Contains("enterprise");
        bool proEnterprise = osName.Contains("enterprise") || osName.Contains("pro for workstation");
        bool businessModel = model.Contains("thinkpad")
                             || model.Contains("thinkcentre")
                             || model.Contains("latitude")
                             || model.Contains("optiplex")
                             || model.Contains("elitebook")
                             || model.Contains("probook")
                             || model.Contains("prodesk")
                             || model.Contains("vostro");

        return keyLicense || proEnterprise || businessModel;
    }

    private static bool HasGamingBrandModel(string? model)
    {
        if (string.IsNullOrWhiteSpace(model))
            return false;

        var lower = model.ToLowerInvariant();
        string[] gamingMarkers =
        [
            " rog ", " rog-", "predator", " omen ", " omen-", "legion",
            "raider", " nitro ", " tuf ", "tuf gaming", "alienware",
            "aorus", "katana", "crosshair", "strix", "titan",
        ];

        // Hyphens become spaces and the text is padded, so space-bounded markers match at either
        // end and in forms like ROG-Strix. E.g. ROG Zephyrus becomes " rog zephyrus ". The word
        // gaming anywhere in the model also counts.
        var padded = " " + lower.Replace('-', ' ') + " ";
        return gamingMarkers.Any(token => padded.Contains(token, StringComparison.Ordinal))
               || lower.Contains("gaming", StringComparison.Ordinal);
    }

    private static bool IsMobileEfficiencyModelCode(string upperCode)
    {
        // E.g. 1235U matches, while 155U (four characters) and U codes starting with a letter do
        // not.
        return upperCode.EndsWith('U')
               && upperCode.Length == 5
               && char.IsDigit(upperCode[0]);
    }

    private static bool IsEfficiencyMobileCpu(SystemInfo info)
    {
        // The recorded official TDP is used first, and a value of 0 or below counts as unknown.
        var tdp = info.CpuOfficialDefaultTdpW;
        if (tdp is > 0 and <= 28)
            return true;

        if (!CpuBoostDatabaseLookup.TryExtractModelCode(info.CpuName, out var code))
            return false;

        // Otherwise the TDP is inferred from the model code and a vendor guessed from the name.
        // When no code can be extracted, the CPU is not treated as efficiency.
        var vendor = ResolveCpuVendor(info.CpuName);
        tdp = CpuOfficialSpecInference.Infer(code, vendor).DefaultTdpW;
        return tdp > 0 && tdp <= 28;
    }

    private static bool HasHighPerformanceCpuName(string cpu)
    {
        if (string.IsNullOrWhiteSpace(cpu))
            return false;

        return RyzenHighEnd.IsMatch(cpu)
               || IntelCoreHighEnd.IsMatch(cpu)
               || IntelUnlockedDesktop.IsMatch(cpu);
    }

    /// <summary>
    /// Matches Ryzen 7 or Ryzen 9, optionally with digits attached, e.g. Ryzen 9 7950X.
    /// </summary>
    private static readonly Regex RyzenHighEnd = new(
        @"\bryzen\s+(7|9)\d*\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches i7 or i9 followed by a separator and a digit, e.g. i7-12700, or Core Ultra 7/9.
    /// </summary>
    private static readonly Regex IntelCoreHighEnd = new(
        @"\b(i9|i7)[\s\-/_]\d|\bcore\s+ultra\s+[79]\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches 4–5 digit codes ending in K or KF, e.g. 13600K or 12400KF.
    /// </summary>
    private static readonly Regex IntelUnlockedDesktop = new(
        @"\b\d{4,5}k(f)?\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static bool TryExtractNumber(string? s, out double result)
    {
        result = 0;
        if (string.IsNullOrEmpty(s) || s == "未取得")
            return false;

        // Keeps only digits and dots, e.g. 1,234 時間 gives 1234 and 12.5 TB gives 12.5. Text with
        // no digits leaves an empty string that fails to parse.
        var digits = new string(s.Where(c => char.IsDigit(c) || c == '.').ToArray());
        return double.TryParse(digits, out result);
    }

    private static string ResolveCpuVendor(string? cpuName)
    {
        var lower = (cpuName ?? "").ToLowerInvariant();
        // AMD is checked first, and a name matching neither vendor gives an empty string.
        if (lower.Contains("amd") || lower.Contains("ryzen"))
            return "AMD";
        if (lower.Contains("intel") || lower.Contains("core "))
            return "Intel";
        return "";
    }
}
