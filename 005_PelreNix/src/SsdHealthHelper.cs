/*
 * Scores an SSD's health from the SMART fields already stored on a SystemInfo and writes the
 * verdict back onto that same object. Enrich first fills in the nominal TBW from a model and
 * capacity lookup. ApplyAssessment then raises a worst score from 0 to 3 using NVMe or SATA
 * indicators, the SMART status, wear and the TBW ratio, maps that score to a tier, and fills the
 * headline, advice, two gauges, evidence lines and a one-line summary. Negative numeric fields
 * mean "not obtained" throughout, and the evidence builder also compares against the previous
 * diagnosis snapshot. The public Format helpers turn the same fields into display text, using
 * "未取得" for missing values and "対象外" where a value does not apply to the bus type.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PelreNix.Assessment;

namespace PelreNix;

public static class SsdHealthHelper
{
    /// <summary>
    /// The TBW fields are set only when the lookup returns a positive value. They must be in place
    /// before ApplyAssessment, because its TBW ratio checks, bars and evidence all test
    /// SmartTbwSource and SmartTbwTb.
    /// </summary>
    public static void Enrich(SystemInfo info)
    {
        var lookup = SsdTbwHelper.Lookup(info.DiskModel, ResolveCapacityGb(info));
        if (lookup.TbwTb > 0)
        {
            info.SmartTbwTb = lookup.TbwTb;
            info.SmartTbwSource = lookup.Source;
        }
        ApplyAssessment(info);
    }

    /// <summary>
    /// Each indicator can only raise worstScore through Math.Max, so the final score is the most
    /// severe finding. The reasons list keeps findings in check order, and only the first two reach
    /// the advice text.
    /// </summary>
    private static void ApplyAssessment(SystemInfo info)
    {
        var isNvme = IsNvmeDrive(info);
        var worstScore = 0;
        var reasons = new List<string>();

        if (isNvme)
        {
            if (info.SmartNvmeCriticalWarning > 0)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add("重大警告が報告されています");
            }

            if (info.SmartNvmeMediaErrors > 0)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add($"メディアエラーが {info.SmartNvmeMediaErrors:N0} 件報告されています");
            }

            // Both values must be known. Spare at or below the threshold is severe; otherwise a
            // known spare under 20% is only a watch item, e.g. spare 15 with threshold 10 scores
            // 2.
            if (info.SmartNvmeAvailableSpare >= 0
                && info.SmartNvmeAvailableSpareThreshold >= 0
                && info.SmartNvmeAvailableSpare <= info.SmartNvmeAvailableSpareThreshold)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add("予備領域がしきい値を下回っています");
            }
            else if (info.SmartNvmeAvailableSpare >= 0 && info.SmartNvmeAvailableSpare < 20)
            {
                worstScore = Math.Max(worstScore, 2);
                reasons.Add($"予備領域が {info.SmartNvmeAvailableSpare}% です");
            }
        }
        else
        {
            if (info.SmartSataUncorrectableSectors > 0)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add($"修復不能セクタが {info.SmartSataUncorrectableSectors:N0} 件あります");
            }

            if (info.SmartSataPendingSectors > 0)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add($"再割り当て待ちセクタが {info.SmartSataPendingSectors:N0} 件あります");
            }

            if (info.SmartSataReallocatedSectors > 0)
            {
                // Reallocated sectors alone score 2 below 10 and 3 from 10 upward, while any
                // pending or uncorrectable sector scores 3.
                worstScore = Math.Max(worstScore, info.SmartSataReallocatedSectors >= 10 ? 3 : 2);
                reasons.Add($"代替処理済みセクタが {info.SmartSataReallocatedSectors:N0} 件あります");
            }
        }

        if (IsSmartStatusWarning(info.SmartStatus))
        {
            worstScore = Math.Max(worstScore, 2);
            // The score is still raised to at least 2, but the status reason is added only when no
            // earlier reason already mentions a warning or sectors.
            if (!reasons.Exists(r => r.Contains("警告") || r.Contains("セクタ")))
            {
                reasons.Add($"SMART自己診断が「{info.SmartStatus}」です");
            }
        }

        // wearUsed is -1 when no wear source exists, and then the wear block is skipped entirely.
        var wearUsed = ResolveWearUsedPercent(info, isNvme);
        if (wearUsed >= 0)
        {
            // A value of 90 or more scores 3. Values of 255 and above get their own wording, and
            // lower values are printed capped at 100, e.g. 93 reads 約93%.
            if (wearUsed >= 90 || wearUsed >= 255)
            {
                worstScore = Math.Max(worstScore, 3);
                reasons.Add(wearUsed >= 255
                    ? "耐久消費の参考値が255%以上です"
                    : $"耐久消費の参考値が約{Math.Min(wearUsed, 100)}%に達しています");
            }
            else if (wearUsed >= 70)
            {
                worstScore = Math.Max(worstScore, 2);
                reasons.Add($"耐久消費の参考値が約{wearUsed}%です");
            }
        }

        // Only a nominal TBW counts here. For example, 500,000 GB written against 600 TBW gives
        // 500 / 600 × 100 ≈ 83%, which adds a watch reason; a ratio of 100% or more uses the
        // exceeded wording, and both cases score 2.
        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0 && info.SmartTotalWrittenGB > 0)
        {
            var writtenTb = info.SmartTotalWrittenGB / 1000.0;
            var ratio = writtenTb / info.SmartTbwTb * 100.0;
            if (ratio >= 100)
            {
                worstScore = Math.Max(worstScore, 2);
                reasons.Add($"公称書き込み寿命（TBW）の目安を超えています（約{ratio:F0}%・参考）");
            }
            else if (ratio >= 80)
            {
                worstScore = Math.Max(worstScore, 2);
                reasons.Add($"公称TBWの約{ratio:F0}%に達しています（参考）");
            }
        }

        // With no finding, the tier is "good" only if at least one SMART value was obtained;
        // otherwise the drive is reported as "unknown" rather than as healthy.
        var tier = worstScore switch
        {
            3 => "consider",
            2 => "watch",
            1 => "good",
            _ => HasAnySmartSignal(info) ? "good" : "unknown"
        };

        // The unknown path clears both gauges and returns before the evidence builder runs, so no
        // snapshot comparison happens for it.
        if (tier == "unknown")
        {
            info.SsdHealthTier = "unknown";
            info.SsdHealthHeadline = "参考：SMART未取得のため判断不可";
            info.SsdHealthAdvice = "SMARTが読み取れない環境です。重要データのバックアップは継続してください。";
            ClearBars(info);
            info.SsdHealthEvidence = new List<string>
            {
                "SMARTデータを取得できませんでした"
            };
            info.SmartWearSummary = "未取得";
            return;
        }

        info.SsdHealthTier = tier;
        info.SsdHealthHeadline = tier switch
        {
            "consider" => "参考：劣化指標が要注意水準（診断時点）",
            "watch" => "参考：劣化指標に注意（診断時点）",
            _ => BuildGoodTierHeadline(info)
        };
        info.SsdHealthAdvice = BuildAdvice(tier, reasons);

        // For NVMe, gauge 1 prefers the raw percentage-used value and falls back to the same
        // wearUsed the scoring resolved.
        AssignBars(info, isNvme, wearUsed);
        // BuildCompactSummary reads SsdHealthEvidence and SsdHealthHeadline, so both must be
        // assigned before it runs.
        info.SsdHealthEvidence = BuildEvidence(info);
        info.SmartWearSummary = BuildCompactSummary(info);
    }

    /// <summary>
    /// Builds report lines for whichever bus IsNvmeDrive picks. NVMe lines end with the
    /// unsafe-shutdown delta against the previous snapshot. SATA lines show "報告なし" when the drive
    /// reports some SMART data but not that attribute. The nominal TBW line, the power-cycle
    /// footnote and the media-error delta follow for both buses.
    /// </summary>
    public static List<string> BuildEvidence(SystemInfo info)
    {
        var lines = new List<string>();
        if (IsNvmeDrive(info))
        {
            lines.Add("メーカー定義の耐久消費 " + FormatPercentageUsed(info.SmartPercentageUsed));
            lines.Add(FormatAvailableSpareEvidence(info));
            if (info.SmartNvmeAvailableSpareThreshold >= 0)
            {
                lines.Add("予備領域の警告しきい値 " + FormatPercentValue(info.SmartNvmeAvailableSpareThreshold));
            }
            lines.Add("メディア／整合性エラー " + FormatNvmeMediaErrors(info));
            // The critical-warning line appears only when some bit is set.
            if (info.SmartNvmeCriticalWarning != 0)
            {
                lines.Add("重大な警告 " + FormatCriticalWarning(info));
            }
            lines.Add("異常シャットダウン " + FormatNvmeUnsafeShutdowns(info));
            AppendUnsafeShutdownDeltaLine(info, lines);
        }
        else
        {
            lines.Add("摩耗指標 " + FormatSataWearValue(info.SmartSataWearLevelingPercent, info));
            lines.Add("代替セクタ " + FormatSataSectorValue(info.SmartSataReallocatedSectors, info));
            lines.Add("保留セクタ " + FormatSataSectorValue(info.SmartSataPendingSectors, info));
            lines.Add("修復不能セクタ " + FormatSataSectorValue(info.SmartSataUncorrectableSectors, info));
            if (HasUnreportedSataWearAttributes(info))
            {
                lines.Add("※ 摩耗・保留/修復不能セクタの属性をこのドライブは報告しません");
            }
        }

        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0)
        {
            lines.Add(BuildTbwEvidenceLine(info));
        }

        var cycleFootnote = BuildPowerCycleFootnote(info);
        if (!string.IsNullOrEmpty(cycleFootnote))
        {
            lines.Add(cycleFootnote);
        }

        AppendSnapshotDeltaLines(info, lines);

        if (lines.Count == 0)
        {
            if (info.SmartTotalWrittenGB > 0)
            {
                lines.Add("総書き込み量 " + FormatDataVolumeGb(info.SmartTotalWrittenGB));
            }
            else
            {
                lines.Add("取得できた判定用指標がありません");
            }
        }

        return lines;
    }

    /// <summary>
    /// Negative means not obtained; 255 and above collapses to one fixed label.
    /// </summary>
    public static string FormatPercentageUsed(int value)
    {
        if (value < 0)
        {
            return "未取得";
        }

        if (value >= 255)
        {
            return "255%以上";
        }

        return $"{value}%";
    }

    public static string FormatPercentValue(int value)
    {
        return value < 0 ? "未取得" : $"{value}%";
    }

    public static string FormatSectorCount(long value)
    {
        return value < 0 ? "未取得" : $"{value:N0} 件";
    }

    private static string FormatSataWearValue(int value, SystemInfo info)
    {
        if (value >= 0)
        {
            return FormatPercentValue(value);
        }

        // "報告なし" means a partial SATA table was read without this attribute; "未取得" means nothing
        // was read at all.
        return HasPartialSataSmartTable(info) ? "報告なし" : "未取得";
    }

    private static string FormatSataSectorValue(int value, SystemInfo info)
    {
        if (value >= 0)
        {
            return FormatSectorCount(value);
        }

        return HasPartialSataSmartTable(info) ? "報告なし" : "未取得";
    }

    /// <summary>
    /// True only when wear, pending and uncorrectable are all missing while other SATA data exists;
    /// this triggers the footnote in BuildEvidence.
    /// </summary>
    private static bool HasUnreportedSataWearAttributes(SystemInfo info)
    {
        return !IsNvmeDrive(info)
               && HasPartialSataSmartTable(info)
               && info.SmartSataWearLevelingPercent < 0
               && info.SmartSataPendingSectors < 0
               && info.SmartSataUncorrectableSectors < 0;
    }

    /// <summary>
    /// A reallocated count, a positive written total or a recognised status string counts as
    /// evidence that SATA SMART data was read.
    /// </summary>
    private static bool HasPartialSataSmartTable(SystemInfo info)
    {
        if (IsNvmeDrive(info))
        {
            return false;
        }

        return info.SmartSataReallocatedSectors >= 0
               || info.SmartTotalWrittenGB > 0
               || info.SmartStatus is "正常" or "要確認" or "Caution" or "Bad";
    }

    public static string FormatCriticalWarning(SystemInfo info)
    {
        if (!IsNvmeDrive(info))
        {
            return "対象外";
        }

        // Without any NVMe log percentage, a zero warning would be ambiguous, so the result is
        // reported as not obtained.
        if (!HasNvmeSmartData(info))
        {
            return "未取得";
        }

        if (info.SmartNvmeCriticalWarning == 0)
        {
            return "検出なし（診断時点）";
        }

        // The byte cast keeps the low eight bits, which include every bit that
        // DecodeCriticalWarning checks.
        return DecodeCriticalWarning((byte)info.SmartNvmeCriticalWarning);
    }

    public static string FormatNvmeMediaErrors(SystemInfo info)
    {
        if (!IsNvmeDrive(info))
        {
            return "対象外";
        }

        return HasNvmeSmartData(info) ? $"{info.SmartNvmeMediaErrors:N0} 件" : "未取得";
    }

    public static string FormatNvmeUnsafeShutdowns(SystemInfo info)
    {
        if (!IsNvmeDrive(info))
        {
            return "対象外";
        }

        return HasNvmeSmartData(info) ? $"{info.SmartNvmeUnsafeShutdowns:N0} 回" : "未取得";
    }

    public static string FormatDataVolumeGb(double gb)
    {
        return SmartWrittenBytesConverter.FormatDecimalGbVolume(gb);
    }

    /// <summary>
    /// 総書き込み量を TB で返す。バイト数の生値を優先し、未取得時は GB から求める。
    /// </summary>
    public static bool TryGetWrittenTerabytes(SystemInfo info, out double terabytes)
    {
        if (info.SmartTotalWrittenBytesRaw > 0)
        {
            terabytes = SmartWrittenBytesConverter.BytesToTerabytes(info.SmartTotalWrittenBytesRaw);
            return true;
        }

        if (info.SmartTotalWrittenGB > 0)
        {
            terabytes = info.SmartTotalWrittenGB / 1000.0;
            return true;
        }

        terabytes = 0;
        return false;
    }

    public static string FormatTotalWrittenDisplay(SystemInfo info)
    {
        // Prefers the parsed GB value and otherwise falls back to the raw text field, cleaned by
        // FormatTextValue.
        if (info.SmartTotalWrittenGB > 0)
        {
            return FormatDataVolumeGb(info.SmartTotalWrittenGB);
        }

        return FormatTextValue(info.SmartTotalWritten);
    }

    /// <summary>
    /// 総 PON 時間（時間）に対して電源投入回数が不自然に多い場合は true。
    /// </summary>
    public static bool IsSuspiciousPowerCycles(SystemInfo info)
    {
        // Missing or unparsable text parses to 0, so the check returns false instead of guessing.
        var powerOnHours = ParseSmartLong(info.SmartPowerOnHours);
        var powerCycles = ParseSmartLong(info.SmartPowerCycles);
        if (powerOnHours <= 0 || powerCycles <= 0)
        {
            return false;
        }

        return NvmeSmartLogParser.IsImplausibleCycleRate((ulong)powerCycles, (ulong)powerOnHours);
    }

    public static string FormatPowerCyclesDisplay(SystemInfo info)
    {
        return FormatTextValue(info.SmartPowerCycles);
    }

    public static string FormatTbwWrittenRatioDisplay(SystemInfo info)
    {
        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0 && info.SmartTotalWrittenGB > 0)
        {
            // For example, 120,000 GB against 600 TBW is 120 / 600 × 100 = 20.0%, shown as 約20.0%
            // followed by the formatted volume.
            var ratio = info.SmartTotalWrittenGB / 1000.0 / info.SmartTbwTb * 100.0;
            return $"約{ratio:F1}%（{FormatDataVolumeGb(info.SmartTotalWrittenGB)}）";
        }

        // "—" means a nominal TBW exists but the written total is unknown; "算出不可" means there is
        // no nominal TBW.
        return info.SmartTbwSource is "公称" && info.SmartTbwTb > 0 ? "—" : "算出不可";
    }

    /// <summary>
    /// TBW 推定を表示するときの補足。公称一致時は null。
    /// </summary>
    public static string? GetTbwUnconfirmedReason(SystemInfo info)
    {
        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0)
        {
            return null;
        }

        // The wording depends on whether any model string was obtained at all.
        return string.IsNullOrWhiteSpace(info.DiskModel) || info.DiskModel == "未取得"
            ? "型番を特定できませんでした"
            : "このOEM型番に対応する公称TBWを特定できませんでした";
    }

    /// <summary>
    /// Decodes NVMe critical-warning bits 0 to 4 into joined labels and appends the hex byte. For
    /// example, 0x03 yields the spare and temperature labels followed by (0x03), while a value with
    /// only higher bits set yields 詳細不明.
    /// </summary>
    public static string DecodeCriticalWarning(byte value)
    {
        if (value == 0)
        {
            return "検出なし（診断時点）";
        }

        var parts = new List<string>();
        if ((value & 0x01) != 0)
        {
            parts.Add("予備領域が警告しきい値未満");
        }

        if ((value & 0x02) != 0)
        {
            parts.Add("温度が警告範囲");
        }

        if ((value & 0x04) != 0)
        {
            parts.Add("信頼性低下");
        }

        if ((value & 0x08) != 0)
        {
            parts.Add("読み取り専用状態");
        }

        if ((value & 0x10) != 0)
        {
            parts.Add("揮発性メモリ保護異常");
        }

        var detail = parts.Count > 0 ? string.Join("、", parts) : "詳細不明";
        return $"{detail} (0x{value:X2})";
    }

    public static bool TryParseTemperatureC(string? raw, out int tempC)
    {
        tempC = 0;
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得")
        {
            return false;
        }

        // Takes the first integer, with an optional minus sign, e.g. "45 °C" gives 45; text
        // without any digits fails.
        var match = Regex.Match(raw, @"(-?\d+)");
        return match.Success && int.TryParse(match.Value, out tempC);
    }

    /// <summary>
    /// 軽負荷温度案内（SMART が未取得でも表示する。TBW 推定の可否とは別）。
    /// </summary>
    public static (string guide, string warn, string tempPhase) AssessSsdTemperature(SystemInfo info)
    {
        // An unreadable temperature returns empty guide and warning texts with phase "unknown".
        if (!TryParseTemperatureC(info.DiskTemperature, out var t))
        {
            return ("", "", "unknown");
        }

        var guide = HardwareSensorDisplayPolicy.FormatSsdLightLoadGuide();

        // The NVMe temperature-warning bit overrides the reading. Otherwise, above 55 °C is warm,
        // 30 to 55 is normal and below 30 is cool, e.g. exactly 55 stays normal.
        if ((info.SmartNvmeCriticalWarning & 0x02) != 0)
        {
            return (
                guide,
                "SMART温度警告：あり",
                "smart_warn");
        }

        if (t > 55)
        {
            return (
                guide,
                "SMART温度警告：検出なし",
                "warm");
        }

        return (
            guide,
            "SMART温度警告：検出なし",
            t >= 30 ? "normal" : "cool");
    }

    private static string BuildGoodTierHeadline(SystemInfo info)
    {
        var temp = AssessSsdTemperature(info);
        // Only the "warm" phase changes the good-tier headline; "smart_warn" keeps the plain
        // wording.
        return temp.tempPhase == "warm"
            ? "参考：重大なSMART警告やメディアエラーは検出されていません。診断中のSMART温度は軽負荷時の目安をやや超えています（診断時点）"
            : "参考：重大なSMART警告やメディアエラーは検出されていません（診断時点）";
    }

    /// <summary>
    /// 型番に含まれる容量表記（例: 512）を読み取り、物理総量より大きい場合のみ注記を返す。
    /// </summary>
    public static string? GuessMarketingCapacityNote(string? model, string? physicalTotal)
    {
        var marketing = ParseMarketingGbFromModel(model);
        var physical = SsdTbwHelper.ParseCapacityGb(physicalTotal ?? "");
        if (marketing <= 0 || physical <= 0)
        {
            return null;
        }

        // For example, a model containing 512 with a physical total parsed as 476 gives the note;
        // a physical total equal or larger gives null.
        return marketing > physical ? $"10進表記では約{marketing}GB相当" : null;
    }

    private static int ParseMarketingGbFromModel(string? model)
    {
        if (string.IsNullOrWhiteSpace(model))
        {
            return 0;
        }

        // Only the listed capacities match, and the non-digit guards on both sides stop 5120 or
        // 2561 from matching as 512 or 256.
        var match = Regex.Match(model, @"(?:^|[^0-9])(128|256|512|768|1024|2000|2048|4000)(?:[^0-9]|$)");
        return match.Success && int.TryParse(match.Groups[1].Value, out var gb) ? gb : 0;
    }

    private static string BuildPowerCycleFootnote(SystemInfo info)
    {
        return IsSuspiciousPowerCycles(info)
            ? "電源投入回数はSSD報告値です。PCの起動回数と一致しない場合があります（要確認）"
            : "";
    }

    private static void AppendUnsafeShutdownDeltaLine(SystemInfo info, List<string> lines)
    {
        if (!HasNvmeSmartData(info))
        {
            return;
        }

        try
        {
            // Each call creates its own SnapshotEngine and loads the previous snapshot
            // independently.
            var prev = new SnapshotEngine().LoadPrevious();
            // A missing snapshot, a missing previous count or any exception all produce the same
            // first-run line.
            if (prev?.SmartNvmeUnsafeShutdowns is null)
            {
                lines.Add("前回診断との差分\u3000初回のため未比較");
                return;
            }

            var delta = (long)info.SmartNvmeUnsafeShutdowns - (long)prev.SmartNvmeUnsafeShutdowns.Value;
            // A decrease and no change both report "no increase".
            lines.Add(delta > 0
                ? $"異常シャットダウン増加 前回診断から{delta:N0}回"
                : "異常シャットダウン増加 前回診断から増加なし");
        }
        catch
        {
            lines.Add("前回診断との差分\u3000初回のため未比較");
        }
    }

    private static void AppendSnapshotDeltaLines(SystemInfo info, List<string> lines)
    {
        try
        {
            var prev = new SnapshotEngine().LoadPrevious();
            if (prev is null || prev.SmartNvmeMediaErrors is null)
            {
                return;
            }

            // Only a positive increase adds a line; a missing previous value or a non-NVMe current
            // drive adds nothing.
            if (prev.SmartNvmeMediaErrors is { } prevMedia && HasNvmeSmartData(info))
            {
                var delta = (long)info.SmartNvmeMediaErrors - (long)prevMedia;
                if (delta > 0)
                {
                    lines.Add($"メディアエラー増加 前回診断から{delta:N0}件");
                }
            }
        }
        catch
        {
            // 差分は任意
        }
    }

    public static string FormatAvailableSpareEvidence(SystemInfo info)
    {
        return "利用可能な予備領域 " + FormatPercentValue(info.SmartNvmeAvailableSpare);
    }

    private static long ParseSmartLong(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得" || raw == "取得不可")
        {
            return 0;
        }

        // Commas are removed first, so "1,234" parses as 1234, and only the first run of digits is
        // used.
        var match = Regex.Match(raw.Replace(",", ""), @"\d+");
        return match.Success && long.TryParse(match.Value, out var value) ? value : 0;
    }

    public static bool IsHigherIsBetterBar(string label)
    {
        // Tells the display which gauge reads as "more is better"; of the labels AssignBars sets,
        // only the NVMe spare gauge contains this text.
        return label.Contains("予備領域", StringComparison.Ordinal);
    }

    public static bool IsNvmeDrive(SystemInfo info)
    {
        // A drive counts as NVMe when any NVMe log field was read, even if the bus string is
        // missing.
        return HasNvmeSmartData(info) || IsNvmeBus(info);
    }

    public static string FormatTextValue(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) && value != "未取得" && value != "取得不可"
            ? value.Trim()
            : "未取得";
    }

    private static string BuildTbwEvidenceLine(SystemInfo info)
    {
        var writtenText = info.SmartTotalWrittenGB > 0
            ? FormatDataVolumeGb(info.SmartTotalWrittenGB)
            : FormatTextValue(info.SmartTotalWritten);

        if (info.SmartTotalWrittenGB > 0)
        {
            var ratio = info.SmartTotalWrittenGB / 1000.0 / info.SmartTbwTb * 100.0;
            return $"メーカー公称TBW {info.SmartTbwTb:F0}TBW（総書き込み量 {writtenText}・約{ratio:F1}%）";
        }

        return $"メーカー公称TBW {info.SmartTbwTb:F0}TBW（総書き込み量 {writtenText}）";
    }

    private static bool HasNvmeSmartData(SystemInfo info)
    {
        // Any one of the three percentages at zero or above counts as NVMe SMART data.
        return info.SmartPercentageUsed >= 0 || info.SmartNvmeAvailableSpare >= 0 || info.SmartNvmeAvailableSpareThreshold >= 0;
    }

    /// <summary>
    /// For reasons A, B and C this gives "A。 B。" followed by the fixed disclaimer, and with no
    /// reasons only the disclaimer. For tiers other than "consider", a sentence pointing to a
    /// separate capacity and write-check tool is appended.
    /// </summary>
    private static string BuildAdvice(string tier, List<string> reasons)
    {
        var sb = new StringBuilder();
        if (reasons.Count > 0)
        {
            var show = Math.Min(2, reasons.Count);
            for (var i = 0; i < show; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }

                sb.Append(reasons[i]);
                if (i < show - 1)
                {
                    sb.Append('。');
                }
            }

            sb.Append('。');
        }

        sb.Append("診断時点の参考情報であり、将来の故障を保証するものではありません。");
        if (tier != "consider")
        {
            sb.Append(" 容量偽装や書き込み照合は CALRIVAN Drive Validator で確認できます。");
        }

        return sb.ToString().Trim();
    }

    private static void AssignBars(SystemInfo info, bool isNvme, int wearUsed)
    {
        ClearBars(info);
        if (isNvme)
        {
            if (info.SmartPercentageUsed >= 0)
            {
                // A percentage used above 100 fills the gauge completely, e.g. 130 gives a bar of
                // 100 while the caption keeps 130%.
                var barValue = info.SmartPercentageUsed >= 255 ? 100 : Math.Clamp(info.SmartPercentageUsed, 0, 100);
                info.SsdHealthBar1Label = "メーカー定義の耐久消費";
                info.SsdHealthBar1Percent = barValue;
                info.SsdHealthBar1Caption = info.SmartPercentageUsed >= 255
                    ? "255%以上（参考）"
                    : $"{info.SmartPercentageUsed}%（参考）";
            }
            else if (wearUsed >= 0)
            {
                info.SsdHealthBar1Label = "使用の目安";
                info.SsdHealthBar1Percent = Math.Clamp(wearUsed, 0, 100);
                info.SsdHealthBar1Caption = $"{wearUsed}%（参考）";
            }

            if (info.SmartNvmeAvailableSpare >= 0)
            {
                info.SsdHealthBar2Label = "利用可能な予備領域";
                info.SsdHealthBar2Percent = Math.Clamp(info.SmartNvmeAvailableSpare, 0, 100);
                info.SsdHealthBar2Caption = $"{info.SmartNvmeAvailableSpare}%（参考・多いほど余裕）";
            }

            return;
        }

        if (info.SmartSataWearLevelingPercent >= 0)
        {
            info.SsdHealthBar1Label = "使用の目安（摩耗指標）";
            info.SsdHealthBar1Percent = Math.Clamp(info.SmartSataWearLevelingPercent, 0, 100);
            // The caption is checked after clamping, so only an exact 0 gets the "nearly new"
            // wording.
            info.SsdHealthBar1Caption = info.SsdHealthBar1Percent == 0
                ? "0%（参考・新品同然・使用履歴わずか）"
                : $"{info.SsdHealthBar1Percent}%（参考）";
        }
        else if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0 && info.SmartTotalWrittenGB > 0)
        {
            var writtenTb = info.SmartTotalWrittenGB / 1000.0;
            var usedPercent = writtenTb / info.SmartTbwTb * 100.0;
            // The bar is rounded and clamped, while the caption keeps the real ratio above 100,
            // e.g. 120.4% shows a full bar with 約120%.
            var barValue = (int)Math.Clamp(Math.Round(usedPercent), 0, 100);
            info.SsdHealthBar1Label = "書き込み量 / 公称TBW";
            info.SsdHealthBar1Percent = barValue;
            info.SsdHealthBar1Caption = usedPercent > 100
                ? $"約{usedPercent:F0}%（参考）"
                : $"約{barValue}%（参考）";
        }

        if (info.SmartSataReallocatedSectors >= 0)
        {
            if (info.SmartSataReallocatedSectors == 0)
            {
                info.SsdHealthBar2Label = "代替処理済みセクタ";
                // A zero count sets the label and caption but a percent of -1, the same value
                // ClearBars uses for no bar.
                info.SsdHealthBar2Percent = -1;
                info.SsdHealthBar2Caption = "0件（参考・異常なし）";
            }
            else
            {
                // For example, 3 sectors give 20 + 15 = 35, and 16 or more reach the cap of 100.
                var barValue = Math.Min(100, 20 + info.SmartSataReallocatedSectors * 5);
                info.SsdHealthBar2Label = "代替処理済みセクタ";
                info.SsdHealthBar2Percent = barValue;
                info.SsdHealthBar2Caption = $"{info.SmartSataReallocatedSectors}件（参考）";
            }
        }
    }

    private static void ClearBars(SystemInfo info)
    {
        info.SsdHealthBar1Label = info.SsdHealthBar2Label = "";
        info.SsdHealthBar1Percent = info.SsdHealthBar2Percent = -1;
        info.SsdHealthBar1Caption = info.SsdHealthBar2Caption = "";
    }

    private static string BuildCompactSummary(SystemInfo info)
    {
        if (info.SsdHealthEvidence is not { Count: > 0 })
        {
            // Falls back to a single short metric when no evidence lines exist.
            return info.SsdHealthHeadline + " — " + ShortMetricHint(info);
        }

        return info.SsdHealthHeadline + " — " + string.Join("／", info.SsdHealthEvidence);
    }

    private static string ShortMetricHint(SystemInfo info)
    {
        // Prefers NVMe percentage used, then the gauge 1 caption without its suffix, then the
        // written total.
        if (info.SmartPercentageUsed >= 0 && info.SmartPercentageUsed < 255)
        {
            return $"メーカー定義の耐久消費 {info.SmartPercentageUsed}%";
        }

        if (info.SmartPercentageUsed >= 255)
        {
            return "メーカー定義の耐久消費 255%以上";
        }

        if (info.SsdHealthBar1Caption.Length > 0)
        {
            return info.SsdHealthBar1Caption.Replace("（参考）", "");
        }

        if (info.SmartTotalWrittenGB > 0)
        {
            return $"総書込 {info.SmartTotalWrittenGB:N0} GB";
        }

        return "詳細はハードウェア画面を参照";
    }

    private static int ResolveWearUsedPercent(SystemInfo info, bool isNvme)
    {
        // The sources are tried in order: NVMe percentage used capped at 255, then SATA wear, then
        // the nominal TBW ratio rounded (e.g. 83.3 becomes 83); otherwise the result is -1.
        if (isNvme && info.SmartPercentageUsed >= 0)
        {
            return info.SmartPercentageUsed < 255 ? info.SmartPercentageUsed : 255;
        }

        if (info.SmartSataWearLevelingPercent >= 0)
        {
            return info.SmartSataWearLevelingPercent;
        }

        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0 && info.SmartTotalWrittenGB > 0)
        {
            return (int)Math.Round(info.SmartTotalWrittenGB / 1000.0 / info.SmartTbwTb * 100.0);
        }

        return -1;
    }

    private static bool HasAnySmartSignal(SystemInfo info)
    {
        return info.SmartPercentageUsed >= 0
               || info.SmartNvmeAvailableSpare >= 0
               || info.SmartTotalWrittenGB > 0
               || info.SmartSataReallocatedSectors >= 0
               || info.SmartStatus is "正常" or "要確認" or "Caution" or "Bad";
    }

    public static bool IsNvmeBus(SystemInfo info)
    {
        // SsdBusType is preferred unless it is blank or "未取得", in which case DiskInterface is
        // used.
        var bus = !string.IsNullOrWhiteSpace(info.SsdBusType) && info.SsdBusType != "未取得"
            ? info.SsdBusType
            : info.DiskInterface ?? "";

        return bus.Contains("NVMe", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSmartStatusWarning(string status)
    {
        if (string.IsNullOrWhiteSpace(status))
        {
            return false;
        }

        var trimmed = status.Trim();
        // The status must match exactly after trimming, so "正常" or any other text is not a
        // warning.
        return trimmed == "Caution"
               || trimmed == "Bad"
               || trimmed == "注意"
               || trimmed == "危険"
               || trimmed == "要確認";
    }

    private static int ResolveCapacityGb(SystemInfo info)
    {
        // The physical total is preferred, and the volume total is used only when the physical
        // total does not parse to a positive value.
        var fromPhysical = SsdTbwHelper.ParseCapacityGb(info.DiskPhysicalTotal);
        return fromPhysical > 0 ? fromPhysical : SsdTbwHelper.ParseCapacityGb(info.DiskTotal);
    }

    /// <summary>
    /// Returns gigabytes (TB × 1000), looking the value up again if it is not stored, and 0 when no
    /// nominal rating exists.
    /// </summary>
    public static double GetOfficialTbwGb(SystemInfo info)
    {
        if (info.SmartTbwTb > 0 && info.SmartTbwSource == "公称")
        {
            return info.SmartTbwTb * 1000.0;
        }

        var lookup = SsdTbwHelper.Lookup(info.DiskModel, ResolveCapacityGb(info));
        return lookup.Source == "公称" && lookup.TbwTb > 0 ? lookup.TbwTb * 1000.0 : 0;
    }
}
