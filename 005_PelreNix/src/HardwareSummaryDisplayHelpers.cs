/*
 * Turns collected SystemInfo values into display text that pairs each hardware value with a note
 * on where it came from. BuildMemoryLimitRows walks the mapped memory-limit items and drops the
 * BIOS limit row when memory is onboard or not expandable. For each remaining item it attaches a
 * source line and a note from ResolveMemoryLimitNoteLine, plus a link on the maker's official
 * maximum row only. The other helpers work independently: each reads SystemInfo fields and returns
 * either a normalized value or a provenance note, or null when no note applies. Memory slot rows
 * are built separately by HardwareMemoryDetailPresenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.MemoryDiagnostics;
using PelreNix.Assessment;

namespace PelreNix;

/// <summary>ハードウェアサマリーの取得元行（詳細表示用）。</summary>
public sealed class HardwareProvenanceRow
{
    public string Label { get; init; } = "";
    public string Value { get; init; } = "";
    /// <summary>
    /// The optional lines stay null when there is nothing to show; BuildMemoryLimitRows sets
    /// LinkUrl only on the official maximum row.
    /// </summary>
    public string? SourceLine { get; init; }
    public string? NoteLine { get; init; }
    public string? LinkUrl { get; init; }
}

public static class HardwareProvenanceDisplayHelper
{
    /// <summary>
    /// Source names that the notes below place after the 取得元： prefix.
    /// </summary>
    public const string SourceWmi = "WMI／SMBIOS";
    public const string SourceMeasured = "簡易ベンチマーク（診断時）";
    public const string SourceStorageStack = "Windowsストレージスタック";
    public const string SourceTbwCatalog = "型番DB";
    public const string SourceTbwCapacityEstimate = "容量帯推定";
    public const string SourceDiskMakerInferred = "モデル名照合";

    public const string MemoryLimitsSectionTitle = "メモリ上限（取得経路別）";
    public const string MemoryLimitsSectionNote =
        "同じ GB 表記でも取得元が異なります。確定値ではなく参考情報として読み取ってください。";

    /// <summary>メモリ上限を取得経路別の行で返す。</summary>
    public static IReadOnlyList<HardwareProvenanceRow> BuildMemoryLimitRows(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        var rows = new List<HardwareProvenanceRow>();
        foreach (var item in DiagnosticReportHardwareDetailTextResolver.MapMemoryLimitItems(info))
        {
            // When ShouldHideBiosLimitRowInDetailUi says so, the BIOS/SMBIOS limit row is skipped
            // entirely rather than shown blank.
            if (ShouldHideBiosLimitRowInDetailUi(info, item))
                continue;

            // A null Unit leaves the value as is; otherwise the two are joined with a space, so
            // Value "32" and Unit "GB" give "32 GB".
            var value = item.Unit is null ? item.Value : $"{item.Value} {item.Unit}";
            // A blank SourceLabel gives no source line at all, rather than a bare prefix.
            var sourceLine = string.IsNullOrWhiteSpace(item.SourceLabel) ? null : $"取得元：{item.SourceLabel}";
            var noteLine = ResolveMemoryLimitNoteLine(info, item);
            // The link is attached only to the official maximum row, and only when a URL was
            // recorded.
            string? linkUrl = item.Label == "PCメーカー公式の最大メモリ"
                              && !string.IsNullOrWhiteSpace(info.MemoryOfficialSourceUrl)
                ? info.MemoryOfficialSourceUrl
                : null;
            rows.Add(new HardwareProvenanceRow
            {
                Label = item.Label,
                Value = value,
                SourceLine = sourceLine,
                NoteLine = noteLine,
                LinkUrl = linkUrl
            });
        }

        return rows;
    }

    /// <summary>
    /// The checks run in order. An unresolved manufacturer wins first, then a GB value gets the
    /// fixed caution about reference values, and only after that is the first line of the item's
    /// description used.
    /// </summary>
    internal static string? ResolveMemoryLimitNoteLine(SystemInfo info, DiagnosticHardwareDetailItem item)
    {
        if (item.Label == "PCメーカー公式の最大メモリ"
            && OfficialSpecReportMessageHelper.IsWhiteLabelManufacturerMiss(info.MemoryOfficialMessage))
        {
            return "メーカー名が判別できなかったため、公式最大メモリは未確認です。";
        }

        if (item.Label == "PCメーカー公式の最大メモリ"
            && item.Unit == "GB"
            && !OfficialSpecReportMessageHelper.IsWhiteLabelManufacturerMiss(info.MemoryOfficialMessage))
        {
            return "PCメーカー公式サイトの参考値です。搭載可否は実機確認してください。";
        }

        var firstLine = FirstDescriptionLine(item.Description);
        // For the official maximum row, the first description line is dropped when it already
        // contains the value. For example, Value "64" with a first line mentioning 64GB gives
        // null, so the number is not shown twice.
        if (item.Label == "PCメーカー公式の最大メモリ"
            && firstLine is not null
            && !string.IsNullOrWhiteSpace(item.Value)
            && firstLine.Contains(item.Value, StringComparison.Ordinal))
        {
            return null;
        }

        return firstLine;
    }

    /// <summary>BIOS 報告メモリ上限の表示を詳細 UI から非表示にすべきか。</summary>
    internal static bool ShouldHideBiosLimitRowInDetailUi(SystemInfo info, DiagnosticHardwareDetailItem item)
    {
        // Only the BIOS/SMBIOS limit row can be hidden; every other label passes through.
        if (item.Label != "BIOS／SMBIOS報告上限")
            return false;

        if (MemoryLayoutHelper.IsOnboardFormFactor(info.RamFormFactor)
            || MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
        {
            return true;
        }

        // A null RamMaxCapacity is treated as empty, so it never hides the row by itself.
        return (info.RamMaxCapacity ?? "").Contains("増設不可", StringComparison.Ordinal);
    }

    public static string FormatCpuReportedBaseClock(SystemInfo info)
    {
        _ = CpuClockDisplayHelper.HasPcReportedBaseClock(info);
        return info.CpuClock;
    }

    public static string? FormatCpuOfficialBaseClock(SystemInfo info)
        => CpuBoostResolver.FormatOfficialBaseClockHint(info);

    /// <summary>
    /// The official base clock is shown only when the PC reported its own base clock and the
    /// resolver marks the official value as verified.
    /// </summary>
    public static bool ShouldShowCpuOfficialBaseClock(SystemInfo info)
        => CpuClockDisplayHelper.HasPcReportedBaseClock(info)
           && CpuBoostResolver.IsVerifiedBaseClock(info);

    public static string FormatRamSpecDisplay(SystemInfo info)
    {
        // Blank text and 未取得 both collapse to 未取得, so callers see a single placeholder.
        if (string.IsNullOrWhiteSpace(info.RamSpec) || info.RamSpec == "未取得")
            return "未取得";
        return info.RamSpec;
    }

    public static string FormatRamChannelDisplay(SystemInfo info)
    {
        if (string.IsNullOrWhiteSpace(info.RamChannel) || info.RamChannel == "未取得")
            return "未取得";
        return info.RamChannel;
    }

    public static string? BuildRamChannelProvenanceNote(SystemInfo info)
    {
        // When the channel count was corrected from the CPU's nominal spec, the note quotes the
        // raw WMI report. If that report is blank, it falls back to a fixed split-report wording.
        if (info.RamChannelSourceKind == "cpu_spec_corrected")
        {
            var wmi = string.IsNullOrWhiteSpace(info.RamChannelWmiReport)
                ? "デュアルチャンネル（分割報告）"
                : info.RamChannelWmiReport!;
            return $"BIOS報告（{wmi}）を CPU 公称（シングルチャネル）で補正しています。";
        }

        if ((info.RamChannel ?? "").Contains("チャネル分割", StringComparison.Ordinal))
        {
            return "BIOS がオンボードメモリを複数エントリで報告している可能性があります。物理2chとは限りません。";
        }

        return $"取得元：{SourceWmi}";
    }

    public static string FormatDiskInterfaceDisplay(SystemInfo info)
    {
        if (string.IsNullOrWhiteSpace(info.DiskInterface) || info.DiskInterface == "未取得")
            return "未取得";
        return info.DiskInterface;
    }

    public static string? BuildDiskInterfaceProvenanceNote(SystemInfo info)
    {
        // A Windows-internal storage note takes precedence over the notes chosen by source kind.
        var winNote = StorageConnectionDisplayResolver.ResolveWindowsInternalNote(info);
        if (winNote is not null)
            return winNote;

        // A null or unknown source kind falls through to the WMI Win32_DiskDrive note.
        return info.DiskInterfaceSourceKind switch
        {
            "storage_stack" => $"取得元：{SourceStorageStack}（MSFT_PhysicalDisk）",
            "model_inferred" =>
                $"WMI 報告（{info.DiskInterfaceWmiReport}）を型番・ストレージ報告で補正しています。",
            _ => $"取得元：{SourceWmi}（Win32_DiskDrive）"
        };
    }

    public static string? BuildDiskMakerProvenanceNote(SystemInfo info)
    {
        // No note is given for blank, 未取得 or 不明, since there is no inferred maker to explain.
        if (string.IsNullOrWhiteSpace(info.DiskMaker) || info.DiskMaker is "未取得" or "不明")
            return null;

        return $"取得元：{SourceDiskMakerInferred}（WMI／SMART のメーカー欄ではありません）";
    }

    public static string? BuildTbwProvenanceNote(SystemInfo info)
    {
        // Zero or negative TBW means there is no value, so no note is given; an unrecognized
        // source kind also gives null.
        if (info.SmartTbwTb <= 0)
            return null;

        return info.SmartTbwSourceKind switch
        {
            "catalog" => $"取得元：{SourceTbwCatalog}（メーカー公称値）",
            "capacity_estimate" => "型番未登録のため容量帯からの推定です。公称TBWではありません。",
            _ => null
        };
    }

    private static string? FirstDescriptionLine(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return null;
        var idx = description.IndexOf('\n');
        // Trim also strips a trailing \r, so "a\r\nb" yields "a".
        return idx < 0 ? description.Trim() : description[..idx].Trim();
    }
}

/// <summary>ハードウェアサマリーのメモリ行。</summary>
public sealed class HardwareMemoryInstallRow
{
    public string Label { get; init; } = "";
    public string Detail { get; init; } = "";
}

/// <summary>
/// Adapts the memory formatter's install rows to HardwareMemoryInstallRow. With no slots it returns
/// an empty array without building a snapshot.
/// </summary>
internal static class HardwareMemoryDetailPresenter
{
    public const string PhysicalSectionTitle = "物理構成";

    public static IReadOnlyList<HardwareMemoryInstallRow> BuildInstallRows(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        if (info.MemorySlots.Count == 0)
            return Array.Empty<HardwareMemoryInstallRow>();

        return MemoryDisplayFormatter.BuildInstallRows(MemoryInventorySnapshotFactory.FromSystemInfo(info))
            .Select(r => new HardwareMemoryInstallRow { Label = r.Label, Detail = r.Detail })
            .ToArray();
    }

    internal static string ShortSlotLocator(string? locator, int index)
    {
        return MemorySlotNaming.ShortSlotLocator(locator, index);
    }
}
