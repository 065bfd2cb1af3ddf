/*
 * Identity confidence levels, ordered from None to High after NotEvaluated, and the kinds of
 * identity component.
 */
namespace PelreNix.Assessment;

public enum IdentityConfidence
{
    NotEvaluated,
    None,
    Low,
    Medium,
    High,
}

public enum IdentityComponentKind
{
    SystemUuid,
    BaseBoardSerial,
    BiosSerial,
    SystemManufacturer,
    SystemProductName,
    SystemVersion,
    ChassisSerial,
}
