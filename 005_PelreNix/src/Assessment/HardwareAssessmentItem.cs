/*
 * Holds one assessment finding as immutable data, with a required code, title and description and
 * optional category, order, source and severity.
 */
namespace PelreNix.Assessment;

/// <summary>
/// UI-independent assessment finding.
/// </summary>
public sealed class HardwareAssessmentItem
{
    /// <summary>Stable code.</summary>
    public required string Code { get; init; }

    public AssessmentItemCategory Category { get; init; }

    /// <summary>Short label for UI list.</summary>
    public required string Title { get; init; }

    /// <summary>Full description.</summary>
    public required string Description { get; init; }

    /// <summary>
    /// Defaults to 0 when not set. This type does not check that values are unique.
    /// </summary>
    public int DisplayOrder { get; init; }

    /// <summary>Optional source id.</summary>
    public string? Source { get; init; }

    /// <summary>Optional severity.</summary>
    public AssessmentItemSeverity? Severity { get; init; }
}
