/*
 * Rebuilds the comparison section of a saved Snapshot v2 from the breakdown stored in the
 * document, without running the comparison again, and collects a warning for everything it had to
 * drop. Restore needs HardwareMetadata, whose state and detail code head every section it returns.
 * An invalid or absent stored section, or an unparsable ComparedAt, falls back to a metadata-only
 * section with no rows, stamped with the caller's fallback time. Otherwise MapRow, FormatCounter
 * and FormatDelta turn each accepted row into display strings, and a final file-system check warns
 * when the referenced previous snapshot is gone.
 */
using System.IO;
using System.Globalization;

namespace PelreNix.Assessment;

/// <summary>
/// 保存済みローカル Snapshot v2 の比較内訳を <see cref="DiagnosticComparisonSection"/> へ復元する（比較エンジン非再実行）。
/// </summary>
internal static class SnapshotV2StoredComparisonRestore
{
    public static SnapshotV2StoredComparisonRestoreResult Restore(
        SnapshotV2Document document,
        DateTimeOffset fallbackEvaluatedAt,
        string? currentSnapshotSourcePath)
    {
        // Checked before anything else, so a document without metadata throws even when its
        // comparison section is also flagged invalid.
        var metadata = document.HardwareMetadata
            ?? throw new InvalidOperationException("Snapshot v2 requires HardwareMetadata.");

        // Shared by every return path; warnings only accumulate and reach the caller alongside the
        // section.
        var warnings = new List<DiagnosticOutputWarning>();

        if (document.StoredComparisonSectionInvalid)
        {
            warnings.Add(new DiagnosticOutputWarning(
                "StoredComparisonSectionInvalid",
                "Stored comparison result section is invalid and was not restored."));

            return new SnapshotV2StoredComparisonRestoreResult
            {
                Section = BuildMetadataOnlySection(metadata, fallbackEvaluatedAt, storedComparisonSectionValid: false),
                Warnings = warnings,
            };
        }

        var stored = document.StoredComparisonResult;
        // An absent stored section is not treated as an error: it yields the metadata-only section
        // without adding any warning, unlike the two invalid cases around it.
        if (stored is null)
        {
            return new SnapshotV2StoredComparisonRestoreResult
            {
                Section = BuildMetadataOnlySection(metadata, fallbackEvaluatedAt, storedComparisonSectionValid: false),
                Warnings = warnings,
            };
        }

        // Only ComparedAt is parsed here; PreviousSavedAt is passed through as the stored text.
        if (!DiagnosticReportTimestampParser.TryParseRequiredOffset(stored.ComparedAt, out var comparedAt))
        {
            warnings.Add(new DiagnosticOutputWarning(
                "StoredComparisonSectionInvalid",
                "Stored comparison ComparedAt is invalid."));

            return new SnapshotV2StoredComparisonRestoreResult
            {
                Section = BuildMetadataOnlySection(metadata, fallbackEvaluatedAt, storedComparisonSectionValid: false),
                Warnings = warnings,
            };
        }

        var rows = new List<DiagnosticComparisonRow>();
        // Rows already dropped while the document was read are reported first, so their warnings
        // come before those for rows rejected below.
        foreach (var skipped in document.StoredComparisonSkippedRowDescriptors)
        {
            warnings.Add(new DiagnosticOutputWarning(
                "StoredComparisonRowSkipped",
                $"Skipped stored comparison row for field '{skipped}'."));
        }

        foreach (var row in stored.Rows)
        {
            // A row with any undefined enum value is dropped on its own and reported, while the
            // rest of the section is still restored.
            if (!SnapshotV2StoredComparisonEnums.IsDefinedKnownFieldKind(row.FieldKind) ||
                !SnapshotV2StoredComparisonEnums.IsDefinedKnownFieldStatus(row.Status) ||
                !SnapshotV2StoredComparisonEnums.IsDefinedKnownAnomalyReason(row.AnomalyReason))
            {
                warnings.Add(new DiagnosticOutputWarning(
                    "StoredComparisonRowSkipped",
                    $"Skipped stored comparison row for field '{row.FieldKind}'."));
                continue;
            }

            rows.Add(MapRow(row));
        }

        // The file check runs only when an id is present, and TryResolvePreviousSnapshotMissing
        // returns false whenever the current file's directory is unknown, so no warning is raised
        // in that case.
        if (!string.IsNullOrWhiteSpace(stored.PreviousSnapshotId) &&
            TryResolvePreviousSnapshotMissing(currentSnapshotSourcePath, stored.PreviousSnapshotId))
        {
            warnings.Add(new DiagnosticOutputWarning(
                "PreviousSnapshotReferenceNotFound",
                "Referenced previous snapshot file was not found."));
        }

        // State and detail code come from the hardware metadata rather than the stored engine
        // status, and the parsed ComparedAt becomes the section's time.
        return new SnapshotV2StoredComparisonRestoreResult
        {
            Section = new DiagnosticComparisonSection(
                metadata.ComparisonState,
                metadata.ComparisonDetailCode,
                comparedAt,
                stored.PreviousSnapshotId,
                stored.PreviousSavedAt,
                rows,
                storedComparisonSectionValid: true),
            Warnings = warnings,
        };
    }

    private static DiagnosticComparisonSection BuildMetadataOnlySection(
        SnapshotV2HardwareMetadata metadata,
        DateTimeOffset evaluatedAt,
        bool storedComparisonSectionValid) =>
        new(
            metadata.ComparisonState,
            metadata.ComparisonDetailCode,
            evaluatedAt,
            previousSnapshotId: null,
            previousSavedAt: null,
            rows: Array.Empty<DiagnosticComparisonRow>(),
            storedComparisonSectionValid: storedComparisonSectionValid);

    /// <summary>
    /// Returns true only when a directory is known and no file named after the id exists beside the
    /// current snapshot; for example, an id abc checks abc.json in that directory.
    /// </summary>
    private static bool TryResolvePreviousSnapshotMissing(string? currentSnapshotSourcePath, string previousSnapshotId)
    {
        if (string.IsNullOrWhiteSpace(currentSnapshotSourcePath))
        {
            return false;
        }

        var directory = Path.GetDirectoryName(currentSnapshotSourcePath);
        if (string.IsNullOrWhiteSpace(directory))
        {
            return false;
        }

        var candidate = Path.Combine(directory, previousSnapshotId + ".json");
        return !File.Exists(candidate);
    }

    /// <summary>
    /// On each side the counter wins over the identity text: a PreviousCounter of 1200 becomes
    /// "1200" and PreviousIdentity is ignored, and only a null counter falls back to the identity
    /// string.
    /// </summary>
    private static DiagnosticComparisonRow MapRow(SnapshotV2StoredComparisonRow row) =>
        new(
            row.FieldKind,
            row.Status,
            FormatCounter(row.PreviousCounter) ?? row.PreviousIdentity,
            FormatCounter(row.CurrentCounter) ?? row.CurrentIdentity,
            FormatDelta(row),
            row.AnomalyReason);

    private static string? FormatCounter(ulong? value) =>
        value?.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Picks the first delta available: SignedDelta (-5 gives "-5"), then PercentageDelta, then "0"
    /// for an Unchanged row that stored neither, else null.
    /// </summary>
    private static string? FormatDelta(SnapshotV2StoredComparisonRow row) =>
        row.SignedDelta is { } signedDelta
            ? signedDelta.ToString(CultureInfo.InvariantCulture)
            : row.PercentageDelta is { } percentageDelta
                ? percentageDelta.ToString(CultureInfo.InvariantCulture)
                : row.Status == SnapshotFieldComparisonStatus.Unchanged
                    ? "0"
                    : null;
}

internal sealed class SnapshotV2StoredComparisonRestoreResult
{
    public required DiagnosticComparisonSection Section { get; init; }

    public required IReadOnlyList<DiagnosticOutputWarning> Warnings { get; init; }
}
