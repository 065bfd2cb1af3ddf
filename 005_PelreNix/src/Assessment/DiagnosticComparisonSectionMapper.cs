/*
 * Converts a comparison snapshot into the report's comparison section.
 * SnapshotComparisonMetadataResolver supplies the state and detail code, and each field comparison
 * becomes a display row with invariant-culture text.
 */
namespace PelreNix.Assessment;

internal static class DiagnosticComparisonSectionMapper
{
    public static DiagnosticComparisonSection? Map(DiagnosticComparisonSnapshot? snapshot)
    {
        if (snapshot is null)
        {
            return null;
        }

        var metadata = SnapshotComparisonMetadataResolver.Resolve(snapshot.SelectionResult, snapshot.ComparisonResult);
        var comparison = snapshot.ComparisonResult;
        // When the comparison result is null the section still carries metadata but has an empty
        // row list.
        var rows = comparison?.FieldComparisons.Select(MapRow).ToArray() ?? System.Array.Empty<DiagnosticComparisonRow>();
        return new DiagnosticComparisonSection(
            metadata.ComparisonState,
            metadata.ComparisonDetailCode,
            snapshot.EvaluatedAt,
            comparison?.PreviousSnapshotId,
            comparison?.PreviousSavedAt,
            rows,
            false);
    }

    /// <summary>
    /// Numeric counters take precedence; when a counter is null the identity string is shown
    /// instead.
    /// </summary>
    private static DiagnosticComparisonRow MapRow(SnapshotFieldComparison field)
        => new(
            field.FieldKind,
            field.Status,
            FormatCounter(field.PreviousCounter) ?? field.PreviousIdentity,
            FormatCounter(field.CurrentCounter) ?? field.CurrentIdentity,
            FormatDelta(field),
            field.AnomalyReason);

    private static string? FormatCounter(ulong? value)
        => value?.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Delta text falls back from signed delta to percentage delta, then to "0" only for Unchanged
    /// fields; a changed field with neither delta gets null.
    /// </summary>
    private static string? FormatDelta(SnapshotFieldComparison field)
        => field.SignedDelta?.ToString(System.Globalization.CultureInfo.InvariantCulture)
           ?? field.PercentageDelta?.ToString(System.Globalization.CultureInfo.InvariantCulture)
           ?? (field.Status == SnapshotFieldComparisonStatus.Unchanged ? "0" : null);
}
