/*
 * Outcome of loading or creating the identity pepper: a status, plus the pepper bytes on success.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotIdentityPepperLoadResult
{
    private SnapshotIdentityPepperLoadResult(SnapshotIdentityPepperStatus status, byte[]? pepper)
    {
        Status = status;
        Pepper = pepper;
    }

    public SnapshotIdentityPepperStatus Status { get; }

    public byte[]? Pepper { get; }

    public bool IsSuccess => Status == SnapshotIdentityPepperStatus.Success;

    public static SnapshotIdentityPepperLoadResult Success(byte[] pepper)
    {
        return new SnapshotIdentityPepperLoadResult(SnapshotIdentityPepperStatus.Success, pepper);
    }

    /// <summary>
    /// Failure results never carry a pepper, so Pepper is null whenever IsSuccess is false.
    /// </summary>
    public static SnapshotIdentityPepperLoadResult Failure(SnapshotIdentityPepperStatus status)
    {
        return new SnapshotIdentityPepperLoadResult(status, null);
    }
}
