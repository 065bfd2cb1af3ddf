/*
 * Fills SystemInfo.Battery from the WMI battery sample: capacities, retention against design,
 * cycle count, a confidence level and a flag for full-charge readings above design.
 */
namespace PelreNix.Battery;

/// <summary>
/// The SystemInfo's existing Battery object is written in place, so fields a path does not set keep
/// whatever they held before.
/// </summary>
internal static class BatteryCollectionService
{
    public static void ApplyTo(SystemInfo info)
    {
        var b = info.Battery;
        var sample = BatteryWmiSource.TryCollect();
        // With no sample, only HasBattery, Status and Confidence are set.
        if (sample == null)
        {
            b.HasBattery = false;
            b.Status = "バッテリー非搭載";
            b.Confidence = BatteryConfidenceLevel.Unavailable;
            return;
        }

        b.HasBattery = true;
        b.PrimarySource = sample.Source.ToString();
        b.SourcesUsed = new List<string> { b.PrimarySource };
        b.DesignCapacityMwh = sample.DesignCapacityMwh;
        b.FullChargeCapacityMwh = sample.FullChargeCapacityMwh;
        // Zero or negative capacities show the not-acquired text instead of "0 mWh".
        b.DesignCapacity = sample.DesignCapacityMwh > 0 ? $"{sample.DesignCapacityMwh:N0} mWh" : "未取得";
        b.CurrentCapacity = sample.FullChargeCapacityMwh > 0 ? $"{sample.FullChargeCapacityMwh:N0} mWh" : "未取得";
        b.CycleCountNumeric = sample.CycleCount;
        b.CycleCount = sample.CycleCount is { } c ? $"{c} 回" : "未取得";

        if (sample.DesignCapacityMwh > 0 && sample.FullChargeCapacityMwh > 0)
        {
            b.RetentionPercent = sample.FullChargeCapacityMwh / sample.DesignCapacityMwh * 100.0;
            // Degradation is clamped at zero, so a retention above 100% shows 0.0% rather than a
            // negative rate.
            b.DegradationRate = $"{Math.Max(0, 100 - b.RetentionPercent):F1}%";
            // 満充電が設計を5%超えるのはドライバ報告の取り違えを疑う
            b.DriverAnomalySuspected = b.RetentionPercent > 105;
            // A suspected anomaly forces Low even when a cycle count exists; otherwise a cycle
            // count gives High and its absence gives Medium.
            b.Confidence = b.DriverAnomalySuspected ? BatteryConfidenceLevel.Low
                : sample.CycleCount != null ? BatteryConfidenceLevel.High : BatteryConfidenceLevel.Medium;
            // The bands are 80% and above, 50% up to 80%, and below 50%; a reading above 105%
            // still lands in the top band.
            b.Status = b.RetentionPercent >= 80 ? "良好" : b.RetentionPercent >= 50 ? "劣化あり" : "劣化大";
        }
        else
        {
            // Without both capacities, no retention is computed, and RetentionPercent and
            // DegradationRate keep their earlier values.
            b.Confidence = BatteryConfidenceLevel.Low;
            b.Status = "要確認";
        }
    }
}
