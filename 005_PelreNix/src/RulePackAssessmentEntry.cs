/*
 * One rule-pack hit prepared for the hardware assessment: the evaluated result, the rule that
 * produced it when a loaded pack defines it, and whether it carries a flag action. The pack and
 * rule ids are the result's names trimmed, with blank ones read as "unknown".
 */
namespace PelreNix;

public sealed class RulePackAssessmentEntry
{
    public required RuleResult Result { get; init; }
    public Rule? SourceRule { get; init; }
    public bool HasFlag { get; init; }

    public string PackId => Normalize(Result.PackName);
    public string RuleId => Normalize(Result.RuleId);

    private static string Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "unknown" : value.Trim();
}
