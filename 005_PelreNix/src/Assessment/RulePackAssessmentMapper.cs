/*
 * Turns a rule-pack evaluation into one display entry per pack and rule pair. Each entry carries
 * the matching rule definition and whether any action is a flag. Results are ordered by normalized
 * pack name and rule ID, matched against a dictionary built from the supplied packs, and collected
 * as candidates. Pairs that appear more than once are logged once as a set and then collapsed to a
 * single representative, so the output order and content depend on the data and not on the input
 * order.
 */

namespace PelreNix.Assessment;

/// <summary>
/// <see cref="RuleResult"/> から UI 用の評価済み入力へ変換する。<see cref="Rule"/> は参照時のみ解決し、
/// 複製しない。
/// </summary>
public static class RulePackAssessmentMapper
{
    public static IReadOnlyList<RulePackAssessmentEntry> Map(
        RulePackEvaluation evaluation,
        IEnumerable<RulePack> packs)
    {
        // A null evaluation, or one with no results, yields an empty list without reading the
        // packs at all.
        if (evaluation == null || evaluation.Results.Count == 0)
        {
            return Array.Empty<RulePackAssessmentEntry>();
        }

        var ruleLookup = BuildRuleLookup(packs);
        var seenKeys = new HashSet<(string PackId, string RuleId)>();
        var duplicateKeys = new HashSet<(string PackId, string RuleId)>();
        var candidates = new List<RulePackAssessmentEntry>(evaluation.Results.Count);

        foreach (var result in OrderResults(evaluation.Results))
        {
            var packId = NormalizeId(result.PackName);
            var ruleId = NormalizeId(result.RuleId);
            var key = (packId, ruleId);

            // A pair seen a second time goes into the duplicate set, so a pair repeated three
            // times is still logged only once.
            if (!seenKeys.Add(key))
            {
                duplicateKeys.Add(key);
            }

            var hasFlag = result.Actions.Any(a =>
                a.Type.Equals("flag", StringComparison.OrdinalIgnoreCase));

            // When no pack defines the pair, SourceRule stays null and the entry is still kept.
            ruleLookup.TryGetValue(key, out var sourceRule);

            candidates.Add(new RulePackAssessmentEntry
            {
                Result = result,
                SourceRule = sourceRule,
                HasFlag = hasFlag,
            });
        }

        if (duplicateKeys.Count > 0)
        {
            HardwareAssessmentDiffLogger.LogRulePackDuplicateKeys(duplicateKeys);
        }

        return DeduplicateEntries(candidates);
    }

    internal static Dictionary<(string PackId, string RuleId), Rule> BuildRuleLookup(
        IEnumerable<RulePack>? packs)
    {
        var map = new Dictionary<(string PackId, string RuleId), Rule>();
        if (packs == null)
        {
            return map;
        }

        foreach (var pack in packs)
        {
            var packId = NormalizeId(pack.Name);
            foreach (var rule in pack.Rules)
            {
                var ruleId = NormalizeId(rule.Id);
                // Later packs overwrite earlier ones: two packs whose trimmed names are both
                // "Core" with rule "R1" leave only the second rule in the map.
                map[(packId, ruleId)] = rule;
            }
        }

        return map;
    }

    private static IEnumerable<RuleResult> OrderResults(IEnumerable<RuleResult> results)
        => results
            .OrderBy(r => NormalizeId(r.PackName), StringComparer.Ordinal)
            .ThenBy(r => NormalizeId(r.RuleId), StringComparer.Ordinal);

    private static IReadOnlyList<RulePackAssessmentEntry> DeduplicateEntries(
        IEnumerable<RulePackAssessmentEntry> entries)
    {
        // 重複キーは決定的な代表を採用する（入力または辞書順ではない）。
        // 代表は PackId, RuleId, FlagMessage の順で最小の行に固定。
        return entries
            .GroupBy(e => (e.PackId, e.RuleId))
            .Select(g => g
                .OrderBy(e => GetFlagMessage(e), StringComparer.Ordinal)
                .First())
            .OrderBy(e => e.PackId, StringComparer.Ordinal)
            .ThenBy(e => e.RuleId, StringComparer.Ordinal)
            .ToArray();
    }

    private static string GetFlagMessage(RulePackAssessmentEntry entry)
    {
        var flag = entry.Result.Actions
            .FirstOrDefault(a => a.Type.Equals("flag", StringComparison.OrdinalIgnoreCase));
        // Falls back to the rule ID when there is no flag action or its message is blank, so every
        // candidate in a group has a comparable sort key.
        var message = string.IsNullOrWhiteSpace(flag?.Message)
            ? entry.RuleId
            : flag!.Message!.Trim();
        return RulePackDisplayMessageNormalizer.Normalize(message);
    }

    /// <summary>
    /// Blank or null IDs collapse to "unknown", so all unnamed results share one lookup and
    /// duplicate-detection key.
    /// </summary>
    private static string NormalizeId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "unknown" : value.Trim();
}
