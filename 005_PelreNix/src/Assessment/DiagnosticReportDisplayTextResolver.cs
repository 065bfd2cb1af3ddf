/*
 * Supplies the fixed Japanese labels, headings, explanations and CSS class names used when a
 * diagnosis result is rendered. Each member maps an enum value, a flag or a string to text and
 * keeps no state. Most switches fall back to the enum's own name through ToString; the CSS helpers
 * fall back to status-neutral and AvailabilityNotice to an empty string. Comparison wording comes
 * in two sets: the live set speaks of comparing with the previous run, and the historical set
 * describes what was recorded when a snapshot was saved.
 */
using System;
using System.Globalization;

namespace PelreNix.Assessment;

/// <summary>
/// Snapshot v2 の診断結果終了画面で使用する表示文言解決。
/// サービス層から日本語運用文面を切り離すための中立な実装。
/// </summary>
public static class DiagnosticReportDisplayTextResolver
{
    public const string ProductName = "CALRIVAN PC Inspector";

    /// <summary>
    /// The pattern is fixed: month and day have no leading zero, while hour (24-hour clock) and
    /// minute always have two digits. The value is formatted in its own offset without converting
    /// to local time, and the offset is not printed.
    /// </summary>
    public static string FormatReportDateTime(DateTimeOffset value)
        => value.ToString("yyyy年M月d日 HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// An unlisted kind shows its enum name instead of Japanese text.
    /// </summary>
    public static string SourceKindLabel(ReportSourceKind kind)
        => kind switch
        {
            ReportSourceKind.LiveSession => "診断直後（Live）",
            ReportSourceKind.SnapshotV2 => "Snapshot v2 履歴",
            ReportSourceKind.LegacySnapshotV1 => "Snapshot v1 履歴",
            _ => kind.ToString()
        };

    /// <summary>
    /// The two legacy statuses get CSS classes separate from Good and ReviewRecommended, and any
    /// status not listed gets status-neutral.
    /// </summary>
    public static string PrimaryStatusCssClass(HardwareAssessmentStatus status)
        => status switch
        {
            HardwareAssessmentStatus.Good => "status-good",
            HardwareAssessmentStatus.ReviewRecommended => "status-review",
            HardwareAssessmentStatus.PartiallyUnverified => "status-unverified",
            HardwareAssessmentStatus.LegacyGood => "status-legacy-good",
            HardwareAssessmentStatus.LegacyReviewRecommended => "status-legacy-review",
            _ => "status-neutral"
        };

    public static string LegacyBannerHistoryFormatLabel => "Snapshot v1";

    public static string LegacyBannerAssessmentMethodLabel => "従来方式";

    /// <summary>
    /// The saved status string is appended as given after a full-width colon; a null status leaves
    /// just the label.
    /// </summary>
    public static string LegacyBannerSavedStatusLabel(string savedHealthStatus)
        => "保存時の判定：" + savedHealthStatus;

    public static string LegacyBannerReevaluationNotice
        => "この履歴は保存時の従来判定を表示しています。現在の新しい総合判定基準では再評価されていません。";

    /// <summary>
    /// NotEvaluated and Informational share one label and both map to status-neutral in
    /// CategoryEvaluationCssClass. Unavailable also uses status-neutral but has its own label.
    /// </summary>
    public static string CategoryEvaluationLabel(CategoryEvaluationState state)
        => state switch
        {
            CategoryEvaluationState.EvaluatedGood => "重大警告なし",
            CategoryEvaluationState.ReviewRecommended => "確認推奨",
            CategoryEvaluationState.PartiallyUnverified => "一部未確認",
            CategoryEvaluationState.NotEvaluated => "参考情報",
            CategoryEvaluationState.Unavailable => "取得不可",
            CategoryEvaluationState.Informational => "参考情報",
            _ => state.ToString()
        };

    public static string CategoryEvaluationCssClass(CategoryEvaluationState state)
        => state switch
        {
            CategoryEvaluationState.EvaluatedGood => "status-good",
            CategoryEvaluationState.ReviewRecommended => "status-review",
            CategoryEvaluationState.PartiallyUnverified => "status-unverified",
            CategoryEvaluationState.NotEvaluated => "status-neutral",
            CategoryEvaluationState.Unavailable => "status-neutral",
            CategoryEvaluationState.Informational => "status-neutral",
            _ => "status-neutral"
        };

    public static string NotEvaluatedExplanation
        => "このカテゴリは現行の総合健康判定に含まれていません。";

    public static string CategorySectionTitle(DiagnosticReportCategory category)
        => category switch
        {
            DiagnosticReportCategory.Hardware => "ハードウェア詳細",
            DiagnosticReportCategory.Windows => "Windows",
            DiagnosticReportCategory.License => "ライセンス",
            DiagnosticReportCategory.Security => "セキュリティ",
            DiagnosticReportCategory.Network => "ネットワーク",
            DiagnosticReportCategory.BasicPerformance => "基本性能",
            DiagnosticReportCategory.Smart => "SMART",
            DiagnosticReportCategory.OfficialSpecifications => "公式スペック確認",
            _ => category.ToString()
        };

    /// <summary>
    /// In this live set only ComparisonFailed and NoPreviousSnapshot have explanation methods;
    /// ComparisonSucceeded has a heading alone.
    /// </summary>
    public static string ComparisonStateHeading(SnapshotComparisonState state)
        => state switch
        {
            SnapshotComparisonState.ComparisonSucceeded => "前回診断との比較",
            SnapshotComparisonState.NoPreviousSnapshot => "新方式で比較できる前回履歴はありません",
            SnapshotComparisonState.ComparisonFailed => "前回履歴との比較を完了できませんでした",
            _ => state.ToString()
        };

    public static string ComparisonFailedExplanation()
        => "前回履歴との比較を完了できませんでした。詳細な比較結果は表示できません。";

    public static string ComparisonNoPreviousExplanation()
        => "新方式で比較できる前回履歴が見つかりませんでした。";

    /// <summary>
    /// 過去 v2 スナップショットモードの比較状態見出し。
    /// 「前回診断との比較」の連続性を示すものではなく、
    /// 当時の保存時点の比較状態を中立的に表現する。
    /// </summary>
    public static string HistoricalComparisonStateHeading(SnapshotComparisonState state)
        => state switch
        {
            SnapshotComparisonState.ComparisonSucceeded => "比較状態：前回診断との比較に成功",
            SnapshotComparisonState.NoPreviousSnapshot => "比較可能な前回履歴がありません",
            SnapshotComparisonState.ComparisonFailed => "保存時に比較を完了できませんでした",
            _ => state.ToString()
        };

    /// <summary>
    /// Returns an empty string when the stored comparison section is valid, so text appears only
    /// when the saved details are missing.
    /// </summary>
    public static string HistoricalComparisonSucceededExplanation(bool storedComparisonSectionValid)
    {
        return storedComparisonSectionValid
            ? string.Empty
            : "詳細な比較結果は保存されていません。";
    }

    public static string HistoricalComparisonFailedExplanation()
        => "保存時に比較を完了できませんでした。";

    public static string HistoricalComparisonNoPreviousExplanation()
        => "比較可能な前回履歴がありません。";

    /// <summary>
    /// An unlisted field kind shows its enum name, so a newly added kind still renders, without a
    /// Japanese label.
    /// </summary>
    public static string ComparableFieldLabel(SnapshotComparableFieldKind kind)
        => kind switch
        {
            SnapshotComparableFieldKind.SystemDriveIdentity => "システムドライブ識別",
            SnapshotComparableFieldKind.SmartPowerOnHours => "通電時間",
            SnapshotComparableFieldKind.SmartPowerCycleCount => "電源投入回数",
            SnapshotComparableFieldKind.SmartUnsafeShutdownCount => "異常シャットダウン",
            SnapshotComparableFieldKind.SmartMediaErrorCount => "メディアエラー",
            SnapshotComparableFieldKind.SmartTotalWrittenBytes => "総書込量",
            SnapshotComparableFieldKind.SmartPercentageUsed => "使用率",
            _ => kind.ToString()
        };

    /// <summary>
    /// Ten statuses are listed; the unavailable pair and the invalid pair each tell the current run
    /// apart from the previous one.
    /// </summary>
    public static string FieldComparisonStatusLabel(SnapshotFieldComparisonStatus status)
        => status switch
        {
            SnapshotFieldComparisonStatus.Unchanged => "変化なし",
            SnapshotFieldComparisonStatus.Increased => "増加",
            SnapshotFieldComparisonStatus.Decreased => "減少",
            SnapshotFieldComparisonStatus.CurrentValueUnavailable => "今回値を取得できませんでした",
            SnapshotFieldComparisonStatus.PreviousValueUnavailable => "前回値が保存されていません",
            SnapshotFieldComparisonStatus.NotComparable => "比較不能",
            SnapshotFieldComparisonStatus.DriveIdentityChanged => "システムドライブの構成が前回と異なります",
            SnapshotFieldComparisonStatus.CounterResetOrSourceChanged => "前回との連続比較を確定できません",
            SnapshotFieldComparisonStatus.InvalidCurrentValue => "今回値が無効です",
            SnapshotFieldComparisonStatus.InvalidPreviousValue => "前回値が無効です",
            _ => status.ToString()
        };

    /// <summary>
    /// Any availability other than Unavailable and Unsupported yields an empty string, so an empty
    /// result means there is no notice to show.
    /// </summary>
    public static string AvailabilityNotice(SectionAvailability availability)
        => availability switch
        {
            SectionAvailability.Unavailable => "このカテゴリの情報を取得できませんでした。",
            SectionAvailability.Unsupported => "このカテゴリは非対応です。",
            _ => string.Empty
        };

    /// <summary>
    /// Half-width and full-width slash forms of the same phrase are listed separately, because an
    /// ordinal string comparison treats them as different text.
    /// </summary>
    public static readonly string[] ForbiddenAssertionPhrases =
    {
        "問題ありません",
        "完全に正常",
        "故障していません",
        "安全です",
        "すべて正常",
        "アイドル目安",
        "ベースクロック（WMI）",
        "WMIベースクロック",
        "詳細確認推奨",
        "1時間あたり",
        "5回/時",
        "5回／時",
        "10TB超",
        "SSDが交換されました",
        "高め",
        "目安を超",
        "比率",
        "確認したい差"
    };
}
