/*
 * Display helpers for CpuReportGenerator: the colours and icon of each validation status, and
 * the one-line cache summary of the basic-info table.
 */
using System.Collections.Generic;

namespace HG_CPU_Validator
{
    internal static class ValidationStatusVisuals
    {
        internal readonly record struct StatusStyle(
            string SummaryBgHex, string SummaryBorderHex, string ItemBorderHex, string TitleColorHex);

        public static StatusStyle GetStyle(ValidationStatus status) => status switch
        {
            ValidationStatus.Ok      => new("#0D1A0D", "#00E676", "#00E676", "#ECEFF1"),
            ValidationStatus.Notice  => new("#0D1A24", "#4FC3F7", "#4FC3F7", "#4FC3F7"),
            ValidationStatus.Warning => new("#1A1400", "#FFC107", "#FFC107", "#FFC107"),
            _                        => new("#16213E", "#1E3A5F", "#546E7A", "#ECEFF1"),
        };

        // A filled circle in the status colour with a check, "i" or "!" mark.
        public static string ToSvg(ValidationStatus status, double size)
        {
            var style = GetStyle(status);
            string mark = status switch
            {
                ValidationStatus.Ok      => "<path d=\"M7 12l3 3 7-7\" stroke=\"#0D0D0D\" stroke-width=\"2.5\" fill=\"none\"/>",
                ValidationStatus.Warning => "<path d=\"M12 6v8M12 17v1.5\" stroke=\"#0D0D0D\" stroke-width=\"2.5\"/>",
                _                        => "<path d=\"M12 10v8M12 6v1.5\" stroke=\"#0D0D0D\" stroke-width=\"2.5\"/>",
            };
            return $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 24 24\">" +
                   $"<circle cx=\"12\" cy=\"12\" r=\"11\" fill=\"{style.ItemBorderHex}\"/>{mark}</svg>";
        }
    }

    internal static class CpuCacheDisplayHelper
    {
        // L1 and L2 are per core and shown as totals over the adopted cores; an L2 shared per
        // cluster is shown as read. L3 is shared and shown once.
        public static string BuildCacheSummary(
            CpuRawData r, int adoptedCores, bool l2IsClusterShared, string unavailableText, bool includeLabels)
        {
            int cores = System.Math.Max(1, adoptedCores);
            var parts = new List<string>();
            int l1Total = System.Math.Max(0, r.L1DataCacheKB) * cores + System.Math.Max(0, r.L1InstCacheKB) * cores;
            if (l1Total > 0) parts.Add($"{(includeLabels ? "L1: " : "")}{l1Total} KB合計");
            if (r.L2CacheKB > 0)
                parts.Add(l2IsClusterShared
                    ? $"{(includeLabels ? "L2: " : "")}{r.L2CacheKB / 1024.0:F1} MB（クラスタ共有）"
                    : $"{(includeLabels ? "L2: " : "")}{r.L2CacheKB * cores / 1024.0:F1} MB合計");
            if (r.L3CacheKB > 0) parts.Add($"{(includeLabels ? "L3: " : "")}{r.L3CacheKB / 1024.0:F1} MB共有");
            return parts.Count > 0 ? string.Join(" / ", parts) : unavailableText;
        }
    }
}
