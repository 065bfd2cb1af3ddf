/*
 * Holds the normalised identifiers used for confidence rating and for the canonical bytes. A null
 * means the value was missing or rejected.
 */
namespace PelreNix.Assessment;

public sealed class SnapshotIdentityNormalizedValues
{
    public string? SystemUuid { get; init; }

    public string? BaseBoardSerial { get; init; }

    public string? BiosSerial { get; init; }

    public string? SystemManufacturer { get; init; }

    public string? SystemProductName { get; init; }

    public string? SystemVersion { get; init; }

    public string? ChassisSerial { get; init; }

    /// <summary>
    /// True if at least one of the seven fields is present. Evaluate uses it to return an empty
    /// component list when all of them are missing.
    /// </summary>
    public bool HasAnyValue =>
        SystemUuid is not null
        || BaseBoardSerial is not null
        || BiosSerial is not null
        || SystemManufacturer is not null
        || SystemProductName is not null
        || SystemVersion is not null
        || ChassisSerial is not null;
}
