/*
 * Maps a diagnostic item's Code to localized title and description texts for report output,
 * falling back to stored text or a generic unknown-item text. TryGetKeys looks up the exact-code
 * table first and then a fixed set of rule-pack prefixes, and returns a pair of ReportTextKey
 * values. ResolveTitle and ResolveDescription wrap it in the same order of steps. First comes
 * stored text for the PC-maker memory item, then the catalog key, then stored text for known
 * codes, then stored text that is not a placeholder, and last a resolver text. Nothing here
 * changes the item; it only chooses the string to print.
 */
using System;
using System.Collections.Generic;

namespace PelreNix.Assessment;

/// <summary>
/// 診断項目 Code から、日英レポート用の判定項目名・説明の
/// ReportTextKey を解決するカタログ。
///
/// 項目名・説明は保存済みレポートデータ（JSON Details）の内容であり、判定ロジック
/// 本体（ReportAssessmentAdapter 等）は日本語 Title/Description/Actions を生成し続ける。
/// 本カタログはレポート出力直前（レンダラー・プレビュー API）で Code から解決するための
/// 表示用カタログに過ぎず、Code・Severity・RawValue・日本語 Actions の算出には一切影響しない。
///
/// 整合性検証は ReportLocalizationContractValidator が担う。未登録 Code は
/// TryGetKeys が false を返し、呼び出し側は既存の英字 identifier 補完ロジックへ落とす。
/// ルールパック可変 Code は接頭辞キーで補完する。
/// </summary>
internal static class ReportLocalizedAssessmentCatalog
{
    /// <summary>
    /// The ordinal comparer means codes must match exactly, including case. Each entry pairs a
    /// title key with a description key.
    /// </summary>
    private static readonly Dictionary<string, (ReportTextKey Title, ReportTextKey Description)> ExactKeys =
        new(StringComparer.Ordinal)
        {
            ["required.cpu.identity"] = (ReportTextKey.AssessmentItem_required_cpu_identity_Title, ReportTextKey.AssessmentItem_required_cpu_identity_Description),
            ["required.memory.total"] = (ReportTextKey.AssessmentItem_required_memory_total_Title, ReportTextKey.AssessmentItem_required_memory_total_Description),
            ["required.storage.detected"] = (ReportTextKey.AssessmentItem_required_storage_detected_Title, ReportTextKey.AssessmentItem_required_storage_detected_Description),
            ["required.storage.capacity"] = (ReportTextKey.AssessmentItem_required_storage_capacity_Title, ReportTextKey.AssessmentItem_required_storage_capacity_Description),
            ["required.smart.availability"] = (ReportTextKey.AssessmentItem_required_smart_availability_Title, ReportTextKey.AssessmentItem_required_smart_availability_Description),
            ["required.smart.critical"] = (ReportTextKey.AssessmentItem_required_smart_critical_Title, ReportTextKey.AssessmentItem_required_smart_critical_Description),
            ["smart.critical.warning"] = (ReportTextKey.AssessmentItem_smart_critical_warning_Title, ReportTextKey.AssessmentItem_smart_critical_warning_Description),
            ["warn.memory.bandwidth.below_spec"] = (ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Title, ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Description),
            ["smart.temp.warm"] = (ReportTextKey.AssessmentItem_smart_temp_warm_Title, ReportTextKey.AssessmentItem_smart_temp_warm_Description),
            ["smart.temp.smart_warn"] = (ReportTextKey.AssessmentItem_smart_temp_smart_warn_Title, ReportTextKey.AssessmentItem_smart_temp_smart_warn_Description),
            ["smart.status.warning"] = (ReportTextKey.AssessmentItem_smart_status_warning_Title, ReportTextKey.AssessmentItem_smart_status_warning_Description),
            ["ssd.health.consider"] = (ReportTextKey.AssessmentItem_ssd_health_consider_Title, ReportTextKey.AssessmentItem_ssd_health_consider_Description),
            ["ssd.health.watch"] = (ReportTextKey.AssessmentItem_ssd_health_watch_Title, ReportTextKey.AssessmentItem_ssd_health_watch_Description),
            ["smart.power_cycles.reference"] = (ReportTextKey.AssessmentItem_smart_power_cycles_reference_Title, ReportTextKey.AssessmentItem_smart_power_cycles_reference_Description),
            ["comparison.no_previous"] = (ReportTextKey.AssessmentItem_comparison_no_previous_Title, ReportTextKey.AssessmentItem_comparison_no_previous_Description),
            ["comparison.failed"] = (ReportTextKey.AssessmentItem_comparison_failed_Title, ReportTextKey.AssessmentItem_comparison_failed_Description),
            ["info.max_boost.unverified"] = (ReportTextKey.AssessmentItem_info_max_boost_unverified_Title, ReportTextKey.AssessmentItem_info_max_boost_unverified_Description),
            ["info.cpu.base_clock.unverified"] = (ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Title, ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Description),
            ["info.nominal_tbw.missing"] = (ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Title, ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Description),
            ["info.pc_maker.max_memory.missing"] = (ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Title, ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Description),
            ["info.cpu_spec.max_memory.missing"] = (ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Title, ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Description),
            ["info.cpu.temperature.missing"] = (ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Title, ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Description),
            ["info.cpu.usage.missing"] = (ReportTextKey.AssessmentItem_info_cpu_usage_missing_Title, ReportTextKey.AssessmentItem_info_cpu_usage_missing_Description),
            ["info.supplement.fetch_failed"] = (ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Title, ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Description),
        };

    /// <summary>
    /// Code が完全一致キー（ExactKeys）または既知のルールパック接頭辞に該当するとき、
    /// 対応する項目名・説明の ReportTextKey ペアを返す。
    /// 該当しなければ false を返し、titleKey / descriptionKey は Report_TitleSuffix を入れる。
    /// </summary>
    public static bool TryGetKeys(string code, out ReportTextKey titleKey, out ReportTextKey descriptionKey)
    {
        // Example: required.memory.total is found directly here, while rulepack.cpu_temp.high
        // misses this table and is tried against the prefixes.
        if (ExactKeys.TryGetValue(code, out var pair))
        {
            titleKey = pair.Title;
            descriptionKey = pair.Description;
            return true;
        }

        if (TryGetPrefixKeys(code, out titleKey, out descriptionKey))
            return true;

        // On a miss, both out keys hold Report_TitleSuffix only because out parameters must be
        // assigned. Callers must rely on the return value, not on these keys.
        titleKey = ReportTextKey.Report_TitleSuffix;
        descriptionKey = ReportTextKey.Report_TitleSuffix;
        return false;
    }

    /// <summary>
    /// ルールパック可変 Code 群を接頭辞で対応キーに解決する。
    /// _mixed 接頭辞を最初に判定する。
    /// </summary>
    private static bool TryGetPrefixKeys(string code, out ReportTextKey titleKey, out ReportTextKey descriptionKey)
    {
        // Each prefix includes its trailing dot, so a bare code such as rulepack.cpu_temp with no
        // suffix matches none of them. The three mixed families share one title key and one
        // description key.
        if (code.StartsWith("rulepack.cpu_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.disk_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.total_written_mixed.", StringComparison.Ordinal))
        {
            titleKey = ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Title;
            descriptionKey = ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Description;
            return true;
        }

        if (code.StartsWith("rulepack.cpu_temp.", StringComparison.Ordinal))
        {
            titleKey = ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Title;
            descriptionKey = ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Description;
            return true;
        }

        if (code.StartsWith("rulepack.disk_temp.", StringComparison.Ordinal))
        {
            titleKey = ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Title;
            descriptionKey = ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Description;
            return true;
        }

        if (code.StartsWith("rulepack.total_written.", StringComparison.Ordinal))
        {
            titleKey = ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Title;
            descriptionKey = ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Description;
            return true;
        }

        titleKey = ReportTextKey.Report_TitleSuffix;
        descriptionKey = ReportTextKey.Report_TitleSuffix;
        return false;
    }

    /// <summary>
    /// 項目名を解決する（HTML/CSV/PDF/Preview 共通の単一経路）。
    ///
    /// 判定不能メモリ上限説明は、保存済み入力・保存済み結果（Title/Description が
    /// 保存時確定文言を持つ）を再利用するため、本カタログの解決より先に保存値を返す。
    /// 未知 Code で Title が構造キー以外の非空値ならそれを返し、
    /// 英字ジェネリック化を防ぐ。
    /// </summary>
    public static string ResolveTitle(IDiagnosticReportTextResolver resolver, DiagnosticReportItem item)
    {
        // The PC-maker memory code is also in ExactKeys, so this stored-text check must run first
        // or the catalog text would replace the stored wording. It applies only when both Title
        // and Description are non-blank, which keeps the title and description coming from the
        // same source.
        if (UsesStoredPcMakerMaxMemoryText(item))
            return item.Title;

        // The description key is discarded here, because ResolveDescription repeats the same
        // lookup.
        if (TryGetKeys(item.Code, out var titleKey, out _))
            return resolver.Get(titleKey);

        // A code that the code resolver recognizes but this catalog lacks keeps its stored title
        // as is, even if that title equals the placeholder checked below.
        if (DiagnosticReportCodeResolver.IsKnownCode(item.Code) && !string.IsNullOrWhiteSpace(item.Title))
            return item.Title;

        // For unrecognized codes, the fixed Japanese placeholder title is treated as empty.
        // Example: an unknown code with exactly that title falls through to
        // CodeResolver_UnknownTitle, while any other non-blank title is printed unchanged.
        if (!string.IsNullOrWhiteSpace(item.Title)
            && !string.Equals(item.Title, "保存時の判定項目", StringComparison.Ordinal))
        {
            return item.Title;
        }

        return resolver.Get(ReportTextKey.CodeResolver_UnknownTitle);
    }

    /// <summary>
    /// 項目の説明文（Description）を解決する（項目名解決と同一方針）。
    /// </summary>
    public static string ResolveDescription(IDiagnosticReportTextResolver resolver, DiagnosticReportItem item)
    {
        if (UsesStoredPcMakerMaxMemoryText(item))
            return item.Description;

        // This is the same catalog lookup as in ResolveTitle, keeping only the description key.
        if (TryGetKeys(item.Code, out _, out var descriptionKey))
            return resolver.Get(descriptionKey);

        if (DiagnosticReportCodeResolver.IsKnownCode(item.Code) && !string.IsNullOrWhiteSpace(item.Description))
            return item.Description;

        // The structured description that DiagnosticReportCodeResolver builds for this code is
        // compared exactly. A stored description equal to it counts as a placeholder and is
        // replaced by the localized format below, which receives the raw Code.
        var unknownStructured = DiagnosticReportCodeResolver.BuildUnknownCodeDescription(item.Code);
        if (!string.IsNullOrWhiteSpace(item.Description)
            && !string.Equals(item.Description, unknownStructured, StringComparison.Ordinal))
        {
            return item.Description;
        }

        return resolver.Format(ReportTextKey.Format_CodeResolver_UnknownDescription, item.Code);
    }

    private static bool UsesStoredPcMakerMaxMemoryText(DiagnosticReportItem item)
    {
        // Plain == on strings compares ordinally, so the code must match exactly, including case.
        return item.Code == "info.pc_maker.max_memory.missing"
            && !string.IsNullOrWhiteSpace(item.Title)
            && !string.IsNullOrWhiteSpace(item.Description);
    }
}
