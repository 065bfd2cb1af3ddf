/*
 * Builds the assessment part of a marketplace listing: two lists of short notes, ones a buyer
 * should check and ones that are only advisory, plus headline text and a color chosen from those
 * lists. When a live hardware assessment result is available, its confirmation reasons become
 * action notes and a filtered subset of its informational items becomes advisories. Otherwise,
 * warning messages from the category-status path are mapped into action notes. Battery and
 * CPU-benchmark advisories are then appended, and one shared set of seen lines keeps any text from
 * appearing twice across both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelreNix.Assessment;
using PelreNix.Battery;

namespace PelreNix.FleaMarket;

internal static class FleaMarketAssessmentResolver
{
    public static FleaMarketAssessmentSnapshot Resolve(
        SystemInfo info,
        ScanAssessmentContext? context,
        RulePackEvaluation? eval,
        DiagnosticProfile? profile)
    {
        var actionNotes = new List<string>();
        var advisoryNotes = new List<string>();
        // This is one ordinal set shared by both lists and by AppendBatteryAdvisory. A line is
        // added only when Add returns true, so text already used as an action note is never
        // repeated as an advisory.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        if (HardwareAssessmentUiPresenter.TryGetLiveResult(context, out var liveResult) && liveResult != null)
        {
            // Items are sorted by DisplayOrder and then by Code, so ties come out in the same
            // order on every run and the first of any duplicate lines is the one kept.
            foreach (var item in liveResult.ConfirmationReasons
                         .OrderBy(i => i.DisplayOrder)
                         .ThenBy(i => i.Code, StringComparer.Ordinal))
            {
                var line = FormatAssessmentLine(item);
                // An empty or blank result from the formatter means the item is suppressed rather
                // than shown.
                if (!string.IsNullOrWhiteSpace(line) && seen.Add(line))
                    actionNotes.Add(line);
            }

            foreach (var item in liveResult.InformationalItems
                         .OrderBy(i => i.DisplayOrder)
                         .ThenBy(i => i.Code, StringComparer.Ordinal))
            {
                // Drive-validator items and the power-cycle reference item are skipped before any
                // formatting is attempted.
                if (IsExcludedFromFleaMarketAdvisory(item.Code))
                    continue;
                var line = FormatAdvisoryLine(item);
                if (!string.IsNullOrWhiteSpace(line) && seen.Add(line))
                    advisoryNotes.Add(line);
            }
        }
        else
        {
            // In this branch eval and profile are passed on with the null-forgiving operator, so
            // they are not checked for null here.
            var status = AssessmentScanUiHelper.ComputeCategoryStatus(context, info, eval!, profile!);
            var warnMessages = AssessmentScanUiHelper.BuildWarnMessages(context, status, eval!, info);
            foreach (var raw in warnMessages)
            {
                var line = MapLegacyWarnLine(raw);
                if (!string.IsNullOrWhiteSpace(line) && seen.Add(line))
                    actionNotes.Add(line);
            }
        }

        // This runs after the assessment items and uses the same seen set. If the live path
        // already produced the battery-estimate note, it is not added a second time.
        AppendBatteryAdvisory(info, advisoryNotes, seen);

        // The note is added only when a profile exists and its bench level is None; a null profile
        // adds nothing.
        if (profile != null && profile.BenchLevel == ProfileBenchLevel.None &&
            seen.Add("CPU性能テストは未実施です"))
            advisoryNotes.Add("CPU性能テストは未実施です");

        return new FleaMarketAssessmentSnapshot
        {
            ActionRequiredNotes = actionNotes,
            AdvisoryNotes = advisoryNotes,
            HeadlinePrimary = ResolveHeadlinePrimary(actionNotes),
            HeadlineSecondary = ResolveHeadlineSecondary(actionNotes, advisoryNotes, info),
            HeadlineColor = actionNotes.Count > 0 ? "#EF9F27" : "#5DCAA5",
        };
    }

    private static bool IsExcludedFromFleaMarketAdvisory(string code)
        => code == "smart.power_cycles.reference" ||
           code.StartsWith("validator.drive.", StringComparison.Ordinal);

    /// <summary>
    /// Drive-validator items whose description mentions power-on counts are dropped by returning an
    /// empty string. Otherwise the trimmed title is preferred, falling back to the trimmed
    /// description; a null description yields an empty string.
    /// </summary>
    private static string? FormatAssessmentLine(HardwareAssessmentItem item)
    {
        if (item.Code.StartsWith("validator.drive.", StringComparison.Ordinal) &&
            item.Description?.Contains("電源投入回数", StringComparison.Ordinal) == true)
            return "";
        if (!string.IsNullOrWhiteSpace(item.Title))
            return item.Title.Trim();
        return item.Description?.Trim() ?? "";
    }

    /// <summary>
    /// Only an item with a non-blank title that mentions battery produces text, and it is always
    /// the same fixed battery-estimate note. Every other item yields an empty string, which the
    /// caller drops.
    /// </summary>
    private static string? FormatAdvisoryLine(HardwareAssessmentItem item)
    {
        if (item.Code == "smart.power_cycles.reference")
            return "";
        if (!string.IsNullOrWhiteSpace(item.Title) &&
            item.Title.Contains("バッテリー", StringComparison.Ordinal))
            return "バッテリー容量は取得値に基づく目安です";
        return "";
    }

    /// <summary>
    /// Null or blank input returns null, and lines about power-on counts or drive validation are
    /// dropped. Anything mentioning Defender, in any case, becomes one generic security-settings
    /// note, which the seen set collapses to a single entry. Longer text is cut: a 75-character
    /// warning becomes its first 60 characters plus an ellipsis, 61 in all.
    /// </summary>
    private static string? MapLegacyWarnLine(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        if (raw.Contains("電源投入回数", StringComparison.Ordinal) ||
            raw.Contains("ドライブ検証", StringComparison.Ordinal))
            return null;
        if (raw.Contains("Defender", StringComparison.OrdinalIgnoreCase))
            return "Windowsのセキュリティ設定に未確認項目があります";
        if (raw.Length > 60)
            return raw[..60] + "…";
        return raw;
    }

    /// <summary>
    /// Does nothing without a battery. High or Medium confidence with a retention value that passes
    /// IsValidRetentionPercent adds the estimate note, and Low confidence adds the could-not-read
    /// note. None confidence, or High/Medium with a rejected retention value, adds nothing.
    /// </summary>
    private static void AppendBatteryAdvisory(SystemInfo info, List<string> advisoryNotes, HashSet<string> seen)
    {
        if (!info.Battery.HasBattery)
            return;

        if ((info.Battery.Confidence == BatteryConfidenceLevel.High ||
             info.Battery.Confidence == BatteryConfidenceLevel.Medium) &&
            FleaMarketDisplayGuard.IsValidRetentionPercent(info.Battery.RetentionPercent))
        {
            if (seen.Add("バッテリー容量は取得値に基づく目安です"))
                advisoryNotes.Add("バッテリー容量は取得値に基づく目安です");
        }
        else if (info.Battery.Confidence == BatteryConfidenceLevel.Low &&
                 seen.Add("バッテリー容量は診断で正確に取得できませんでした"))
        {
            advisoryNotes.Add("バッテリー容量は診断で正確に取得できませんでした");
        }
    }

    /// <summary>
    /// The headline depends only on whether any action notes exist, not on their content.
    /// </summary>
    private static string ResolveHeadlinePrimary(IReadOnlyList<string> actionNotes) =>
        actionNotes.Count <= 0
            ? "取得できた情報に重大な警告はありませんでした"
            : "購入前に確認してほしい項目があります";

    /// <summary>
    /// With action notes it reports their count, so three notes give a line ending in 3件. With only
    /// advisories it returns a fixed sentence, and with neither it returns null.
    /// </summary>
    private static string? ResolveHeadlineSecondary(
        IReadOnlyList<string> actionNotes,
        IReadOnlyList<string> advisoryNotes,
        SystemInfo info)
    {
        if (actionNotes.Count > 0)
            return $"確認項目：{actionNotes.Count}件";
        if (advisoryNotes.Count > 0)
            return "SSD、メモリ、バッテリーなどの取得情報を確認した結果です";
        return null;
    }
}
