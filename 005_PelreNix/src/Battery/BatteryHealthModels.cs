/*
 * Battery confidence levels and source kinds, whose defaults are Unavailable and None, and one
 * battery reading as a source returns it.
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

public sealed class BatterySample
{
    public BatterySourceKind Source { get; init; }
    public double DesignCapacityMwh { get; init; }
    public double FullChargeCapacityMwh { get; init; }
    public int? CycleCount { get; init; }
}
