/*
 * Outcome of SnapshotIdentityBuilder.Build: a status, an optional identity and a confidence.
 * Success results may still hold a null identity. Pepper failures are translated into build
 * statuses and always carry None confidence.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotIdentityBuildResult
{
    private SnapshotIdentityBuildResult(
        SnapshotIdentityBuildStatus status,
        SnapshotV2Identity? identity,
        IdentityConfidence confidence)
    {
        Status = status;
        Identity = identity;
        Confidence = confidence;
    }

    public SnapshotIdentityBuildStatus Status { get; }

    public SnapshotV2Identity? Identity { get; }

    public IdentityConfidence Confidence { get; }

    /// <summary>
    /// IsSuccess is true even when Identity is null, so callers must check Identity separately.
    /// </summary>
    public bool IsSuccess => Status == SnapshotIdentityBuildStatus.Success;

    public static SnapshotIdentityBuildResult Success(SnapshotV2Identity? identity, IdentityConfidence confidence)
    {
        return new SnapshotIdentityBuildResult(SnapshotIdentityBuildStatus.Success, identity, confidence);
    }

    /// <summary>
    /// Maps a pepper status to the build status of the same name. Any other value, including
    /// Success if it is passed in, becomes PepperUnavailable.
    /// </summary>
    public static SnapshotIdentityBuildResult FromPepperFailure(SnapshotIdentityPepperStatus pepperStatus)
    {
        SnapshotIdentityBuildStatus status = pepperStatus switch
        {
            SnapshotIdentityPepperStatus.PepperInvalid => SnapshotIdentityBuildStatus.PepperInvalid,
            SnapshotIdentityPepperStatus.PepperCreateFailed => SnapshotIdentityBuildStatus.PepperCreateFailed,
            SnapshotIdentityPepperStatus.AccessDenied => SnapshotIdentityBuildStatus.AccessDenied,
            SnapshotIdentityPepperStatus.UnknownIoFailure => SnapshotIdentityBuildStatus.UnknownIoFailure,
            _ => SnapshotIdentityBuildStatus.PepperUnavailable
        };

        return new SnapshotIdentityBuildResult(status, null, IdentityConfidence.None);
    }
}
