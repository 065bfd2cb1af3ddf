/*
 * Decides whether a rule-pack category counts as hardware, by trimming it and matching it
 * case-insensitively against a fixed set of five names.
 */
namespace PelreNix.Assessment;

using System;
using System.Collections.Generic;
using System.Linq;
using PelreNix;

/// <summary>
/// Hardware-scoped category filter for hardware assessment.
///
/// Hardware categories only: Hardware, Temperature, Memory, Battery, Storage.
/// Win.Spec / Software / Performance / Unknown are excluded.
/// </summary>
internal static class HardwareAssessmentRulePackScope
{
    private static readonly HashSet<string> HardwareCategories = new(StringComparer.OrdinalIgnoreCase)
    {
        "Hardware",
        "Temperature",
        "Memory",
        "Battery",
        "Storage"
    };

    public static bool IsHardwareCategory(string? category)
        => !string.IsNullOrWhiteSpace(category) && HardwareCategories.Contains(category.Trim());

    /// <summary>
    /// A null rule returns false, as does a rule whose Category is not a hardware name.
    /// </summary>
    public static bool IsHardwareCategory(Rule? rule)
        => rule != null && IsHardwareCategory(rule.Category);
}
