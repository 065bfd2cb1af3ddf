/*
 * Removes diagnostic items before display so the same notice does not appear twice on the live
 * screen, the hardware detail screen or the report. Report filtering drops the
 * no-previous-comparison item when there is no earlier snapshot, then passes the rest to
 * DiagnosticReportInformationalDeduper. Live filtering applies the detail-screen memory rule
 * first, then drops SMART power-cycle, temperature and total-written items whose data is already
 * shown elsewhere. The remaining members are predicates that tell callers whether to hide a panel
 * or show the SSD history note.
 */
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// ハードウェア診断の「表示ポリシー」だけを集中する（画面・レポートによるフィルタ有無・説明文の選択）。
/// </summary>
internal static class AssessmentItemPresentationPolicy
{
    /// <summary>
    /// 前回診断がない場合、レポートの「診断結果」から <c>comparison.no_previous</c> を除く。
    /// </summary>
    public static IReadOnlyList<DiagnosticReportItem> FilterReportInformationalItems(
        IReadOnlyList<DiagnosticReportItem> items,
        IReadOnlyList<DiagnosticHardwareDetailItem>? hardwareItems,
        SnapshotComparisonState? comparisonState)
    {
        // The item is dropped only in the NoPreviousSnapshot state; a null state or any other
        // state keeps it.
        IEnumerable<DiagnosticReportItem> withNoPreviousGuard = items;
        if (comparisonState == SnapshotComparisonState.NoPreviousSnapshot)
            withNoPreviousGuard = withNoPreviousGuard.Where(item => item.Code != "comparison.no_previous");

        return DiagnosticReportInformationalDeduper.Filter(withNoPreviousGuard.ToArray(), hardwareItems);
    }

    /// <summary>
    /// ライブ画面の「注意が必要な項目」用。レポート文言の抑止に加え、同一物理ドライブの SMART 温度行の二重表示を減らす。
    /// </summary>
    public static IReadOnlyList<HardwareAssessmentItem> FilterLiveUiInformationalItems(
        IReadOnlyList<HardwareAssessmentItem> items,
        SystemInfo info)
    {
        // An empty list is returned as the same instance, with no filtering.
        if (items.Count == 0)
            return items;

        IEnumerable<HardwareAssessmentItem> filtered = items;
        // Without info, neither filter runs and the items come back copied into a new array.
        if (info is not null)
        {
            // The memory rule runs first on an array, and its result feeds the lazy SMART filter;
            // the final ToArray runs that iterator once.
            filtered = FilterHardwareDetailInformationalItems(filtered.ToArray(), info);
            filtered = FilterInformationalDuplicatesForHardwareDetail(filtered, info);
        }

        return filtered.ToArray();
    }

    /// <summary>
    /// ハード詳細の「診断結果」行のうち、メモリの公式メッセージと同じ案内を二重に伝える最大メモリの情報行を除く。
    /// </summary>
    public static IReadOnlyList<HardwareAssessmentItem> FilterHardwareDetailInformationalItems(
        IReadOnlyList<HardwareAssessmentItem> items,
        SystemInfo info)
    {
        // When MemoryOfficialSpecChecked is true and MemoryOfficialMessage is not blank, every
        // item with the code info.pc_maker.max_memory.missing is removed; otherwise the input list
        // is returned unchanged.
        if (!ShouldHidePcMakerMaxMemoryInformationalOnDetailScreen(info))
            return items;

        return items.Where(item => item.Code != "info.pc_maker.max_memory.missing").ToArray();
    }

    /// <summary>
    /// ストレージ行より前の「診断結果」サマリで、公式表・接続情報と同じストレージ案内を二重表示しない。
    /// </summary>
    public static bool ShouldHideOfficialSpecStoragePanel(SystemInfo info)
        => OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info);

    /// <summary>メモリ詳細画面: 最大搭載メモリの警告は <see cref="SystemInfo.MemoryOfficialMessage"/> で表示する。</summary>
    public static bool ShouldHidePcMakerMaxMemoryInformationalOnDetailScreen(SystemInfo info)
        => info.MemoryOfficialSpecChecked && !string.IsNullOrWhiteSpace(info.MemoryOfficialMessage);

    public static string SsdHistoryDisclaimerText => DiagnosticReportHardwareDetailTextResolver.SsdHistoryDescription;

    /// <summary>電源投入回数または電源 ON 時間のいずれかが取得できている場合に案内を出す。</summary>
    public static bool ShouldShowSsdHistoryDisclaimer(SystemInfo info)
        => !CategoryEvaluationStateResolver.IsUnavailable(info.SmartPowerCycles)
           || !CategoryEvaluationStateResolver.IsUnavailable(info.SmartPowerOnHours);

    /// <summary>
    /// SMART「現在の状態」に温度があるとき、ライブ注意リストの情報行と SSD 詳細の専用注記で二重表示しない。
    /// </summary>
    private static IEnumerable<HardwareAssessmentItem> FilterInformationalDuplicatesForHardwareDetail(
        IEnumerable<HardwareAssessmentItem> items,
        SystemInfo info)
    {
        // Because this is an iterator method, these flags are computed when enumeration starts
        // rather than when the method is called.
        var hasPowerCycles = !CategoryEvaluationStateResolver.IsUnavailable(info.SmartPowerCycles);
        var hasSsdTemp = SystemInfoFieldRules.IsAcquiredString(info.DiskTemperature);
        var hasTotalWritten = HasAcquiredTotalWritten(info);

        foreach (var item in items)
        {
            if (hasPowerCycles && item.Code == "smart.power_cycles.reference")
                continue;

            // Both temperature codes are dropped only when a disk temperature string was acquired.
            if (hasSsdTemp && item.Code is "smart.temp.warm" or "smart.temp.smart_warn")
                continue;

            // The prefix match covers every rulepack total-written code in both families, whatever
            // suffix follows the dot.
            if (hasTotalWritten
                && (item.Code.StartsWith("rulepack.total_written.", StringComparison.Ordinal) ||
                    item.Code.StartsWith("rulepack.total_written_mixed.", StringComparison.Ordinal)))
                continue;

            yield return item;
        }
    }

    /// <summary>
    /// Either a positive raw byte count or an available total-written value counts as acquired, so
    /// a raw value of 0 does not by itself keep the rulepack items.
    /// </summary>
    private static bool HasAcquiredTotalWritten(SystemInfo info)
        => info.SmartTotalWrittenBytesRaw > 0
           || !CategoryEvaluationStateResolver.IsUnavailable(info.SmartTotalWritten);
}
