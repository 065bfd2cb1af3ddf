/*
 * Gathers the reasons a hardware verdict was lowered into a list of short messages;
 * HasHardwareConcerns is true when that list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelreNix.Assessment;

namespace PelreNix;

/// <summary>ハードウェア判定を下げた理由を近接カード用テキストに変換する。</summary>
public static class HardwareStatusReasonHelper
{
    public static bool HasHardwareConcerns(SystemInfo info, RulePackEvaluation? eval, DiagnosticProfile? profile = null)
        => BuildReasons(info, eval, profile).Count > 0;

    public static List<string> BuildReasons(SystemInfo info, RulePackEvaluation? eval, DiagnosticProfile? profile = null)
    {
        var reasons = new List<string>();

        // SSD reasons come first in a fixed order: temperature judgement, then wear tier, then
        // SMART health status.
        var (_, _, tempJudge) = SsdHealthHelper.AssessSsdTemperature(info);
        if (tempJudge == "warm")
            reasons.Add("SSD温度が軽負荷時の目安を超えています");
        if (tempJudge == "smart_warn")
            reasons.Add("SSDのSMART温度警告が検出されています");

        if (info.SsdHealthTier is "consider")
            reasons.Add("SSDの劣化指標が要注意水準です");
        else if (info.SsdHealthTier is "watch")
            reasons.Add("SSDの劣化指標に注意が必要です");

        if (DiagnosticStatusHelper.IsSmartStatusWarning(info.SmartStatus))
            reasons.Add($"SSDのSMART健康状態が「{info.SmartStatus!.Trim()}」です");

        // Drive and memory warnings skip duplicates by exact string match, so a repeated message
        // appears only once.
        foreach (var pack in DiagnosticStatusHelper.GetDriveValidatorWarnings(info))
        {
            if (!reasons.Contains(pack))
                reasons.Add(pack);
        }

        var memWarnings = HGMemoryValidatorLauncher.GetLaunchWarnings(info);
        foreach (var w in memWarnings)
        {
            // Memory warnings get a メモリ: prefix unless they already start with メモリ, so a message
            // beginning メモリ規格 is kept as is.
            var label = w.StartsWith("メモリ", StringComparison.Ordinal) ? w : $"メモリ: {w}";
            if (!reasons.Contains(label))
                reasons.Add(label);
        }

        return reasons;
    }
}
