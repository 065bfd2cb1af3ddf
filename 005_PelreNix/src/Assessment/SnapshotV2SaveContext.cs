/*
 * Carries the directory a save writes into. The pipeline passes its snapshot directory here.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Explicit destination for the v2 snapshot save pipeline and temporary-file maintenance.
/// </summary>
public sealed record SnapshotV2SaveContext
{
    public required string DestinationDirectory { get; init; }
}
