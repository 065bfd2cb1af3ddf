/*
 * Classifies a rule by the fields its conditions test, so callers can decide how to display rules
 * about CPU temperature, disk temperature or SMART total written. Each field family has a
 * "contains" test, where any condition matches, and an "only" test, where every condition matches.
 * The Rule overloads unwrap the conditions and delegate to the list overloads, and a "mixed" rule
 * contains the field alongside other fields. Field names are compared trimmed and
 * case-insensitively, and a null or empty condition list answers false to every test.
 */

namespace PelreNix.Assessment;

/// <summary>
/// Rule Pack のルール構造に基づいて、表示制御の決定に使う分類を行う。
/// </summary>
public static class RulePackRuleClassifier
{
    public const string CpuTemperatureField = "CpuTemperature";
    public const string DiskTemperatureField = "DiskTemperature";
    public const string SmartTotalWrittenField = "SmartTotalWritten";
    /// <summary>
    /// Both spellings count as the SMART total-written field; see IsSmartTotalWrittenField.
    /// </summary>
    public const string SmartTotalWrittenGbField = "SmartTotalWrittenGB";

    public static bool ContainsCpuTemperatureCondition(Rule? rule) =>
        ContainsCpuTemperatureCondition(rule?.Conditions);

    public static bool IsSmartTotalWrittenOnlyRule(Rule? rule) =>
        IsSmartTotalWrittenOnlyRule(rule?.Conditions);

    public static bool ContainsSmartTotalWrittenCondition(Rule? rule) =>
        ContainsSmartTotalWrittenCondition(rule?.Conditions);

    /// <summary>
    /// Example: conditions on SmartTotalWritten and DiskTemperature make the rule mixed, while
    /// conditions only on SmartTotalWrittenGB make it total-written-only and not mixed.
    /// </summary>
    public static bool IsMixedSmartTotalWrittenRule(Rule? rule) =>
        ContainsSmartTotalWrittenCondition(rule) && !IsSmartTotalWrittenOnlyRule(rule);

    public static bool IsDiskTemperatureOnlyRule(Rule? rule) =>
        IsDiskTemperatureOnlyRule(rule?.Conditions);

    public static bool ContainsDiskTemperatureCondition(Rule? rule) =>
        ContainsDiskTemperatureCondition(rule?.Conditions);

    public static bool IsMixedDiskTemperatureRule(Rule? rule) =>
        ContainsDiskTemperatureCondition(rule) && !IsDiskTemperatureOnlyRule(rule);

    public static bool IsCpuTemperatureOnlyRule(Rule? rule) =>
        IsCpuTemperatureOnlyRule(rule?.Conditions);

    /// <summary>
    /// The RuleResult itself is not inspected. With a source rule, that rule's conditions decide.
    /// Without one, the call reaches the list overload with either null or an empty array, and both
    /// return false.
    /// </summary>
    public static bool ContainsCpuTemperatureCondition(RuleResult? ruleResult, Rule? sourceRule)
    {
        if (sourceRule != null)
        {
            return ContainsCpuTemperatureCondition(sourceRule);
        }

        return ContainsCpuTemperatureCondition(ruleResult == null ? null : Array.Empty<RuleCondition>());
    }

    public static bool ContainsCpuTemperatureCondition(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            // A null condition or a blank field is skipped rather than failing, because
            // IsCpuTemperatureField returns false for it.
            if (IsCpuTemperatureField(condition?.Field))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An empty list does not count as "only CPU temperature"; without this check a rule with no
    /// conditions would pass the all-match loop vacuously.
    /// </summary>
    public static bool IsCpuTemperatureOnlyRule(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            // A null condition counts as a non-matching field, so it makes the rule not CPU-only.
            if (!IsCpuTemperatureField(condition?.Field))
            {
                return false;
            }
        }

        return true;
    }

    public static bool ContainsSmartTotalWrittenCondition(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            if (IsSmartTotalWrittenField(condition?.Field))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsDiskTemperatureOnlyRule(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            if (!IsDiskTemperatureField(condition?.Field))
            {
                return false;
            }
        }

        return true;
    }

    public static bool ContainsDiskTemperatureCondition(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            if (IsDiskTemperatureField(condition?.Field))
            {
                return true;
            }
        }

        return false;
    }

    internal static bool IsDiskTemperatureField(string? field)
    {
        if (string.IsNullOrWhiteSpace(field))
        {
            return false;
        }

        // Trimming first lets " diskTemperature " match DiskTemperatureField.
        return field.Trim().Equals(DiskTemperatureField, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsSmartTotalWrittenOnlyRule(IReadOnlyList<RuleCondition>? conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        foreach (var condition in conditions)
        {
            // このルールは SMART 総書き込み量に関する表示のみ特別扱いしたい。
            if (!IsSmartTotalWrittenField(condition?.Field))
            {
                return false;
            }
        }

        return true;
    }

    internal static bool IsSmartTotalWrittenField(string? field)
    {
        if (string.IsNullOrWhiteSpace(field))
        {
            return false;
        }

        // Example: " smarttotalwrittengb " is trimmed and matches SmartTotalWrittenGbField
        // ignoring case, so the result is true.
        var trimmed = field.Trim();
        return trimmed.Equals(SmartTotalWrittenField, StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals(SmartTotalWrittenGbField, StringComparison.OrdinalIgnoreCase);
    }

    internal static bool IsCpuTemperatureField(string? field)
    {
        if (string.IsNullOrWhiteSpace(field))
        {
            return false;
        }

        return field.Trim().Equals(CpuTemperatureField, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when at least one condition tests CPU temperature and at least one other condition
    /// tests something else, including a null or blank field.
    /// </summary>
    public static bool IsMixedCpuTemperatureRule(Rule? rule) =>
        ContainsCpuTemperatureCondition(rule) && !IsCpuTemperatureOnlyRule(rule);
}
