/*
 * Holds the seven raw machine identifiers before normalisation. Any of them may be null.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotIdentityInput
{
    public string? SystemUuid { get; init; }

    public string? BaseBoardSerial { get; init; }

    public string? BiosSerial { get; init; }

    public string? SystemManufacturer { get; init; }

    public string? SystemProductName { get; init; }

    public string? SystemVersion { get; init; }

    public string? ChassisSerial { get; init; }
}
