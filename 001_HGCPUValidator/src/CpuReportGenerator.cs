/*
 * Builds one self-contained HTML page, as a string, from a CpuValidationResult. Generate first
 * derives display text from the raw readings. It then appends the head with inline CSS, the
 * header, a timestamp bar, the overall summary card, a basic-info table, one card per validation
 * item, the benchmark text and a footer, in that order. Colours and icons come from
 * ValidationStatusVisuals per status. Titles, bodies and table values pass through Esc or EscNl
 * for HTML encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace HG_CPU_Validator
{
    public static class CpuReportGenerator
    {
        public static string Generate(CpuValidationResult result, HGCVHandoffData? handoff = null)
        {
            var r   = result.RawData;
            // Read once so the page title and the meta bar show the same moment.
            var now = DateTime.Now;

            var sb = new StringBuilder();

            // キャッシュ概要
            string cacheLine = CpuCacheDisplayHelper.BuildCacheSummary(
                r,
                result.AdoptedPhysicalCores,
                result.L2IsClusterShared,
                unavailableText: "取得できませんでした",
                includeLabels:   true);

            // AVX
            var simdList = new List<string>();
            // Only flags that are set are listed, with AVX2 first; both set gives "AVX2, AVX-512".
            if (r.HasAvx2)   simdList.Add("AVX2");
            if (r.HasAvx512) simdList.Add("AVX-512");
            // With neither flag set, one phrase covers both unsupported and unreadable, since a
            // false flag cannot tell them apart.
            string simdLine = simdList.Count > 0
                ? string.Join(", ", simdList) : "AVX2 非対応（または取得不可）";

            // ベンダー
            string vendorLine = r.VendorString == "GenuineIntel"
                ? "Intel（GenuineIntel）"
                : r.VendorString == "AuthenticAMD"
                    ? "AMD（AuthenticAMD）"
                    : (r.VendorString == ""
                        ? "取得できませんでした"
                        : r.VendorString);

            // Family / Model
            string familyLine = r.Family == 0 && r.Model == 0
                ? "取得できませんでした"
                : $"Family {r.Family} / Model {r.Model} / Stepping {r.Stepping}";

            // ハイパーバイザー
            var hypervisorLine = r.HypervisorKind switch
            {
                HypervisorType.PossiblyVirtual => "ハイパーバイザーを検出（仮想マシン上での動作は未確定）",
                HypervisorType.VirtualMachine  => "仮想マシン上で動作中（確定）",
                _                              => "物理ハードウェア上で動作中",
            };

            // クロック / IPC
            string clockLine = !r.ClockCounterAvailable   ? "取得できませんでした"
                               : r.MeasuredClockMHz > 0  ? $"{r.MeasuredClockMHz:F0} MHz"
                               + (r.MeasuredPerformancePercent > 0
                                   ? $"（基準クロック比 {r.MeasuredPerformancePercent:F0}%）"
                                   : "")
                               : "取得不可";

            // カードスタイル
            var st = ValidationStatusVisuals.GetStyle(result.OverallStatus);
            // The summary icon is drawn at size 22 and item icons at 15, both from the same status
            // mapping as the card colours.
            string summaryIcon = ValidationStatusVisuals.ToSvg(result.OverallStatus, 22);

            // --- HTML ---
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"ja\">");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset=\"UTF-8\">");
            sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            sb.AppendLine($"<title>CALRIVAN CPU Validator レポート - {now:yyyy-MM-dd HH:mm}</title>");
            sb.AppendLine("<style>");
            // The stylesheet is embedded in the page, so the saved report needs no other file to
            // render.
            sb.AppendLine(GetCss());
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");

            // ヘッダー
            sb.AppendLine("<div class=\"header\">");
            sb.AppendLine("  <div class=\"header-title\">CALRIVAN CPU Validator</div>");
            sb.AppendLine("  <div class=\"header-sub\">CPU 内部データ検証レポート</div>");
            sb.AppendLine("</div>");

            sb.AppendLine("<div class=\"container\">");

            // メタ情報
            sb.AppendLine("<div class=\"meta-bar\">");
            sb.AppendLine($"  <span>検証日時：{now:yyyy年MM月dd日 HH:mm:ss}</span>");
            sb.AppendLine("  <span>生成：CALRIVAN CPU Validator</span>");
            sb.AppendLine("</div>");

            // 判定サマリー
            sb.AppendLine($"<div class=\"summary-card\" style=\"background:{st.SummaryBgHex};border-color:{st.SummaryBorderHex}\">");
            sb.AppendLine("  <div class=\"summary-header\">");
            // ToSvg output is appended as markup without encoding, unlike the title and body next
            // to it.
            sb.AppendLine($"    <span class=\"summary-icon\">{summaryIcon}</span>");
            sb.AppendLine($"    <span class=\"summary-title\">{Esc(result.SummaryTitle)}</span>");
            sb.AppendLine("  </div>");
            // EscNl keeps the body's line breaks visible as <br>.
            sb.AppendLine($"  <div class=\"summary-body\">{EscNl(result.SummaryBody)}</div>");
            sb.AppendLine("</div>");

            // 基本情報
            sb.AppendLine("<div class=\"section-label\">CPU 基本情報（内部データより取得）</div>");
            sb.AppendLine("<div class=\"card\">");
            sb.AppendLine("  <table class=\"info-table\">");
            // An empty brand falls back to a not-acquired phrase. Only this row uses the cyan
            // highlight class.
            sb.AppendLine(InfoRow("内部名称（CPUID）", string.IsNullOrEmpty(r.BrandString)
                ? "取得できませんでした" : r.BrandString, cyan:true));
            // vendorLine labels the two known vendor IDs with the ID in brackets, turns an empty
            // vendor into a not-acquired phrase, and shows any other text unchanged.
            sb.AppendLine(InfoRow("メーカー", vendorLine));
            // familyLine prints decimal values: family 25, model 33, stepping 2 gives "Family 25 /
            // Model 33 / Stepping 2". Only family and model both zero count as not acquired.
            sb.AppendLine(InfoRow("Family / Model / Stepping", familyLine));
            sb.AppendLine(InfoRow("キャッシュ", cacheLine));
            sb.AppendLine(InfoRow("命令セット", simdLine));
            // clockLine is not acquired without the counter flag. With the flag, 4180.6 MHz and
            // 103.4% give "4181 MHz" plus a "103%" ratio suffix. The suffix is dropped when the
            // percent is 0 or less, and a clock of 0 or less gives a separate unavailable phrase.
            sb.AppendLine(InfoRow("推定動作クロック（負荷時）", clockLine));
            // Only PossiblyVirtual and VirtualMachine get their own text; every other
            // HypervisorKind is reported as physical hardware.
            sb.AppendLine(InfoRow("ハイパーバイザー", hypervisorLine));
            // PelreNix から引き継いだ表示値。公式最大ブーストは値が無ければ行ごと省く。
            if (handoff != null)
            {
                sb.AppendLine(InfoRow(CpuHandoffDisplayHelper.LabelPcReportedBaseClock, CpuHandoffDisplayHelper.FormatPcReportedBaseClock(handoff)));
                if (CpuHandoffDisplayHelper.FormatOptionalReference(handoff.OfficialBoostDisplay) is { } boost)
                    sb.AppendLine(InfoRow(CpuHandoffDisplayHelper.LabelOfficialBoost, boost));
                sb.AppendLine(InfoRow(CpuHandoffDisplayHelper.LabelOfficialTdp, CpuHandoffDisplayHelper.FormatOfficialTdpDisplay(handoff.OfficialTdpDisplay)));
                sb.AppendLine(InfoRow(CpuHandoffDisplayHelper.LabelOfficialLaunch, CpuHandoffDisplayHelper.FormatOfficialLaunchDisplay(handoff.OfficialLaunchDisplay)));
            }
            sb.AppendLine("  </table>");
            sb.AppendLine("</div>");

            // 検証項目
            sb.AppendLine("<div class=\"section-label\">検証項目の詳細</div>");
            // Items appear in list order. An empty list leaves the section heading with no cards.
            foreach (var item in result.Items)
            {
                var s      = ValidationStatusVisuals.GetStyle(item.Status);
                string ico = ValidationStatusVisuals.ToSvg(item.Status, 15);
                // The left border colour follows each item's own status, not the overall status.
                sb.AppendLine($"<div class=\"item-card\" style=\"border-left:3px solid {s.ItemBorderHex}\">");
                sb.AppendLine("  <div class=\"item-header\">");
                sb.AppendLine($"    <span class=\"item-icon\">{ico}</span>");
                sb.AppendLine($"    <span class=\"item-title\" style=\"color:{s.TitleColorHex}\">{Esc(item.Title)}</span>");
                // No badge is shown for empty or "Info" severity. The lowercased name selects a
                // CSS rule, so "Warning" becomes severity-warning.
                if (!string.IsNullOrEmpty(item.Severity) && item.Severity != "Info")
                    sb.AppendLine($"    <span class=\"severity-badge severity-{item.Severity.ToLowerInvariant()}\">{item.Severity}</span>");
                sb.AppendLine("  </div>");
                // The raw and expected rows are written only when non-empty; the description div
                // is always written, even when empty.
                if (!string.IsNullOrEmpty(item.RawValue))
                    sb.AppendLine($"  <div class=\"item-raw\">{EscNl(item.RawValue)}</div>");
                // Uses Esc rather than EscNl, so line breaks in the expected value are not
                // converted.
                if (!string.IsNullOrEmpty(item.ExpectedValue))
                    sb.AppendLine($"  <div class=\"item-expected\">{Esc(item.ExpectedValue)}</div>");
                sb.AppendLine($"  <div class=\"item-desc\">{EscNl(item.Description)}</div>");
                sb.AppendLine("</div>");
            }

            // 性能
            sb.AppendLine("<div class=\"section-label\">性能測定（参考値）</div>");
            sb.AppendLine("<div class=\"card\">");
            sb.AppendLine($"  <div class=\"bench-text\">{EscNl(result.BenchDescription)}</div>");
            sb.AppendLine("</div>");

            // フッター
            sb.AppendLine("<div class=\"footer\">");
            sb.AppendLine("  <div>本レポートは CALRIVAN CPU Validator により生成されました。</div>");
            sb.AppendLine("  <div>※本レポートの内容は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。</div>");
            sb.AppendLine("</div>");

            // Closes the container opened before the meta bar.
            sb.AppendLine("</div>"); // .container
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }

        // -----------------------------------------------------------------
        // ヘルパー
        // -----------------------------------------------------------------
        private static string Esc(string s) =>
            WebUtility.HtmlEncode(s ?? "");

        /// <summary>
        /// Encoding runs before the replacements so the inserted &lt;br&gt; tags are not escaped.
        /// CRLF is replaced before LF so a CRLF pair becomes a single &lt;br&gt;. Because Esc maps
        /// null to empty, null text yields an empty element.
        /// </summary>
        private static string EscNl(string s) =>
            Esc(s).Replace("\r\n", "<br>").Replace("\n", "<br>");

        /// <summary>
        /// Both cells are encoded here, so callers pass plain text. The cyan flag adds a second
        /// class that matches the .info-table .cyan rule.
        /// </summary>
        private static string InfoRow(string label, string value, bool cyan = false)
        {
            var valueClass = cyan ? "value cyan" : "value";
            return $"    <tr><td class=\"label\">{Esc(label)}</td>" +
                   $"<td class=\"{valueClass}\">{Esc(value)}</td></tr>";
        }

        /// <summary>
        /// The class names here must match those Generate writes. The summary and item cards get
        /// their status colours inline, so these rules supply only layout and fixed colours for
        /// them.
        /// </summary>
        private static string GetCss() =>
"""

* { margin: 0; padding: 0; box-sizing: border-box; }
body {
    background: #0D0D0D;
    color: #ECEFF1;
    font-family: 'Yu Gothic UI', 'Segoe UI', sans-serif;
    font-size: 14px;
    line-height: 1.6;
}
.header {
    background: #1A1A2E;
    border-bottom: 1px solid #00E5FF;
    padding: 20px 32px;
}
.header-title {
    color: #00E5FF;
    font-size: 22px;
    font-weight: bold;
}
.header-sub {
    color: #90A4AE;
    font-size: 13px;
    margin-top: 4px;
}
.container {
    max-width: 900px;
    margin: 0 auto;
    padding: 24px 32px;
}
.meta-bar {
    display: flex;
    justify-content: space-between;
    color: #90A4AE;
    font-size: 12px;
    margin-bottom: 20px;
    padding: 8px 0;
    border-bottom: 1px solid #1E3A5F;
}
.summary-card {
    border: 1px solid;
    border-radius: 8px;
    padding: 20px 24px;
    margin-bottom: 24px;
}
.summary-header {
    display: flex;
    align-items: center;
    gap: 12px;
    margin-bottom: 10px;
}
.summary-icon { font-size: 24px; }
.summary-title {
    font-size: 18px;
    font-weight: bold;
    color: #ECEFF1;
}
.summary-body {
    color: #ECEFF1;
    font-size: 13px;
    line-height: 1.8;
}
.section-label {
    color: #90A4AE;
    font-size: 11px;
    font-weight: bold;
    letter-spacing: 0.05em;
    margin: 20px 0 8px;
    padding-bottom: 4px;
    border-bottom: 1px solid #1E3A5F;
}
.card {
    background: #16213E;
    border: 1px solid #1E3A5F;
    border-radius: 6px;
    padding: 16px 20px;
    margin-bottom: 8px;
}
.info-table {
    width: 100%;
    border-collapse: collapse;
}
.info-table td {
    padding: 6px 0;
    vertical-align: top;
}
.info-table .label {
    color: #90A4AE;
    font-size: 12px;
    width: 200px;
    padding-right: 16px;
}
.info-table .value { color: #ECEFF1; }
.info-table .cyan  { color: #00E5FF; font-weight: 600; }
.item-card {
    background: #16213E;
    border: 1px solid #1E3A5F;
    border-radius: 6px;
    padding: 16px 20px;
    margin-bottom: 8px;
}
.item-header {
    display: flex;
    align-items: center;
    gap: 10px;
    margin-bottom: 8px;
}
.item-icon { font-size: 15px; }
.item-title { font-size: 14px; font-weight: 600; }
.severity-badge {
    font-size: 10px;
    font-weight: bold;
    padding: 2px 7px;
    border-radius: 3px;
    margin-left: auto;
}
.severity-critical { background: #3D0000; color: #FF5252; border: 1px solid #FF5252; }
.severity-warning  { background: #1A1400; color: #FFC107; border: 1px solid #FFC107; }
.severity-notice   { background: #0D1A0D; color: #00E676; border: 1px solid #00E676; }
.item-raw {
    color: #4FC3F7;
    font-size: 12px;
    margin-bottom: 4px;
}
.item-expected {
    color: #90A4AE;
    font-size: 12px;
    margin-bottom: 8px;
}
.item-desc {
    color: #ECEFF1;
    font-size: 13px;
    line-height: 1.8;
}
.bench-text {
    color: #ECEFF1;
    font-size: 13px;
    line-height: 1.8;
}
.footer {
    margin-top: 32px;
    padding-top: 16px;
    border-top: 1px solid #1E3A5F;
    color: #546E7A;
    font-size: 11px;
    line-height: 1.8;
    text-align: center;
}

""";
    }
}
