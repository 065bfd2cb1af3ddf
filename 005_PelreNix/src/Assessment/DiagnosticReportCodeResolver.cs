/*
 * Turns a HardwareAssessmentItem into a DiagnosticReportItem of one of three item types, choosing
 * its title, description, report category and evidence kind. Text comes from the item when it is
 * non-blank and from DiagnosticReportAssessmentItemDisplayCatalog when it is blank. Codes the
 * catalog cannot describe get a generic title and a description quoting the raw code, unless
 * IsKnownCode accepts the code and the item supplies its own text. IsKnownCode repeats the
 * catalog's exact code list and adds a wider prefix list, so the two lists have to change
 * together.
 */
using System;

namespace PelreNix.Assessment;

/// <summary>
/// 診断判定コードからレポート項目を組み立てる。日本語表示の辞書は <see cref="DiagnosticReportAssessmentItemDisplayCatalog"/> にある。
///
/// 方針:
/// - 項目に Title / Description があればそれを優先し、空の場合は辞書の文言を使う。
/// - 辞書にないコードで、既知コードでもない場合は汎用の表示名と説明に置き換える。
/// </summary>
public static class DiagnosticReportCodeResolver
{
    /// <summary>
    /// Used as the title whenever neither the catalog nor the item can supply one under MapItem's
    /// rules.
    /// </summary>
    public const string UnknownCodeTitle = "保存時の判定項目";

    /// <summary>
    /// The three public factories differ only in the item type they pass to MapItem, and all of
    /// them throw on a null item or a blank code.
    /// </summary>
    public static DiagnosticReportItem FromConfirmationItem(HardwareAssessmentItem item)
    {
        return MapItem(item, DiagnosticReportItemType.Confirmation);
    }

    public static DiagnosticReportItem FromUnconfirmedItem(HardwareAssessmentItem item)
    {
        return MapItem(item, DiagnosticReportItemType.Unconfirmed);
    }

    public static DiagnosticReportItem FromInformationalItem(HardwareAssessmentItem item)
    {
        return MapItem(item, DiagnosticReportItemType.Informational);
    }

    /// <summary>
    /// A blank code is never known. Otherwise a code is known if it is one of the catalog's exact
    /// codes or starts with a prefix from HasKnownPrefix; "validator.drive.x" is known even though
    /// the catalog has no text for it.
    /// </summary>
    public static bool IsKnownCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return false;
        }

        return code switch
        {
            "required.cpu.identity" or
            "required.memory.total" or
            "required.storage.detected" or
            "required.storage.capacity" or
            "required.smart.availability" or
            "required.smart.critical" or
            "smart.critical.warning" or
            "warn.memory.bandwidth.below_spec" or
            "smart.temp.warm" or
            "smart.temp.smart_warn" or
            "smart.status.warning" or
            "ssd.health.consider" or
            "ssd.health.watch" or
            "smart.power_cycles.reference" or
            "comparison.no_previous" or
            "comparison.failed" or
            "info.max_boost.unverified" or
            "info.cpu.base_clock.unverified" or
            "info.nominal_tbw.missing" or
            "info.pc_maker.max_memory.missing" or
            "info.cpu_spec.max_memory.missing" or
            "info.cpu.temperature.missing" or
            "info.cpu.usage.missing" or
            "info.supplement.fetch_failed" => true,

            _ => HasKnownPrefix(code)
        };
    }

    /// <summary>
    /// Returns two lines joined by Environment.NewLine, the second being "Code: " plus the code
    /// exactly as given, for example "Code: rulepack.unclassified.a".
    /// </summary>
    public static string BuildUnknownCodeDescription(string code)
    {
        return "現在のバージョンでは詳細説明を表示できません" + Environment.NewLine +
               "Code: " + code;
    }

    private static DiagnosticReportItem MapItem(HardwareAssessmentItem item, DiagnosticReportItemType itemType)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Whitespace-only codes are rejected here with the item's parameter name, before the
        // catalog would throw its own exception for them.
        if (string.IsNullOrWhiteSpace(item.Code))
        {
            throw new ArgumentException("Assessment item code is required.", nameof(item));
        }

        string title;
        string description;

        // On a catalog hit, item text wins field by field: an item with a title but a blank
        // description shows its own title and the catalog's description.
        if (DiagnosticReportAssessmentItemDisplayCatalog.TryGetDisplayText(item.Code, out var generatedTitle, out var generatedDescription))
        {
            title = string.IsNullOrWhiteSpace(item.Title) ? generatedTitle : item.Title;
            description = string.IsNullOrWhiteSpace(item.Description) ? generatedDescription : item.Description;
        }
        else
        {
            // On a catalog miss, title and description are chosen separately. A known code keeps
            // whichever of its item fields is non-blank, and a blank field falls back to the
            // generic wording. For code "foo.bar" with title "X", IsKnownCode is false, so the
            // title becomes UnknownCodeTitle and the description quotes "foo.bar".
            var isKnownCode = IsKnownCode(item.Code);
            title = isKnownCode && !string.IsNullOrWhiteSpace(item.Title) ? item.Title : UnknownCodeTitle;
            description = isKnownCode && !string.IsNullOrWhiteSpace(item.Description) ? item.Description : BuildUnknownCodeDescription(item.Code);
        }

        // Category comes only from item.Category, while the evidence kind depends mainly on the
        // code prefix, so the two can disagree for the same item.
        return new DiagnosticReportItem(
            item.Code,
            title,
            description,
            MapCategory(item.Category),
            itemType,
            MapEvidenceKind(item),
            null);
    }

    /// <summary>
    /// Every prefix ends in a dot, so "rulepack.cpu_temp" on its own, or
    /// "rulepack.cpu_temperature.x", does not match.
    /// </summary>
    private static bool HasKnownPrefix(string code)
    {
        return code.StartsWith("rulepack.cpu_temp.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.cpu_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.disk_temp.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.disk_temperature_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.total_written.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.total_written_mixed.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.warning.", StringComparison.Ordinal)
            || code.StartsWith("rulepack.unclassified.", StringComparison.Ordinal)
            || code.StartsWith("validator.drive.", StringComparison.Ordinal)
            || code.StartsWith("validator.memory.", StringComparison.Ordinal);
    }

    /// <summary>
    /// Only Smart and Specification get their own report categories. Every other listed value, and
    /// any unlisted one, goes to Hardware.
    /// </summary>
    private static DiagnosticReportCategory MapCategory(AssessmentItemCategory category)
    {
        return category switch
        {
            AssessmentItemCategory.Cpu => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.Memory => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.Storage => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.Smart => DiagnosticReportCategory.Smart,
            AssessmentItemCategory.Comparison => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.Specification => DiagnosticReportCategory.OfficialSpecifications,
            AssessmentItemCategory.Validator => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.RulePack => DiagnosticReportCategory.Hardware,
            AssessmentItemCategory.Temperature => DiagnosticReportCategory.Hardware,
            _ => DiagnosticReportCategory.Hardware,
        };
    }

    /// <summary>
    /// The code prefix is checked before the category, in this order: a code starting with "info."
    /// gets Spec whatever its item category is. Only codes with none of the five prefixes fall back
    /// to the category, and Cpu, Memory and Storage then give Other.
    /// </summary>
    private static DiagnosticEvidenceKind MapEvidenceKind(HardwareAssessmentItem item)
    {
        if (item.Code.StartsWith("required.", StringComparison.Ordinal))
        {
            return DiagnosticEvidenceKind.Required;
        }

        if (item.Code.StartsWith("rulepack.", StringComparison.Ordinal))
        {
            return DiagnosticEvidenceKind.RulePack;
        }

        if (item.Code.StartsWith("validator.", StringComparison.Ordinal))
        {
            return DiagnosticEvidenceKind.Validator;
        }

        if (item.Code.StartsWith("comparison.", StringComparison.Ordinal))
        {
            return DiagnosticEvidenceKind.Comparison;
        }

        if (item.Code.StartsWith("info.", StringComparison.Ordinal))
        {
            return DiagnosticEvidenceKind.Spec;
        }

        return item.Category switch
        {
            AssessmentItemCategory.Smart => DiagnosticEvidenceKind.Smart,
            AssessmentItemCategory.Temperature => DiagnosticEvidenceKind.Temperature,
            AssessmentItemCategory.Specification => DiagnosticEvidenceKind.Spec,
            AssessmentItemCategory.Comparison => DiagnosticEvidenceKind.Comparison,
            AssessmentItemCategory.Validator => DiagnosticEvidenceKind.Validator,
            AssessmentItemCategory.RulePack => DiagnosticEvidenceKind.RulePack,
            _ => DiagnosticEvidenceKind.Other,
        };
    }
}
