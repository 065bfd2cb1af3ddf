/*
 * Builds short Japanese spec lines for marketplace listing text and listing images from a
 * diagnosed SystemInfo, passing each raw field through FleaMarketDisplayGuard before use. Memory
 * capacity is shown as a standard size class only when every slot's capacity parses; otherwise the
 * reported RAM total is shown as is. SSD capacity comes first from a size number in the model
 * name, then from the Windows total rounded to a common SSD size. SSD health lines map
 * SsdHealthTier and the NVMe critical-warning value to fixed labels. FormatImageStorageLines
 * gathers the storage helpers into one record for an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelreNix.FleaMarket;

/// <summary>フリマカード用スペック行</summary>
internal static class FleaMarketSpecFormatter
{
    /// <summary>
    /// Splits an integrated-graphics suffix off the CPU name and adds a core count. For example,
    /// "AMD Ryzen 7 5700U with Radeon Graphics" with cores "8" gives ("Ryzen 7 5700U / 8コア",
    /// "Radeon Graphics").
    /// </summary>
    public static (string? line1, string? line2) FormatCpuGpu(SystemInfo info)
    {
        var cpu = FleaMarketDisplayGuard.SanitizeDisplayValue(info.CpuName);
        if (cpu == null) return (null, null);

        var brand = cpu;
        string? soc = null;
        // Separators are tried in this list order, not by their position in the name, and the
        // first one found ends the search.
        foreach (var sep in new[] { " w/ ", " with ", " / " })
        {
            var idx = cpu.IndexOf(sep, StringComparison.OrdinalIgnoreCase);
            // A separator at index 0 would leave an empty brand, so only a separator after at
            // least one character splits the name.
            if (idx <= 0) continue;
            brand = cpu[..idx].Trim();
            soc = cpu[(idx + sep.Length)..].Trim();
            break;
        }

        brand = ShortenCpuBrand(brand);
        var coreLabel = FormatCoreCount(info.CpuCores);
        var line1 = string.IsNullOrEmpty(coreLabel) ? brand : brand + " / " + coreLabel;

        return (line1, string.IsNullOrWhiteSpace(soc) ? null : soc);
    }

    public static string? FormatCpuOfficialMetaLine(SystemInfo info) =>
        CpuOfficialSpecHelper.FormatFleaMarketMetaLine(info);

    public static string? FormatOsShort(SystemInfo info, out bool previewWarning)
    {
        // Set before the null return so the out value is always assigned.
        previewWarning = false;
        var osName = FleaMarketDisplayGuard.SanitizeDisplayValue(info.OsName);
        if (osName == null) return null;
        // "Microsoft Windows 11 Pro" becomes "Windows 11 Pro".
        osName = osName.Replace("Microsoft ", "", StringComparison.OrdinalIgnoreCase).Trim();
        previewWarning = DetectPreviewOs(info, osName);
        return osName;
    }

    public static string? FormatMemoryPrimary(SystemInfo info)
    {
        var parts = new List<string>();
        // Shows a verified class such as "16GB" in preference to the raw RAM total, which can be a
        // GiB figure like 15.8.
        if (TryGetVerifiedMemoryClassGb(info, out var verifiedClassGb))
            parts.Add($"{verifiedClassGb}GB");
        else
        {
            var ram = FleaMarketDisplayGuard.SanitizeDisplayValue(info.RamTotal);
            if (ram != null) parts.Add(ram);
        }

        // ResolveMemorySpec returns "" rather than null when nothing is known, so both cases are
        // checked.
        var spec = ResolveMemorySpec(info);
        if (!string.IsNullOrEmpty(spec)) parts.Add(spec);

        var channel = FormatMemoryChannelShort(info);
        if (channel != null) parts.Add(channel);

        if (parts.Count == 0) return null;
        var line = string.Join(" ", parts);
        // The slot suffix is appended with no space, for example "16GB DDR4-3200 デュアルチャンネル（2/2
        // 空き0）".
        var layout = FormatMemoryLayoutSuffix(info);
        return layout == null ? line : line + layout;
    }

    public static string? FormatMemoryUpgradeNote(SystemInfo info)
    {
        // A confirmed maker spec takes precedence, so a confirmed onboard machine gets the "not
        // upgradeable" note rather than the "check upgradeability" one.
        if (HasConfirmedNonUpgradeableMemory(info))
            return "※メーカー公称仕様：増設不可";
        if (IsOnboardOnlyMemory(info))
            return "オンボードメモリ［増設可否は要確認］";
        return null;
    }

    public static (string? capacity, string? free, string? capacityNote) FormatStorage(SystemInfo info)
    {
        var brand = FormatStorageBrand(info.DiskModel);
        var bus = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SsdBusType);
        // "NVMe" gives "NVMe SSD", any other bus such as "SATA" gives "SATA SSD", and a missing
        // bus gives plain "SSD".
        var busLabel = bus?.Equals("NVMe", StringComparison.OrdinalIgnoreCase) == true
            ? "NVMe SSD"
            : bus != null ? bus + " SSD" : "SSD";

        // The size number in the model name is preferred, and the Windows total is only the
        // fallback when the model shows none.
        var gb = ParseMarketingGbFromModel(info.DiskModel);
        if (gb == 0 && FleaMarketDisplayGuard.TryParseGiB(info.DiskTotal, out var gib))
            gb = RoundToCommonSsdGb(gib);

        string? capacityLine = null;
        // A brand and a size give "Samsung NVMe SSD 512GBクラス". A size alone gives "NVMe SSD
        // 約256GB". A brand alone omits the size. A total that parses but fits no common size still
        // yields the bus label.
        if (!string.IsNullOrEmpty(brand) && gb > 0)
            capacityLine = $"{brand} {busLabel} {gb}GBクラス";
        else if (!string.IsNullOrEmpty(brand))
            capacityLine = brand + " " + busLabel;
        else if (gb > 0)
            capacityLine = $"{busLabel} 約{gb}GB";
        else if (FleaMarketDisplayGuard.TryParseGiB(info.DiskTotal, out _))
            capacityLine = busLabel;

        string? capacityNote = null;
        var diskTotal = FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskTotal);
        if (diskTotal != null)
            capacityNote = "Windows認識容量：" + diskTotal;

        string? freeLine = null;
        // Free space of zero or below is left out. F0 rounds, so 123.6 is shown as 約124GB.
        if (FleaMarketDisplayGuard.TryParseCapacityGb(info.DiskFree, out var freeGb) && freeGb > 0)
            freeLine = $"診断時空き容量：約{freeGb:F0}GB";

        // Elements are returned positionally as capacity line, free-space line, then
        // Windows-recognized capacity note.
        return (capacityLine, freeLine, capacityNote);
    }

    public static (string? wearLine, string? healthLine, string? warningLine) FormatStorageHealthLines(SystemInfo info)
    {
        string? wear = info.SmartPercentageUsed is >= 0 and <= 100
            ? $"SSD耐久消費：{info.SmartPercentageUsed}％［SMART報告値］"
            : null;
        // Good and watch tiers always read "none". Consider reads "check". Any other tier reads
        // "present" only when the NVMe critical-warning value is above zero.
        string? warning = (info.SsdHealthTier ?? "unknown") switch
        {
            "good" or "watch" => "SMART重大警告：なし",
            "consider" => "SMART重大警告：要確認",
            _ when info.SmartNvmeCriticalWarning > 0 => "SMART重大警告：あり",
            _ => "SMART重大警告：なし"
        };
        return (wear, null, warning);
    }

    public static string? FormatSsdPowerCycleNote() =>
        "※PC本体の起動回数とは一致しない場合があります";

    public static string? FormatSsdPowerCycleLine(SystemInfo info)
    {
        var cycles = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartPowerCycles);
        if (cycles == null) return null;
        // Every digit in the string is kept, so "1,234" parses as 1234. Non-positive values and
        // values that overflow long produce no line.
        var digits = new string(cycles.Where(char.IsDigit).ToArray());
        if (!long.TryParse(digits, out var n) || n <= 0) return null;
        return $"SSD電源サイクル：{n:N0}回［SSD報告値］";
    }

    /// <summary>フリマ出品画像用のGPU／メモリ統合行。</summary>
    public static string? FormatImageGpuMemoryLine(SystemInfo info, string? gpuLine)
    {
        var mem = FormatMemoryPrimary(info);
        if (string.IsNullOrWhiteSpace(gpuLine) && string.IsNullOrWhiteSpace(mem))
            return null;
        // Uses only the first space-separated token of the memory line, for example "16GB".
        var memLabel = ExtractMemoryCapacityLabel(mem);
        if (!string.IsNullOrWhiteSpace(gpuLine) && !string.IsNullOrWhiteSpace(memLabel))
            return gpuLine + " / メモリ" + memLabel;
        if (!string.IsNullOrWhiteSpace(gpuLine))
            return gpuLine;
        return memLabel == null ? null : "メモリ" + memLabel;
    }

    public static string? FormatImageOnboardMemoryNote(SystemInfo info) =>
        IsOnboardOnlyMemory(info) ? "オンボードメモリ" : null;

    /// <summary>画像出品用のストレージブロック（容量〜電源サイクル）を一箇所で組み立てる。</summary>
    public static ImageStorageLines FormatImageStorageLines(SystemInfo info)
    {
        var (capacityLine, freeLine, _) = FormatStorage(info);
        // Reuses the listing free-space line but swaps its "at diagnosis" prefix for a shorter one
        // on the image.
        var freeForImage = freeLine?.Replace("診断時空き容量：", "空き容量：", StringComparison.Ordinal);
        var wearLine = FormatImageStorageHealthLine(info);
        var detailLine = FormatImageStorageHealthDetailLine(info);

        string? usageLine = null;
        var powerOn = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartPowerOnHours);
        // The numeric written-GB field wins when positive, and the text field is the fallback.
        var writtenGb = info.SmartTotalWrittenGB > 0
            ? SsdHealthHelper.FormatDataVolumeGb(info.SmartTotalWrittenGB)
            : FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartTotalWritten);
        if (powerOn != null && writtenGb != null)
            usageLine = "通電" + powerOn + " / 総書込" + writtenGb;
        else if (powerOn != null)
            usageLine = "通電" + powerOn;
        else if (writtenGb != null)
            usageLine = "総書込" + writtenGb;

        string? powerCycleLine = null;
        var showPowerCycleNote = false;
        var cycles = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartPowerCycles);
        if (cycles != null)
        {
            // Uses the same digit parse as FormatSsdPowerCycleLine but without the "SSD-reported
            // value" tag. The note flag is set exactly when this line exists.
            var digits = new string(cycles.Where(char.IsDigit).ToArray());
            if (long.TryParse(digits, out var n) && n > 0)
            {
                powerCycleLine = $"SSD電源サイクル：{n:N0}回";
                showPowerCycleNote = true;
            }
        }

        // The combined wear and warning detail line is stored in the WarningLine slot.
        return new ImageStorageLines(
            capacityLine,
            freeForImage,
            wearLine,
            detailLine,
            usageLine,
            powerCycleLine,
            showPowerCycleNote);
    }

    /// <summary>画像用「SSD健康度［診断時の目安］」行。</summary>
    public static string? FormatImageStorageHealthLine(SystemInfo info)
    {
        var tier = info.SsdHealthTier ?? "unknown";
        // Because the guarded arm precedes "unknown", an unknown tier with a critical warning
        // reads "check". Without a warning, "unknown" reads "good" only if a wear percentage is
        // present, and any unrecognised tier reads "good".
        string? line = tier switch
        {
            "good" => "良好",
            "watch" => "注意",
            "consider" => "要確認",
            _ when info.SmartNvmeCriticalWarning > 0 => "要確認",
            "unknown" => info.SmartPercentageUsed is >= 0 and <= 100 ? "良好" : null,
            _ => "良好"
        };
        return line != null ? "SSD健康度：" + line + "［診断時の目安］" : null;
    }

    /// <summary>SSDの異常警告ラベル。</summary>
    public static string? FormatImageStorageWarningLabel(SystemInfo info)
    {
        // Consider outranks the raw NVMe warning value, so the label reads "check" even when that
        // value is zero.
        if ((info.SsdHealthTier ?? "unknown") == "consider")
            return "異常警告：要確認";
        return info.SmartNvmeCriticalWarning > 0 ? "異常警告：あり" : "異常警告：なし";
    }

    /// <summary>「消耗の報告：◯％ / 異常警告：◯◯◯◯」を1行に結合する。</summary>
    public static string? FormatImageStorageHealthDetailLine(SystemInfo info)
    {
        // Wear values outside 0–100, or none at all, drop the percentage and leave only the
        // warning label.
        var wear = info.SmartPercentageUsed is >= 0 and <= 100
            ? $"消耗の報告：{info.SmartPercentageUsed}％"
            : null;
        var warning = FormatImageStorageWarningLabel(info);
        if (wear == null)
            return warning;
        return wear + " / " + warning;
    }

    /// <summary>
    /// Holds the image storage block in display order, from capacity to power cycles, with a flag
    /// for showing the power-cycle caveat note.
    /// </summary>
    public readonly record struct ImageStorageLines(
        string? CapacityLine,
        string? FreeLine,
        string? WearLine,
        string? WarningLine,
        string? UsageLine,
        string? PowerCycleLine,
        bool ShowPowerCycleNote);

    private static string? ExtractMemoryCapacityLabel(string? memoryPrimary)
    {
        if (string.IsNullOrWhiteSpace(memoryPrimary)) return null;
        // Returns null for an empty or whitespace-only line.
        return memoryPrimary.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
    }

    private static string? FormatStorageBrand(string? diskModel)
    {
        var model = FleaMarketDisplayGuard.SanitizeDisplayValue(diskModel);
        if (model == null) return null;

        // The checks run in order. The WD test matches "WD " anywhere in the model, not only at
        // the start.
        if (model.StartsWith("SAMSUNG", StringComparison.OrdinalIgnoreCase)) return "Samsung";
        if (model.StartsWith("WDC ", StringComparison.OrdinalIgnoreCase) || model.Contains("WD ", StringComparison.OrdinalIgnoreCase)) return "WD";
        if (model.StartsWith("KIOXIA", StringComparison.OrdinalIgnoreCase) || model.StartsWith("KIOXIA-", StringComparison.OrdinalIgnoreCase)) return "KIOXIA";
        if (model.StartsWith("SK hynix", StringComparison.OrdinalIgnoreCase)) return "SK hynix";
        if (model.StartsWith("Micron", StringComparison.OrdinalIgnoreCase)) return "Micron";
        if (model.StartsWith("INTEL", StringComparison.OrdinalIgnoreCase)) return "Intel";
        if (model.StartsWith("Crucial", StringComparison.OrdinalIgnoreCase)) return "Crucial";

        // Unknown makers fall back to the first word of the model when it is 2–16 characters long.
        // "ADATA SX8200" gives "ADATA".
        var primaryToken = model.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return primaryToken is { Length: >= 2 and <= 16 }
            ? primaryToken
            : null;
    }

    /// <summary>
    /// "Good" is shown only when the caller allows it. Unknown or unrecognised tiers give no line.
    /// </summary>
    public static string? FormatStorageHealth(SystemInfo info, bool allowGoodLabel) =>
        (info.SsdHealthTier ?? "unknown") switch
        {
            "good" when allowGoodLabel => "健康状態：良好",
            "watch" => "健康状態：注意（参考）",
            "consider" => "健康状態：要確認",
            _ => null
        };

    public static string? FormatStorageUsage(SystemInfo info)
    {
        var hours = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartPowerOnHours);
        var written = info.SmartTotalWrittenGB > 0
            ? SsdHealthHelper.FormatDataVolumeGb(info.SmartTotalWrittenGB)
            : FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartTotalWritten);
        var hasHours = hours != null;
        var hasWritten = written != null;
        if (!hasHours && !hasWritten) return null;
        if (hasHours && hasWritten) return "通電時間：" + hours + " / 総書込量：" + written;
        if (hasHours) return "通電時間：" + hours;
        return "総書込量：" + written;
    }

    /// <summary>
    /// Returns false for a null profile. It is true whenever Laptop is among the detected type
    /// flags.
    /// </summary>
    public static bool CanMentionLaptop(DiagnosticProfile profile) =>
        profile != null && profile.DetectedPcType.HasFlag(PcType.Laptop);

    private static string ShortenCpuBrand(string cpu)
    {
        if (cpu.StartsWith("AMD ", StringComparison.OrdinalIgnoreCase))
            return cpu[4..].TrimStart();
        // Only the leading "Intel(R) " is rewritten, so "Intel(R) Core(TM) i5" becomes "Intel
        // Core(TM) i5".
        if (cpu.StartsWith("Intel(R) ", StringComparison.OrdinalIgnoreCase))
            return "Intel " + cpu["Intel(R) ".Length..].TrimStart();
        return cpu;
    }

    private static string FormatCoreCount(string? cpuCores)
    {
        var digits = FleaMarketDisplayGuard.SanitizeDisplayValue(cpuCores);
        if (digits == null) return "";
        // All digits are joined before parsing, and an empty or zero result gives "" so the caller
        // omits the core label.
        var n = new string(digits.Where(char.IsDigit).ToArray());
        if (!int.TryParse(n, out var cores) || cores <= 0) return "";
        return $"{cores}コア";
    }

    private static bool DetectPreviewOs(SystemInfo info, string osName)
    {
        if (osName.Contains("Preview", StringComparison.OrdinalIgnoreCase) ||
            osName.Contains("Insider", StringComparison.OrdinalIgnoreCase))
            return true;
        var build = FleaMarketDisplayGuard.SanitizeDisplayValue(info.OsBuild);
        // The build string counts as a preview when it contains "Preview" or "Dev" in any case,
        // even if the OS name looks like a release.
        return build != null && (build.Contains("Preview", StringComparison.OrdinalIgnoreCase) ||
                                  build.Contains("Dev", StringComparison.OrdinalIgnoreCase));
    }

    private static string? FormatMemoryChannelShort(SystemInfo info)
    {
        var ch = FleaMarketDisplayGuard.SanitizeDisplayValue(info.RamChannel);
        if (ch == null) return null;
        // Any value that mentions dual or single channel is reduced to the bare label. Other
        // values pass through unchanged.
        if (ch.Contains("デュアル", StringComparison.Ordinal)) return "デュアルチャンネル";
        if (ch.Contains("シングル", StringComparison.Ordinal)) return "シングルチャンネル";
        return ch;
    }

    private static string? FormatMemoryLayoutSuffix(SystemInfo info)
    {
        if (ShouldReportOnboardMemoryLayout(info))
            return "（オンボード）";

        if (info.RamSlotTotal <= 0)
            return null;

        // Used is capped at total, and a negative free count shows as 0. Used 3 with total 2 gives
        // "（2/2 空き…）".
        var used = Math.Min(info.RamSlotUsed, info.RamSlotTotal);
        var total = info.RamSlotTotal;
        var free = Math.Max(0, info.RamSlotFree);
        return $"（{used}/{total} 空き{free}）";
    }

    private static bool ShouldReportOnboardMemoryLayout(SystemInfo info) =>
        IsOnboardOnlyMemory(info) || MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info);

    private static string? ResolveMemorySpec(SystemInfo info)
    {
        var spec = FleaMarketDisplayGuard.SanitizeDisplayValue(info.RamSpec);
        if (spec != null) return spec;
        // With no RAM spec and no slots, returns "" rather than null.
        if (info.MemorySlots.Count == 0) return "";
        var slot0 = info.MemorySlots[0];
        var typ = FleaMarketDisplayGuard.SanitizeDisplayValue(slot0.MemoryType);
        var speed = FleaMarketDisplayGuard.SanitizeDisplayValue(slot0.Speed)?
            .Replace(" MHz", "", StringComparison.Ordinal);
        // Only the first slot is read. "DDR4" with "3200 MHz" gives "DDR4-3200".
        if (typ != null && speed != null) return typ + "-" + speed;
        return typ ?? "";
    }

    /// <summary>1スロット以上の Capacity が全て取得でき、かつ合計の 1024-GiB丸めが DDR 容量クラスに一致するときだけ表示用GB値を返す。</summary>
    private static bool TryGetVerifiedMemoryClassGb(SystemInfo info, out int classGb)
    {
        classGb = 0;
        // With no slot data, the caller falls back to the reported RAM total.
        if (info.MemorySlots.Count == 0) return false;

        var totalMb = 0;
        foreach (var slot in info.MemorySlots)
        {
            if (!FleaMarketDisplayGuard.TryParseCapacityMb(slot.Capacity, out var mb))
                return false;
            totalMb += mb;
        }

        if (totalMb <= 0) return false;

        // Two slots of 8192 MB give 16.0 GiB, which scales to 16.384 and rounds to class 16.
        var rawGb = totalMb / 1024.0;
        classGb = RoundToMemoryClassGb(rawGb);
        return classGb > 0;
    }

    /// <summary>
    /// Ascending standard module totals. The first class within tolerance wins.
    /// </summary>
    private static readonly int[] MemoryClassGb = [4, 8, 12, 16, 24, 32, 48, 64, 96, 128];

    private static int RoundToMemoryClassGb(double gib)
    {
        // Windows は 1024-based の GiB を返すので DDR 容量クラスは ×1.024
        var marketingGb = gib * 1.024;
        foreach (var candidate in MemoryClassGb)
        {
            // The tolerance is 8% of the candidate. 15.6 GiB scales to 15.97, which is within 1.28
            // of 16. Values near no class, such as 20, return 0.
            if (Math.Abs(marketingGb - candidate) <= candidate * 0.08)
                return candidate;
        }

        return 0;
    }

    private static bool HasConfirmedNonUpgradeableMemory(SystemInfo info)
    {
        if (!info.MemoryOfficialSpecChecked) return false;
        // A missing maximum becomes "" and never matches. A maximum of "0" or an explicit
        // not-upgradeable phrase counts as confirmed.
        var max = info.MemoryOfficialMaxCapacityGb?.Trim() ?? "";
        if (max.Equals("0", StringComparison.Ordinal) ||
            max.Contains("増設不可", StringComparison.Ordinal) ||
            max.Contains("non-upgradable", StringComparison.OrdinalIgnoreCase))
            return true;
        return false;
    }

    /// <summary>メモリがオンボードのみと報告されている場合に true。</summary>
    public static bool IsOnboardMemoryReported(SystemInfo info) => IsOnboardOnlyMemory(info);

    /// <summary>DIMM がオンボードのみと報告されている場合のみ true（空きスロットからの推測はしない）。</summary>
    private static bool IsOnboardOnlyMemory(SystemInfo info)
    {
        // The summary form factor alone is enough. Otherwise every slot must be onboard, and an
        // empty slot list counts as not onboard.
        if (IsOnboardFormFactor(info.RamFormFactor)) return true;
        if (info.MemorySlots.Count == 0) return false;
        return info.MemorySlots.All(s => IsOnboardFormFactor(s.FormFactor));
    }

    private static bool CanAssertNonUpgradeableMemory(SystemInfo info)
    {
        if (IsOnboardFormFactor(info.RamFormFactor)) return true;
        if (info.MemorySlots.Count == 0) return false;
        return info.MemorySlots.All(s => IsOnboardFormFactor(s.FormFactor));
    }

    private static bool IsOnboardFormFactor(string? formFactor)
    {
        if (string.IsNullOrWhiteSpace(formFactor)) return false;
        // Matches Japanese wording for onboard, soldered or mounted.
        return formFactor.Contains("オンボード", StringComparison.Ordinal) ||
               formFactor.Contains("はんだ", StringComparison.Ordinal) ||
               formFactor.Contains("実装", StringComparison.Ordinal);
    }

    private static int ParseMarketingGbFromModel(string? model)
    {
        if (string.IsNullOrWhiteSpace(model)) return 0;
        // Takes the first standalone size number not joined to other digits. "KXG60ZNV512G" gives
        // 512, while "2TB" gives nothing.
        var m = Regex.Match(model, @"(?:^|[^0-9])(128|256|512|768|1024|2000|2048|4000)(?:[^0-9]|$)");
        return m.Success && int.TryParse(m.Groups[1].Value, out var gb) ? gb : 0;
    }

    private static int RoundToCommonSsdGb(double gib)
    {
        // 1.074 converts GiB to decimal GB. 476.9 GiB becomes about 512.2, which rounds to 512.
        var marketingGb = gib * 1.074;
        foreach (var candidate in new[] { 128, 256, 512, 1024, 2048 })
        {
            if (Math.Abs(marketingGb - candidate) <= candidate * 0.08)
                return candidate;
        }

        return 0;
    }
}
