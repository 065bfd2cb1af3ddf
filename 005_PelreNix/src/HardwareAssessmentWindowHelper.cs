/*
 * Applies the hardware card to whatever WPF elements a window supplies, using one of three
 * renderings. The older reason-based check is used when the V2 UI setting is off, an unavailable
 * state when the setting is on but no live result exists, and the full V2 card otherwise. Every
 * call first collapses the V2 panels, the legacy secondary label and the legacy reasons panel, so
 * a repeat call never leaves panels from the previous rendering visible. Each target is optional,
 * and a part is updated only when all the elements it needs are present. Formatting and colours
 * come from HardwareAssessmentUiPresenter; legacy reasons and warnings come from
 * HardwareStatusReasonHelper.
 */
using PelreNix.Assessment;
using WpfTextBlock = System.Windows.Controls.TextBlock;
using WpfBorder = System.Windows.Controls.Border;

namespace PelreNix;

/// <summary>Applies hardware risk card UI for test scan and live Report path.</summary>
public static class HardwareAssessmentWindowHelper
{
    /// <summary>Named UI elements for hardware risk cards (test and live scan).</summary>
    public sealed class HardwareUiTargets
    {
        /// <summary>
        /// Every element is optional; the badge needs both StatusBadge and StatusBadgeLabel, and
        /// each panel needs its matching list, before either one is touched.
        /// </summary>
        public WpfBorder? StatusBadge { get; init; }
        public WpfTextBlock? StatusBadgeLabel { get; init; }
        public WpfTextBlock? StatusSummary { get; init; }
        public WpfTextBlock? StatusCounts { get; init; }
        public WpfTextBlock? CategoryStatusLine { get; init; }
        public WpfBorder? UnavailablePanel { get; init; }
        public WpfTextBlock? UnavailableMessage { get; init; }
        public WpfTextBlock? LegacySecondaryLabel { get; init; }
        public WpfBorder? ConfirmationsPanel { get; init; }
        public System.Windows.Controls.ItemsControl? ConfirmationsList { get; init; }
        public WpfBorder? UnconfirmedPanel { get; init; }
        public System.Windows.Controls.ItemsControl? UnconfirmedList { get; init; }
        /// <summary>
        /// Typed as UIElement rather than Border, unlike the other panels, so any element can host
        /// the informational list.
        /// </summary>
        public System.Windows.UIElement? InformationalPanel { get; init; }
        public System.Windows.Controls.ItemsControl? InformationalList { get; init; }
        public WpfBorder? LegacyReasonsPanel { get; init; }
        public System.Windows.Controls.ItemsControl? LegacyReasonsList { get; init; }
    }

    public static void ApplyHardwareUi(
        HardwareUiTargets targets,
        ScanAssessmentContext? context,
        SystemInfo? info,
        RulePackEvaluation? eval = null,
        DiagnosticProfile? profile = null)
    {
        HideV2Panels(targets);
        // Hidden separately because HideV2Panels does not cover it; only ApplyLegacyHardwareUi
        // shows it again, and only when there are reasons.
        HardwareAssessmentUiPresenter.SetPanelVisibility(targets.LegacyReasonsPanel, false);

        // The setting is read here on each call, so a change takes effect the next time the card
        // is applied.
        if (!HardwareAssessmentUiPresenter.IsV2UiEnabled)
        {
            ApplyLegacyHardwareUi(targets, info, eval, profile);
            return;
        }

        // A failed assessment, a null context or a session without a result all lead to the
        // unavailable state, not to the legacy card.
        if (!HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var result) || result == null)
        {
            ApplyUnavailableHardwareUi(targets, info, eval, profile);
            return;
        }

        ApplyV2HardwareUi(targets, result, info);
    }

    /// <summary>
    /// Only the badge, counts line and category line are wired. The V2 lists and the unavailable
    /// message are therefore skipped, and the legacy path updates the badge and category line and
    /// collapses the counts line.
    /// </summary>
    public static void ApplyCompactHardwareUi(
        WpfBorder? badge,
        WpfTextBlock? badgeLabel,
        WpfTextBlock? countsLine,
        WpfTextBlock? categoryLine,
        ScanAssessmentContext? context,
        SystemInfo? info,
        RulePackEvaluation? eval = null,
        DiagnosticProfile? profile = null)
    {
        ApplyHardwareUi(
            new HardwareUiTargets
            {
                StatusBadge = badge,
                StatusBadgeLabel = badgeLabel,
                StatusCounts = countsLine,
                CategoryStatusLine = categoryLine
            },
            context,
            info,
            eval,
            profile);
    }

    private static void ApplyV2HardwareUi(
        HardwareUiTargets targets,
        HardwareAssessmentResult result,
        SystemInfo? info)
    {
        // The badge and its label are coloured together, so both must be present.
        if (targets.StatusBadge != null && targets.StatusBadgeLabel != null)
        {
            HardwareAssessmentUiPresenter.ApplyStatusBadge(
                targets.StatusBadge,
                targets.StatusBadgeLabel,
                result.PrimaryStatus);
        }

        if (targets.CategoryStatusLine != null)
        {
            HardwareAssessmentUiPresenter.ApplyCategoryStatusText(
                targets.CategoryStatusLine,
                result.PrimaryStatus);
        }

        // Unknown statuses give an empty description, which collapses the summary line.
        SetSummaryText(targets.StatusSummary, HardwareAssessmentUiPresenter.GetStatusDescription(result.PrimaryStatus));
        SetCountsText(targets.StatusCounts,
            HardwareAssessmentUiPresenter.FormatCountsSummary(result, info));

        var confirmations = HardwareAssessmentUiPresenter.ToUiModels(result.ConfirmationReasons);
        var unconfirmed = HardwareAssessmentUiPresenter.ToUiModels(result.UnconfirmedItems);
        // Filtered the same way as in FormatCountsSummary, so the informational count in the
        // counts line equals the rows bound here.
        var informational = HardwareAssessmentUiPresenter.ToUiModels(
            AssessmentItemPresentationPolicy.FilterLiveUiInformationalItems(result.InformationalItems,
                info));

        // Lists are bound even when empty while their panel is collapsed, so rows from an earlier
        // result are replaced rather than left behind.
        if (targets.ConfirmationsPanel != null && targets.ConfirmationsList != null)
        {
            HardwareAssessmentUiPresenter.SetPanelVisibility(
                targets.ConfirmationsPanel,
                confirmations.Count > 0);
            HardwareAssessmentUiPresenter.BindItemList(
                targets.ConfirmationsList,
                confirmations);
        }

        if (targets.UnconfirmedPanel != null && targets.UnconfirmedList != null)
        {
            HardwareAssessmentUiPresenter.SetPanelVisibility(
                targets.UnconfirmedPanel,
                unconfirmed.Count > 0);
            HardwareAssessmentUiPresenter.BindItemList(targets.UnconfirmedList, unconfirmed);
        }

        if (targets.InformationalPanel != null && targets.InformationalList != null)
        {
            HardwareAssessmentUiPresenter.SetPanelVisibility(
                targets.InformationalPanel,
                informational.Count > 0);
            HardwareAssessmentUiPresenter.BindItemList(targets.InformationalList, informational);
        }
    }

    /// <summary>
    /// Shows a neutral dash badge and category line and hides the summary and counts. When both the
    /// panel and its message block exist, it also explains that the new assessment is unavailable.
    /// </summary>
    private static void ApplyUnavailableHardwareUi(
        HardwareUiTargets targets,
        SystemInfo? info,
        RulePackEvaluation? eval,
        DiagnosticProfile? profile)
    {
        if (targets.StatusBadge != null && targets.StatusBadgeLabel != null)
        {
            targets.StatusBadgeLabel.Text = "—";
            // The border matches the PartiallyUnverified border in ApplyStatusBadge, while the
            // fill and text use that method's default colours.
            targets.StatusBadge.Background = Brush("#111820");
            targets.StatusBadge.BorderBrush = Brush("#2A4A6A");
            targets.StatusBadgeLabel.Foreground = Brush("#8AA0B0");
        }

        if (targets.CategoryStatusLine != null)
        {
            targets.CategoryStatusLine.Text = "● —";
            targets.CategoryStatusLine.Foreground = Brush("#8AA0B0");
        }

        SetSummaryText(targets.StatusSummary, null);
        SetCountsText(targets.StatusCounts, null);

        if (targets.UnavailablePanel != null && targets.UnavailableMessage != null)
        {
            targets.UnavailablePanel.Visibility = System.Windows.Visibility.Visible;
            targets.UnavailableMessage.Text =
                HardwareAssessmentUiPresenter.UnavailableMessage;

            // The legacy verdict appears only as a secondary label inside the unavailable panel,
            // and only when system info is present to compute it.
            if (targets.LegacySecondaryLabel != null && info != null)
            {
                // A concern from the older check gives "従来方式の判定：確認推奨"; otherwise the label reads
                // "従来方式の判定：良好".
                var warn = HardwareStatusReasonHelper.HasHardwareConcerns(info, eval, profile);
                targets.LegacySecondaryLabel.Text =
                    HardwareAssessmentUiPresenter.FormatLegacySecondaryLabel(warn);
                targets.LegacySecondaryLabel.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Renders the older check from HardwareStatusReasonHelper's reason list, where any reason at
    /// all turns the card to the review state.
    /// </summary>
    private static void ApplyLegacyHardwareUi(
        HardwareUiTargets targets,
        SystemInfo? info,
        RulePackEvaluation? eval,
        DiagnosticProfile? profile)
    {
        // Without system info or a complete badge pair nothing is updated, so the category line,
        // summary and counts keep whatever they showed before this call.
        if (info == null || targets.StatusBadge == null || targets.StatusBadgeLabel == null)
        {
            return;
        }

        var reasons = HardwareStatusReasonHelper.BuildReasons(info, eval, profile);
        // Two reasons give warn true, the review badge and category line, and two list rows each
        // prefixed with "・ "; zero reasons give the good state and a collapsed reasons panel.
        var warn = reasons.Count > 0;
        targets.StatusBadgeLabel.Text = warn ? "確認推奨" : "良好";
        if (warn)
        {
            // These are the ReviewRecommended colours from ApplyStatusBadge, and the else branch
            // uses its Good colours, so both renderings look alike.
            targets.StatusBadge.Background = Brush("#2A1A08");
            targets.StatusBadge.BorderBrush = Brush("#8A5A10");
            targets.StatusBadgeLabel.Foreground = Brush("#EF9F27");
        }
        else
        {
            targets.StatusBadge.Background = Brush("#0A2A1A");
            targets.StatusBadge.BorderBrush = Brush("#0F6E56");
            targets.StatusBadgeLabel.Foreground = Brush("#5DCAA5");
        }

        if (targets.CategoryStatusLine != null)
        {
            targets.CategoryStatusLine.Text = warn
                ? "● 確認推奨"
                : "● 良好";
            targets.CategoryStatusLine.Foreground = warn
                ? Brush("#EF9F27")
                : Brush("#5DCAA5");
        }

        // The older check has no summary or counts, so both lines are collapsed and cleared.
        SetSummaryText(targets.StatusSummary, null);
        SetCountsText(targets.StatusCounts, null);

        if (targets.LegacyReasonsPanel != null && targets.LegacyReasonsList != null)
        {
            targets.LegacyReasonsPanel.Visibility =
                warn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (warn)
            {
                // ConvertAll builds a new list of prefixed rows instead of binding the reasons
                // list itself.
                targets.LegacyReasonsList.ItemsSource = reasons.ConvertAll(r => "・ " + r);
            }
        }
    }

    /// <summary>
    /// Collapses every V2-only element; the legacy secondary label is included because only the
    /// unavailable path shows it again.
    /// </summary>
    private static void HideV2Panels(HardwareUiTargets targets)
    {
        HardwareAssessmentUiPresenter.SetPanelVisibility(targets.UnavailablePanel, false);
        HardwareAssessmentUiPresenter.SetPanelVisibility(targets.ConfirmationsPanel, false);
        HardwareAssessmentUiPresenter.SetPanelVisibility(targets.UnconfirmedPanel, false);
        HardwareAssessmentUiPresenter.SetPanelVisibility(targets.InformationalPanel, false);
        if (targets.LegacySecondaryLabel != null)
        {
            targets.LegacySecondaryLabel.Visibility = System.Windows.Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Null targets are skipped; null or whitespace text collapses the block and empties it,
    /// otherwise the text is set and the block shown.
    /// </summary>
    private static void SetSummaryText(WpfTextBlock? target, string? text)
    {
        if (target == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            target.Visibility = System.Windows.Visibility.Collapsed;
            target.Text = "";
            return;
        }

        target.Text = text;
        target.Visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Same rule as SetSummaryText, applied to the counts line.
    /// </summary>
    private static void SetCountsText(WpfTextBlock? target, string? text)
    {
        if (target == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            target.Visibility = System.Windows.Visibility.Collapsed;
            target.Text = "";
            return;
        }

        target.Text = text;
        target.Visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Same parsing as the presenter's private Brush: a new brush per call from a hex string.
    /// </summary>
    private static System.Windows.Media.SolidColorBrush Brush(string hex) =>
        new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
}
