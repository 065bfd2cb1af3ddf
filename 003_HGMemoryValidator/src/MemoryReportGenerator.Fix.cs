/*
 * Builds a complete HTML memory-check report as one string from the pre-diagnosis, the validation
 * summary, the per-cell results, a mode name and optional benchmark text. Generate appends the
 * sections to a StringBuilder in a fixed order: header, meta bar, verdict card, basic info,
 * per-slot cards, four check cards, the cell map, then the optional benchmark card, next-step card
 * and recheck banner, and the footer. RenderCheckItem draws each check card, DotSvg draws the
 * status dots, and Esc, EscNl and InfoRow HTML-encode text. GetCss supplies a stylesheet that is
 * embedded in the page. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace HG_Memory_Validator
{
    public static class MemoryReportGenerator
    {
        // ================================================================
        // HGレポート準拠HTMLレポート生成
        // ================================================================
        public static string Generate(
            MemoryPreDiag          preDiag,
            MemoryValidationSummary summary,
            List<MemoryCellResult> cellResults,
            string                 testModeName,
            string                 benchDescription = "")
        {
            // The time is read once, so the page title and the meta bar show the same moment in
            // local time.
            var now = DateTime.Now;
            var html = new StringBuilder();

            // hasFail comes only from AnyFraud and only gates the next-step card and the recheck
            // banner near the end. hasWarn is broader and also covers failed cells, pre-diagnosis
            // mismatches, a suggested recheck and an allocation failure.
            bool hasFail = summary.AnyFraud;
            bool hasWarn = summary.FailCells > 0
                           || summary.AnyFraud
                           || summary.PatternRecheckSuggested
                           || preDiag.CapacityMismatch
                           || preDiag.TypeMismatch
                           || summary.TestAllocationFailed;

            // サマリー色
            // エラーあり＝赤、注意のみ＝黄、異常なし＝緑。
            string summaryBg    = summary.FailCells > 0 ? "#220000"
                                : hasWarn ? "#1A1400"
                                : "#00220F";
            // The three tiers are checked in order: any failed cell gives red, otherwise hasWarn
            // gives yellow, otherwise green. For example, FailCells 0 with CapacityMismatch true
            // gives yellow, and so does AnyFraud with no failed cells. The border colour is also
            // the colour of the summary dot.
            string summaryBd    = summary.FailCells > 0 ? "#FF5252"
                                : hasWarn ? "#FFC107"
                                : "#00E676";
            string summaryIconSvg = DotSvg(summaryBd, 22);
            // The title and body text below use the same three tiers as the colours, so the card's
            // colour and wording always agree.
            string summaryTitle = summary.FailCells > 0 ? "参考：照合で確認したい項目があります"
                                : hasWarn ? "参考：念のため確認したい項目があります"
                                : "照合上、大きなずれは見つかりませんでした";

            // The embedded newlines become <br> later through EscNl. If Esc were used instead,
            // they would collapse into spaces in the browser.
            string summaryText = summary.FailCells > 0
                ? "メモリの容量・規格・パターンテストのいずれかで、\n" +
                  "照合結果にずれが見つかりました。\n" +
                  "詳細は下記の検証項目をご確認ください。\n\n" +
                  "※本結果は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。"
                : hasWarn
                ? "一部の項目で確認を推奨する内容が見つかりました。\n詳細をご確認ください。\n\n※本結果は参考情報です。"
                : "すべての検証項目で大きなずれは検出されませんでした。\n\n※本結果は参考情報です。";

            // --- ヘッダー ---
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html lang=\"ja\">");
            html.AppendLine("<head>");
            html.AppendLine("<meta charset=\"UTF-8\">");
            html.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            html.AppendLine($"<title>CALRIVAN Memory Validator レポート - {now:yyyy-MM-dd HH:mm}</title>");
            html.AppendLine("<style>");
            // The stylesheet is written inline, so the saved file renders without any other file
            // next to it.
            html.AppendLine(GetCss());
            html.AppendLine("</style>");
            html.AppendLine("</head>");
            html.AppendLine("<body>");

            html.AppendLine("<div class=\"header\">");
            html.AppendLine("  <div class=\"header-title\">CALRIVAN Memory Validator</div>");
            html.AppendLine("  <div class=\"header-sub\">メモリ検証レポート</div>");
            html.AppendLine("</div>");

            html.AppendLine("<div class=\"container\">");

            // --- メタ情報 ---
            html.AppendLine("<div class=\"meta-bar\">");
            html.AppendLine($"  <span>検証日時：{now:yyyy年MM月dd日 HH:mm:ss}</span>");
            // The mode name comes from the caller and is HTML-encoded. The timestamp above is
            // formatted by the code and is not encoded.
            html.AppendLine($"  <span>テストモード：{Esc(testModeName)}</span>");
            html.AppendLine("</div>");

            // --- 判定サマリー ---
            html.AppendLine($"<div class=\"summary-card\" style=\"background:{summaryBg};border-color:{summaryBd}\">");
            html.AppendLine($"  <div class=\"summary-header\">");
            // The icon is SVG markup built by DotSvg and is inserted without encoding. The title
            // and body that follow are encoded.
            html.AppendLine($"    <span class=\"summary-icon\">{summaryIconSvg}</span>");
            html.AppendLine($"    <span class=\"summary-title\">{Esc(summaryTitle)}</span>");
            html.AppendLine($"  </div>");
            html.AppendLine($"  <div class=\"summary-body\">{EscNl(summaryText)}</div>");
            html.AppendLine("</div>");

            // --- メモリ基本情報 ---
            html.AppendLine("<div class=\"section-label\">メモリ基本情報（SMBIOS・ファームウェア報告）</div>");
            html.AppendLine("<div class=\"card\">");
            html.AppendLine("  <table class=\"info-table\">");
            // InfoRow encodes both the label and the value. WindowsRecognized is printed exactly
            // as supplied.
            html.AppendLine(InfoRow("Windows使用可能容量", preDiag.WindowsRecognized));
            // A declared total of zero or less is treated as not obtained, and a fixed message is
            // shown instead of a formatted size.
            html.AppendLine(InfoRow("ファームウェア報告容量",
                preDiag.TotalSpdDeclaredBytes > 0
                ? MemoryValidator.FormatGiB(preDiag.TotalSpdDeclaredBytes)
                : "取得できませんでした"));
            html.AppendLine(InfoRow("物理構成", preDiag.PhysicalLayoutSummary));
            html.AppendLine("  </table>");
            html.AppendLine("</div>");

            // --- スロット別情報 ---
            if (preDiag.Slots.Count > 0)
            {
                html.AppendLine("<div class=\"section-label\">スロット別情報</div>");
                foreach (var s in preDiag.Slots)
                {
                    html.AppendLine("<div class=\"card slot-card\">");
                    html.AppendLine($"  <div class=\"slot-header\">{Esc(s.Slot)}</div>");
                    html.AppendLine("  <table class=\"info-table\">");
                    html.AppendLine(InfoRow("容量",         s.CapacityDisplay));
                    html.AppendLine(InfoRow("メモリ規格",   MemoryValidator.FormatMemoryTypeForDisplay(s)));
                    html.AppendLine(InfoRow("メーカー",     s.Manufacturer));
                    html.AppendLine(InfoRow("型番",         s.PartNumber));
                    // Speed is compared with the exact placeholder string, and any other value
                    // gets " MHz" appended. For example, "3200" becomes "3200 MHz", while the
                    // placeholder is shown alone.
                    html.AppendLine(InfoRow("動作クロック", s.Speed != "不明" ? s.Speed + " MHz" : "不明"));
                    html.AppendLine(InfoRow("電圧",         s.Voltage));
                    html.AppendLine("  </table>");
                    html.AppendLine("</div>");
                }
            }

            // --- 検証項目の詳細 ---
            html.AppendLine("<div class=\"section-label\">検証項目の詳細</div>");

            // 容量照合
            bool capFail    = summary.CapacityFraud || preDiag.CapacityMismatch;
            // Capacity fails when either the summary or the pre-diagnosis flags it, and the card
            // then turns orange instead of green.
            string capColor = capFail ? "#EF9F27" : "#00E676";
            string capRaw   = preDiag.CapacityAssessmentInfo;
            // On failure the summary's reason is preferred, and the pre-diagnosis reason is used
            // when the summary's reason is empty. On a pass the assessment text is repeated with a
            // note added, so it shows both as the raw line and in the description.
            string capDesc  = capFail
                ? !string.IsNullOrEmpty(summary.CapacityReason)
                  ? summary.CapacityReason
                  : preDiag.CapacityMismatchReason
                : capRaw + "\n\n※参考情報です。上記差分は一般的な範囲内と考えられます。";

            // The dot gets a check mark only when capacity passes. A failing capacity shows a
            // plain orange dot.
            RenderCheckItem(html, "容量照合",
                DotSvg(capColor, 15, check: !capFail),
                capColor, capRaw, capDesc);

            // 規格照合
            bool typeFail   = summary.TypeFraud || preDiag.TypeMismatch;
            string typeColor= typeFail ? "#EF9F27" : "#00E676";
            // The raw line joins the detected type and the Inspector-reported type with a newline
            // only when both are present. When neither is present the raw line is empty, and
            // RenderCheckItem leaves it out.
            string typeRaw  = !string.IsNullOrEmpty(summary.DetectedType)
                ? "検出規格：" + summary.DetectedType : "";
            if (!string.IsNullOrEmpty(summary.InspectorType))
                typeRaw += (typeRaw.Length > 0 ? "\n" : "") + "Inspector報告：" + summary.InspectorType;

            // 規格の確定度の解説は typeDesc（メインの解説枠）に統合し、二重表示を防ぐ
            string typeDesc = typeFail
                ? !string.IsNullOrEmpty(summary.TypeReason)
                  ? summary.TypeReason
                  : preDiag.TypeMismatchReason
                : "メモリ規格（DDR世代）に大きなずれは検出されませんでした。";
            // The certainty note is appended to the description whether the type check passed or
            // failed, under its own heading.
            if (!string.IsNullOrEmpty(summary.TypeCertaintyNote))
                typeDesc += "\n\n【規格確定に関する重要な注記】\n" + summary.TypeCertaintyNote;

            RenderCheckItem(html, "規格照合（DDR世代）",
                DotSvg(typeColor, 15, check: !typeFail),
                typeColor, typeRaw,
                typeDesc);

            // 仕様整合性検証
            // 差分がない場合は帯域参考値（BandwidthNote）を小詳細として表示する
            if (!summary.IsInspectorLinked)
            {
                // The branches are checked in order, so SpecFraud is ignored when the run is not
                // Inspector-linked; that case gets a cyan plain dot and a fixed not-performed
                // text. A linked run with SpecFraud gets orange and its reason, and any other run
                // gets a green check.
                RenderCheckItem(html, "仕様整合性検証",
                    DotSvg("#00E5FF", 15, check: false),
                    "#00E5FF",
                    "単体起動のため未実施",
                    "CALRIVAN PC Inspector から起動した場合のみ実施されます。Inspector が取得したメモリ規格・クロック・電圧・FormFactor とファームウェア報告値を照合します。");
            }
            else if (summary.SpecFraud)
            {
                RenderCheckItem(html, "仕様整合性検証",
                    DotSvg("#EF9F27", 15, check: false),
                    "#EF9F27",
                    "照合で確認したい差分あり",
                    summary.SpecFraudReason);
            }
            else
            {
                // When BandwidthNote is empty the description is an empty string. RenderCheckItem
                // still writes an empty description block.
                string specBwNote = !string.IsNullOrEmpty(summary.BandwidthNote) ? "【帯域参考値】" + summary.BandwidthNote : "";
                RenderCheckItem(html, "仕様整合性検証",
                    DotSvg("#00E676", 15, check: true),
                    "#00E676",
                    "Inspector報告値とファームウェア報告値に大きなずれはありません",
                    specBwNote);
            }


            // パターンテスト
            bool patTestFail = summary.FailCells > 0;
            // A flaky cell on its own never turns the card red; it only makes the card yellow.
            bool patFlaky    = summary.FlakyCells > 0;
            bool patAlloc    = summary.TestAllocationFailed;
            // The colour follows this order: an allocation failure or any failed cell gives red,
            // then a suggested recheck or flaky cells give yellow, and otherwise green.
            string patColor  = patAlloc || patTestFail ? "#FF5252"
                             : summary.PatternRecheckSuggested ? "#FFC107"
                             : patFlaky ? "#FFC107"
                             : "#00E676";
            // The check mark appears only when none of the four conditions holds, so it matches a
            // green card.
            string patIcon   = DotSvg(patColor, 15, check: !patAlloc && !patTestFail && !patFlaky && !summary.PatternRecheckSuggested);

            // 検査範囲は100%表記を避け、「搭載メモリ基準」と「空きメモリ基準」の両方で表示する
            double covInstalled = preDiag.TotalInstalledBytes > 0 && summary.TestedBytes > 0
                ? Math.Min(100.0, (summary.TestedBytes / (double)preDiag.TotalInstalledBytes) * 100.0)
                : 0.0;

            // covInstalled above is tested bytes over installed bytes, capped at 100 and set to 0
            // when either value is not positive. For example, 8 GiB tested of 32 GiB installed
            // gives 25. The coverage line is shown only when CoveragePercent is positive, and that
            // percentage is printed without a cap; F0 rounds both to whole numbers.
            string patRaw = (summary.CoveragePercent > 0
                    ? $"検査範囲：搭載メモリの約 {covInstalled:F0}%／空きメモリの約 {summary.CoveragePercent:F0}%（{summary.TestWindowGiB:F1} GiB・{summary.BandCount} 検査領域）\n"
                    : "")
                + $"テスト単位数：{summary.TotalCells}\n"
                + $"正常：{summary.PassCells}　エラー：{summary.FailCells}　"
                + $"散発的エラー：{summary.FlakyCells}\n"
                + $"実施パス数：{summary.PassCount}";

            // The description follows the same order as the colour: allocation failure, then
            // failed cells, then a suggested recheck, then flaky cells, then a pass. Each failing
            // branch uses the summary's text when it is non-empty and a built-in or built message
            // otherwise. The pass message adds a coverage sentence only when CoveragePercent is
            // positive.
            string patDesc = patAlloc
                ? !string.IsNullOrEmpty(summary.TestAllocationReason)
                  ? summary.TestAllocationReason
                  : "メモリ領域の確保に失敗したため、パターンテストを完了できませんでした。\n" +
                    "他のアプリを閉じてから再試行してください。"
                : patTestFail
                ? !string.IsNullOrEmpty(summary.PatternReason)
                  ? summary.PatternReason
                  : $"エラー単位が {summary.FailCells} 件検出されました。※参考情報です。再実行で結果が変わる場合があります。"
                : summary.PatternRecheckSuggested
                ? !string.IsNullOrEmpty(summary.PatternReason)
                  ? summary.PatternReason
                  : MemoryValidator.BuildPatternRecheckExplanation(summary.FlakyCells, summary.PassCells, summary.TotalCells)
                : patFlaky
                ? $"散発的エラーが {summary.FlakyCells} 件検出されました。\n" +
                  $"特定の条件（温度・負荷）でエラーが出る可能性があります。"
                : "すべてのパターンテストが正常に完了しました。" +
                    (summary.CoveragePercent > 0
                        ? $"\n搭載メモリの約 {covInstalled:F0}%（空きの約 {summary.CoveragePercent:F0}%）を {summary.BandCount} 検査領域に分けて検査しました（各領域は最大 {summary.TotalCells} テスト単位）。"
                        : "");

            RenderCheckItem(html, "パターンテスト結果",
                patIcon, patColor, patRaw, patDesc);

            // --- テスト単位マップ ---
            html.AppendLine("<div class=\"section-label\">テスト単位マップ（32×32）</div>");
            html.AppendLine("<div class=\"card\">");
            html.AppendLine("  <div class=\"cell-legend\">");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot pass\"></span>正常</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot fail\"></span>エラー</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot flaky\"></span>散発的エラー</span>");
            html.AppendLine("    <span class=\"legend-item\"><span class=\"cell-dot untested\"></span>未テスト</span>");
            html.AppendLine("  </div>");
            html.AppendLine("  <div class=\"cell-grid\">");
            // Cells are drawn in list order. The number of rows follows the list length: 1024
            // cells give 32 rows, and 40 cells give 2 rows, the second with 8 cells.
            for (int i = 0; i < cellResults.Count; i++)
            {
                // A <br> is inserted before every 32nd cell except the first, which keeps each row
                // at 32 spans.
                if (i > 0 && i % 32 == 0) html.AppendLine("<br>");
                // Any state other than Pass, Fail or Flaky is drawn as untested.
                var cellClass = cellResults[i].State switch
                {
                    CellState.Pass    => "cell pass",
                    CellState.Fail    => "cell fail",
                    CellState.Flaky   => "cell flaky",
                    _                 => "cell untested"
                };
                // The tooltip numbers each cell by its position in the list. Append adds no
                // newline, so the spans of a row stay on one line with no whitespace between the
                // inline-block cells.
                html.Append($"<span class=\"{cellClass}\" title=\"Cell {i}\"></span>");
            }
            // This closes the last line of spans before the grid's closing tags.
            html.AppendLine();
            html.AppendLine("  </div>");
            html.AppendLine("</div>");

            // --- 性能測定（参考値） ---
            if (!string.IsNullOrEmpty(benchDescription))
            {
                // This section appears only for non-empty benchmark text. Newlines in that text
                // become <br>.
                html.AppendLine("<div class=\"section-label\">性能測定（参考値）</div>");
                html.AppendLine("<div class=\"card\">");
                html.AppendLine($"  <div class=\"bench-text\">{EscNl(benchDescription)}</div>");
                html.AppendLine("</div>");
            }

            // ⑤ 次のステップ（任意）: Detail 以外のモードで、Fail なしの場合のみ表示
            if (summary.TestMode != MemoryTestMode.Detail && !hasFail)
            {
                // This card needs a mode other than Detail and AnyFraud false. Failed cells alone
                // do not hide it, because hasFail ignores FailCells.
                html.AppendLine("<div class=\"section-label\">⑤ 次のステップ（任意）</div>");
                html.AppendLine("<div class=\"card\" style=\"border-left:3px solid #FFC107\">");
                // The recommendation text goes through EscNl, so its line breaks are kept.
                html.AppendLine($"  <div class=\"item-desc\">{EscNl(MemoryValidator.BuildDetailTestRecommendPlainText(summary))}</div>");
                html.AppendLine("</div>");
            }

            // 再実行提案バナー
            if (summary.PatternRecheckSuggested && !hasFail)
            {
                // The banner uses Esc, not EscNl, so any newlines in the built line collapse to
                // spaces when rendered.
                html.AppendLine($"<p class='warn'>{Esc(MemoryValidator.BuildPatternRecheckBannerLine(summary.FlakyCells, summary.PassCells, summary.TotalCells))}</p>");
            }
            // --- フッター ---
            html.AppendLine("<div class=\"footer\">");
            html.AppendLine("  <div>本レポートは CALRIVAN Memory Validator により生成されました。</div>");
            html.AppendLine("  <div>※本レポートの内容は参考情報です。誤検知があり得ます。結果のみを根拠に購入先等への問い合わせや交渉を行わないでください。</div>");
            html.AppendLine("</div>");

            // This closes the container opened before the meta bar; every section above lies
            // inside it.
            html.AppendLine("</div>"); // .container
            html.AppendLine("</body>");
            html.AppendLine("</html>");

            // The finished document is returned as one string, and the caller decides where to
            // write it.
            return html.ToString();
        }

        // ================================================================
        // ヘルパー
        // ================================================================
        static void RenderCheckItem(StringBuilder html,
            string title, string icon, string color,
            string rawValue, string description)
        {
            // The colour sets both the left border and the title. The icon is inserted as raw
            // markup.
            html.AppendLine($"<div class=\"item-card\" style=\"border-left:3px solid {color}\">");
            html.AppendLine($"  <div class=\"item-header\">");
            html.AppendLine($"    <span class=\"item-icon\">{icon}</span>");
            html.AppendLine($"    <span class=\"item-title\" style=\"color:{color}\">{Esc(title)}</span>");
            html.AppendLine($"  </div>");
            // The raw-value block is left out when it is null or empty. The description block is
            // always written, even when it is empty.
            if (!string.IsNullOrEmpty(rawValue))
                html.AppendLine($"  <div class=\"item-raw\">{EscNl(rawValue)}</div>");
            html.AppendLine($"  <div class=\"item-desc\">{EscNl(description)}</div>");
            html.AppendLine($"</div>");
        }

        /// <summary>
        /// The drawing uses a 16-unit viewBox scaled to size pixels, so DotSvg(c, 22) gives a
        /// 22-pixel dot and the default gives 15. The circle has radius 7.5 and is centred at
        /// (8,8); with check set, a dark tick stroke is drawn over it. colorHex is inserted without
        /// encoding, and every caller passes a literal.
        /// </summary>
        static string DotSvg(string colorHex, int size = 15, bool check = false)
        {
            if (check)
            {
                return $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 16 16\" style=\"vertical-align:middle\">" +
                       $"<circle cx=\"8\" cy=\"8\" r=\"7.5\" fill=\"{colorHex}\"/>" +
                       "<path d=\"M4.5 8.2l2.4 2.4L11.5 5.4\" stroke=\"#0D0D0D\" stroke-width=\"1.8\" fill=\"none\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/>" +
                       "</svg>";
            }
            return $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 16 16\" style=\"vertical-align:middle\">" +
                   $"<circle cx=\"8\" cy=\"8\" r=\"7.5\" fill=\"{colorHex}\"/>" +
                   "</svg>";
        }
        /// <summary>
        /// Null becomes an empty string before encoding, so callers never get null back.
        /// WebUtility.HtmlEncode turns markup characters such as &lt; and &amp; into entities.
        /// </summary>
        static string Esc(string s) => WebUtility.HtmlEncode(s ?? "");
        /// <summary>
        /// The text is encoded first so the inserted &lt;br&gt; tags survive. "\r\n" is replaced
        /// before "\n" so a Windows line break gives one &lt;br&gt; and no stray carriage return.
        /// </summary>
        static string EscNl(string s) => Esc(s).Replace("\r\n", "<br>").Replace("\n", "<br>");
        /// <summary>
        /// The label and the value are both encoded, and the td classes match the info-table rules
        /// in GetCss.
        /// </summary>
        static string InfoRow(string label, string value) =>
            $"    <tr><td class=\"label\">{Esc(label)}</td><td class=\"value\">{Esc(value)}</td></tr>";

        // ================================================================
        // CSS
        // ================================================================
        static string GetCss() => @"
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
