/*
 * Turns a SystemInfo into DiagnosticHardwareDetailItem rows for the hardware-detail section:
 * clocks, official CPU specs, CPU and SSD temperatures, SSD write and history counters, NVMe
 * reference counters, memory limits and SMART status. Each Map method returns a row, null, or an
 * empty sequence depending on whether its source values are unavailable, and every row built here
 * is marked informational. The code strings are the same ones DiagnosticReportInformationalDeduper
 * checks when it hides duplicate informational rows, so changing a code here changes what is
 * deduplicated. BuildCsvDescription flattens a built row's source, measurement condition,
 * description and category into multi-line text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// hardware-detail 側の Gold 投入値の表示名・説明文。
/// <c>ReportText</c> に触れず、<c>W7_REPORT_JA</c> の文言と <c>label_key_ja</c> を正規源泉で上書きする。
/// </summary>
internal static class DiagnosticReportHardwareDetailTextResolver
{
    // hardware-detail に投入する表示名の正規源泉（Gold types.py と一致）
    public const string CodeWmiReportedClock = "hardware.clock.wmi_reported";
    public const string CodeOfficialBaseClock = "hardware.clock.official_base";
    public const string CodeOfficialBoostClock = "hardware.clock.official_boost";
    public const string CodeOfficialTdp = "hardware.cpu.official_tdp";
    public const string CodeOfficialLaunchPeriod = "hardware.cpu.launch_period";
    public const string CodeCpuTemperature = "hardware.cpu.temperature";
    public const string CodeSystemTemperatureReference = "hardware.cpu.system_temperature_reference";
    public const string CodeSsdTemperature = "hardware.ssd.temperature";
    public const string CodeSsdTotalWritten = "hardware.ssd.total_written";
    public const string CodeSsdPowerCycles = "hardware.ssd.power_cycles";
    public const string CodeSsdPowerOnHours = "hardware.ssd.power_on_hours";
    public const string CodeSsdUnsafeShutdowns = "hardware.ssd.unsafe_shutdowns";
    public const string CodeSsdMediaErrors = "hardware.ssd.media_errors";
    public const string CodeSsdPercentageUsed = "hardware.ssd.percentage_used";
    public const string CodeSsdNominalTbw = "hardware.ssd.nominal_tbw";
    public const string CodeCpuSpecMaxMemory = "hardware.memory.cpu_spec_max";
    public const string CodePcMakerMaxMemory = "hardware.memory.pc_maker_official_max";
    public const string CodeBiosMaxMemory = "hardware.memory.bios_reported_max";

    /// <summary>
    /// This code sits outside the hardware.* family used by the other rows.
    /// </summary>
    public const string CodeSmartReportStatus = "smart.report.status";
    public const string LabelSmartReportStatus = "SMART報告状態";

    public const string LabelWmiReportedClock = "ベースクロック";
    public const string LabelOfficialBaseClock = "公式ベースクロック";
    public const string LabelOfficialBoostClock = "公式最大ブースト";
    public const string LabelCpuTemperature = "CPU温度";
    public const string LabelSystemTemperatureReference = "システム温度参考値";
    public const string LabelSsdTemperature = "SSD温度";
    public const string LabelTotalWritten = "総書込量";
    public const string LabelPowerCycles = "電源投入回数";
    public const string LabelPowerOnHours = "通電時間";
    public const string LabelUnsafeShutdowns = "異常シャットダウン報告回数";
    public const string LabelMediaErrors = "メディアエラー報告数";
    public const string LabelPercentageUsed = "SSD使用率報告値";
    public const string LabelNominalTbw = "メーカー公称TBW";
    public const string LabelCpuSpecMaxMemory = "CPU仕様上の最大メモリ";
    public const string LabelPcMakerMaxMemory = "PCメーカー公式の最大メモリ";
    public const string LabelBiosMaxMemory = "BIOS／SMBIOS報告上限";

    public const string OfficialBaseClockUnconfirmed = "未取得：公称クロック（型番からの推定不可）";
    public const string NominalTbwUnconfirmed = "未確認";

    public const string OfficialBoostDescription =
        "CPU公式仕様または参考情報として取得した最大ブースト周波数です。";
    public const string OfficialBaseClockDescription =
        "CPU公式仕様または参考情報として取得したベースクロックです。";
    public const string CpuTemperatureSingleReadingExplanation =
        "単発の取得値だけでは、平常時の温度や継続的な高温状態を判断できません。";
    public const string SsdTemperatureExplanation =
        "単発の取得値だけでは、通常時の温度や継続的な高温状態を判断できません。";
    public const string SsdTemperatureMeasurement =
        "診断中の複数回取得（最小〜最大・平均）";
    public const string CpuTemperatureMeasurement =
        "診断中の複数回取得（最小〜最大・平均）";
    public const string TemperatureUnitLabel = "度";

    /// <summary>
    /// These are static readonly rather than const because Environment.NewLine is not a
    /// compile-time constant; each text therefore uses the platform line separator.
    /// </summary>
    public static readonly string SystemTemperatureReferenceDescription =
        "ACPIまたはWMIが報告したシステム温度の参考値です。" + Environment.NewLine
        + "CPUコア温度を示すとは限りません。";
    public static readonly string TotalWrittenDescription =
        "SSDが報告した累積書き込み量です。" + Environment.NewLine
        + "書き込み量だけではSSDの劣化状態や残り寿命を判断できません。";

    /// <summary>
    /// Shared by the power-cycle and power-on-hours rows. TakeSsdHistoryDescription attaches it to
    /// only the first of those rows that is emitted.
    /// </summary>
    public static readonly string SsdHistoryDescription =
        "SSDが報告した履歴値です。" + Environment.NewLine
        + "PC本体の起動回数や実際の使用回数とは一致しない場合があります。" + Environment.NewLine
        + "この値だけではSSDの故障や劣化を判断できません。";
    public const string UnsafeShutdownsDescription =
        "SSDが報告した異常シャットダウンの累積回数です。この値だけでは故障を断定できません。";
    public const string MediaErrorsDescription =
        "SSDが報告したメディアエラーの累積件数です。この値だけでは故障を断定できません。";
    public static readonly string PercentageUsedDescription =
        "SSDコントローラーが報告した使用率の参考値です。" + Environment.NewLine
        + "メーカーや製品により意味や算出方法が異なる場合があります。";
    public static readonly string NominalTbwUnconfirmedDescription =
        "メーカー公称の書き込み耐久値（TBW）です。" + Environment.NewLine
        + "OEM向け型番など、参照DBに未登録の場合は未確認となります。";

    public const string CpuSpecMaxMemoryUnconfirmed =
        "未確認（CPU公式仕様を照合できませんでした）";
    public static readonly string WmiClockDescription = "PCが報告したベースクロックです。";
    public static readonly string BiosMaxMemoryDescription =
        "ファームウェアが報告した値です。" + Environment.NewLine
        + "PCメーカーが保証する最大搭載容量とは限りません。";
    public const string SmartReportStatusDescription =
        "ストレージが報告したSMART情報です。レポートの総合判定とは別の情報です。";

    // Go の summary カテゴリ／hardware-detail ラベル一覧と一致させる
    public static readonly string[] LegacySmartSectionLabels =
    {
        "SMART温度",
        "SMART通電時間",
        "SMART電源投入回数",
        "SMART総書込量",
        "SMART劣化参考",
        "SSD健康見出し",
        "SMART状態",
    };

    // Go の _SMART_DETAIL_CODES ＋ TBW と一致させる（SupportingMetric alternate は q000072 のみで SSD 見出し行は不明のため除外）
    public static readonly string[] RefreshedSmartDetailCodes =
    {
        "hardware.ssd.temperature",
        "hardware.ssd.total_written",
        "hardware.ssd.power_cycles",
        "hardware.ssd.power_on_hours",
        "hardware.ssd.unsafe_shutdowns",
        "hardware.ssd.media_errors",
        "hardware.ssd.percentage_used",
        "hardware.ssd.nominal_tbw",
    };

    /// <summary>
    /// Adds only the non-blank parts, in a fixed order: source, measurement condition, description,
    /// then the informational marker. For example, a row with SourceLabel "型番DB", a description,
    /// and IsInformational set becomes three lines. A row with nothing set yields an empty string
    /// rather than null.
    /// </summary>
    public static string? BuildCsvDescription(DiagnosticHardwareDetailItem item)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(item.SourceLabel))
            parts.Add("取得元：" + item.SourceLabel);
        if (!string.IsNullOrWhiteSpace(item.MeasurementCondition))
            parts.Add("測定条件：" + item.MeasurementCondition);
        if (!string.IsNullOrWhiteSpace(item.Description))
            parts.Add(item.Description);
        if (item.IsInformational)
            parts.Add("分類：参考情報");

        return string.Join(Environment.NewLine, parts);
    }

    /// <summary>
    /// Always yields exactly one base-clock row. That is the PC-reported clock when one exists,
    /// otherwise the official base-clock row (confirmed or unconfirmed). A boost row follows only
    /// when a boost hint is available, so the sequence has one or two rows.
    /// </summary>
    public static IEnumerable<DiagnosticHardwareDetailItem> MapClockItems(SystemInfo info)
    {
        if (CpuClockDisplayHelper.HasPcReportedBaseClock(info))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelWmiReportedClock,
                info.CpuClock,
                CodeWmiReportedClock,
                Description: WmiClockDescription,
                IsInformational: true);
        }
        else
        {
            yield return BuildOfficialBaseClockItem(info);
        }

        // The boost source label is dropped when the hint text already contains it, so the source
        // is not repeated next to the value.
        if (!CategoryEvaluationStateResolver.IsUnavailable(info.CpuBoostClockHint))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelOfficialBoostClock,
                CpuClockDisplayHelper.FormatOfficialBoostValue(info),
                CodeOfficialBoostClock,
                Description: OfficialBoostDescription,
                IsInformational: true,
                SourceLabel: ResolveDistinctBoostSourceLabel(info));
        }
    }

    /// <summary>
    /// Yields zero to two rows, one for each helper that returns a non-null formatted value. Both
    /// rows take their source label from CpuBoostResolver.
    /// </summary>
    public static IEnumerable<DiagnosticHardwareDetailItem> MapOfficialSpecItems(SystemInfo info)
    {
        string? tdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(info);
        if (tdp is not null)
        {
            yield return new DiagnosticHardwareDetailItem(
                "公称TDP", tdp, CodeOfficialTdp,
                Description: "CPUメーカー公称の Default TDP です。実際の消費電力は設定・負荷により変わります。",
                IsInformational: true,
                SourceLabel: CpuBoostResolver.GetSourceLabel(info));
        }

        string? launch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info);
        if (launch is not null)
        {
            yield return new DiagnosticHardwareDetailItem(
                "発売時期（公称）", launch, CodeOfficialLaunchPeriod,
                Description: "CPUの発売時期（公称）です。PC本体の製造日とは異なります。",
                IsInformational: true,
                SourceLabel: CpuBoostResolver.GetSourceLabel(info));
        }
    }

    /// <summary>
    /// Returns null when there is no label, or when CpuBoostClockHint already contains the label by
    /// ordinal comparison.
    /// </summary>
    private static string? ResolveDistinctBoostSourceLabel(SystemInfo info)
    {
        string? sourceLabel = CpuBoostResolver.GetSourceLabel(info);
        if (sourceLabel is null)
            return null;

        // 値列に既に出典テキストが含まれる場合は補助列を省く
        if (!string.IsNullOrWhiteSpace(info.CpuBoostClockHint)
            && info.CpuBoostClockHint.Contains(sourceLabel, StringComparison.Ordinal))
        {
            return null;
        }

        return sourceLabel;
    }

    /// <summary>
    /// A non-null hint gives a confirmed row with a source label. Otherwise the value is the
    /// unconfirmed text CpuBoostDatabaseLookup produces for the CPU name, with no source label.
    /// </summary>
    private static DiagnosticHardwareDetailItem BuildOfficialBaseClockItem(SystemInfo info)
    {
        string? hint = CpuBoostResolver.FormatOfficialBaseClockHint(info);
        if (hint is not null)
        {
            return new DiagnosticHardwareDetailItem(
                LabelOfficialBaseClock,
                hint,
                CodeOfficialBaseClock,
                Description: OfficialBaseClockDescription,
                IsInformational: true,
                SourceLabel: ResolveDistinctBaseSourceLabel(info, hint));
        }

        return new DiagnosticHardwareDetailItem(
            LabelOfficialBaseClock,
            CpuBoostDatabaseLookup.ResolveOfficialBaseClockUnconfirmed(info.CpuName),
            CodeOfficialBaseClock,
            Description: "CPUメーカー公式のベースクロックは照合済みの場合のみ確定値を表示します。",
            IsInformational: true);
    }

    /// <summary>
    /// Works like ResolveDistinctBoostSourceLabel, but checks the formatted base-clock hint passed
    /// in rather than CpuBoostClockHint.
    /// </summary>
    private static string? ResolveDistinctBaseSourceLabel(SystemInfo info, string hint)
    {
        string? sourceLabel = CpuBoostResolver.GetSourceLabel(info);
        if (sourceLabel is null)
            return null;

        if (hint.Contains(sourceLabel, StringComparison.Ordinal))
            return null;

        return sourceLabel;
    }

    /// <summary>
    /// Every path returns a row despite the nullable return type. "公称" with a positive size gives a
    /// whole-number value sourced from 型番DB, e.g. 600 → "600" TBW. "推定" with a positive size gives
    /// "600（推定）". Any other source, or a size of zero or less, gives the unconfirmed row.
    /// </summary>
    public static DiagnosticHardwareDetailItem? MapNominalTbwItem(SystemInfo info)
    {
        if (info.SmartTbwSource == "公称" && info.SmartTbwTb > 0)
        {
            return new DiagnosticHardwareDetailItem(
                LabelNominalTbw,
                info.SmartTbwTb.ToString("F0", CultureInfo.InvariantCulture),
                CodeSsdNominalTbw,
                Unit: "TBW",
                Description: "メーカー公称の書き込み耐久値（TBW）です。",
                IsInformational: true,
                SourceLabel: "型番DB");
        }

        if (info.SmartTbwSource == "推定" && info.SmartTbwTb > 0)
        {
            return new DiagnosticHardwareDetailItem(
                LabelNominalTbw,
                $"{info.SmartTbwTb:F0}（推定）",
                CodeSsdNominalTbw,
                Unit: "TBW",
                Description: "型番未登録のため容量帯からの推定値です。公称TBWではありません。",
                IsInformational: true,
                SourceLabel: "容量帯推定");
        }

        string? unconfirmedReason = SsdHealthHelper.GetTbwUnconfirmedReason(info);
        // A non-blank reason is placed before the standard unconfirmed description, joined with
        // "。". A blank reason leaves the standard text alone.
        string description = string.IsNullOrWhiteSpace(unconfirmedReason)
            ? NominalTbwUnconfirmedDescription
            : unconfirmedReason + "。" + NominalTbwUnconfirmedDescription;

        return new DiagnosticHardwareDetailItem(
            LabelNominalTbw,
            NominalTbwUnconfirmed,
            CodeSsdNominalTbw,
            Description: description,
            IsInformational: true);
    }

    /// <summary>
    /// Returns null when the temperature is unavailable. A reading counts as reference-only if the
    /// flag is set or the source is classified as reference-only. Reference rows use the
    /// system-temperature label and code, with no source line, no measurement condition and no
    /// range statistics.
    /// </summary>
    public static DiagnosticHardwareDetailItem? MapCpuTemperatureItem(SystemInfo info)
    {
        if (CategoryEvaluationStateResolver.IsUnavailable(info.CpuTemperature))
            return null;

        bool isReference = info.CpuTemperatureIsReferenceOnly
            || CpuTemperatureReader.IsReferenceOnlySource(info.CpuTemperatureSource);

        string label = isReference ? LabelSystemTemperatureReference : LabelCpuTemperature;
        string code = isReference ? CodeSystemTemperatureReference : CodeCpuTemperature;
        string? sourceLine = null;
        if (!isReference && !string.IsNullOrWhiteSpace(info.CpuTemperatureSource))
            sourceLine = CpuTemperatureReader.GetDisplaySourceLine(info.CpuTemperatureSource);

        string value;
        string? unit;
        // HasRangeStats is checked first, and the range is used only if the snapshot is also
        // retrieved. For example, min 41.6, max 58.2 and average 47.4 round to "42〜58" with unit
        // "度（平均 47度）". If the range can't be used, the single reading is normalized instead.
        if (!isReference && CpuTemperatureReader.HasRangeStats(info)
            && CpuTemperatureReader.TryGetRangeSnapshotForDisplay(info, out double minC, out double maxC, out double avgC))
        {
            value = $"{minC:F0}〜{maxC:F0}";
            unit = $"度（平均 {avgC:F0}度）";
        }
        else
        {
            (value, unit) = NormalizeTemperatureValue(info.CpuTemperature);
        }

        return new DiagnosticHardwareDetailItem(
            label,
            value,
            code,
            unit,
            isReference ? SystemTemperatureReferenceDescription : CpuTemperatureSingleReadingExplanation,
            IsInformational: true,
            SourceLabel: sourceLine,
            MeasurementCondition: isReference ? null : CpuTemperatureMeasurement);
    }

    /// <summary>
    /// Follows the same shape as the CPU row but has no reference-only branch. A non-blank source
    /// string is shown as it is, and the multi-reading measurement condition is always attached.
    /// </summary>
    public static DiagnosticHardwareDetailItem? MapSsdTemperatureItem(SystemInfo info)
    {
        if (CategoryEvaluationStateResolver.IsUnavailable(info.DiskTemperature))
            return null;

        string? sourceLine = string.IsNullOrWhiteSpace(info.DiskTemperatureSource)
            ? null
            : info.DiskTemperatureSource;

        string value;
        string? unit;
        if (SsdTemperatureReader.HasRangeStats(info)
            && SsdTemperatureReader.TryGetRangeSnapshotForDisplay(
                info, out double minC, out double maxC, out double avgC))
        {
            value = $"{minC:F0}〜{maxC:F0}";
            unit = $"度（平均 {avgC:F0}度）";
        }
        else
        {
            (value, unit) = NormalizeTemperatureValue(info.DiskTemperature);
        }

        return new DiagnosticHardwareDetailItem(
            LabelSsdTemperature,
            value,
            CodeSsdTemperature,
            unit,
            SsdTemperatureExplanation,
            IsInformational: true,
            SourceLabel: sourceLine,
            MeasurementCondition: SsdTemperatureMeasurement);
    }

    /// <summary>
    /// The raw byte count takes priority and uses decimal units. For example, 1,500,000,000,000
    /// bytes gives "1.5TB", and 850,000,000,000 bytes (0.85 TB, below 1) gives "850.0GB". With no
    /// positive raw count, the preformatted string is used; if that is unavailable too, there is no
    /// row.
    /// </summary>
    public static DiagnosticHardwareDetailItem? MapTotalWrittenItem(SystemInfo info)
    {
        string? value = null;
        if (info.SmartTotalWrittenBytesRaw > 0)
        {
            double tb = info.SmartTotalWrittenBytesRaw / 1e12;
            value = tb >= 1
                ? tb.ToString("0.0", CultureInfo.InvariantCulture) + "TB"
                : (info.SmartTotalWrittenBytesRaw / 1e9).ToString("0.0", CultureInfo.InvariantCulture) + "GB";
        }
        else if (!CategoryEvaluationStateResolver.IsUnavailable(info.SmartTotalWritten))
        {
            value = info.SmartTotalWritten;
        }

        if (value is null)
            return null;

        return new DiagnosticHardwareDetailItem(
            LabelTotalWritten,
            value,
            CodeSsdTotalWritten,
            Description: TotalWrittenDescription,
            IsInformational: true);
    }

    /// <summary>
    /// Returns the shared text the first time and null after that, using the null-forgiving
    /// operator. The ref flag belongs to one enumeration of MapSsdHistoryItems, so only its first
    /// emitted row carries the text.
    /// </summary>
    private static string TakeSsdHistoryDescription(ref bool emittedSharedDescription)
    {
        if (emittedSharedDescription)
            return null!;

        emittedSharedDescription = true;
        return SsdHistoryDescription;
    }

    /// <summary>
    /// Yields zero to two rows. If the power-cycle value is unavailable, the power-on-hours row
    /// receives the shared description instead. Values lose a trailing unit that would duplicate
    /// Unit, e.g. "1234回" becomes "1234" with unit "回". Each new enumeration starts with the flag
    /// reset.
    /// </summary>
    public static IEnumerable<DiagnosticHardwareDetailItem> MapSsdHistoryItems(SystemInfo info)
    {
        bool emittedSharedDescription = false;
        if (!CategoryEvaluationStateResolver.IsUnavailable(info.SmartPowerCycles))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelPowerCycles,
                StripTrailingUnit(info.SmartPowerCycles, "回"),
                CodeSsdPowerCycles,
                Unit: "回",
                Description: TakeSsdHistoryDescription(ref emittedSharedDescription),
                IsInformational: true);
        }

        if (!CategoryEvaluationStateResolver.IsUnavailable(info.SmartPowerOnHours))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelPowerOnHours,
                StripTrailingUnit(info.SmartPowerOnHours, "時間"),
                CodeSsdPowerOnHours,
                Unit: "時間",
                Description: TakeSsdHistoryDescription(ref emittedSharedDescription),
                IsInformational: true);
        }
    }

    /// <summary>
    /// Yields nothing unless the NVMe log was parsed. Otherwise the unsafe-shutdown and media-error
    /// rows are always emitted, even for counts of zero, and the percentage-used row is added only
    /// for values of zero or more.
    /// </summary>
    public static IEnumerable<DiagnosticHardwareDetailItem> MapSsdNvmeReferenceItems(SystemInfo info)
    {
        if (!info.SmartNvmeLogParsed)
            yield break;

        yield return new DiagnosticHardwareDetailItem(
            LabelUnsafeShutdowns,
            info.SmartNvmeUnsafeShutdowns.ToString(CultureInfo.InvariantCulture),
            CodeSsdUnsafeShutdowns,
            Unit: "回",
            Description: UnsafeShutdownsDescription,
            IsInformational: true);

        yield return new DiagnosticHardwareDetailItem(
            LabelMediaErrors,
            info.SmartNvmeMediaErrors.ToString(CultureInfo.InvariantCulture),
            CodeSsdMediaErrors,
            Unit: "件",
            Description: MediaErrorsDescription,
            IsInformational: true);

        if (info.SmartPercentageUsed >= 0)
        {
            var (pctValue, pctUnit) = FormatPercentageUsed(info.SmartPercentageUsed);
            yield return new DiagnosticHardwareDetailItem(
                LabelPercentageUsed,
                pctValue,
                CodeSsdPercentageUsed,
                Unit: pctUnit,
                Description: PercentageUsedDescription,
                IsInformational: true);
        }
    }

    /// <summary>
    /// The CPU-spec row always comes first. A PC-maker row follows in one of two forms only when
    /// the official spec was checked. A BIOS row comes last when RamMaxCapacity is available. That
    /// gives one to three rows.
    /// </summary>
    public static IEnumerable<DiagnosticHardwareDetailItem> MapMemoryLimitItems(SystemInfo info)
    {
        yield return MapCpuSpecMaxMemoryItem(info);

        // A numeric maker value requires the value to be neither "unknown" (case-insensitive) nor
        // unavailable. An empty maker message falls back to a generic caveat.
        if (info.MemoryOfficialSpecChecked
            && !string.Equals(info.MemoryOfficialMaxCapacityGb, "unknown", StringComparison.OrdinalIgnoreCase)
            && !CategoryEvaluationStateResolver.IsUnavailable(info.MemoryOfficialMaxCapacityGb))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelPcMakerMaxMemory,
                info.MemoryOfficialMaxCapacityGb,
                CodePcMakerMaxMemory,
                "GB",
                string.IsNullOrWhiteSpace(info.MemoryOfficialMessage)
                    ? "PCメーカー公式情報に基づく参考値です。搭載可否は要確認です。"
                    : info.MemoryOfficialMessage,
                IsInformational: true);
        }
        else if (info.MemoryOfficialSpecChecked
                 && !string.IsNullOrWhiteSpace(info.MemoryOfficialMessage))
        {
            // 標準メーカー名（Corporation 付き等）— Gold 準拠：未確認＋理由を hardware-detail に載せる
            bool whiteLabelMiss = OfficialSpecReportMessageHelper.IsWhiteLabelManufacturerMiss(
                info.MemoryOfficialMessage);
            // When the value is unusable but a message exists, the row's value is formatted from
            // the message. The detailed description is used only for a white-label manufacturer
            // miss.
            string description = whiteLabelMiss
                ? OfficialSpecReportMessageHelper.FormatReportDetailDescription(info.MemoryOfficialMessage)
                : "PCメーカー公式情報の照合結果です。断定できる確定値ではない場合があります。";

            yield return new DiagnosticHardwareDetailItem(
                LabelPcMakerMaxMemory,
                OfficialSpecReportMessageHelper.FormatReportValue(info.MemoryOfficialMessage),
                CodePcMakerMaxMemory,
                Description: description,
                IsInformational: true);
        }

        // The firmware-reported maximum is shown as given, with no unit of its own.
        if (!CategoryEvaluationStateResolver.IsUnavailable(info.RamMaxCapacity))
        {
            yield return new DiagnosticHardwareDetailItem(
                LabelBiosMaxMemory,
                info.RamMaxCapacity,
                CodeBiosMaxMemory,
                Description: BiosMaxMemoryDescription,
                IsInformational: true);
        }
    }

    /// <summary>
    /// A verified limit is shown as a whole GB number with a built description. Otherwise the fixed
    /// unconfirmed text is used.
    /// </summary>
    private static DiagnosticHardwareDetailItem MapCpuSpecMaxMemoryItem(SystemInfo info)
    {
        if (CpuMaxMemoryHelper.IsVerified(info))
        {
            string description = BuildCpuSpecMaxMemoryDescription(info);
            return new DiagnosticHardwareDetailItem(
                LabelCpuSpecMaxMemory,
                info.CpuOfficialMaxMemoryGb.ToString(CultureInfo.InvariantCulture),
                CodeCpuSpecMaxMemory,
                "GB",
                description,
                IsInformational: true);
        }

        return new DiagnosticHardwareDetailItem(
            LabelCpuSpecMaxMemory,
            CpuSpecMaxMemoryUnconfirmed,
            CodeCpuSpecMaxMemory,
            Description: "CPUメーカー公式の最大メモリは照合済みの場合のみ確定値を表示します。",
            IsInformational: true);
    }

    /// <summary>
    /// Starts with the base sentence, then adds a source line when there is a label. It then adds
    /// one caveat line for the two online source kinds or for offline inference; other kinds add
    /// nothing.
    /// </summary>
    private static string BuildCpuSpecMaxMemoryDescription(SystemInfo info)
    {
        var lines = new List<string>
        {
            "CPUメーカー公式の最大メモリは照合済みの場合のみ確定値を表示します。"
        };

        string? sourceLabel = CpuMaxMemoryHelper.GetSourceLabel(info);
        if (sourceLabel is not null)
            lines.Add("取得元: " + sourceLabel);

        if (info.CpuMaxMemorySourceKind is "online_amd" or "online_intel")
        {
            lines.Add("オンライン照合の参考値です。実機の搭載上限とは異なる場合があります。");
        }
        else if (info.CpuMaxMemorySourceKind == "offline_inference")
        {
            lines.Add("型番世代からのオフライン推定です。公称DB未登録時の参考値です。");
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The status is passed through unchanged. Its description states that it is separate from the
    /// report's overall verdict.
    /// </summary>
    public static DiagnosticHardwareDetailItem? MapSmartReportStatusItem(SystemInfo info)
    {
        if (CategoryEvaluationStateResolver.IsUnavailable(info.SmartStatus))
            return null;

        return new DiagnosticHardwareDetailItem(
            LabelSmartReportStatus,
            info.SmartStatus,
            CodeSmartReportStatus,
            Description: SmartReportStatusDescription,
            IsInformational: true);
    }

    /// <summary>
    /// Values of 255 or more become "255以上" with no unit. Anything lower is shown with "%", so 130
    /// becomes "130" "%" without clamping.
    /// </summary>
    public static (string Value, string? Unit) FormatPercentageUsed(int percentageUsed)
    {
        if (percentageUsed >= 255)
            return ("255以上", null);

        return (percentageUsed.ToString(CultureInfo.InvariantCulture), "%");
    }

    /// <summary>「約 42°C」「42度」→ 値「42」単位「度」（k_specs は列幅内 1 行表示を維持）。</summary>
    private static (string Value, string? Unit) NormalizeTemperatureValue(string raw)
    {
        // Any degree sign, ℃, 度, or the letter C in either case triggers extraction of digits,
        // dots and minus signs, e.g. "約 42°C" → "42". If nothing numeric remains, or no marker is
        // present, the raw string is returned. The unit is always 度.
        if (raw.Contains('°', StringComparison.Ordinal)
            || raw.Contains('℃', StringComparison.Ordinal)
            || raw.Contains('度', StringComparison.Ordinal)
            || raw.Contains("C", StringComparison.OrdinalIgnoreCase))
        {
            string numeric = new(
                raw.Where(c => char.IsDigit(c) || c == '.' || c == '-')
                    .ToArray());
            if (!string.IsNullOrWhiteSpace(numeric))
                return (numeric, "度");
        }

        return (raw, "度");
    }

    /// <summary>
    /// Trims, removes one trailing suffix by ordinal comparison, and trims again: "  1234 回 " →
    /// "1234 回" → "1234 " → "1234". A value without the suffix is only trimmed.
    /// </summary>
    private static string StripTrailingUnit(string value, string unitSuffix)
    {
        string trimmed = value.Trim();
        return trimmed.EndsWith(unitSuffix, StringComparison.Ordinal)
            ? trimmed[..^unitSuffix.Length].Trim()
            : trimmed;
    }
}
