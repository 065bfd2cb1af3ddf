/*
 * Carries the values needed to build a saved snapshot document. The id, label, creation time and
 * version numbers are required members, so an object initializer that leaves any of them out does
 * not compile, while the hardware, identity, comparison, compatibility and stored-result sections
 * may be omitted.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PelreNix.Assessment;

public sealed record SnapshotV2CreationContext
{
    public required string SnapshotId { get; init; }

    public required string Label { get; init; }

    public required DateTimeOffset CreatedAt { get; init; }

    public required string AppVersion { get; init; }

    public required int AssessmentModelVersion { get; init; }

    public required int TextBundleVersion { get; init; }

    public SnapshotV2HardwareMetadata HardwareMetadata { get; init; }

    public SnapshotV2Identity Identity { get; init; }

    public SnapshotV2ComparisonData ComparisonData { get; init; }

    public SnapshotV2Compatibility Compatibility { get; init; }

    public SnapshotV2StoredComparisonResult StoredComparisonResult { get; init; }
}
