/*
 * Holds the Japanese display strings and small formatters used when a diagnostic session finishes,
 * for the scan-complete screen, dashboard badges and flea-market summary. The formatters pick a
 * label from counts, a profile or an assessment status. When nothing more specific applies they
 * fall back to the hardware good label or to HardwareAssessmentStatusDisplay.
 */
namespace PelreNix.Assessment;

/// <summary>Presentation strings for completed diagnostic sessions.</summary>
internal static class DiagnosticScanDisplayText
{
    public const string AssessmentGoodLabel = "重大警告なし";
    public const string OverallGoodDescription = "今回取得できた情報では、重大な警告は検出されませんでした";

    public const string CategoryHardwareGood = "重大警告なし";
    public const string CategoryWindowsGood = "基本状態を確認済み";
    public const string CategoryLicenseGood = "認証済み";
    public const string CategorySecurityGood = "基本保護を確認済み";
    public const string CategoryNetworkGood = "基本設定を確認済み";
    public const string CategorySsdGood = "SMART重大警告なし";
    public const string CategoryPerformanceMeasured = "測定済み";
    public const string CategoryPerformancePartial = "一部未測定あり";

    public const string AdditionalVerificationBadge = "追加検証あり";
    public const string DetailedVerificationNotDone = "詳細検証は未実施";

    public const string FleaMarketHeadlineGood = "取得できた情報に重大な警告はありませんでした";
    public const string FleaMarketHeadlineSecondary = "SSD、メモリ、バッテリーなどの取得情報を確認した結果です";
    public const string FleaMarketDriveValidatorFooter =
        "SSDの容量照合・実書き込み検証は含みません";

    /// <summary>
    /// A null profile yields the generic diagnosis label; otherwise the mode name is followed by a
    /// space and the completion word.
    /// </summary>
    public static string FormatModeCompletionLabel(DiagnosticProfile? profile)
        => profile is null ? "診断" : profile.ModeName + " 完了";

    /// <summary>
    /// A null profile gives an empty string rather than the prefix on its own.
    /// </summary>
    public static string FormatDashboardModeLine(DiagnosticProfile? profile)
        => profile is null ? string.Empty : "診断モード：" + profile.ModeName;

    /// <summary>
    /// Any category without its own case, including a value outside the enum, falls back to the
    /// hardware label. The SSD label is reachable only through the dashboard enum.
    /// </summary>
    public static string GetScanCompleteCategoryOkLabel(ScanCompleteCategory category)
        => category switch
        {
            ScanCompleteCategory.Hardware => CategoryHardwareGood,
            ScanCompleteCategory.Windows => CategoryWindowsGood,
            ScanCompleteCategory.License => CategoryLicenseGood,
            ScanCompleteCategory.Security => CategorySecurityGood,
            ScanCompleteCategory.Network => CategoryNetworkGood,
            _ => CategoryHardwareGood,
        };

    public static string GetDashboardCategoryOkLabel(DashboardCategoryBadge category)
        => category switch
        {
            DashboardCategoryBadge.Hardware => CategoryHardwareGood,
            DashboardCategoryBadge.Windows => CategoryWindowsGood,
            DashboardCategoryBadge.Ssd => CategorySsdGood,
            DashboardCategoryBadge.License => CategoryLicenseGood,
            DashboardCategoryBadge.Security => CategorySecurityGood,
            DashboardCategoryBadge.Network => CategoryNetworkGood,
            _ => CategoryHardwareGood,
        };

    public enum ScanCompleteCategory
    {
        Hardware,
        Windows,
        License,
        Security,
        Network,
    }

    public enum DashboardCategoryBadge
    {
        Hardware,
        Windows,
        Ssd,
        License,
        Security,
        Network,
    }

    /// <summary>
    /// Only the first non-zero count is shown, in the priority confirmation, then unconfirmed, then
    /// informational. For (2, 3, 1) the badge mentions just the two items to confirm. When all
    /// three are zero it reports zero serious warnings.
    /// </summary>
    public static string FormatRuleEvaluationBadge(int confirmationCount, int unconfirmedCount, int informationalCount)
    {
        if (confirmationCount > 0)
        {
            return $"確認したい項目 {confirmationCount} 件";
        }

        if (unconfirmedCount > 0)
        {
            return $"未確認の項目 {unconfirmedCount} 件";
        }

        if (informationalCount > 0)
        {
            return $"重大な警告：0件\u3000参考情報：{informationalCount}件";
        }

        return "重大な警告：0件";
    }

    /// <summary>
    /// Scan summary badges: do not contradict the headline when the primary result is not Good
    /// (e.g. review uses confirmation counts only, without a conflicting "0 alerts" line).
    /// </summary>
    public static string FormatScanRuleBadge(int confirmationCount, int unconfirmedCount, int informationalCount, bool usesV2)
    {
        if (confirmationCount > 0)
        {
            return $"確認項目 {confirmationCount} 件";
        }

        // Without V2 the unconfirmed and informational counts are ignored. So (0, 4, 2, false)
        // falls through to the no-serious-warnings label, while (0, 4, 2, true) shows the four
        // unconfirmed items.
        if (usesV2 && unconfirmedCount > 0)
        {
            return $"未確認 {unconfirmedCount} 件";
        }

        if (usesV2 && informationalCount > 0)
        {
            return $"参考情報 {informationalCount} 件";
        }

        return "重大警告なし";
    }

    /// <summary>
    /// Good, review recommended and partially unverified get scan-specific wording; every other
    /// status uses HardwareAssessmentStatusDisplay's text.
    /// </summary>
    public static string ToScanPrimaryLabel(HardwareAssessmentStatus status)
        => status switch
        {
            HardwareAssessmentStatus.Good => AssessmentGoodLabel,
            HardwareAssessmentStatus.ReviewRecommended => "確認項目あり",
            HardwareAssessmentStatus.PartiallyUnverified => "一部未確認",
            _ => HardwareAssessmentStatusDisplay.ToDisplayText(status),
        };

    /// <summary>
    /// Good maps to the hardware good label and any other status to the shared status text; both
    /// get the same bullet prefix.
    /// </summary>
    public static string ToScanCategoryLabel(HardwareAssessmentStatus status)
        => status == HardwareAssessmentStatus.Good
            ? "● " + CategoryHardwareGood
            : "● " + HardwareAssessmentStatusDisplay.ToDisplayText(status);
}
