/*
 * Battery confidence levels and source kinds, whose defaults are Unavailable and None.
 */
namespace PelreNix.Battery;

public enum BatteryConfidenceLevel
{
    Unavailable,
    Low,
    Medium,
    High,
}

public enum BatterySourceKind
{
    None,
    Wmi,
    Win32,
    PowerCfg,
    DeviceIo,
    Merged,
}
