/*
 * Builds the exact bytes that get hashed for an identity: eight key=value lines in a fixed order,
 * joined by newlines and encoded as UTF-8.
 */
using System.Text;

namespace PelreNix.Assessment;

internal static class SnapshotIdentityCanonicalBuilder
{
    public static byte[] BuildCanonicalBytes(int identityVersion, SnapshotIdentityNormalizedValues values)
    {
        ArgumentNullException.ThrowIfNull(values);

        // The labels, their order and the separator are all part of the hash. A missing value
        // still writes its line with nothing after the equals sign, for example "chassis-serial=".
        string canonical = string.Join(
            '\n',
            $"identity-version={identityVersion}",
            "system-uuid=" + (values.SystemUuid ?? string.Empty),
            "baseboard-serial=" + (values.BaseBoardSerial ?? string.Empty),
            "bios-serial=" + (values.BiosSerial ?? string.Empty),
            "manufacturer=" + (values.SystemManufacturer ?? string.Empty),
            "product-name=" + (values.SystemProductName ?? string.Empty),
            "system-version=" + (values.SystemVersion ?? string.Empty),
            "chassis-serial=" + (values.ChassisSerial ?? string.Empty));

        return Encoding.UTF8.GetBytes(canonical);
    }
}
