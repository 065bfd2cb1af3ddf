/*
 * Holds display fields for a version-one snapshot; AssessmentKind defaults to LegacyV1, the
 * strings default to empty, and OriginalSchemaVersion stays null unless set.
 */
using PelreNix.Assessment;

namespace PelreNix.Contracts;

/// <summary>
/// View model for a legacy (V1) snapshot.
/// </summary>
public sealed class LegacySnapshotView
{
    public SnapshotAssessmentKind AssessmentKind { get; init; }
        = SnapshotAssessmentKind.LegacyV1;

    public LegacySnapshotHealthStatus LegacyHealthStatus { get; init; } = default;

    public string LegacyHealthStatusText { get; init; } = "";

    public string Id { get; init; } = "";

    public string Label { get; init; } = "";

    public string CreatedAt { get; init; } = "";

    public string SourcePath { get; init; } = "";

    public int? OriginalSchemaVersion { get; init; }
}
