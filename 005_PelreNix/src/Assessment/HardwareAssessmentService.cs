/*
 * Builds a three-level hardware verdict from one HardwareAssessmentInput. A fixed series of
 * builders each append items to one of three lists: items needing review, items that could not be
 * verified, and reference notes. Each list is then deduplicated by item code and ordered by
 * display order. The verdict is taken only from the first two lists, so reference notes never
 * change it. Rule-pack hits are routed by classifying their source rule, and only
 * hardware-category rules outside the temperature and write-volume cases count toward review.
 */
using System.Linq;

namespace PelreNix.Assessment;

public static class HardwareAssessmentService
{
    public static HardwareAssessmentResult Assess(HardwareAssessmentInput input)
    {
        // Null input throws at once; the nested members are read below without their own null
        // checks.
        ArgumentNullException.ThrowIfNull(input);
        List<HardwareAssessmentItem> confirmations = [];
        List<HardwareAssessmentItem> unconfirmed = [];
        List<HardwareAssessmentItem> informational = [];

        // Builder order does not affect the result, because DeduplicateItems re-sorts each list
        // and picks among duplicate codes by display order and description, never by insertion
        // order.
        BuildRequiredUnconfirmed(input.RequiredItems, unconfirmed);
        BuildSmartCriticalConfirmation(input.RequiredItems, confirmations);
        BuildSsdConfirmations(input.SsdSignals, confirmations);
        BuildSsdInformational(input.SsdSignals, input.Supplements, informational);
        BuildValidatorConfirmations(input, confirmations);
        BuildRulePackItems(input.RulePackEntries, input.Supplements, confirmations, informational);
        BuildPowerCycleInformational(input.SsdSignals, informational);
        BuildComparisonInformational(input.ComparisonState, informational);
        BuildSupplementInformational(input.Supplements, informational);

        // Deduplication only drops repeats of a code already present, so a list that was non-empty
        // stays non-empty and the verdict matches the raw lists.
        IReadOnlyList<HardwareAssessmentItem> confirmationItems = DeduplicateItems(confirmations);
        IReadOnlyList<HardwareAssessmentItem> unconfirmedItems = DeduplicateItems(unconfirmed);
        IReadOnlyList<HardwareAssessmentItem> informationalItems = DeduplicateItems(informational);

        return HardwareAssessmentResult.CreateLive(
            ResolvePrimaryStatus(confirmationItems, unconfirmedItems),
            confirmationItems,
            unconfirmedItems,
            informationalItems);
    }

    /// <summary>
    /// Any review item outranks any unverified item, whatever its severity. For example, 0 review
    /// and 2 unverified items give PartiallyUnverified, and 1 review and 6 unverified give
    /// ReviewRecommended. Both lists empty give Good even if reference notes exist.
    /// </summary>
    internal static HardwareAssessmentStatus ResolvePrimaryStatus(
        IReadOnlyList<HardwareAssessmentItem> confirmations,
        IReadOnlyList<HardwareAssessmentItem> unconfirmed)
    {
        if (confirmations.Count > 0)
            return HardwareAssessmentStatus.ReviewRecommended;
        if (unconfirmed.Count > 0)
            return HardwareAssessmentStatus.PartiallyUnverified;
        return HardwareAssessmentStatus.Good;
    }

    /// <summary>
    /// Adds one unverified item for each required reading that is not Satisfied, so any other state
    /// counts as missing. Orders 110 to 160 keep these items in CPU, memory, drive, capacity, SMART
    /// order.
    /// </summary>
    private static void BuildRequiredUnconfirmed(
        DiagnosticRequiredItemsState required,
        List<HardwareAssessmentItem> unconfirmed)
    {
        if (required.CpuIdentity != RequiredItemAcquisitionState.Satisfied)
        {
            unconfirmed.Add(Item(
                "required.cpu.identity",
                AssessmentItemCategory.Cpu,
                110,
                "CPU識別情報が未取得です",
                "CPU名などの識別情報を取得できませんでした。"));
        }

        if (required.MemoryTotal != RequiredItemAcquisitionState.Satisfied)
        {
            unconfirmed.Add(Item(
                "required.memory.total",
                AssessmentItemCategory.Memory,
                120,
                "搭載メモリ総容量が未取得です",
                "搭載メモリ総容量を取得できませんでした。"));
        }

        if (required.SystemDriveDetected != RequiredItemAcquisitionState.Satisfied)
        {
            unconfirmed.Add(Item(
                "required.storage.detected",
                AssessmentItemCategory.Storage,
                130,
                "システムドライブが検出できません",
                "システムドライブを検出できませんでした。"));
        }

        if (required.SystemDriveCapacity != RequiredItemAcquisitionState.Satisfied)
        {
            unconfirmed.Add(Item(
                "required.storage.capacity",
                AssessmentItemCategory.Storage,
                140,
                "システムドライブ容量が未取得です",
                "システムドライブ容量を取得できませんでした。"));
        }

        // These four states mean SMART data itself could not be read. The same set is tested in
        // ShouldAddSmartCriticalUnconfirmed and BuildSmartCriticalConfirmation, so all three tests
        // must change together.
        if (required.SmartAvailability is SmartAvailabilityState.Unavailable
            or SmartAvailabilityState.Unsupported
            or SmartAvailabilityState.ReadError
            or SmartAvailabilityState.NotEvaluated)
        {
            unconfirmed.Add(Item(
                "required.smart.availability",
                AssessmentItemCategory.Smart,
                150,
                "SMART情報を確認できません",
                DescribeSmartAvailability(required.SmartAvailability)));
        }

        // Added only when SMART was readable but the critical-warning check has no result, so the
        // availability item and this one never both appear for the same cause.
        if (ShouldAddSmartCriticalUnconfirmed(required))
        {
            unconfirmed.Add(Item(
                "required.smart.critical",
                AssessmentItemCategory.Smart,
                160,
                "SMART重大警告を確認できません",
                "SMART重大警告の確認結果を取得できませんでした。"));
        }
    }

    /// <summary>
    /// Returns false for the four unreadable states because the availability item already covers
    /// them. Otherwise it returns true only for a NotEvaluated or Unavailable critical assessment,
    /// so AvailableWithWarning and any other value add nothing here.
    /// </summary>
    private static bool ShouldAddSmartCriticalUnconfirmed(DiagnosticRequiredItemsState required)
    {
        if (required.SmartAvailability is SmartAvailabilityState.Unavailable
            or SmartAvailabilityState.Unsupported
            or SmartAvailabilityState.ReadError
            or SmartAvailabilityState.NotEvaluated)
        {
            return false;
        }

        return required.SmartCriticalAssessment is SmartCriticalAssessment.NotEvaluated
            or SmartCriticalAssessment.Unavailable;
    }

    /// <summary>
    /// Supplies the per-cause description for the availability item; the fallback text covers any
    /// state outside the four that BuildRequiredUnconfirmed passes.
    /// </summary>
    private static string DescribeSmartAvailability(SmartAvailabilityState state)
    {
        return state switch
        {
            SmartAvailabilityState.Unavailable => "SMART情報を取得できませんでした。",
            SmartAvailabilityState.Unsupported => "このストレージではSMART情報に対応していない可能性があります。",
            SmartAvailabilityState.ReadError => "SMART情報の読み取りに失敗しました。",
            SmartAvailabilityState.NotEvaluated => "SMART取得状態が未評価です。",
            _ => "SMART情報を確認できません。"
        };
    }

    /// <summary>
    /// Adds at most one High-severity review item. Either the critical assessment or an
    /// availability state of SucceededWithCriticalWarning is enough, and both together still yield
    /// one item.
    /// </summary>
    private static void BuildSmartCriticalConfirmation(
        DiagnosticRequiredItemsState required,
        List<HardwareAssessmentItem> confirmations)
    {
        // Returns early when SMART was unreadable, so an unreadable drive is reported only as
        // unverified, never as a critical warning.
        if (required.SmartAvailability is SmartAvailabilityState.Unavailable
            or SmartAvailabilityState.Unsupported
            or SmartAvailabilityState.ReadError
            or SmartAvailabilityState.NotEvaluated)
        {
            return;
        }

        if (required.SmartCriticalAssessment == SmartCriticalAssessment.AvailableWithWarning
            || required.SmartAvailability == SmartAvailabilityState.SucceededWithCriticalWarning)
        {
            confirmations.Add(Item(
                "smart.critical.warning",
                AssessmentItemCategory.Smart,
                210,
                "SMART重大警告が検出されました",
                "SMART情報に重大警告が含まれています。内容を確認してください。",
                AssessmentItemSeverity.High));
        }
    }

    /// <summary>
    /// Each SSD signal is checked on its own, so one drive can add up to three review items: a
    /// temperature warning, one health-tier item and a status item.
    /// </summary>
    private static void BuildSsdConfirmations(SsdHardwareSignals ssd, List<HardwareAssessmentItem> confirmations)
    {
        if (ssd.SmartTemperatureWarning)
        {
            confirmations.Add(Item(
                "smart.temp.smart_warn",
                AssessmentItemCategory.Storage,
                225,
                "SSDのSMART温度警告",
                "SSDのSMART温度警告が検出されています。"));
        }

        // The tier is matched case-insensitively, and "consider" is tested first. Because of the
        // else, "watch" is reported only when the tier is not "consider", so at most one tier item
        // is added. A null or unrecognised tier adds nothing.
        if (string.Equals(ssd.HealthTier, "consider", StringComparison.OrdinalIgnoreCase))
        {
            confirmations.Add(Item(
                "ssd.health.consider",
                AssessmentItemCategory.Storage,
                230,
                "SSD劣化指標が要注意水準",
                "SSDの劣化指標が要注意水準です。"));
        }
        else if (string.Equals(ssd.HealthTier, "watch", StringComparison.OrdinalIgnoreCase))
        {
            confirmations.Add(Item(
                "ssd.health.watch",
                AssessmentItemCategory.Storage,
                235,
                "SSD劣化指標に注意",
                "SSDの劣化指標に注意が必要です。"));
        }

        // The status is trimmed both for matching and for the quoted value in the description, so
        // " Caution " appears as 「Caution」.
        if (IsSmartStatusWarning(ssd.SmartStatus))
        {
            confirmations.Add(Item(
                "smart.status.warning",
                AssessmentItemCategory.Storage,
                240,
                "SSD SMART健康状態に注意",
                $"SSDのSMART健康状態が「{ssd.SmartStatus.Trim()}」です。"));
        }
    }

    /// <summary>
    /// The temperature policy decides whether the diagnostic disk temperature deserves a reference
    /// note; a null description adds nothing.
    /// </summary>
    private static void BuildSsdInformational(
        SsdHardwareSignals ssd,
        HardwareSupplementSignals supplements,
        List<HardwareAssessmentItem> informational)
    {
        string? warmDescription = SsdDiagnosticTemperaturePolicy.TryBuildLightLoadDescription(supplements.DiagnosticDiskTemperature);
        if (warmDescription is not null)
        {
            informational.Add(Item(
                "smart.temp.warm",
                AssessmentItemCategory.Storage,
                515,
                "SSD温度（参考）",
                warmDescription));
        }
    }

    /// <summary>
    /// Each warning becomes its own review item, so a single validator warning is enough to give
    /// ReviewRecommended.
    /// </summary>
    private static void BuildValidatorConfirmations(
        HardwareAssessmentInput input,
        List<HardwareAssessmentItem> confirmations)
    {
        int driveIndex = 0;
        foreach (string warning in input.DriveValidatorWarnings)
        {
            // The post-increment gives the code and the order different numbers. The first warning
            // gets code validator.drive.0 and order 411, and the second gets validator.drive.1 and
            // order 412, so every code stays distinct and none are merged by deduplication.
            confirmations.Add(Item(
                $"validator.drive.{driveIndex++}",
                AssessmentItemCategory.Validator,
                410 + driveIndex,
                "ドライブ検証の警告",
                warning));
        }

        int memoryIndex = 0;
        foreach (string warning in input.MemoryValidatorWarnings)
        {
            // Adds the memory label unless the text already starts with it, compared ordinally. A
            // warning "X" becomes "メモリ: X", and text already starting with "メモリ" is kept as is.
            // Orders start at 421, following the same post-increment pattern as the drive
            // warnings.
            string message = warning.StartsWith("メモリ", StringComparison.Ordinal) ? warning : "メモリ: " + warning;
            confirmations.Add(Item(
                $"validator.memory.{memoryIndex++}",
                AssessmentItemCategory.Validator,
                420 + memoryIndex,
                "メモリ検証の警告",
                message));
        }
    }

    /// <summary>
    /// Only flagged entries are used, walked in pack/rule order. Each entry goes to the first
    /// classification its source rule matches, so the order of the checks decides where a rule
    /// fitting several tests lands. Only a hardware-category rule matching none of the temperature
    /// and write-volume tests becomes a Medium review item. Every other route gives a reference
    /// note or nothing.
    /// </summary>
    private static void BuildRulePackItems(
        IReadOnlyList<RulePackAssessmentEntry> entries,
        HardwareSupplementSignals supplements,
        List<HardwareAssessmentItem> confirmations,
        List<HardwareAssessmentItem> informational)
    {
        foreach (RulePackAssessmentEntry entry in OrderRulePackEntries(entries))
        {
            if (!entry.HasFlag)
                continue;

            string packId = entry.PackId;
            string ruleId = entry.RuleId;
            string message = GetFlagMessage(entry.Result);

            // Without a source rule the entry cannot be classified, so it is kept only as a
            // reference note and never reaches the verdict.
            if (entry.SourceRule is null)
            {
                informational.Add(Item(
                    HardwareAssessmentCodes.RulePackUnclassifiedCode(packId, ruleId),
                    AssessmentItemCategory.RulePack,
                    525,
                    "RulePack警告（分類不能）",
                    $"{message} 元ルール定義が見つからないため、総合判定へは反映しません。",
                    source: packId));
                continue;
            }

            Rule sourceRule = entry.SourceRule;
            // For CPU-temperature-only rules, the policy's description of the measured CPU
            // temperature is used instead of the rule message. When the policy returns null, the
            // hit is dropped entirely.
            if (RulePackRuleClassifier.IsCpuTemperatureOnlyRule(sourceRule))
            {
                string? cpuTempDescription = CpuDiagnosticTemperaturePolicy.TryBuildInformationalDescription(
                    supplements.DiagnosticCpuTemperature);
                if (cpuTempDescription is not null)
                {
                    informational.Add(Item(
                        HardwareAssessmentCodes.RulePackCpuTempCode(packId, ruleId),
                        AssessmentItemCategory.RulePack,
                        510,
                        "CPU温度RulePack（参考）",
                        cpuTempDescription,
                        source: packId));
                }

                continue;
            }

            // Mixed rules, where temperature or write volume is combined with other conditions,
            // become notes carrying the rule message plus an explanation. Orders 520 to 522 place
            // them after the single-condition notes at 510 to 512.
            if (RulePackRuleClassifier.IsMixedCpuTemperatureRule(sourceRule))
            {
                informational.Add(Item(
                    HardwareAssessmentCodes.RulePackCpuTempMixedCode(packId, ruleId),
                    AssessmentItemCategory.RulePack,
                    520,
                    "未対応混合RulePack（参考）",
                    $"{message} CPU温度と他条件が混在するRulePackは第1段階では総合判定へ反映しません。",
                    source: packId));
                continue;
            }

            // Write-volume-only hits stay informational, and the appended text states that write
            // volume alone cannot show SSD wear.
            if (RulePackRuleClassifier.IsSmartTotalWrittenOnlyRule(sourceRule))
            {
                informational.Add(Item(
                    HardwareAssessmentCodes.RulePackTotalWrittenCode(packId, ruleId),
                    AssessmentItemCategory.RulePack,
                    512,
                    "SSD総書込量（参考）",
                    $"{message} 書き込み量だけではSSDの劣化状態を判断できません。",
                    source: packId));
                continue;
            }

            if (RulePackRuleClassifier.IsMixedSmartTotalWrittenRule(sourceRule))
            {
                informational.Add(Item(
                    HardwareAssessmentCodes.RulePackTotalWrittenMixedCode(packId, ruleId),
                    AssessmentItemCategory.RulePack,
                    522,
                    "未対応混合RulePack（参考）",
                    $"{message} 総書込量と他条件が混在するRulePackは第1段階では総合判定へ反映しません。",
                    source: packId));
                continue;
            }

            // As in the CPU case, the disk-temperature policy decides whether a note is written,
            // and a null description drops the hit.
            if (RulePackRuleClassifier.IsDiskTemperatureOnlyRule(sourceRule))
            {
                string? diskTempDescription = SsdDiagnosticTemperaturePolicy.TryBuildRulePackDescription(
                    supplements.DiagnosticDiskTemperature);
                if (diskTempDescription is not null)
                {
                    informational.Add(Item(
                        HardwareAssessmentCodes.RulePackDiskTempCode(packId, ruleId),
                        AssessmentItemCategory.RulePack,
                        511,
                        "SSD温度RulePack（参考）",
                        diskTempDescription,
                        source: packId));
                }

                continue;
            }

            if (RulePackRuleClassifier.IsMixedDiskTemperatureRule(sourceRule))
            {
                informational.Add(Item(
                    HardwareAssessmentCodes.RulePackDiskTempMixedCode(packId, ruleId),
                    AssessmentItemCategory.RulePack,
                    521,
                    "未対応混合RulePack（参考）",
                    $"{message} SSD温度と他条件が混在するRulePackは第1段階では総合判定へ反映しません。",
                    source: packId));
                continue;
            }

            // Flagged rules outside the hardware category are skipped without any item.
            if (!HardwareAssessmentRulePackScope.IsHardwareCategory(sourceRule))
                continue;

            // The code is built from the pack and rule ids, so distinct flagged rules never merge
            // in deduplication. The pack id is stored as Source here and on every rule-pack note
            // above.
            confirmations.Add(Item(
                HardwareAssessmentCodes.RulePackWarningCode(packId, ruleId),
                AssessmentItemCategory.RulePack,
                310,
                "RulePack警告",
                message,
                AssessmentItemSeverity.Medium,
                packId));
        }
    }

    /// <summary>
    /// Ordinal comparison on pack id, then rule id, gives the same sequence whatever the input
    /// order or current culture.
    /// </summary>
    private static IEnumerable<RulePackAssessmentEntry> OrderRulePackEntries(IReadOnlyList<RulePackAssessmentEntry> entries)
    {
        return entries.OrderBy(e => e.PackId, StringComparer.Ordinal)
            .ThenBy(e => e.RuleId, StringComparer.Ordinal);
    }

    /// <summary>
    /// Adds a note only when the suspicion flag is set. A null advisory text falls back to a fixed
    /// note that drive-reported power cycles may differ from the PC's start count.
    /// </summary>
    private static void BuildPowerCycleInformational(SsdHardwareSignals ssd, List<HardwareAssessmentItem> informational)
    {
        if (!ssd.PowerCycleSuspicion)
            return;

        informational.Add(Item(
            "smart.power_cycles.reference",
            AssessmentItemCategory.Storage,
            530,
            "SSD電源サイクル（参考情報）",
            ssd.PowerCycleAdvisoryDescription
                ?? "SSDから報告された電源サイクル数は、PCの起動回数と一致しない場合があります。"));
    }

    private static void BuildComparisonInformational(
        SnapshotComparisonState comparisonState,
        List<HardwareAssessmentItem> informational)
    {
        // Only these two states add a note; any other comparison state, including a successful
        // comparison, adds nothing.
        switch (comparisonState)
        {
            case SnapshotComparisonState.NoPreviousSnapshot:
                informational.Add(Item(
                    "comparison.no_previous",
                    AssessmentItemCategory.Comparison,
                    540,
                    "前回診断との比較なし",
                    "初回診断、または比較対象の前回Snapshotがありません。"));
                break;
            case SnapshotComparisonState.ComparisonFailed:
                informational.Add(Item(
                    "comparison.failed",
                    AssessmentItemCategory.Comparison,
                    550,
                    "前回診断との比較不可",
                    "前回Snapshotとの比較を実行できませんでした。"));
                break;
        }
    }

    private static void BuildSupplementInformational(
        HardwareSupplementSignals supplements,
        List<HardwareAssessmentItem> informational)
    {
        // When both clocks are unverified for one of the two shared causes, a single combined note
        // replaces the two separate ones. With DatabaseNotRegistered it takes code
        // info.max_boost.unverified, and with ModelExtractionFailed it takes
        // info.cpu.base_clock.unverified, at order 560 either way. With only one flag set, or any
        // other miss kind, separate notes at 560 and 565 are added.
        if (supplements.MaxBoostUnverified || supplements.CpuBaseClockUnverified)
        {
            CpuOfficialClockMissKind missKind = supplements.CpuOfficialClockMissKind;
            bool bothClocksUnverified = supplements.MaxBoostUnverified && supplements.CpuBaseClockUnverified;

            if (bothClocksUnverified
                && missKind is CpuOfficialClockMissKind.ModelExtractionFailed
                    or CpuOfficialClockMissKind.DatabaseNotRegistered)
            {
                informational.Add(Item(
                    missKind == CpuOfficialClockMissKind.ModelExtractionFailed
                        ? "info.cpu.base_clock.unverified"
                        : "info.max_boost.unverified",
                    AssessmentItemCategory.Specification,
                    560,
                    missKind == CpuOfficialClockMissKind.ModelExtractionFailed
                        ? "CPU公称クロック未照合"
                        : "CPU公称値未照合",
                    CpuBoostDatabaseLookup.ResolveCombinedInformationalDescription(missKind)));
            }
            else
            {
                if (supplements.MaxBoostUnverified)
                {
                    informational.Add(Item(
                        "info.max_boost.unverified",
                        AssessmentItemCategory.Specification,
                        560,
                        "最大ブースト未照合",
                        CpuBoostDatabaseLookup.ResolveBoostInformationalDescription(missKind)));
                }

                if (supplements.CpuBaseClockUnverified)
                {
                    informational.Add(Item(
                        "info.cpu.base_clock.unverified",
                        AssessmentItemCategory.Specification,
                        565,
                        "CPU公式ベースクロック未照合",
                        CpuBoostDatabaseLookup.ResolveBaseInformationalDescription(missKind)));
                }
            }
        }

        if (supplements.NominalTbwMissing)
        {
            // A supplied reason starts the description, followed by a closing mark and a note that
            // TBW is a reference value. A blank or whitespace-only reason falls back to fixed
            // text.
            string detail = string.IsNullOrWhiteSpace(supplements.NominalTbwUnconfirmedReason)
                ? "SSD公称TBW情報は取得されていません。OEM向け型番など、参照DBに未登録の場合は未確認となります。"
                : supplements.NominalTbwUnconfirmedReason + "。公称TBWは書き込み寿命の参考値です。";
            informational.Add(Item(
                "info.nominal_tbw.missing",
                AssessmentItemCategory.Specification,
                570,
                "公称TBW未取得",
                detail));
        }

        if (supplements.PcMakerMaxMemoryMissing)
        {
            (string title, string description) = OfficialSpecReportMessageHelper.ResolvePcMakerMaxMemoryInformational(
                supplements.MemoryOfficialMessage);
            informational.Add(Item(
                "info.pc_maker.max_memory.missing",
                AssessmentItemCategory.Specification,
                575,
                title,
                description));
        }

        if (supplements.CpuSpecMaxMemoryMissing)
        {
            informational.Add(Item(
                "info.cpu_spec.max_memory.missing",
                AssessmentItemCategory.Specification,
                580,
                "CPU仕様上の最大メモリ未取得",
                "CPU仕様上の最大メモリは取得されていません。"));
        }

        if (supplements.CpuTemperatureMissing)
        {
            // The longer text, which adds that SSD SMART temperature is read by a separate path,
            // is used only when a disk temperature is known.
            string cpuTempDescription = supplements.DiskTemperatureKnown
                ? "CPU温度は取得されていません。本機では CPU センサーが公開されていない可能性があります（SSD の SMART 温度とは別経路です）。"
                : "CPU温度は取得されていません。";
            informational.Add(Item(
                "info.cpu.temperature.missing",
                AssessmentItemCategory.Temperature,
                585,
                "CPU温度未取得",
                cpuTempDescription));
        }

        if (supplements.CpuUsageMissing)
        {
            informational.Add(Item(
                "info.cpu.usage.missing",
                AssessmentItemCategory.Temperature,
                590,
                "CPU使用率未取得",
                "CPU使用率は取得されていません。"));
        }

        if (supplements.SupplementFetchFailed)
        {
            informational.Add(Item(
                "info.supplement.fetch_failed",
                AssessmentItemCategory.Specification,
                595,
                "補足情報取得失敗",
                "一部の補足情報取得に失敗しました。"));
        }
    }

    /// <summary>
    /// Sorts by display order, then code, groups by code, and keeps one item per code: the one with
    /// the lowest display order, with ties broken by ordinal description. Groups come out in order
    /// of first appearance in the sorted sequence, so the result stays sorted by display order. For
    /// example, code X at orders 560 and 565 plus code Y at 562 give X(560), Y(562).
    /// </summary>
    internal static IReadOnlyList<HardwareAssessmentItem> DeduplicateItems(IEnumerable<HardwareAssessmentItem> items)
    {
        return items
            .OrderBy(i => i.DisplayOrder)
            .ThenBy(i => i.Code, StringComparer.Ordinal)
            .GroupBy(i => i.Code, StringComparer.Ordinal)
            .Select(g => g.OrderBy(i => i.DisplayOrder).ThenBy(i => i.Description, StringComparer.Ordinal).First())
            .ToArray();
    }

    /// <summary>
    /// Uses the first action whose type is "flag", ignoring case. A missing or blank message
    /// becomes a fallback naming the rule id; for rule R1 with no flag action, that is "RulePack
    /// rule 'R1' flagged." Both the trimmed message and the fallback then pass through the
    /// normalizer.
    /// </summary>
    private static string GetFlagMessage(RuleResult result)
    {
        RuleAction? flagAction = result.Actions.FirstOrDefault(a =>
            a.Type.Equals("flag", StringComparison.OrdinalIgnoreCase));
        return RulePackDisplayMessageNormalizer.Normalize(
            string.IsNullOrWhiteSpace(flagAction?.Message)
                ? $"RulePack rule '{result.RuleId}' flagged."
                : flagAction.Message!.Trim());
    }

    /// <summary>
    /// Matches exactly, case-sensitively, after trimming, against five values. So "caution" in
    /// lower case is not a warning, and null or blank never is.
    /// </summary>
    private static bool IsSmartStatusWarning(string status)
    {
        if (string.IsNullOrWhiteSpace(status))
            return false;

        string trimmed = status.Trim();
        return trimmed == "Caution" || trimmed == "Bad" || trimmed == "注意" || trimmed == "危険" || trimmed == "要確認";
    }

    /// <summary>
    /// Severity and Source default to null. In this class only the SMART critical item (High) and
    /// rule-pack warnings (Medium) set a severity, and only rule-pack items set a source.
    /// </summary>
    private static HardwareAssessmentItem Item(
        string code,
        AssessmentItemCategory category,
        int displayOrder,
        string title,
        string description,
        AssessmentItemSeverity? severity = null,
        string? source = null)
    {
        return new HardwareAssessmentItem
        {
            Code = code,
            Category = category,
            DisplayOrder = displayOrder,
            Title = title,
            Description = description,
            Severity = severity,
            Source = source
        };
    }
}
