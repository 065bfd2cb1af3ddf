/*
 * Builds identity input from SystemInfo. Each field is kept only if SystemInfoFieldRules counts it
 * as acquired, and it is trimmed first.
 */
namespace PelreNix.Assessment;

public static class SnapshotIdentityInputMapper
{
    public static SnapshotIdentityInput Map(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);

        // The manufacturer and the product name each take the first acquired value from three
        // sources, tried in order. For example, when the product vendor is not acquired but the PC
        // maker is, the PC maker is used.
        return new SnapshotIdentityInput
        {
            SystemUuid = MapOptional(info.SystemUuid),
            BaseBoardSerial = MapOptional(info.BaseBoardSerial),
            BiosSerial = MapOptional(info.BiosSerial),
            SystemManufacturer = MapOptional(FirstAcquired(info.SystemProductVendor, info.PcMaker, info.BaseBoardMaker)),
            SystemProductName = MapOptional(FirstAcquired(info.SystemProductName, info.PcModel, info.BaseBoardModel)),
            SystemVersion = MapOptional(info.SystemVersion),
            ChassisSerial = MapOptional(info.ChassisSerial)
        };
    }

    /// <summary>
    /// A value that is not acquired becomes null. After the IsAcquiredString check the value is
    /// treated as non-null.
    /// </summary>
    private static string? MapOptional(string? raw)
    {
        if (!SystemInfoFieldRules.IsAcquiredString(raw))
        {
            return null;
        }

        return raw!.Trim();
    }

    /// <summary>
    /// Returns the first acquired candidate, trimmed. If none qualifies, it returns null.
    /// </summary>
    private static string? FirstAcquired(params string?[] candidates)
    {
        foreach (string? candidate in candidates)
        {
            if (SystemInfoFieldRules.IsAcquiredString(candidate))
            {
                return candidate!.Trim();
            }
        }

        return null;
    }
}
