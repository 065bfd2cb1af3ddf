/*
 * An immutable GPU record from WMI. A zero vendor or device ID makes PciIdLabel empty; otherwise
 * 0x1234 and 0x00AB give "1234:00AB".
 */
namespace HG_CPU_Validator;

internal readonly struct GpuWmiInfo
{
    public string Name { get; init; }
    public string PnpDeviceId { get; init; }
    public ushort VendorId { get; init; }
    public ushort DeviceId { get; init; }

    public bool HasPciId => VendorId != 0 && DeviceId != 0;

    public string PciIdLabel => HasPciId
        ? $"{VendorId:X4}:{DeviceId:X4}"
        : "";
}
