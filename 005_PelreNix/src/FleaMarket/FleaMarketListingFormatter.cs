/*
 * Assembles the full listing model for a scanned PC. CPU boost enrichment runs first, then the
 * licence and storage-health checks. If any check blocks, only the date, the block flag and the
 * reason are returned. Otherwise the assessment resolver supplies the headline and notes, the spec
 * and licence formatters supply the hardware lines, and a battery helper decides whether a battery
 * block is shown and what it says.
 */
using System;
using System.Linq;
using PelreNix.Assessment;
using PelreNix.Battery;

namespace PelreNix.FleaMarket;

internal static class FleaMarketListingFormatter
{
    public static FleaMarketListingModel Build(
        SystemInfo info,
        ScanAssessmentContext? context,
        RulePackEvaluation? eval,
        DiagnosticProfile? profile,
        DateTimeOffset diagnosedAt)
    {
        // This is called before any check or formatter reads info.
        info.EnrichOfflineCpuBoost();

        // A blocked model leaves every content field at its default, so only BlockExport and
        // BlockReason carry meaning.
        if (TryGetBlockReason(info, out var blockReason))
        {
            return new FleaMarketListingModel
            {
                DiagnosedAt = diagnosedAt,
                BlockExport = true,
                BlockReason = blockReason,
            };
        }

        var assessment = FleaMarketAssessmentResolver.Resolve(info, context, eval, profile);
        var (cpuLine, gpuModelFragment) = FleaMarketSpecFormatter.FormatCpuGpu(info);
        var osShort = FleaMarketSpecFormatter.FormatOsShort(info, out var previewOs);
        var storage = FleaMarketSpecFormatter.FormatImageStorageLines(info);
        var battery = BuildBatteryFields(info);
        var memoryLine = FleaMarketSpecFormatter.FormatMemoryPrimary(info);

        // Each note list is cut to its first two entries, but the headline was built from the full
        // lists. For example, five action notes still give a count of 5 in HeadlineSecondary while
        // only two are listed.
        var model = new FleaMarketListingModel
        {
            DiagnosedAt = diagnosedAt,
            HeadlinePrimary = assessment.HeadlinePrimary,
            HeadlineSecondary = assessment.HeadlineSecondary,
            HeadlineColor = assessment.HeadlineColor,
            ActionRequiredNotes = assessment.ActionRequiredNotes.Take(2).ToList(),
            AdvisoryNotes = assessment.AdvisoryNotes.Take(2).ToList(),
            CpuLine = cpuLine,
            CpuMetaLine = FleaMarketSpecFormatter.FormatCpuOfficialMetaLine(info),
            GpuMemoryLine = FleaMarketSpecFormatter.FormatImageGpuMemoryLine(info, gpuModelFragment),
            OsLicenseLine = FleaMarketLicenseFormatter.FormatImageOsLicenseLine(info, osShort),
            OnboardMemoryNote = FleaMarketSpecFormatter.FormatImageOnboardMemoryNote(info),
            OsPreviewWarning = previewOs ? "※プレビュー版の可能性あり" : null,
            MemoryLine = memoryLine,
            StorageCapacityLine = storage.CapacityLine,
            StorageFreeLine = storage.FreeLine,
            StorageWearLine = storage.WearLine,
            StorageWarningLine = storage.WarningLine,
            StorageUsageLine = storage.UsageLine,
            StoragePowerCycleLine = storage.PowerCycleLine,
            ShowStoragePowerCycleNote = storage.ShowPowerCycleNote,
            ShowBatteryBlock = battery.ShowBlock,
            BatteryLine1 = battery.Line1,
            BatteryLine2 = battery.Line2,
            BatteryLine3 = battery.Line3,
        };

        // DiskTotal is sanitized, so a blank or placeholder value leaves the line null rather than
        // printing the placeholder.
        var cap = FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskTotal);
        model.StorageOsCapacityLine = cap != null ? $"Windows認識容量：{cap}" : null;
        return model;
    }

    /// <summary>
    /// Checks run in a fixed order and the first match sets reason: the licence, then a SMART
    /// mapping that reports a warning, then the storage tier "consider", then a trimmed SMART
    /// status of exactly 危険 or Bad. The status comparison is case-sensitive, so "bad" does not
    /// block.
    /// </summary>
    private static bool TryGetBlockReason(SystemInfo info, out string reason)
    {
        if (FleaMarketLicenseFormatter.TryGetBlockReason(info, out reason))
            return true;

        if (SmartStateMapper.Map(info).Critical == SmartCriticalAssessment.AvailableWithWarning)
        {
            reason = "SSDのSMART情報に重大な警告が検出されたため、出品用画像は作成できません。先にストレージ状態をご確認ください。";
            return true;
        }

        if (info.SsdHealthTier == "consider")
        {
            reason = "ストレージの健康状態が「要確認」のため、出品用画像は作成できません。先に状態をご確認ください。";
            return true;
        }

        var smart = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SmartStatus);
        if (smart is "危険" or "Bad")
        {
            reason = "ストレージに重大な異常が疑われるため、出品用画像は作成できません。";
            return true;
        }

        reason = "";
        return false;
    }

    /// <summary>
    /// The block is hidden (default) when there is no battery, confidence is None, or the retention
    /// value is rejected. Low confidence or a suspected driver anomaly shows a fixed needs-checking
    /// block before the percentage is even looked at. Otherwise the percentage is rounded
    /// half-to-even, so 87.5 becomes 88 and 86.5 becomes 86.
    /// </summary>
    private static BatteryFields BuildBatteryFields(SystemInfo info)
    {
        if (!info.Battery.HasBattery)
            return default;

        var confidence = info.Battery.Confidence;
        if (confidence == BatteryConfidenceLevel.Unavailable)
            return default;

        if (confidence == BatteryConfidenceLevel.Low || info.Battery.DriverAnomalySuspected)
        {
            return new BatteryFields(
                true,
                "バッテリー状態：要確認",
                "PCから正確な容量情報を取得できませんでした",
                "実使用時間：未測定");
        }

        if (!FleaMarketDisplayGuard.IsValidRetentionPercent(info.Battery.RetentionPercent))
            return default;

        var pct = (int)Math.Round(info.Battery.RetentionPercent);
        // A missing or non-positive cycle count leaves cycleLine null, which drops the count from
        // the third line.
        var cycleLine = info.Battery.CycleCountNumeric is > 0
            ? $"充放電回数：{info.Battery.CycleCountNumeric}回"
            : null;
        return new BatteryFields(
            true,
            $"満充電容量の目安：約{pct}％",
            null,
            BuildBatteryCycleAndUsageLine(info, cycleLine));
    }

    /// <summary>
    /// Without a cycle line, only the unmeasured-usage text remains. With one, a tag marks the
    /// count as a reference value or as an obtained value.
    /// </summary>
    private static string BuildBatteryCycleAndUsageLine(SystemInfo info, string? cycleLine)
    {
        if (cycleLine == null)
            return "実使用時間：未測定";

        var tag = ShouldTreatCycleCountAsReference(info) ? "［参考値］" : "［取得値］";
        return $"{cycleLine}{tag} / 実使用時間：未測定";
    }

    /// <summary>
    /// The count is tagged as reference only when SmartPowerCycles parses above 500 and the battery
    /// reports 1 to 19 cycles. For example, 1200 power cycles with 8 battery cycles gives
    /// reference. With 300 power cycles, or an unparsable value that reads as 0, the count is
    /// tagged as obtained.
    /// </summary>
    private static bool ShouldTreatCycleCountAsReference(SystemInfo info)
    {
        if (info.Battery.CycleCountNumeric is <= 0)
            return true;

        var powerOn = ParseDigits(info.SmartPowerCycles);
        if (powerOn <= 500)
            return false;

        return info.Battery.CycleCountNumeric is > 0 and < 20;
    }

    /// <summary>
    /// Concatenates every digit in the string, so "1,234" reads as 1234. Blank, digitless or
    /// overflowing input returns 0.
    /// </summary>
    private static long ParseDigits(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return 0;
        return long.TryParse(new string(raw.Where(char.IsDigit).ToArray()), out var n) ? n : 0;
    }

    /// <summary>
    /// The default value has ShowBlock false and all lines null, which is how a hidden battery
    /// block is expressed.
    /// </summary>
    private readonly record struct BatteryFields(bool ShowBlock, string? Line1, string? Line2, string? Line3);
}
