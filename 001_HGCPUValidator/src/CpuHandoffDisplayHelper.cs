/*
 * Formats handoff values for display. Each formatter returns the trimmed value when one is
 * present, or a fallback phrase otherwise, and IsUnavailable decides presence for every string
 * input.
 */
using System;

namespace HG_CPU_Validator
{
    // 引き継ぎデータ（HGCVHandoffData）を表示用の文字列に整える。
    internal static class CpuHandoffDisplayHelper
    {
        public const string LabelPcReportedBaseClock = "PC報告ベースクロック";
        public const string LabelOfficialBoost       = "公式最大ブースト";
        public const string LabelOfficialTdp         = "公称TDP";
        public const string LabelOfficialLaunch      = "発売時期";

        public static string FormatCoreCountDisplay(int cores, int threads)
        {
            // Zero or negative counts are treated as absent. For example, 8 and 16 give both
            // parts, 8 and 0 give only cores, and 0 and 16 give only threads.
            if (cores <= 0 && threads <= 0) return "情報なし";
            if (cores > 0 && threads > 0) return $"{cores} コア / {threads} スレッド";
            if (cores > 0) return $"{cores} コア";
            return $"{threads} スレッド";
        }

        // 表示文字列があればそれを、無ければ WMI のクロック値を GHz で表示
        public static string FormatPcReportedBaseClock(HGCVHandoffData handoff)
        {
            if (!IsUnavailable(handoff.PcReportedBaseClock))
                return handoff.PcReportedBaseClock.Trim(); // 表示文字列そのまま
            // Used only when the display text is absent. For example, 3600 MHz becomes "3.60 GHz";
            // dividing by 1000.0 keeps the fraction.
            if (handoff.WmiClockMHz > 0)
                return $"{handoff.WmiClockMHz / 1000.0:F2} GHz";
            return "情報なし";
        }

        public static string? FormatOptionalReference(string value)
        {
            // Returns null instead of a fallback phrase when the value is absent.
            if (IsUnavailable(value)) return null;
            return value.Trim();
        }

        public static string FormatOfficialTdpDisplay(string value)
        {
            return IsUnavailable(value) ? "未照合" : value.Trim();
        }

        public static string FormatOfficialLaunchDisplay(string value)
        {
            return IsUnavailable(value) ? "未照合" : value.Trim();
        }

        private static bool IsUnavailable(string value)
        {
            // Null, blank, or the not-acquired marker (compared after trimming) all count as
            // unavailable.
            return string.IsNullOrWhiteSpace(value) || value.Trim() == "未取得";
        }
    }
}
