/*
 * Turns a CpuValidationResult into one self-contained HTML page with inline CSS. Generate first
 * builds plain display strings from the raw CPUID data, with a fallback text for each value that
 * is missing or zero. It then writes the page in a fixed order: header, timestamp bar, summary
 * card, basic-info table, one card per validation item, benchmark text and footer. Colours and
 * status icons come from ValidationStatusVisuals. All text taken from the result is HTML-encoded
 * through Esc or EscNl. The clock line reports unavailable when the counter is missing, and "取得不可"
 * when the measured MHz is zero or less.
 */
using System;
using System.Net;
using System.Text;

namespace HG_CPU_Validator;

/// <summary>
/// CPU 内部データの検証結果から HTML レポートを生成
/// </summary>
public static class CpuReportGenerator
{
    public static string Generate(CpuValidationResult result)
    {
        var r   = result.RawData;
        // The local time is read once and reused for the title and the meta bar, so the two
        // timestamps always agree.
        var now = DateTime.Now;
        var sb  = new StringBuilder();

        // ---- キャッシュ表示文字列 ----
        var cores = Math.Max(1, result.AdoptedPhysicalCores);
        var cacheLines = new System.Collections.Generic.List<string>();
        int l1Total = 0;
        // L1 and L2 are per-core values and are multiplied by the adopted core count. Cores is
        // clamped to at least 1, so a zero count shows one core's worth. For example, L1D 48 plus
        // L1I 32 with 8 cores gives "L1: 640 KB合計".
        if (r.L1DataCacheKB > 0) l1Total += r.L1DataCacheKB * cores;
        if (r.L1InstCacheKB > 0) l1Total += r.L1InstCacheKB * cores;
        if (l1Total > 0) cacheLines.Add($"L1: {l1Total} KB合計");
        // For example, 1280 KB × 8 cores / 1024.0 = 10.0, formatted with one decimal place.
        if (r.L2CacheKB > 0) cacheLines.Add($"L2: {r.L2CacheKB * cores / 1024.0:F1} MB合計");
        // L3 is treated as shared and is not multiplied. For example, 32768 KB is shown as "32.0
        // MB共有".
        if (r.L3CacheKB > 0) cacheLines.Add($"L3: {r.L3CacheKB / 1024.0:F1} MB共有");
        var cacheDisplay = cacheLines.Count > 0 ? string.Join(" / ", cacheLines) : "取得できませんでした";

        // ---- 命令セット表示文字列 ----
        var instList = new System.Collections.Generic.List<string>();
        if (r.HasAvx2) instList.Add("AVX2");
        if (r.HasAvx512) instList.Add("AVX-512");
        // Each flag is listed on its own, so AVX-512 can appear without AVX2. The fallback text is
        // shown only when both flags are false.
        var instDisplay = instList.Count > 0 ? string.Join(", ", instList) : "AVX2 非対応（または取得不可）";

        // ---- ベンダー表示文字列 ----
        var vendorDisplay = r.VendorString switch
        {
            "GenuineIntel" => "Intel（GenuineIntel）",
            "AuthenticAMD" => "AMD（AuthenticAMD）",
            ""             => "取得できませんでした",
            _              => r.VendorString
        };

        var brandDisplay  = string.IsNullOrEmpty(r.BrandString) ? "取得できませんでした" : r.BrandString;
        // Family and Model both zero is read as "not obtained". If only one of them is zero, the
        // numbers are shown as they are.
        var familyDisplay = (r.Family == 0 && r.Model == 0) ? "取得できませんでした" : $"Family {r.Family} / Model {r.Model} / Stepping {r.Stepping}";

        // ---- ハイパーバイザー表示 ----
        string hvDisplay;
        // Any kind other than PossiblyVirtual or VirtualMachine is shown as physical hardware.
        switch (r.HypervisorKind)
        {
            case HypervisorType.PossiblyVirtual: hvDisplay = "ハイパーバイザーを検出（仮想マシン上での動作は未確定）"; break;
            case HypervisorType.VirtualMachine:  hvDisplay = "仮想マシン上で動作中（確定）"; break;
            default:                             hvDisplay = "物理ハードウェア上で動作中"; break;
        }

        // ---- クロック表示 ----
        string clockDisplay = !r.ClockCounterAvailable ? "取得できませんでした"
            : r.MeasuredClockMHz > 0
                ? $"{r.MeasuredClockMHz:F0} MHz" +
                  (r.MeasuredPerformancePercent > 0 ? $"（基準クロック比 {r.MeasuredPerformancePercent:F0}%）" : "")
                : "取得不可";

        var summaryStyle = ValidationStatusVisuals.GetStyle(result.OverallStatus);
        // The summary icon is drawn at size 22.0, and item icons below use 15.0.
        var summarySvg   = ValidationStatusVisuals.ToSvg(result.OverallStatus, 22.0);

        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html lang=\"ja\">");
        sb.AppendLine("<head>");
        sb.AppendLine("<meta charset=\"UTF-8\">");
        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
        sb.AppendLine($"<title>CALRIVAN CPU Validator レポート - {now:yyyy-MM-dd HH:mm}</title>");
        sb.AppendLine("<style>");
        sb.AppendLine(GetCss());
        sb.AppendLine("</style>");
        sb.AppendLine("</head>");
        sb.AppendLine("<body>");

        // ---- ヘッダー ----
        sb.AppendLine("<div class=\"header\">");
        sb.AppendLine("  <div class=\"header-title\">CALRIVAN CPU Validator</div>");
        sb.AppendLine("  <div class=\"header-sub\">CPU 内部データ検証レポート</div>");
        sb.AppendLine("</div>");
        sb.AppendLine("<div class=\"container\">");

        // ---- メタ情報 ----
        sb.AppendLine("<div class=\"meta-bar\">");
        sb.AppendLine($"  <span>検証日時：{now:yyyy年MM月dd日 HH:mm:ss}</span>");
        sb.AppendLine("  <span>生成：CALRIVAN CPU Validator</span>");
        sb.AppendLine("</div>");

        // ---- 総合評価カード ----
        sb.AppendLine($"<div class=\"summary-card\" style=\"background:{summaryStyle.SummaryBgHex};border-color:{summaryStyle.SummaryBorderHex}\">");
        // The colour values from the style are inserted into the inline style attribute without
        // encoding.
        sb.AppendLine("  <div class=\"summary-header\">");
        sb.AppendLine($"    <span class=\"summary-icon\">{summarySvg}</span>");
        sb.AppendLine($"    <span class=\"summary-title\">{Esc(result.SummaryTitle)}</span>");
        sb.AppendLine("  </div>");
        // SummaryBody goes through EscNl so its line breaks survive as <br>, while the title uses
        // plain Esc on a single line.
        sb.AppendLine($"  <div class=\"summary-body\">{EscNl(result.SummaryBody)}</div>");
        sb.AppendLine("</div>");

        // ---- CPU 基本情報セクション ----
        sb.AppendLine("<div class=\"section-label\">CPU 基本情報（内部データより取得）</div>");
        sb.AppendLine("<div class=\"card\">");
        sb.AppendLine("  <table class=\"info-table\">");
        // InfoRow encodes its arguments, so the display strings built above are passed as plain
        // text. Only the first row gets the cyan value class.
        sb.AppendLine(InfoRow("内部名称（CPUID）", brandDisplay, cyan: true));
        sb.AppendLine(InfoRow("メーカー",           vendorDisplay));
        sb.AppendLine(InfoRow("Family / Model / Stepping", familyDisplay));
        sb.AppendLine(InfoRow("キャッシュ",         cacheDisplay));
        sb.AppendLine(InfoRow("命令セット",         instDisplay));
        sb.AppendLine(InfoRow("推定動作クロック（負荷時）", clockDisplay));
        sb.AppendLine(InfoRow("ハイパーバイザー",   hvDisplay));
        sb.AppendLine("  </table>");
        sb.AppendLine("</div>");

        // ---- 検証項目セクション ----
        sb.AppendLine("<div class=\"section-label\">検証項目の詳細</div>");

        // Cards are written in the order of result.Items. An empty list simply produces no item
        // cards.
        foreach (var item in result.Items)
        {
            var style   = ValidationStatusVisuals.GetStyle(item.Status);
            var svg     = ValidationStatusVisuals.ToSvg(item.Status, 15.0);

            sb.AppendLine($"<div class=\"item-card\" style=\"border-left:3px solid {style.ItemBorderHex}\">");
            sb.AppendLine("  <div class=\"item-header\">");
            sb.AppendLine($"    <span class=\"item-icon\">{svg}</span>");
            sb.AppendLine($"    <span class=\"item-title\" style=\"color:{style.TitleColorHex}\">{Esc(item.Title)}</span>");

            // No badge is written for an empty severity or for "Info". For other values, the
            // lower-cased text becomes the CSS class suffix, so "Critical", "Warning" and "Notice"
            // map to the severity-* rules in GetCss, and any other value gets no badge colour.
            if (!string.IsNullOrEmpty(item.Severity) && item.Severity != "Info")
            {
                sb.AppendLine($"    <span class=\"severity-badge severity-{item.Severity.ToLowerInvariant()}\">{item.Severity}</span>");
            }

            sb.AppendLine("  </div>");

            // The raw-value and expected-value rows are omitted when their strings are empty. The
            // raw value may span several lines, while the expected value is encoded as a single
            // line.
            if (!string.IsNullOrEmpty(item.RawValue))
            {
                sb.AppendLine($"  <div class=\"item-raw\">{EscNl(item.RawValue)}</div>");
            }
            if (!string.IsNullOrEmpty(item.ExpectedValue))
            {
                sb.AppendLine($"  <div class=\"item-expected\">{Esc(item.ExpectedValue)}</div>");
            }

            // The description div is always written, even when the description is empty.
            sb.AppendLine($"  <div class=\"item-desc\">{EscNl(item.Description)}</div>");
            sb.AppendLine("</div>");
        }

        // ---- 性能測定セクション ----
        sb.AppendLine("<div class=\"section-label\">性能測定（参考値）</div>");
        sb.AppendLine("<div class=\"card\">");
        sb.AppendLine($"  <div class=\"bench-text\">{EscNl(result.BenchDescription)}</div>");
        sb.AppendLine("</div>");

        // ---- フッター ----
        sb.AppendLine("<div class=\"footer\">");
        sb.AppendLine("  <div>本レポートは CALRIVAN CPU Validator により生成されました。</div>");
        sb.AppendLine("  <div>※本レポートの内容は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。</div>");
        sb.AppendLine("</div>");

        // This closes the container div opened after the header.
        sb.AppendLine("</div>");
        sb.AppendLine("</body>");
        sb.AppendLine("</html>");

        return sb.ToString();
    }

    // ------------------------------------------------------------------ ヘルパー

    private static string Esc(string? s) => WebUtility.HtmlEncode(s ?? "");

    /// <summary>
    /// The text is encoded first and the breaks are replaced afterwards, so the inserted &lt;br&gt;
    /// tags are not themselves encoded. "\r\n" is replaced before "\n", so "a\r\nb" becomes
    /// "a&lt;br&gt;b" with one break, not two.
    /// </summary>
    private static string EscNl(string? s) =>
        Esc(s).Replace("\r\n", "<br>").Replace("\n", "<br>");

    /// <summary>
    /// Both label and value are HTML-encoded. The cyan flag only adds an extra class to the value
    /// cell.
    /// </summary>
    private static string InfoRow(string label, string value, bool cyan = false)
    {
        var cls = cyan ? "value cyan" : "value";
        return $"    <tr><td class=\"label\">{Esc(label)}</td>" +
               $"<td class=\"{cls}\">{Esc(value)}</td></tr>";
    }

    /// <summary>
    /// This is a verbatim string embedded in the page's style element. The severity-critical,
    /// severity-warning and severity-notice rules must keep matching the lower-cased Severity
    /// values used for the badges.
    /// </summary>
    private static string GetCss() => @"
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
";
}
