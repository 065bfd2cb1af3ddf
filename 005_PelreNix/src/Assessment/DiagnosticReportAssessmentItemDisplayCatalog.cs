/*
 * Maps assessment item codes to a category, a Japanese title and a description. Codes are looked
 * up first in a dictionary built once when the class is first used. Display text can also come
 * from a few code prefixes that cover open-ended code families, but a category comes only from the
 * dictionary. DiagnosticReportCodeResolver calls TryGetDisplayText and uses its own generic
 * wording when this returns false.
 */
using System;
using System.Collections.Generic;

namespace PelreNix.Assessment;

/// <summary>
/// 診断結果終了レポート専用の項目コード→表示名・説明の Catalog。
/// 判定コード自体は変更せず、保存済みスナップショット再読み込み時も利用する。
/// </summary>
internal static class DiagnosticReportAssessmentItemDisplayCatalog
{
    /// <summary>
    /// One dictionary entry: the category returned by TryGetCategory, plus the title and
    /// description returned by TryGetDisplayText.
    /// </summary>
    private sealed record CodeDefinition(
        AssessmentItemCategory Category,
        string Title,
        string Description);

    /// <summary>
    /// Filled once by the static initializer and only read afterwards. Keys compare ordinally, so
    /// case and spelling must match exactly; "SMART.critical.warning" finds nothing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, CodeDefinition> ExactDefinitions = BuildExactDefinitions();

    private static CodeDefinition Def(AssessmentItemCategory category, string title, string description)
        => new(category, title, description);

    private static Dictionary<string, CodeDefinition> BuildExactDefinitions()
    {
        // Indexer-style initializers overwrite a repeated key instead of throwing, so a duplicated
        // code would keep only its later entry. required.smart.critical and smart.critical.warning
        // are separate keys that carry identical text.
        return new Dictionary<string, CodeDefinition>(StringComparer.Ordinal)
        {
            // Required
            ["required.cpu.identity"] = Def(AssessmentItemCategory.Cpu, "CPU識別情報が未取得です", "CPU名などの識別情報を取得できませんでした。"),
            ["required.memory.total"] = Def(AssessmentItemCategory.Memory, "搭載メモリ総容量が未取得です", "搭載メモリ総容量を取得できませんでした。"),
            ["required.storage.detected"] = Def(AssessmentItemCategory.Storage, "システムドライブが検出できません", "システムドライブを検出できませんでした。"),
            ["required.storage.capacity"] = Def(AssessmentItemCategory.Storage, "ストレージ容量が未取得です", "ストレージ容量を取得できませんでした。"),
            ["required.smart.availability"] = Def(AssessmentItemCategory.Smart, "SMART情報が取得できません", "SMART情報を取得できませんでした。"),
            ["required.smart.critical"] = Def(AssessmentItemCategory.Smart, "SMART Critical Warning", "SMART Critical Warning が報告されています。"),

            // SMART
            ["smart.critical.warning"] = Def(AssessmentItemCategory.Smart, "SMART Critical Warning", "SMART Critical Warning が報告されています。"),

            // Memory performance review
            ["warn.memory.bandwidth.below_spec"] = Def(AssessmentItemCategory.Memory, "メモリ帯域の確認推奨", "メモリ読み込み速度が規格の期待値を大幅に下回っています。"),

            // SMART temperature and SSD health
            ["smart.temp.warm"] = Def(AssessmentItemCategory.Smart, "SSD温度の参考情報", "診断時に取得した単発の温度情報です。単発値だけでは通常時や継続的な高温状態を判断できません。"),
            ["smart.temp.smart_warn"] = Def(AssessmentItemCategory.Smart, "SMART温度警告", "SMARTが温度警告を報告しています。"),
            ["smart.status.warning"] = Def(AssessmentItemCategory.Smart, "SMART状態に注意", "SMART状態に注意が必要です。"),
            ["ssd.health.consider"] = Def(AssessmentItemCategory.Smart, "SSD健康状態に注意", "SSD健康状態の確認を推奨します。"),
            ["ssd.health.watch"] = Def(AssessmentItemCategory.Smart, "SSD健康状態を監視", "SSD健康状態を継続的に確認してください。"),

            // SMART reference
            ["smart.power_cycles.reference"] = Def(AssessmentItemCategory.Smart, "電源投入回数の参考情報", "SSDが報告した履歴値です。PC本体の起動回数とは一致しない場合があります。この値だけでは故障や劣化を判断できません。"),

            // Comparison state
            ["comparison.no_previous"] = Def(AssessmentItemCategory.Comparison, "比較対象なし", "新方式で比較できる前回履歴がありません。"),
            ["comparison.failed"] = Def(AssessmentItemCategory.Comparison, "比較失敗", "前回履歴との比較を完了できませんでした。"),

            // Official specifications
            ["info.max_boost.unverified"] = Def(AssessmentItemCategory.Specification, "公式最大ブースト未照合", "公式最大ブーストの照合が完了していません。"),
            ["info.cpu.base_clock.unverified"] = Def(AssessmentItemCategory.Specification, "公式ベースクロック未照合", "公式ベースクロックの照合が完了していません。"),
            ["info.nominal_tbw.missing"] = Def(AssessmentItemCategory.Specification, "公称TBW未取得", "公称TBWの参照情報がありません。OEM向け型番など、参照DBに未登録の場合は未確認となります。"),
            ["info.pc_maker.max_memory.missing"] = Def(AssessmentItemCategory.Specification, "PCメーカー公式最大メモリ未確認", "PCメーカー公式の最大メモリ情報がありません。"),
            ["info.cpu_spec.max_memory.missing"] = Def(AssessmentItemCategory.Specification, "CPU公式最大メモリ未取得", "CPU公式の最大メモリ情報がありません。"),

            // Missing telemetry
            ["info.cpu.temperature.missing"] = Def(AssessmentItemCategory.Temperature, "CPU温度未取得", "CPU温度を取得できませんでした。"),
            ["info.cpu.usage.missing"] = Def(AssessmentItemCategory.Cpu, "CPU使用率未取得", "CPU使用率を取得できませんでした。"),
            ["info.supplement.fetch_failed"] = Def(AssessmentItemCategory.Specification, "補足情報取得失敗", "一部の補足情報取得に失敗しました。"),
        };
    }

    /// <summary>
    /// 現行の項目コードから表示名・説明を取得する。
    /// 既知コードが見つからない場合は false を返す。
    /// </summary>
    public static bool TryGetDisplayText(string code, out string title, out string description)
    {
        // Null, empty and whitespace-only codes throw before any lookup, so the prefix checks
        // below never see a null code.
        ArgumentException.ThrowIfNullOrWhiteSpace(code);

        // Exact keys are checked before prefixes, so a dictionary entry would take precedence over
        // a matching prefix family.
        if (ExactDefinitions.TryGetValue(code, out var definition))
        {
            title = definition.Title;
            description = definition.Description;
            return true;
        }

        // Prefix families give fixed text whatever the suffix is: "rulepack.disk_temp.high" gets
        // the SSD temperature title, and so does any other suffix.
        if (TryGetPrefixDisplayText(code, out title, out description))
        {
            return true;
        }

        // On a miss both out values are empty strings, never null.
        title = string.Empty;
        description = string.Empty;
        return false;
    }

    /// <summary>
    /// 現行の項目コードからカテゴリを取得する。
    /// 既知コードが見つからない場合は false を返す。
    /// </summary>
    public static bool TryGetCategory(string code, out AssessmentItemCategory category)
    {
        // Only exact codes carry a category, so prefix codes such as rulepack.cpu_temp.* return
        // false here even though TryGetDisplayText has text for them. A null code reaches
        // Dictionary.TryGetValue, which throws ArgumentNullException.
        if (ExactDefinitions.TryGetValue(code, out var definition))
        {
            category = definition.Category;
            return true;
        }

        // Cpu is just the value the out parameter gets on a miss; the false return is what tells
        // the caller that no category was found.
        category = AssessmentItemCategory.Cpu;
        return false;
    }

    private static bool TryGetPrefixDisplayText(string code, out string title, out string description)
    {
        // The three mixed families share one generic title. Every prefix ends in a dot, so
        // "rulepack.cpu_temp." does not match "rulepack.cpu_temperature_mixed.x", and the order of
        // these checks cannot change the result.
        if (code.StartsWith("rulepack.cpu_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.disk_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.total_written_mixed.", StringComparison.Ordinal))
        {
            title = "RulePack参考情報";
            description = "診断時に取得された参考情報です。この値だけでは故障や劣化を判断できません。";
            return true;
        }

        if (code.StartsWith("rulepack.cpu_temp.", StringComparison.Ordinal))
        {
            title = "CPU温度の参考情報";
            description = "診断時に取得した単発の温度情報です。単発値だけでは平常時や継続的な高温状態を判断できません。";
            return true;
        }

        if (code.StartsWith("rulepack.disk_temp.", StringComparison.Ordinal))
        {
            title = "SSD温度の参考情報";
            description = "診断時に取得した単発の温度情報です。単発値だけでは通常時や継続的な高温状態を判断できません。";
            return true;
        }

        if (code.StartsWith("rulepack.total_written.", StringComparison.Ordinal))
        {
            title = "SSD総書込量の参考情報";
            description = "SSDが報告した累積書き込み量です。書き込み量だけでは劣化状態や残り寿命を判断できません。";
            return true;
        }

        // Other families, such as rulepack.warning.*, rulepack.unclassified.* and validator.*,
        // fall through to false here even though DiagnosticReportCodeResolver.HasKnownPrefix
        // accepts them.
        title = string.Empty;
        description = string.Empty;
        return false;
    }
}
