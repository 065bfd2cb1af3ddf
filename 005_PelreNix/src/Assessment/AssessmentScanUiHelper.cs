/*
 * Decides whether the scan screens use the newer assessment result or fall back to the rule-pack
 * evaluation, then builds the badge counts, warning messages and dashboard panel from that choice.
 * The live result comes from HardwareAssessmentUiPresenter and is used only when the V2 UI flag is
 * on and a result exists. When a SystemInfo is supplied, its licence-related supplemental items
 * are merged into both the counts and the lists. The dashboard method rebuilds its items panel
 * from scratch on each call, and the badge and item borders are built here in code from hex colour
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelreNix.Assessment;

public static class AssessmentScanUiHelper
{
    /// <summary>
    /// True only when the V2 flag is enabled and a live result can be fetched for this context;
    /// every V2 branch below relies on this test.
    /// </summary>
    public static bool UsesV2ScanUi(ScanAssessmentContext context)
        => HardwareAssessmentUiPresenter.IsV2UiEnabled
           && HardwareAssessmentUiPresenter.TryGetLiveResult(context, out _);

    /// <summary>
    /// Starts from the legacy status and overrides only the hardware and storage flags from the
    /// live result; the other five flags are copied from legacy unchanged. For example, a live
    /// result with one memory reason and no storage reasons gives HardwareWarn true and StorageWarn
    /// false. Supplemental licence items do not affect either flag. When V2 is off or no result
    /// exists, the legacy status is returned as is.
    /// </summary>
    public static ScanCategoryStatus ComputeCategoryStatus(ScanAssessmentContext context, SystemInfo info, RulePackEvaluation eval, DiagnosticProfile profile)
    {
        ScanCategoryStatus legacy = DiagnosticStatusHelper.Compute(info, eval, profile);
        if (!HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var liveResult) || liveResult == null || !HardwareAssessmentUiPresenter.IsV2UiEnabled)
            return legacy;

        bool hardwareWarn = liveResult.ConfirmationReasons.Count > 0;
        bool storageWarn = Enumerable.Any(liveResult.ConfirmationReasons, i => i.Category == AssessmentItemCategory.Storage);
        return new ScanCategoryStatus
        {
            HardwareWarn = hardwareWarn,
            StorageWarn = storageWarn,
            WindowsWarn = legacy.WindowsWarn,
            LicenseWarn = legacy.LicenseWarn,
            SecurityWarn = legacy.SecurityWarn,
            NetworkWarn = legacy.NetworkWarn,
            PerformanceWarn = legacy.PerformanceWarn
        };
    }

    /// <summary>
    /// On the V2 path, confirmations are the live reasons plus supplemental confirmations, and
    /// informational items are the filtered live items plus supplemental ones. Unconfirmed items
    /// come only from the live result. hasData is false when all three counts are zero. On the
    /// legacy path, every flag counts as a confirmation. For example, a null eval gives (0, 0, 0,
    /// false), and an eval with results but no flags gives (0, 0, 0, true).
    /// </summary>
    public static (int confirmationCount, int unconfirmedCount, int informationalCount, bool hasData)
        GetScanBadgeCounts(ScanAssessmentContext context, RulePackEvaluation eval, SystemInfo? info = null)
    {
        if (UsesV2ScanUi(context) && HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var liveResult) && liveResult != null)
        {
            var supplemental = info != null
                ? LicenseAssessmentPresenter.CollectSupplementalItems(info, eval)
                : ((IReadOnlyList<HardwareAssessmentItem>)Array.Empty<HardwareAssessmentItem>(),
                   (IReadOnlyList<HardwareAssessmentItem>)Array.Empty<HardwareAssessmentItem>());
            int cc = liveResult.ConfirmationReasons.Count + supplemental.Item1.Count;
            int uc = liveResult.UnconfirmedItems.Count;
            int ic = AssessmentItemPresentationPolicy.FilterLiveUiInformationalItems(liveResult.InformationalItems, info).Count + supplemental.Item2.Count;
            if (cc == 0 && uc == 0 && ic == 0)
                return (0, 0, 0, false);
            return (cc, uc, ic, true);
        }
        int total = eval?.FlagCount ?? 0;
        return (total, 0, 0, eval != null && eval.Results.Count > 0);
    }

    public static string FormatScanBadgeText(int confirmationCount, int unconfirmedCount, int informationalCount, bool usesV2)
        => DiagnosticScanDisplayText.FormatScanRuleBadge(confirmationCount, unconfirmedCount, informationalCount, usesV2);

    public static bool ShouldUseWarnBanner(ScanCategoryStatus status) => status.AnyWarn;

    /// <summary>
    /// Lines are added in a fixed order: live confirmations, supplemental confirmations,
    /// non-hardware rule flags, then security details. The shared "seen" set removes exact
    /// duplicate lines across all of these sources. Without V2 or a live result, the legacy builder
    /// is used instead.
    /// </summary>
    public static List<string> BuildWarnMessages(ScanAssessmentContext context, ScanCategoryStatus status,
        RulePackEvaluation eval, SystemInfo info)
    {
        if (!UsesV2ScanUi(context) || !HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var liveResult) || liveResult == null)
            return DiagnosticStatusHelper.BuildWarnMessages(status, eval, info);

        var msgs = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Sorting by DisplayOrder and then by an ordinal Code comparison keeps the message order
        // stable from one run to the next.
        foreach (var item in liveResult.ConfirmationReasons.OrderBy(i => i.DisplayOrder).ThenBy(i => i.Code, StringComparer.Ordinal))
        {
            string line = ToConfirmationBodyLine(item);
            if (seen.Add(line)) msgs.Add(line);
        }
        if (info != null)
        {
            var supplemental = LicenseAssessmentPresenter.CollectSupplementalItems(info, eval);
            foreach (var item in supplemental.Item1.OrderBy(i => i.DisplayOrder).ThenBy(i => i.Code, StringComparer.Ordinal))
            {
                string line = ToConfirmationBodyLine(item);
                if (seen.Add(line)) msgs.Add(line);
            }
        }

        // Hardware-category flags are skipped in this call because the live result already covers
        // them.
        AppendNonHardwareEvalFlags(msgs, seen, eval);
        AppendSecurityDetailMessages(msgs, status, info);

        // Generic per-category lines appear only when no specific message came out of the steps
        // above but a warning flag is still set.
        if (msgs.Count == 0 && status.AnyWarn)
        {
            if (status.LicenseWarn) msgs.Add("ライセンスで確認推奨の項目があります");
            if (status.SecurityWarn) msgs.Add("セキュリティで確認推奨の項目があります");
            if (status.NetworkWarn) msgs.Add("ネットワークで確認推奨の項目があります");
            if (status.HardwareWarn) msgs.Add("ハードウェアで確認推奨の項目があります");
            if (status.PerformanceWarn) msgs.Add("基本性能で確認推奨の項目があります");
        }

        return msgs;
    }

    public static bool ShouldShowDriveValidatorRuleFallback(ScanAssessmentContext context)
        => !UsesV2ScanUi(context);

    /// <summary>
    /// Fills the dashboard section with one count badge and up to three item groups, followed by
    /// any legacy info notes. The items panel is cleared first, so calling this again replaces the
    /// content instead of adding to it.
    /// </summary>
    public static void ApplyDashboardAssessmentSection(
        TextBlock sectionTitle,
        Border panel,
        Border countBadge,
        TextBlock countBadgeLabel,
        StackPanel itemsPanel,
        HardwareAssessmentResult result,
        RulePackEvaluation? eval,
        SystemInfo? info = null)
    {
        sectionTitle.Text = "診断結果";
        sectionTitle.Visibility = Visibility.Visible;
        panel.Visibility = Visibility.Visible;

        var filteredInformational = AssessmentItemPresentationPolicy.FilterLiveUiInformationalItems(
            result.InformationalItems, info);
        var (supplConfirmations, supplInformationals) = info != null
            ? LicenseAssessmentPresenter.CollectSupplementalItems(info, eval)
            : ((IReadOnlyList<HardwareAssessmentItem>)Array.Empty<HardwareAssessmentItem>(),
               (IReadOnlyList<HardwareAssessmentItem>)Array.Empty<HardwareAssessmentItem>());
        var confirmations = result.ConfirmationReasons.Concat(supplConfirmations).ToList();
        var informationalItems = filteredInformational.Concat(supplInformationals).ToList();
        int reasonCount = confirmations.Count;
        int unconfirmedCount = result.UnconfirmedItems.Count;
        int infoCount = informationalItems.Count;

        // The badge shows only the highest-priority non-empty count: confirmations, then
        // unconfirmed, then informational, otherwise the zero-warning text in the good style. For
        // example, 0 confirmations, 2 unconfirmed and 5 informational items show the unconfirmed
        // label with count 2 in the neutral style.
        if (reasonCount > 0)
        {
            countBadgeLabel.Text = $"確認したい項目 {reasonCount} 件";
            ApplyWarnBadgeStyle(countBadge, countBadgeLabel);
        }
        else if (unconfirmedCount > 0)
        {
            countBadgeLabel.Text = $"未確認の項目 {unconfirmedCount} 件";
            ApplyNeutralBadgeStyle(countBadge, countBadgeLabel);
        }
        else if (infoCount > 0)
        {
            countBadgeLabel.Text = DiagnosticScanDisplayText.FormatRuleEvaluationBadge(reasonCount, unconfirmedCount, infoCount);
            ApplyNeutralBadgeStyle(countBadge, countBadgeLabel);
        }
        else
        {
            countBadgeLabel.Text = "重大な警告：0件";
            ApplyGoodBadgeStyle(countBadge, countBadgeLabel);
        }

        itemsPanel.Children.Clear();

        // When all three counts are zero, one plain message replaces the groups and the legacy
        // notes are skipped.
        if (reasonCount == 0 && unconfirmedCount == 0 && infoCount == 0)
        {
            itemsPanel.Children.Add(CreatePlainTextBlock(
                "今回確認できた必須項目では、確認をおすすめする状態は見つかりませんでした。",
                "#4A6A7A", 12));
            return;
        }

        AppendAssessmentGroup(itemsPanel, "確認したい項目", confirmations, true, "#EF9F27");
        AppendAssessmentGroup(itemsPanel, "未確認の項目", result.UnconfirmedItems, true, "#7A9AAC");
        AppendAssessmentGroup(itemsPanel, "参考情報", informationalItems, false, "#EF9F27");

        // Notes are added only if at least one rule carries an "info" action.
        if (eval != null && eval.Results.Any(r => r.Actions.Any(a => a.Type == "info")))
            AppendLegacyInfoNotes(itemsPanel, eval, result);
    }

    /// <summary>
    /// Lists rules that have an "info" action and no "flag" action, using each rule's first info
    /// message as its note. A note is skipped when it is blank or exactly matches the Description
    /// of any live confirmation, unconfirmed or informational item. The header is added once there
    /// is at least one info-only rule, even if every note is then skipped.
    /// </summary>
    private static void AppendLegacyInfoNotes(StackPanel itemsPanel, RulePackEvaluation eval, HardwareAssessmentResult result)
    {
        var shown = new HashSet<string>(
            result.ConfirmationReasons.Concat(result.UnconfirmedItems).Concat(result.InformationalItems).Select(i => i.Description),
            StringComparer.Ordinal);
        var infoOnly = eval.Results
            .Where(r => r.Actions.Any(a => a.Type == "info") && !r.Actions.Any(a => a.Type == "flag"))
            .ToList();
        if (infoOnly.Count == 0) return;

        itemsPanel.Children.Add(CreateSectionHeader("その他の参考メモ"));
        foreach (var rule in infoOnly)
        {
            string note = rule.Actions.FirstOrDefault(a => a.Type == "info")?.Message ?? "";
            if (!string.IsNullOrWhiteSpace(note) && !shown.Contains(note))
                itemsPanel.Children.Add(CreateItemBorder("ℹ", note, "", false, "#00E5FF"));
        }
    }

    /// <summary>
    /// An empty list adds nothing, not even its header. Items use the same DisplayOrder and Code
    /// ordering as the warning messages. The Code is shown when the Title is blank.
    /// </summary>
    private static void AppendAssessmentGroup(StackPanel itemsPanel, string header,
        IReadOnlyList<HardwareAssessmentItem> items, bool isFlag, string accent = "#EF9F27")
    {
        if (items.Count == 0) return;
        itemsPanel.Children.Add(CreateSectionHeader(header));
        foreach (var item in items.OrderBy(i => i.DisplayOrder).ThenBy(i => i.Code, StringComparer.Ordinal))
        {
            string icon = isFlag ? "⚠" : "ℹ";
            string mainLine = string.IsNullOrWhiteSpace(item.Title) ? item.Code : item.Title;
            string? noteLine = item.Description;
            itemsPanel.Children.Add(CreateItemBorder(icon, mainLine, noteLine, isFlag, accent));
        }
    }

    /// <summary>
    /// Takes the first "flag" action message of each non-hardware flagged rule and passes it
    /// through the normalizer. Blank results and lines already in "seen" are dropped.
    /// </summary>
    private static void AppendNonHardwareEvalFlags(List<string> msgs, HashSet<string> seen, RulePackEvaluation? eval)
    {
        if (eval == null || eval.FlagCount == 0) return;
        foreach (var result in eval.Flags)
        {
            if (IsHardwareRuleCategory(result.Category)) continue;
            string msg = RulePackDisplayMessageNormalizer.Normalize(result.Actions.FirstOrDefault(a => a.Type == "flag")?.Message);
            if (!string.IsNullOrWhiteSpace(msg) && seen.Add(msg))
                msgs.Add(msg);
        }
    }

    /// <summary>
    /// Runs only when SecurityWarn is set. Each detail line is added only if no existing message
    /// already contains its keyword: startup, Defender (case-insensitive) or certificate. The
    /// Defender line is added whenever DefenderStatus differs from the exact enabled string, which
    /// includes a null status.
    /// </summary>
    private static void AppendSecurityDetailMessages(List<string> msgs, ScanCategoryStatus status, SystemInfo info)
    {
        if (!status.SecurityWarn) return;
        if (info.StartupWarn && !string.IsNullOrEmpty(info.StartupWarnReason)
            && !msgs.Any(m => m.Contains("自動起動", StringComparison.Ordinal)))
            msgs.Add("自動起動に確認推奨：" + info.StartupWarnReason);
        if (info.DefenderStatus != "有効" && !msgs.Any(m => m.Contains("Defender", StringComparison.OrdinalIgnoreCase)))
            msgs.Add("Windows Defender が無効です");
        if (info.CertWarn && !string.IsNullOrEmpty(info.CertWarnReason)
            && !msgs.Any(m => m.Contains("証明書", StringComparison.Ordinal)))
            msgs.Add("証明書に確認推奨：" + info.CertWarnReason);
    }

    private static bool IsHardwareRuleCategory(string? category) => HardwareAssessmentRulePackScope.IsHardwareCategory(category);

    /// <summary>
    /// Prefers the trimmed Title when both Title and Description are non-blank and differ.
    /// Otherwise it uses the Description, and then the raw Title. For example, Title "Disk" with
    /// Description "SMART warning" gives "Disk"; a blank Title gives the Description.
    /// </summary>
    private static string ToConfirmationBodyLine(HardwareAssessmentItem item)
    {
        if (!string.IsNullOrWhiteSpace(item.Title) && !string.IsNullOrWhiteSpace(item.Description)
            && !string.Equals(item.Title, item.Description, StringComparison.Ordinal))
            return item.Title.Trim();
        if (!string.IsNullOrWhiteSpace(item.Description))
            return item.Description;
        return item.Title;
    }

    private static TextBlock CreateSectionHeader(string text) => new()
    {
        Text = text,
        FontSize = 12,
        FontWeight = FontWeights.Medium,
        Foreground = Brush("#4A6A7A"),
        Margin = new Thickness(0, 10, 0, 6)
    };

    private static TextBlock CreatePlainTextBlock(string text, string color, double fontSize) => new()
    {
        Text = text,
        FontSize = fontSize,
        Foreground = Brush(color),
        TextWrapping = TextWrapping.Wrap
    };

    /// <summary>
    /// Flag items use a warm border and background, and their main text takes the accent colour.
    /// The note line is omitted when it is blank or identical to the main text, which avoids
    /// showing the same text twice.
    /// </summary>
    private static Border CreateItemBorder(string icon, string mainMsg, string? noteMsg, bool isFlag, string iconColor = "#EF9F27")
    {
        string borderColor = isFlag ? "#854F0B" : "#1C2A3A";
        string bgColor = isFlag ? "#1A0F0A" : "#0D1117";

        var border = new Border
        {
            Background = Brush(bgColor),
            BorderBrush = Brush(borderColor),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 6)
        };

        var stack = new StackPanel();
        var lineStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        lineStack.Children.Add(new TextBlock
        {
            Text = icon,
            FontSize = 13,
            Foreground = Brush(iconColor),
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        });
        lineStack.Children.Add(new TextBlock
        {
            Text = mainMsg,
            FontSize = 12,
            FontWeight = FontWeights.Medium,
            Foreground = Brush(isFlag ? iconColor : "#A0B8C8"),
            TextWrapping = TextWrapping.Wrap
        });
        stack.Children.Add(lineStack);

        if (!string.IsNullOrWhiteSpace(noteMsg) && !string.Equals(noteMsg, mainMsg, StringComparison.Ordinal))
        {
            stack.Children.Add(new TextBlock
            {
                Text = noteMsg,
                FontSize = 11,
                Foreground = Brush("#4A6A7A"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(20, 4, 0, 0)
            });
        }

        border.Child = stack;
        return border;
    }

    private static void ApplyGoodBadgeStyle(Border badge, TextBlock label)
    {
        badge.Background = Brush("#0A2A1A");
        badge.BorderBrush = Brush("#0F6E56");
        label.Foreground = Brush("#5DCAA5");
    }

    private static void ApplyWarnBadgeStyle(Border badge, TextBlock label)
    {
        badge.Background = Brush("#1A0F0A");
        badge.BorderBrush = Brush("#854F0B");
        label.Foreground = Brush("#EF9F27");
    }

    private static void ApplyNeutralBadgeStyle(Border badge, TextBlock label)
    {
        badge.Background = Brush("#0A1520");
        badge.BorderBrush = Brush("#2A4A6A");
        label.Foreground = Brush("#7A9AAC");
    }

    /// <summary>
    /// Parses a "#RRGGBB" string with the WPF ColorConverter and creates a new brush on each call.
    /// </summary>
    private static SolidColorBrush Brush(string hex)
        => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
}
