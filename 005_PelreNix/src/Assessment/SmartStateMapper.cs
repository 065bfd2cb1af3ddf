/*
 * Converts the scan's SMART status text and NVMe log fields into an availability state and a
 * critical-warning assessment derived from it. It then has DiagnosticSmartStateRules check that
 * the pair is consistent before returning it.
 */
namespace PelreNix.Assessment;

/// <summary>
/// <see cref="SystemInfo"/> の文字列ベース SMART 状態をドメイン状態へマッピングする。
/// </summary>
internal static class SmartStateMapper
{
    public static (SmartAvailabilityState Availability, SmartCriticalAssessment Critical) Map(SystemInfo info)
    {
        var availability = MapAvailability(info);
        var critical = MapCritical(info, availability);
        DiagnosticSmartStateRules.EnsureConsistent(new DiagnosticRequiredItemsState
        {
            SmartAvailability = availability,
            SmartCriticalAssessment = critical,
        });
        return (availability, critical);
    }

    internal static SmartAvailabilityState MapAvailability(SystemInfo info)
    {
        // A parsed NVMe log takes priority over the status text: a critical-warning value of zero
        // means success, and any other value means success with a warning.
        if (info.SmartNvmeLogParsed)
        {
            return info.SmartNvmeCriticalWarning == 0
                ? SmartAvailabilityState.Succeeded
                : SmartAvailabilityState.SucceededWithCriticalWarning;
        }

        // A null status is treated the same as the not-acquired marker and gives NotEvaluated.
        var status = info.SmartStatus?.Trim() ?? "未取得";
        if (status == "未取得")
        {
            return SmartAvailabilityState.NotEvaluated;
        }

        // The unsupported test matches substrings: the Japanese marker exactly, and "unsupported"
        // in any letter case.
        if (IsExplicitUnsupportedStatus(status))
        {
            return SmartAvailabilityState.Unsupported;
        }

        // Every listed health grade, including the warning grades, counts as successful
        // acquisition; the grade itself does not change availability.
        if (IsAcquiredSmartStatus(status))
        {
            return SmartAvailabilityState.Succeeded;
        }

        if (status == "取得不可")
        {
            return SmartAvailabilityState.Unavailable;
        }

        // A read error is any status containing both the read character and the failure word, in
        // either order.
        if (IsReadErrorStatus(status))
        {
            return SmartAvailabilityState.ReadError;
        }

        // 未知の表示は安全側で取得不可へ寄せる。
        return SmartAvailabilityState.Unavailable;
    }

    /// <summary>
    /// Example: ReadError maps to Unavailable, while NotEvaluated and any state not listed fall
    /// through to NotEvaluated.
    /// </summary>
    internal static SmartCriticalAssessment MapCritical(SystemInfo info, SmartAvailabilityState availability) =>
        availability switch
        {
            SmartAvailabilityState.Succeeded => SmartCriticalAssessment.AvailableNoWarning,
            SmartAvailabilityState.SucceededWithCriticalWarning => SmartCriticalAssessment.AvailableWithWarning,
            SmartAvailabilityState.Unavailable or SmartAvailabilityState.Unsupported or SmartAvailabilityState.ReadError =>
                SmartCriticalAssessment.Unavailable,
            _ => SmartCriticalAssessment.NotEvaluated,
        };

    private static bool IsAcquiredSmartStatus(string status) =>
        status == "正常" || status == "要確認" || status == "注意" || status == "危険"
        || status == "Good" || status == "Caution" || status == "Bad";

    private static bool IsExplicitUnsupportedStatus(string status) =>
        status.Contains("非対応", StringComparison.Ordinal)
        || status.Contains("unsupported", StringComparison.OrdinalIgnoreCase);

    private static bool IsReadErrorStatus(string status) =>
        status.Contains("読", StringComparison.Ordinal) && status.Contains("失敗", StringComparison.Ordinal);
}
