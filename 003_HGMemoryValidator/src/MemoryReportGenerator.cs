/*
 * Builds a complete HTML memory report as one string from a pre-diagnosis, a validation summary
 * and per-cell test results. Generate writes every section in a fixed order: header, meta bar,
 * summary card, firmware info, per-slot cards, four check items, cell map, optional benchmark
 * text, optional follow-up notes and footer. The private helpers handle the repeated pieces:
 * escaping, table rows, check-item cards and SVG status dots. The stylesheet is embedded in the
 * page, so the output needs no other files. Nothing is stored between calls; each call builds a
 * new page from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace HG_Memory_Validator
{
    public static class MemoryReportGenerator
    {
        /// <summary>
        /// Reads the inputs and returns the finished page without changing them; an empty
        /// benchDescription leaves out the performance section, and cells are drawn in list order.
        /// </summary>
        public static string Generate(
            MemoryPreDiag preDiag, MemoryValidationSummary summary,
            List<MemoryCellResult> cellResults, string testModeName, string benchDescription = "")
        {
            // The time is read once so the title and the meta bar show the same moment.
            var now = DateTime.Now;
            var html = new StringBuilder();

            bool hasFraud = summary.AnyFraud;
            // hasWarn gathers every amber-level condition; hasFraud is kept apart and only hides
            // the follow-up card and the recheck banner further down.
            bool hasWarn  =
                (summary.FailCells > 0
                || summary.PatternRecheckSuggested
                || summary.FlakyCells > 0
                || summary.CapacityFraud
                || summary.TypeFraud
                || (summary.IsInspectorLinked && summary.SpecFraud)
                || preDiag.CapacityMismatch
                || preDiag.TypeMismatch
                || summary.TestAllocationFailed);

            // Hard failures take priority over warnings. For example, FailCells = 0 with
            // CapacityMismatch set gives the amber #1A1400/#FFC107 pair, and no issues at all
            // gives green; headerColor, headerText and headerBody follow the same three-way
            // choice.
            string headerBg    = summary.FailCells > 0 ? "#220000" : hasWarn ? "#1A1400" : "#00220F";
            string headerColor = summary.FailCells > 0 ? "#FF5252" : hasWarn ? "#FFC107" : "#00E676";
            string headerDot   = DotSvg(headerColor, 22, false);
            string headerText  = summary.FailCells > 0 ? "参考：照合で確認したい項目があります"
                               : hasWarn               ? "参考：念のため確認したい項目があります"
                                                       : "照合上、大きなずれは見つかりませんでした";
            string headerBody  = summary.FailCells > 0
                ? "メモリの容量・規格・パターンテストのいずれかで、\n照合結果にずれが見つかりました。\n詳細は下記の検証項目をご確認ください。\n\n※本結果は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。"
                : hasWarn
                ? "一部の項目で確認を推奨する内容が見つかりました。\n詳細をご確認ください。\n\n※本結果は参考情報です。"
                : "すべての検証項目で大きなずれは検出されませんでした。\n\n※本結果は参考情報です。";

            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html lang=\"ja\">");
            html.AppendLine("<head>");
            html.AppendLine("<meta charset=\"UTF-8\">");
            html.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            html.AppendLine($"<title>CALRIVAN Memory Validator レポート - {now:yyyy-MM-dd HH:mm}</title>");
            html.AppendLine("<style>");
            html.AppendLine(GetCss());
            html.AppendLine("</style>");
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.AppendLine("<div class=\"header\">");
            html.AppendLine("  <div class=\"header-title\">CALRIVAN Memory Validator</div>");
            html.AppendLine("  <div class=\"header-sub\">メモリ検証レポート</div>");
            html.AppendLine("</div>");
            html.AppendLine("<div class=\"container\">");
            html.AppendLine("<div class=\"meta-bar\">");
            html.AppendLine($"  <span>検証日時：{now:yyyy年MM月dd日 HH:mm:ss}</span>");
            // The test mode name comes from the caller, so it is HTML-encoded before it goes into
            // the page.
            html.AppendLine($"  <span>テストモード：{ Esc(testModeName)}</span>");
            html.AppendLine("</div>");
            html.AppendLine($"<div class=\"summary-card\" style=\"background:{headerBg};border-color:{headerColor}\">");
            html.AppendLine("  <div class=\"summary-header\">");
            html.AppendLine($"    <span class=\"summary-icon\">{headerDot}</span>");
            html.AppendLine($"    <span class=\"summary-title\">{Esc(headerText)}</span>");
            html.AppendLine("  </div>");
            // EscNl turns the "\n" breaks in headerBody into <br> after encoding, so the line
            // layout above is kept.
            html.AppendLine($"  <div class=\"summary-body\">{EscNl(headerBody)}</div>");
            html.AppendLine("</div>");

            html.AppendLine("<div class=\"section-label\">メモリ基本情報（SMBIOS・ファームウェア報告）</div>");
            html.AppendLine("<div class=\"card\">");
            html.AppendLine("  <table class=\"info-table\">");
            html.AppendLine(InfoRow("Windows使用可能容量", preDiag.WindowsRecognized));
            // A firmware total of zero means the value was not obtained, so the fallback text is
            // shown instead of "0".
            html.AppendLine(InfoRow("ファームウェア報告容量",
                preDiag.TotalSpdDeclaredBytes > 0
                    ? MemoryValidator.FormatGiB(preDiag.TotalSpdDeclaredBytes)
                    : "取得できませんでした"));
            html.AppendLine(InfoRow("物理構成", preDiag.PhysicalLayoutSummary));
            if (!string.IsNullOrEmpty(preDiag.SpeedInterpretationNote))
                html.AppendLine(InfoRow("速度の解釈", preDiag.SpeedInterpretationNote));
            html.AppendLine("  </table>");
            html.AppendLine("</div>");

            // When the helper returns no slots, the whole slot section, label included, is left
            // out.
            var slotDisplay = MemoryPreDiagDisplayHelper.GetDisplaySlots(preDiag);
            if (slotDisplay.Count > 0)
            {
                html.AppendLine($"<div class=\"section-label\">{Esc(MemoryPreDiagDisplayHelper.GetSlotSectionLabel(preDiag))}</div>");
                foreach (var s in slotDisplay)
                {
                    html.AppendLine("<div class=\"card slot-card\">");
                    html.AppendLine($"  <div class=\"slot-header\">{Esc(s.Slot)}</div>");
                    html.AppendLine("  <table class=\"info-table\">");
                    html.AppendLine(InfoRow("容量", s.CapacityDisplay));
                    html.AppendLine(InfoRow("メモリ規格", MemoryValidator.FormatMemoryTypeForDisplay(s)));
                    html.AppendLine(InfoRow("メーカー", s.Manufacturer));
                    html.AppendLine(InfoRow("型番", s.PartNumber));
                    html.AppendLine(InfoRow("動作クロック", s.Speed != "不明" ? s.Speed : "不明"));
                    html.AppendLine(InfoRow("電圧", s.Voltage));
                    html.AppendLine("  </table>");
                    html.AppendLine("</div>");
                }
            }

            html.AppendLine("<div class=\"section-label\">検証項目の詳細</div>");

            // Capacity counts as bad if either the summary or the pre-diagnosis flags it. The
            // explanation prefers the summary's reason and falls back to the pre-diagnosis reason;
            // when nothing is flagged, the assessment text is repeated with a reassurance note.
            bool capBad = summary.CapacityFraud || preDiag.CapacityMismatch;
            string capColor = capBad ? "#EF9F27" : "#00E676";
            string capRaw   = preDiag.CapacityAssessmentInfo;
            string capExpl  = capBad ? (!string.IsNullOrEmpty(summary.CapacityReason) ? summary.CapacityReason : preDiag.CapacityMismatchReason)
                              : (capRaw + "\n\n※参考情報です。上記差分は一般的な範囲内と考えられます。");
            RenderCheckItem(html, "容量照合", DotSvg(capColor, 15, !capBad),
                capColor, capRaw, capExpl);

            bool typeBad = summary.TypeFraud || preDiag.TypeMismatch;
            string typeColor = typeBad ? "#EF9F27" : "#00E676";
            // typeRaw adds a newline only when a detected-type line already exists, so an
            // Inspector-only value does not start with a blank line.
            string typeRaw   = !string.IsNullOrEmpty(summary.DetectedType) ? "検出規格：" + summary.DetectedType : "";
            if (!string.IsNullOrEmpty(summary.InspectorType))
                typeRaw += (typeRaw.Length > 0 ? "\n" : "") + "Inspector報告：" + summary.InspectorType;
            string typeExpl  = typeBad ? (!string.IsNullOrEmpty(summary.TypeReason) ? summary.TypeReason : preDiag.TypeMismatchReason)
                              : "メモリ規格（DDR世代）に大きなずれは検出されませんでした。";
            // The certainty note is added to the explanation whether or not the type was flagged.
            if (!string.IsNullOrEmpty(summary.TypeCertaintyNote))
                typeExpl += "\n\n【規格確定に関する重要な注記】\n" + summary.TypeCertaintyNote;
            RenderCheckItem(html, "規格照合（DDR世代）", DotSvg(typeColor, 15, !typeBad),
                typeColor, typeRaw, typeExpl);

            // The spec check has three outcomes: not run when started standalone (cyan dot, no
            // tick), a mismatch (amber), or a match (green with a tick). In the matching case an
            // empty bandwidth note still produces an empty description block.
            if (!summary.IsInspectorLinked)
            {
                RenderCheckItem(html, "仕様整合性検証", DotSvg("#00E5FF", 15, false),
                    "#00E5FF", "単体起動のため未実施",
                    "CALRIVAN PC Inspector から起動した場合のみ実施されます。Inspector が取得したメモリ規格・クロック・電圧・FormFactor とファームウェア報告値を照合します。");
            }
            else if (summary.SpecFraud)
            {
                RenderCheckItem(html, "仕様整合性検証", DotSvg("#EF9F27", 15, false),
                    "#EF9F27", "照合で確認したい差分あり", summary.SpecFraudReason);
            }
            else
            {
                string bwNote = !string.IsNullOrEmpty(summary.BandwidthNote) ? "【帯域参考値】" + summary.BandwidthNote : "";
                RenderCheckItem(html, "仕様整合性検証", DotSvg("#00E676", 15, true),
                    "#00E676", "Inspector報告値とファームウェア報告値に大きなずれはありません", bwNote);
            }

            bool hasHardFail = summary.FailCells > 0;
            bool hasFlaky = summary.FlakyCells > 0;
            bool allocFail = summary.TestAllocationFailed;
            // Colour priority is: allocation failure or hard failure gives red, then a recheck
            // suggestion or flaky cells give amber, otherwise green.
            string patternColor = allocFail || hasHardFail ? "#FF5252"
                                : summary.PatternRecheckSuggested ? "#FFC107"
                                : hasFlaky ? "#FFC107"
                                : "#00E676";
            // The tick is drawn only under the same conditions that produce green, so the icon and
            // the colour always agree.
            string patternDot = DotSvg(patternColor, 15,
                !allocFail && !hasHardFail && !hasFlaky && !summary.PatternRecheckSuggested);
            // Share of installed memory actually tested, capped at 100. For example, 8 GiB tested
            // of 16 GiB installed gives 50; if either value is 0 the result is 0.
            double coveragePctOfInstalled = preDiag.TotalInstalledBytes > 0 && summary.TestedBytes > 0
                ? Math.Min(100, summary.TestedBytes * 100.0 / preDiag.TotalInstalledBytes)
                : 0;
            // The coverage line appears only when the summary reports a coverage percentage; the
            // cell counts and the pass count are always listed.
            string patternRaw  = (summary.CoveragePercent > 0
                    ? $"検査範囲：搭載メモリの約 {coveragePctOfInstalled:F0}%／空きメモリの約 {summary.CoveragePercent:F0}%（{summary.TestWindowGiB:F1} GiB・{summary.BandCount} 検査領域）\n"
                    : "")
                + $"テスト単位数：{summary.TotalCells}\n"
                + $"正常：{summary.PassCells}　エラー：{summary.FailCells}　"
                + $"散発的エラー：{summary.FlakyCells}\n"
                + $"実施パス数：{summary.PassCount}";
            // The explanation checks the states in the same order as the colour: allocation
            // failure, hard failure, recheck, flaky, all passed. Each state uses the summary's own
            // reason text when it has one and generated text otherwise.
            string patternExpl = allocFail
                ? (!string.IsNullOrEmpty(summary.TestAllocationReason)
                    ? summary.TestAllocationReason
                    : "メモリ領域の確保に失敗したため、パターンテストを完了できませんでした。\n他のアプリを閉じてから再試行してください。")
                : hasHardFail
                ? (!string.IsNullOrEmpty(summary.PatternReason)
                    ? summary.PatternReason
                    : $"エラー単位が {summary.FailCells} 件検出されました。※参考情報です。再実行で結果が変わる場合があります。")
                : summary.PatternRecheckSuggested
                ? (!string.IsNullOrEmpty(summary.PatternReason)
                    ? summary.PatternReason
                    : MemoryValidator.BuildPatternRecheckExplanation(
                        summary.FlakyCells,
                        summary.PassCells,
                        summary.TotalCells))
                : hasFlaky
                ? $"散発的エラーが {summary.FlakyCells} 件検出されました。\n特定の条件（温度・負荷）でエラーが出る可能性があります。"
                : "すべてのパターンテストが正常に完了しました。"
                  + (summary.CoveragePercent > 0
                      ? $"\n搭載メモリの約 {coveragePctOfInstalled:F0}%（空きの約 {summary.CoveragePercent:F0}%）を "
                        + $"{summary.BandCount} 検査領域に分けて検査しました（各領域は最大 {summary.TotalCells} テスト単位）。"
                      : "");
            RenderCheckItem(html, "パターンテスト結果",
                patternDot, patternColor, patternRaw, patternExpl);

            html.AppendLine("<div class=\"section-label\">テスト単位マップ（32×32）</div>");
            html.AppendLine("<div class=\"card\">");
            html.AppendLine("  <div class=\"cell-legend\">");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot pass\"></span>正常</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot fail\"></span>エラー</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot flaky\"></span>散発的エラー</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot untested\"></span>未テスト</span>");
            html.AppendLine("  </div>");
            html.AppendLine("  <div class=\"cell-grid\">");
            for (int i = 0; i < cellResults.Count; i++)
            {
                // A <br> goes before every 32nd cell except the first. For example, 1024 cells
                // give 32 full rows, while 40 cells give a row of 32 and a row of 8.
                if (i > 0 && i % 32 == 0) html.AppendLine("<br>");
                // Any state other than Pass, Fail or Flaky is drawn as untested.
                string cls = cellResults[i].State switch
                {
                    CellState.Pass   => "cell pass",
                    CellState.Fail   => "cell fail",
                    CellState.Flaky  => "cell flaky",
                    _                => "cell untested",
                };
                html.Append($"<span class=\"{cls}\" title=\"Cell {i}\"></span>");
            }
            // The cells were added with Append, so this ends their run with a line break before
            // the closing tag.
            html.AppendLine();
            html.AppendLine("  </div>");
            html.AppendLine("</div>");

            if (!string.IsNullOrEmpty(benchDescription))
            {
                html.AppendLine("<div class=\"section-label\">性能測定（参考値）</div>");
                html.AppendLine("<div class=\"card\">");
                html.AppendLine($"  <div class=\"bench-text\">{EscNl(benchDescription)}</div>");
                html.AppendLine("</div>");
            }


            // The follow-up card appears only for modes other than Detail, and only when no fraud
            // was found.
            if (summary.TestMode != MemoryTestMode.Detail && !hasFraud)
            {
                html.AppendLine("<div class=\"section-label\">⑤ 次のステップ（任意）</div>");
                html.AppendLine("<div class=\"card\" style=\"border-left:3px solid #FFC107\">");
                html.AppendLine($"  <div class=\"item-desc\">{EscNl(MemoryValidator.BuildDetailTestRecommendPlainText(summary))}</div>");
                html.AppendLine("</div>");
            }

            // The plain-text recheck banner follows the same fraud rule, so it never appears next
            // to a fraud finding.
            if (summary.PatternRecheckSuggested && !hasFraud)
            {
                html.AppendLine($"<p class='warn'>{Esc(MemoryValidator.BuildPatternRecheckBannerLine(summary.FlakyCells, summary.PassCells, summary.TotalCells))}</p>");
            }

            html.AppendLine("<div class=\"footer\">");
            html.AppendLine("  <div>本レポートは CALRIVAN Memory Validator により生成されました。</div>");
            html.AppendLine("  <div>※本レポートの内容は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。</div>");
            html.AppendLine("</div>");

            html.AppendLine("</div>");
            html.AppendLine("</body>");
            html.AppendLine("</html>");

            return html.ToString();
        }

        /// <summary>
        /// Draws one check card. The colour sets both the left border and the title; the icon is
        /// inserted as markup without encoding, while the title and texts are encoded.
        /// </summary>
        private static void RenderCheckItem(
            StringBuilder html, string title, string icon, string color,
            string rawValue, string description)
        {
            html.AppendLine($"<div class=\"item-card\" style=\"border-left:3px solid {color}\">");
            html.AppendLine("  <div class=\"item-header\">");
            html.AppendLine($"    <span class=\"item-icon\">{icon}</span>");
            html.AppendLine($"    <span class=\"item-title\" style=\"color:{color}\">{Esc(title)}</span>");
            html.AppendLine("  </div>");
            // An empty raw value leaves out its line; the description block is always written,
            // even when it is empty.
            if (!string.IsNullOrEmpty(rawValue))
                html.AppendLine($"  <div class=\"item-raw\">{EscNl(rawValue)}</div>");
            html.AppendLine($"  <div class=\"item-desc\">{EscNl(description)}</div>");
            html.AppendLine("</div>");
        }

        /// <summary>
        /// Draws a filled circle in a 16-unit viewBox scaled to size pixels; when check is true, a
        /// dark tick is drawn over it.
        /// </summary>
        private static string DotSvg(string colorHex, int size = 15, bool check = false)
        {
            if (check)
            {
                return $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 16 16\" style=\"vertical-align:middle\">"
                     + $"<circle cx=\"8\" cy=\"8\" r=\"7.5\" fill=\"{colorHex}\"/>"
                     + "<path d=\"M4.5 8.2l2.4 2.4L11.5 5.4\" stroke=\"#0D0D0D\" stroke-width=\"1.8\" fill=\"none\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/></svg>";
            }

            return $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 16 16\" style=\"vertical-align:middle\">"
                 + $"<circle cx=\"8\" cy=\"8\" r=\"7.5\" fill=\"{colorHex}\"/>"
                 + "</svg>";
        }

        /// <summary>
        /// A null string becomes empty, so callers can pass missing fields directly.
        /// </summary>
        private static string Esc(string s) =>
            System.Net.WebUtility.HtmlEncode(s ?? "");

        /// <summary>
        /// Encoding runs before the replacements so the inserted &lt;br&gt; tags are not encoded
        /// into text. "\r\n" is replaced first so a Windows line ending gives one &lt;br&gt; and no
        /// stray carriage return.
        /// </summary>
        private static string EscNl(string s) =>
            Esc(s).Replace("\r\n", "<br>").Replace("\n", "<br>");

        /// <summary>
        /// Both the label and the value are encoded; callers pass raw text.
        /// </summary>
        private static string InfoRow(string label, string value) =>
            $"    <tr><td class=\"label\">{Esc(label)}</td><td class=\"value\">{Esc(value)}</td></tr>";

        /// <summary>
        /// The .cell and .cell-dot rules use the same colour for each state, so the legend swatches
        /// match the grid.
        /// </summary>
        private static string GetCss() => @"
* { margin: 0; padding: 0; box-sizing: border-box; }
body { background:#0D0D0D; color:#ECEFF1; font-family:'Yu Gothic UI','Segoe UI',sans-serif; font-size:14px; line-height:1.6; }
.header { background:#1A1A2E; border-bottom:1px solid #00E5FF; padding:20px 32px; }
.header-title { color:#00E5FF; font-size:22px; font-weight:bold; }
.header-sub   { color:#90A4AE; font-size:13px; margin-top:4px; }
.container    { max-width:960px; margin:0 auto; padding:24px 32px; }
.meta-bar     { display:flex; justify-content:space-between; color:#90A4AE; font-size:12px; margin-bottom:20px; padding:8px 0; border-bottom:1px solid #1E3A5F; }
.summary-card { border:1px solid; border-radius:8px; padding:20px 24px; margin-bottom:24px; }
.summary-header { display:flex; align-items:center; gap:12px; margin-bottom:10px; }
.summary-icon   { font-size:24px; line-height:0; }
.summary-title  { font-size:18px; font-weight:bold; color:#ECEFF1; }
.summary-body   { color:#ECEFF1; font-size:13px; line-height:1.8; }
.section-label  { color:#90A4AE; font-size:11px; font-weight:bold; margin:20px 0 8px; padding-bottom:4px; border-bottom:1px solid #1E3A5F; }
.card           { background:#16213E; border:1px solid #1E3A5F; border-radius:6px; padding:16px 20px; margin-bottom:8px; }
.slot-card      { margin-bottom:8px; }
.slot-header    { color:#00E5FF; font-weight:600; font-size:13px; margin-bottom:10px; }
.info-table     { width:100%; border-collapse:collapse; }
.info-table td  { padding:5px 0; vertical-align:top; }
.info-table .label { color:#90A4AE; font-size:12px; width:180px; padding-right:16px; }
.info-table .value { color:#ECEFF1; }
.item-card      { background:#16213E; border:1px solid #1E3A5F; border-radius:6px; padding:16px 20px; margin-bottom:8px; }
.item-header    { display:flex; align-items:center; gap:10px; margin-bottom:8px; }
.item-icon      { font-size:15px; line-height:0; }
.item-title     { font-size:14px; font-weight:600; }
.item-raw       { color:#4FC3F7; font-size:12px; margin-bottom:8px; line-height:1.8; }
.item-desc      { color:#ECEFF1; font-size:13px; line-height:1.8; }
.bench-text     { color:#ECEFF1; font-size:13px; line-height:1.8; }
.cell-legend    { display:flex; gap:20px; margin-bottom:12px; font-size:12px; color:#90A4AE; }
.legend-item    { display:flex; align-items:center; gap:6px; }
.cell-dot       { display:inline-block; width:10px; height:10px; border-radius:2px; }
.cell-grid      { line-height:1; }
.cell           { display:inline-block; width:14px; height:14px; margin:1px; border-radius:2px; vertical-align:middle; }
.cell.pass      { background:#5DCAA5; }
.cell.fail      { background:#EF4444; }
.cell.flaky     { background:#EF9F27; }
.cell.untested  { background:#2A3A4A; }
.cell-dot.pass  { background:#5DCAA5; }
.cell-dot.fail  { background:#EF4444; }
.cell-dot.flaky { background:#EF9F27; }
.cell-dot.untested { background:#2A3A4A; }
.footer { margin-top:32px; padding-top:16px; border-top:1px solid #1E3A5F; color:#546E7A; font-size:11px; line-height:1.8; text-align:center; }
";
    }
}
