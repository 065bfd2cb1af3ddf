/*
 * Builds the paste text as a list of lines joined with the platform newline. The order is a dated
 * header, spec bullets, storage bullets, then battery and buyer-check sections that are added only
 * when they have bullets, and a closing note. Most bullets reformat lines the model has already
 * prepared, for example by swapping full-width colons for ": ". CPU, GPU, OS licence and battery
 * bullets read directly from info.
 */
using PelreNix.Battery;
using PelreNix.Assessment;

namespace PelreNix.FleaMarket;

/// <summary>
/// メルカリ貼り付け用テキスト（画像と同一データソース）
/// </summary>
internal static class FleaMarketListingTextComposer
{
    public static string Compose(
        SystemInfo info,
        FleaMarketListingModel model,
        ScanAssessmentContext? context,
        RulePackEvaluation? eval,
        DiagnosticProfile profile,
        DateTimeOffset diagnosedAt)
    {
        // Runs on info before any spec bullet is built, so whatever it fills in is visible to the
        // formatters below.
        CpuBoostCollectExtensions.EnrichOfflineCpuBoost(info);

        var lines = new List<string>
        {
            $"【CALRIVAN PC Inspector 診断済み】{diagnosedAt:yyyy年M月d日}",
            string.Empty,
            "■ 基本スペック"
        };
        lines.AddRange(BuildSpecBullets(info, model));

        lines.Add(string.Empty);
        lines.Add("■ ストレージ");
        lines.AddRange(BuildStorageBullets(model));

        var batterySection = BuildBatteryBullets(info);
        if (batterySection.Count > 0)
        {
            lines.Add(string.Empty);
            lines.Add("■ バッテリー");
            lines.AddRange(batterySection);
        }

        var actions = BuildActionBullets(model);
        if (actions.Count > 0)
        {
            lines.Add(string.Empty);
            lines.Add("■ 購入前に確認してほしい項目");
            lines.AddRange(actions);
        }

        lines.Add(string.Empty);
        lines.Add("※PCから取得できた情報に基づく診断結果です");

        // On Windows, Environment.NewLine joins the lines with CRLF.
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Lazy iterator; each bullet is produced only when its source line is non-null.
    /// </summary>
    private static IEnumerable<string> BuildSpecBullets(SystemInfo info, FleaMarketListingModel model)
    {
        var (cpuLine, gpuLine) = FleaMarketSpecFormatter.FormatCpuGpu(info);
        if (cpuLine != null)
        {
            // LastIndexOf splits at the final " / " only, and "split > 0" rejects a separator at
            // position zero. For example, "A / B" becomes "A（B）", where +3 skips the separator.
            var split = cpuLine.LastIndexOf(" / ", StringComparison.Ordinal);
            var cpuModel = split > 0 ? cpuLine[..split] + "（" + cpuLine[(split + 3)..] + "）" : cpuLine;
            yield return $"・CPU: {cpuModel}";
        }

        if (model.CpuMetaLine != null)
            yield return $"・{model.CpuMetaLine}";

        if (gpuLine != null)
            yield return $"・GPU: {gpuLine}";

        if (model.MemoryLine != null)
            yield return $"・メモリ: {model.MemoryLine}";

        var osShort = FleaMarketSpecFormatter.FormatOsShort(info, out _);
        foreach (var bullet in FleaMarketLicenseFormatter.FormatTxtLicenseBullets(info, osShort))
            yield return bullet;
    }

    private static IEnumerable<string> BuildStorageBullets(FleaMarketListingModel model)
    {
        if (model.StorageCapacityLine != null)
        {
            var capLine = $"・{model.StorageCapacityLine}";
            if (model.StorageOsCapacityLine != null)
                capLine += $"（{model.StorageOsCapacityLine.Replace("Windows認識容量：", "認識容量 ", StringComparison.Ordinal)}）";
            yield return capLine;
        }

        if (model.StorageFreeLine != null)
            yield return $"・{model.StorageFreeLine.Replace("空き容量：", "空き容量: ", StringComparison.Ordinal)}（診断時）";

        if (model.StorageWearLine != null)
            yield return $"・{model.StorageWearLine}";

        if (model.StorageWarningLine != null)
            yield return $"・{model.StorageWarningLine}";

        if (model.StorageUsageLine != null)
            yield return $"・{FormatStorageUsageBullet(model.StorageUsageLine)}";

        if (model.StoragePowerCycleLine != null)
        {
            var text = model.StoragePowerCycleLine
                .Replace("SSD電源サイクル：", "SSD電源サイクル: ", StringComparison.Ordinal)
                .Replace("［SSD報告値］", "［SSD報告値］", StringComparison.Ordinal)
                .Trim();
            // The note about differing from PC boot counts is added only when the model sets the
            // flag.
            var note = model.ShowStoragePowerCycleNote ? " ※PC起動回数と異なる場合あり" : string.Empty;
            yield return $"・{text}{note}";
        }
    }

    /// <summary>
    /// Low confidence yields two caveat bullets. High or Medium yields a percentage only when the
    /// guard accepts it. Anything else, including High with an invalid percentage, returns an empty
    /// list, and Compose then drops the whole battery section.
    /// </summary>
    private static List<string> BuildBatteryBullets(SystemInfo info)
    {
        if (!info.Battery.HasBattery)
            return new List<string>();

        return info.Battery.Confidence switch
        {
            BatteryConfidenceLevel.Low => new List<string>
            {
                "・バッテリー容量は診断時に正確な情報を取得できませんでした",
                "・実際の使用可能時間は出品者説明をご確認ください"
            },
            BatteryConfidenceLevel.High or BatteryConfidenceLevel.Medium
                when FleaMarketDisplayGuard.IsValidRetentionPercent(info.Battery.RetentionPercent) =>
                new List<string>
                {
                    $"・満充電容量目安: 約{info.Battery.RetentionPercent:F0}％（新品設計値比）",
                    "・連続使用時間: 未測定"
                },
            _ => new List<string>()
        };
    }

    private static List<string> BuildActionBullets(FleaMarketListingModel model)
    {
        if (model.ActionRequiredNotes.Count == 0)
            return new List<string>();

        // At most three notes are shown, in model order.
        return model.ActionRequiredNotes.Take(3).Select(n => $"・{n}").ToList();
    }

    /// <summary>
    /// Example: "通電1234h / 総書込5TB" becomes "通電: 1234h / 総書込: 5TB". Parts after the second are
    /// dropped. A missing label is added in front.
    /// </summary>
    private static string FormatStorageUsageBullet(string line)
    {
        var parts = line.Split(" / ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length >= 2)
        {
            var left = parts[0].StartsWith("通電", StringComparison.Ordinal)
                ? parts[0].Replace("通電", "通電: ", StringComparison.Ordinal)
                : $"通電: {parts[0]}";
            var right = parts[1].StartsWith("総書込", StringComparison.Ordinal)
                ? parts[1].Replace("総書込", "総書込: ", StringComparison.Ordinal)
                : $"総書込: {parts[1]}";
            return $"{left} / {right}";
        }

        // With no " / " separator, only the power-on label gets its ": ".
        return line.Replace("通電", "通電: ", StringComparison.Ordinal);
    }
}
