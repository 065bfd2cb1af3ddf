/*
 * Carries the current snapshot's id and identity, plus the candidate file paths to search for an
 * earlier snapshot.
 */
using System.Collections.Generic;

namespace PelreNix.Assessment;

public sealed record SnapshotComparisonRequest
{
    public required string CurrentSnapshotId { get; init; }
    public required SnapshotV2Identity CurrentIdentity { get; init; }
    public required IReadOnlyList<string> CandidatePaths { get; init; }
    public string? CurrentSourcePath { get; init; }
}
