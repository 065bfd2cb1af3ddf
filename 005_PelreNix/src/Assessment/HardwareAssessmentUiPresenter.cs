/*
 * Turns a hardware assessment result into WPF display: Japanese summary and count strings, sorted
 * item models, and badge and text colours chosen by status. TryGetLiveResult is the gate before
 * any formatting, because it yields a result only when the scan context reports a successful
 * assessment. The status drives every choice. The same four-way split (three known statuses plus a
 * neutral default) picks the description, the counts layout, the badge colours and the
 * category-line colour, while the label and category text come from DiagnosticScanDisplayText.
 * IsV2UiEnabled decides whether this newer display is used at all, and the override can pin that
 * choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelreNix.Assessment;

/// <summary>
/// Static UI presenter for hardware risk cards (test and live scan paths).
/// </summary>
public static class HardwareAssessmentUiPresenter
{
    /// <summary>Reads app settings each call (no persistent static cache).</summary>
    public static bool IsV2UiEnabled =>
        V2UiEnabledOverride ?? AppSettings.Load().UseHardwareAssessmentV2Ui;

    /// <summary>Unit-test hook only; production uses <see cref="IsV2UiEnabled"/>.</summary>
    internal static bool? V2UiEnabledOverride { get; set; }

    /// <summary>
    /// Returns true only when the context says the assessment succeeded and its session hands back
    /// a non-null result; a null context, a null or false AssessmentSucceeded, or a missing session
    /// all give false.
    /// </summary>
    public static bool TryGetLiveResult(
        ScanAssessmentContext? context,
        out HardwareAssessmentResult? result)
    {
        // Assigned first so the out value is null on every false path, including the early return
        // below.
        result = null;
        // Comparing with true treats a null context and a null flag the same as false.
        if (context?.AssessmentSucceeded != true)
        {
            return false;
        }

        return context.AssessmentSession?.TryGetAssessmentResult(out result) == true
               && result != null;
    }

    /// <summary>
    /// Statuses outside the three known ones give an empty string, which the window helper treats
    /// as nothing to show and collapses.
    /// </summary>
    public static string GetStatusDescription(HardwareAssessmentStatus status) =>
        status switch
        {
            HardwareAssessmentStatus.Good => "今回取得できた情報では、重大な警告は検出されませんでした",
            HardwareAssessmentStatus.ReviewRecommended => "確認をおすすめする項目があります。",
            HardwareAssessmentStatus.PartiallyUnverified => "一部の必須情報を取得できなかったため、すべての状態を確認できていません。",
            _ => ""
        };

    /// <summary>
    /// Builds the one-line count summary, or returns null when there is nothing to count; callers
    /// collapse the line on null.
    /// </summary>
    public static string? FormatCountsSummary(
        HardwareAssessmentResult result,
        SystemInfo? info = null)
    {
        // Uses the same filter the window helper applies before binding the informational list, so
        // the count shown here matches the rows in that list.
        var informational =
            AssessmentItemPresentationPolicy.FilterLiveUiInformationalItems(result.InformationalItems,
                info);

        switch (result.PrimaryStatus)
        {
            // For this status only the unconfirmed count is shown, even if confirmations or
            // informational items exist.
            case HardwareAssessmentStatus.PartiallyUnverified:
                return result.UnconfirmedItems.Count > 0
                    ? $"未確認の項目：{result.UnconfirmedItems.Count}件"
                    : null;
            // A good result can still carry informational items, and only their count is shown.
            case HardwareAssessmentStatus.Good:
                return informational.Count > 0
                    ? $"参考情報：{informational.Count}件"
                    : null;
            case HardwareAssessmentStatus.ReviewRecommended:
            {
                var parts = new List<string>();
                if (result.ConfirmationReasons.Count > 0)
                {
                    parts.Add($"確認したい項目：{result.ConfirmationReasons.Count}件");
                }

                if (result.UnconfirmedItems.Count > 0)
                {
                    parts.Add($"未確認の項目：{result.UnconfirmedItems.Count}件");
                }

                if (informational.Count > 0)
                {
                    parts.Add($"参考情報：{informational.Count}件");
                }

                return parts.Count > 0 ? string.Join("　", parts) : null;
            }
            default:
                return null;
        }
    }

    public static string FormatCategoryLine(HardwareAssessmentStatus status) =>
        DiagnosticScanDisplayText.ToScanCategoryLabel(status);

    /// <summary>
    /// Orders by DisplayOrder, then by Code with ordinal comparison, so items sharing an order
    /// always land in the same sequence; a blank Title falls back to Code, and a blank Description
    /// falls back to Title as given, which may itself be blank.
    /// </summary>
    public static IReadOnlyList<HardwareAssessmentItemUiModel> ToUiModels(
        IEnumerable<HardwareAssessmentItem> items) =>
        items
            .OrderBy(i => i.DisplayOrder)
            .ThenBy(i => i.Code, StringComparer.Ordinal)
            .Select(i => new HardwareAssessmentItemUiModel
            {
                Title = string.IsNullOrWhiteSpace(i.Title) ? i.Code : i.Title,
                Description = string.IsNullOrWhiteSpace(i.Description) ? i.Title : i.Description,
                Category = i.Category
            })
            .ToArray();

    public static void ApplyStatusBadge(
        Border badge,
        TextBlock label,
        HardwareAssessmentStatus status)
    {
        label.Text = DiagnosticScanDisplayText.ToScanPrimaryLabel(status);
        switch (status)
        {
            case HardwareAssessmentStatus.Good:
                badge.Background = Brush("#0A2A1A");
                badge.BorderBrush = Brush("#0F6E56");
                label.Foreground = Brush("#5DCAA5");
                break;
            case HardwareAssessmentStatus.ReviewRecommended:
                badge.Background = Brush("#2A1A08");
                badge.BorderBrush = Brush("#8A5A10");
                label.Foreground = Brush("#EF9F27");
                break;
            case HardwareAssessmentStatus.PartiallyUnverified:
                badge.Background = Brush("#0A1520");
                badge.BorderBrush = Brush("#2A4A6A");
                label.Foreground = Brush("#7A9AAC");
                break;
            // Any status not listed above, including values outside the enum's named members, gets
            // the neutral colours.
            default:
                badge.Background = Brush("#111820");
                badge.BorderBrush = Brush("#1C2A3A");
                label.Foreground = Brush("#8AA0B0");
                break;
        }
    }

    public static void ApplyCategoryStatusText(TextBlock target, HardwareAssessmentStatus status)
    {
        target.Text = FormatCategoryLine(status);
        // Each foreground equals the badge label foreground in ApplyStatusBadge for the same
        // status, so the category line and badge text match.
        target.Foreground = status switch
        {
            HardwareAssessmentStatus.Good => Brush("#5DCAA5"),
            HardwareAssessmentStatus.ReviewRecommended => Brush("#EF9F27"),
            HardwareAssessmentStatus.PartiallyUnverified => Brush("#7A9AAC"),
            _ => Brush("#8AA0B0")
        };
    }

    public static void BindItemList(ItemsControl list, IReadOnlyList<HardwareAssessmentItemUiModel> items)
    {
        list.ItemsSource = items;
    }

    /// <summary>
    /// Null panels are ignored so optional targets can be passed straight through; hiding uses
    /// Collapsed, which also frees the panel's layout space.
    /// </summary>
    public static void SetPanelVisibility(UIElement? panel, bool visible)
    {
        if (panel == null)
        {
            return;
        }

        panel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Message when the evaluator fails; legacy diagnostics may still be shown.</summary>
    public static string UnavailableMessage =>
        "新しい総合判定を表示できませんでした。\n従来の診断情報を確認してください。";

    /// <summary>Label for diagnostics when the new assessment could not be built.</summary>
    public static string FormatLegacySecondaryLabel(bool legacyWarn) =>
        "従来方式の判定：" + (legacyWarn ? "確認推奨" : "良好");

    /// <summary>
    /// Parses the hex string on each call and returns a new brush each time.
    /// </summary>
    private static SolidColorBrush Brush(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));
}

/// <summary>
/// Display copy of an assessment item after the title and description fallbacks in ToUiModels have
/// been applied.
/// </summary>
public sealed class HardwareAssessmentItemUiModel
{
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";

    public AssessmentItemCategory Category { get; init; }
}
