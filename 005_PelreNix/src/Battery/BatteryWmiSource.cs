/*
 * Reads battery capacity and cycle data from WMI and folds it into one BatterySample, or null when
 * nothing usable is found. TryCollect first checks that Win32_Battery returns an instance, then
 * queries three root\WMI classes, each into its own dictionary keyed per battery instance with
 * case-insensitive keys. Capacities are summed across batteries, and so are cycle counts. Each
 * query swallows its own exceptions and returns an empty dictionary, so one failing class does not
 * stop the others.
 */
using System.Management;

namespace PelreNix.Battery;

internal static class BatteryWmiSource
{
    public static BatterySample? TryCollect()
    {
        // A battery must be listed by Win32_Battery before the root\WMI classes are read; when it
        // returns no instance the method stops here.
        if (!TryDetectBattery(out _))
            return null;

        var largestDesign = ReadStaticData();
        var largestFull = ReadFullChargedCapacity();
        var cycleCounts = ReadCycleCounts();

        if (largestDesign.Count == 0 && largestFull.Count == 0)
            return null;

        double designMwh = 0;
        double fullMwh = 0;
        // A key found in only one dictionary still counts, because TryGetValue leaves the other
        // value at 0 and the > 0 checks skip it; for example, design {A:50000, B:40000} with full
        // {A:45000} gives designMwh 90000 and fullMwh 45000.
        foreach (var key in largestDesign.Keys.Union(largestFull.Keys).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            largestDesign.TryGetValue(key, out var design);
            largestFull.TryGetValue(key, out var full);
            if (design > 0) designMwh += design;
            if (full > 0) fullMwh += full;
        }

        if (designMwh <= 0 && fullMwh <= 0)
            return null;

        // An empty dictionary gives null rather than 0, so an unknown cycle count stays distinct
        // from zero cycles.
        var cycleSum = cycleCounts.Count > 0 ? cycleCounts.Values.Sum() : (int?)null;
        // When no full-charge value was read, full-charge capacity takes the design value instead
        // of staying at 0.
        return new BatterySample
        {
            Source = BatterySourceKind.Wmi,
            DesignCapacityMwh = designMwh,
            FullChargeCapacityMwh = fullMwh > 0 ? fullMwh : designMwh,
            CycleCount = cycleSum is > 0 ? cycleSum : null,
        };
    }

    private static bool TryDetectBattery(out string status)
    {
        status = "未取得";
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Status FROM Win32_Battery");
            // Only the first instance is looked at; its presence alone counts as detection.
            foreach (ManagementObject obj in searcher.Get())
            {
                status = obj["Status"]?.ToString() ?? "OK";
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    private static Dictionary<string, double> ReadStaticData()
    {
        var result = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM BatteryStaticData");
            foreach (ManagementObject obj in searcher.Get())
            {
                var key = GetInstanceKey(obj);
                if (TryReadUInt(obj["DesignedCapacity"], out var value) && value > 0)
                    result[key] = value;
            }
        }
        catch { }

        return result;
    }

    private static Dictionary<string, double> ReadFullChargedCapacity()
    {
        var result = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM BatteryFullChargedCapacity");
            foreach (ManagementObject obj in searcher.Get())
            {
                var key = GetInstanceKey(obj);
                if (TryReadUInt(obj["FullChargedCapacity"], out var value) && value > 0)
                    result[key] = value;
            }
        }
        catch { }

        return result;
    }

    private static Dictionary<string, int> ReadCycleCounts()
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM BatteryCycleCount");
            foreach (ManagementObject obj in searcher.Get())
            {
                var key = GetInstanceKey(obj);
                if (TryReadUInt(obj["CycleCount"], out var value) && value > 0)
                    result[key] = (int)Math.Min(value, int.MaxValue);
            }
        }
        catch { }

        return result;
    }

    /// <summary>
    /// InstanceName is preferred so that records from the three classes for the same battery share
    /// a key and can be matched. The fallbacks are the object path and then a new GUID, which makes
    /// the record an entry of its own that cannot match any other class.
    /// </summary>
    private static string GetInstanceKey(ManagementObject obj)
    {
        var instanceName = obj["InstanceName"]?.ToString();
        if (!string.IsNullOrWhiteSpace(instanceName))
            return instanceName;

        return obj["__PATH"]?.ToString()
               ?? Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Parses the value's string form as a double; zero, negative or unparsable values return
    /// false, so callers only ever see positive readings.
    /// </summary>
    private static bool TryReadUInt(object? value, out double result)
    {
        result = 0;
        if (value is null)
            return false;

        return double.TryParse(value.ToString(), out result) && result > 0;
    }
}
