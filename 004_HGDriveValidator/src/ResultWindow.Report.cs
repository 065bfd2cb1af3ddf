// ResultWindow's HTML report, built from the summary alone (moved out of the window file so it builds without WPF).
using System.Net;
using System.Text;

namespace HG_Drive_Validator;

public partial class ResultWindow
{
    /// <summary>
    /// Same title on every run, whatever the summary holds; it heads the recommendation card that
    /// closes the report.
    /// </summary>
    private static string FullScanRecommendSectionTitle(ValidationSummary s) =>
        "⑤ 次のステップ（任意）";

    /// <summary>
    /// Reads only _summary and returns the full page: the verdict is picked first because its
    /// colour goes into the style block, then come the banner, the four check cards, the optional
    /// full-scan card and the optional recommendation card, in that order.
    /// </summary>
    private string BuildHtmlReport()
    {
        var sb = new StringBuilder();
        string verdict;
        string color;

        // The branches are tried in order, so the first true condition wins: serious mismatch,
        // then suspicious SMART history, then a suggested spot recheck, then any spot run, else
        // plain completion. Example: SMART suspicious and spot recheck both true gives the orange
        // detail verdict, never the recheck wording.
        if (_summary.AnySeriousFraud)
        {
            verdict = "詳細確認推奨";
            color   = "#E05555";
        }
        else if (_summary.SmartSuspicious)
        {
            // SMART history alone gets the same wording as a serious mismatch but the orange
            // colour, since it is reference-only and not part of AnySeriousFraud.
            verdict = "詳細確認推奨";
            color   = "#EF9F27";
        }
        else if (_summary.SpotRecheckSuggested)
        {
            verdict = "念のため再確認（問題の可能性は低い）";
            color   = "#EF9F27";
        }
        else if (_summary.SpotTotal > 0)
        {
            verdict = "サンプル検査：参考上問題なし";
            color   = "#5DCAA5";
        }
        else
        {
            verdict = "検証完了";
            color   = "#5DCAA5";
        }

        // Zero counts as not measured for each of these flags, so a drive whose model gave no
        // capacity, or whose speed was never taken, gets its card's unmeasured note instead of a
        // status.
        bool hasDeclared = _summary.DeclaredGbFromModel > 0;
        bool hasSpeed    = _summary.ActualSpeedMBs > 0;
        // As in the window, SMART counts as measured from hours+writes, from any power-cycle
        // figure or from status.
        bool hasSmart    = (_summary.SmartPowerHours > 0 && _summary.SmartTotalWriteGB > 0)
            || _summary.SmartPowerCycles > 0;
        // A status string alone also marks the SMART card measured, even with every counter at
        // zero.
        bool hasStatus   = !string.IsNullOrWhiteSpace(_summary.SmartStatus);
        bool spotMeasured = _summary.SpotTotal > 0;

        sb.AppendLine("<!DOCTYPE html><html lang='ja'><head>");
        sb.AppendLine("<meta charset='UTF-8'>");
        sb.AppendLine("<title>CALRIVAN Drive Validator レポート</title>");
        sb.AppendLine("<style>");
        sb.AppendLine("body{background:#0D1117;color:#C0D8E8;font-family:sans-serif;padding:32px;max-width:800px;margin:auto;}");
        sb.AppendLine("h1{color:#00E5FF;} h2{color:#4A6A7A;font-size:14px;margin:24px 0 8px;}");
        sb.AppendLine(".card{background:#111820;border:1px solid #1C2A3A;border-radius:10px;padding:16px;margin-bottom:12px;}");
        sb.AppendLine(".row{display:flex;justify-content:space-between;margin-bottom:6px;}");
        sb.AppendLine(".label{color:#4A6A7A;} .val{font-weight:500;}");
        sb.AppendLine(".reason{background:#1A0A0A;border-radius:6px;padding:12px;margin-top:10px;color:#AA7070;font-size:13px;}");
        sb.AppendLine(".note{background:#1A1500;border-radius:6px;padding:12px;margin-top:10px;color:#C0A870;font-size:13px;line-height:1.6;}");
        sb.AppendLine(".ok{color:#5DCAA5;} .warn{color:#EF9F27;} .fail{color:#E05555;} .neutral{color:#4A6A7A;}");
        // Doubled braces emit literal CSS braces inside the interpolated string; only the verdict
        // colour is interpolated.
        sb.AppendLine($".verdict{{font-size:24px;font-weight:bold;color:{color};}}");
        sb.AppendLine("</style></head><body>");
        sb.AppendLine("<h1>CALRIVAN Drive Validator — 検証レポート</h1>");
        // The timestamp is the local time at which the report text is built.
        sb.AppendLine($"<p>検証日時：{DateTime.Now:yyyy年MM月dd日 HH:mm:ss}</p>");
        sb.AppendLine($"<div class='verdict'>{verdict}</div>");

        // The banner needs nothing flagged at all, SMART included; its total is pass plus fail, so
        // selected points left unrun for lack of space are not counted. Example: 997 pass, 3 fail
        // and 5 unrun passes 3, 997 and 1000.
        if (_summary.SpotRecheckSuggested && !_summary.AnyFraud)
        {
            int total = _summary.SpotPass + _summary.SpotFail;
            sb.AppendLine($"<p class='warn'>{DriveValidator.BuildSpotRecheckBannerLine(_summary.SpotFail, _summary.SpotPass, total)}</p>");
        }

        sb.AppendLine("<br>");

        // ① 容量
        AppendCheckSection(sb,
            title: "① 容量チェック",
            fraud: _summary.CapacityFraud,
            measured: hasDeclared,
            okText: "✔ 容量は正常範囲内です",
            reason: _summary.CapacityReason,
            unmeasuredNote: "型番から容量を読み取れなかったため、容量の照合は行っていません。",
            rows: new[]
            {
                ("宣言容量", hasDeclared
                    ? $"{_summary.DeclaredGbFromModel} GB（メーカー表記）"
                    : "不明"),
                ("実容量",   $"{Math.Round(_summary.DeclaredBytes / (1024.0*1024.0*1024.0))} GiB（Windows認識）")
            });

        // Explains why the two capacity rows differ: 512 GB is 512,000,000,000 bytes, about 476.8
        // GiB, which the capacity row rounds to 477.
        if (hasDeclared)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine("※ GB はメーカー表記（10進）、GiB は Windows が認識する実容量（2進）です。");
            sb.AppendLine("512 GB SSD が約 476 GiB と表示されるのは正常です。</p>");
        }

        // ② 速度
        AppendCheckSection(sb,
            title: "② 速度チェック",
            fraud: _summary.SpeedFraud,
            measured: hasSpeed,
            okText: "✔ 速度は正常範囲内です",
            reason: _summary.SpeedReason,
            unmeasuredNote: "速度が計測できなかったため、速度の判定は行っていません。",
            rows: new[]
            {
                ("接続方式", _summary.Interface),
                ("参考帯",   DriveValidator.FormatExpectedSpeedReferenceBand(_summary.Interface)),
                ("実測速度", hasSpeed
                    ? $"{_summary.ActualSpeedMBs:F0} MB/s" +
                      (_summary.SpeedFromInspector ? "（CALRIVAN PC Inspector 実測）" : "（本アプリで実測）")
                    : "未計測")
            });

        // ③ SMART
        AppendCheckSection(sb,
            title: "③ 使用履歴（SMART）",
            fraud: false, // SMART自体は詐欺判定にしない
            measured: hasSmart || hasStatus,
            okText: _summary.SmartSuspicious ? "参考情報として記録しました。" : "参考情報として、大きな不自然さは見つかりませんでした。",
            reason: _summary.SmartReason,
            unmeasuredNote: "CALRIVAN PC Inspector との連携時のみ確認できます（単体起動では未取得）。",
            recheckSuggested: _summary.SmartSuspicious,
            rows: new[]
            {
                ("健康状態", hasStatus ? _summary.SmartStatus : "未取得"),
                ("使用時間", _summary.SmartPowerHours > 0
                    ? $"{_summary.SmartPowerHours:N0} 時間" : "未取得"),
                ("電源投入回数", _summary.SmartPowerCycles > 0
                    ? $"{_summary.SmartPowerCycles:N0} 回" : "未取得"),
                ("総書き込み量", _summary.SmartTotalWriteGB > 0
                    ? $"{_summary.SmartTotalWriteGB:N0} GB（SMART・10進）" : "未取得")
            });

        // ④ サンプル検査
        string spotSectionTitle = $"④ {_summary.SpotModeLabel}";

        // In the recheck case the OK text reports pass out of pass+fail. Otherwise it claims all
        // test points, or only the points run when some were skipped for lack of space, with the
        // coverage note appended when coverage is above zero.
        AppendCheckSection(sb,
            title: spotSectionTitle,
            fraud: _summary.SpotFraud,
            measured: spotMeasured,
            okText: _summary.SpotRecheckSuggested
                ? $"✔ {_summary.SpotPass} / {_summary.SpotPass + _summary.SpotFail} か所は正常に読み書きできました"
                : (_summary.SpotNoSpace > 0
                    ? $"✔ 実施した {_summary.SpotPass} か所は正常です"
                    : "✔ 全テスト点で正常に読み書きできました") +
                  (_summary.SpotCoveragePercent > 0
                      ? $"（空きの約 {_summary.SpotCoveragePercent:F0}% をサンプル検査・フルスキャンではありません）"
                      : ""),
            reason: _summary.SpotFraud ? _summary.SpotReason : _summary.SpotRecheckReason,
            unmeasuredNote: "サンプル検査は実施されませんでした。",
            recheckSuggested: _summary.SpotRecheckSuggested,
            rows: new[]
            {
                ("検査モード",
                    spotMeasured ? _summary.SpotModeLabel : "—"),
                ("空きに対する検査率",
                    spotMeasured && _summary.SpotCoveragePercent > 0
                        ? $"約 {_summary.SpotCoveragePercent:F0}%" : "—"),
                ("検査エリア数",
                    _summary.SpotMode == SpotCheckMode.Wide && _summary.SpotBandCount > 1
                        ? $"{_summary.SpotBandCount} エリア" : "—"),
                ("実際の書き込み量",
                    spotMeasured
                        ? DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)
                        : "—"),
                ("テスト点数",       $"{_summary.SpotTotal} か所"),
                ("検査範囲",
                    _summary.SpotWindowGiB > 0
                        ? $"{_summary.SpotWindowGiB:F1} GiB"
                        : "—"),
                ("正常",            $"{_summary.SpotPass} か所"),
                ("選定点内未実施",   $"{_summary.SpotNoSpace} か所"),
                (_summary.SpotRecheckSuggested ? "読み戻し失敗（要再確認）" : "異常", $"{_summary.SpotFail} か所")
            });

        // Shown only after a Wide spot run, beneath its card; it repeats the window size and the
        // written amount with the same formatting as the card's rows.
        if (spotMeasured && _summary.SpotMode == SpotCheckMode.Wide)
        {
            sb.AppendLine("<p class='neutral' style='font-size:12px;margin:-4px 0 12px 0;'>");
            sb.AppendLine("※ ワイドスポットは「エリア準備 → 1000点の書き込み → 読み戻し照合」の3段階です。");
            sb.AppendLine("エリア準備中は進捗がゆっくり見えますが、検査は完了しています。");
            sb.AppendLine($"検査範囲 {_summary.SpotWindowGiB:F1} GiB に対し、実際の書き込みは " +
                          $"{DriveValidator.FormatSpotBytesWritten(_summary.SpotBytesWrittenGiB)} です（スパースサンプリングのため少なく見えます）。</p>");
        }

        // ⑤ フルスキャン（実施済みのみ）
        if (_summary.FullScanTestedGB > 0)
        {
            // Measured is fixed to true because the card appears only when some gigabytes were
            // tested, so the empty unmeasured note is never shown.
            AppendCheckSection(sb,
                title: "⑤ フルスキャン",
                fraud: _summary.FullScanFraud,
                measured: true,
                okText: "✔ スキャンした全領域が正常です",
                reason: _summary.FullScanReason,
                unmeasuredNote: "",
                rows: new[]
                {
                    ("検証済み容量", $"{_summary.FullScanTestedGB} GB"),
                    ("異常領域", $"{_summary.FullScanFailGB} GB")
                });
        }

        // フルスキャン未実施で推奨しているとき
        if (_summary.RecommendFullScan && !_summary.FullScanPerformed)
        {
            // The recommendation appears only when a full scan is recommended and none was
            // performed; the full-scan card above is keyed on tested size instead.
            string headline = FullScanRecommendSectionTitle(_summary);

            sb.AppendLine($"<h2>{headline}</h2><div class='card'>");
            // Line endings are normalised before the breaks go in: CRLF becomes LF, a lone CR is
            // dropped, then each LF becomes a break. Example: "a\r\nb\rc" gives "a<br>bc".
            sb.AppendLine($"<div class='note'><b>わかりやすい説明</b><br>{_summary.FullScanRecommendReason.Replace("\r\n", "\n").Replace("\r", "").Replace("\n", "<br>")}</div>");
            sb.AppendLine("</div>");
        }

        sb.AppendLine("<p style='color:#2A4A5A;margin-top:32px;font-size:12px;'>Generated by CALRIVAN Drive Validator</p>");
        sb.AppendLine("</body></html>");

        return sb.ToString();
    }

    /// <summary>
    /// Writes one report card: the rows first, then exactly one status block. The precedence is not
    /// measured, then fault, then recheck, then OK. The row values and the reason text are
    /// HTML-encoded; the reason text is used only in the fault and recheck states and is split on
    /// LF only.
    /// </summary>
    private static void AppendCheckSection(StringBuilder sb,
        string title, bool fraud, bool measured, string okText, string reason,
        string unmeasuredNote,
        (string, string)[] rows,
        bool recheckSuggested = false)
    {
        // Each card is one h2 plus one card div, which is closed at the end of this method
        // whichever branch is taken.
        sb.AppendLine($"<h2>{title}</h2><div class='card'>");

        // Rows keep the order of the array passed in, one flex row per label and value pair.
        foreach (var (label, value) in rows)
        {
            sb.AppendLine($"<div class='row'><span class='label'>{label}</span><span class='val'>{WebUtility.HtmlEncode(value)}</span></div>");
        }

        // Not measured outranks a fault: a capacity mismatch flagged with no declared size still
        // shows only the unmeasured note.
        if (!measured)
        {
            sb.AppendLine($"<p class='neutral'>{unmeasuredNote}</p>");
        }
        else if (fraud)
        {
            // Encoding happens before the LF-to-break replacement, so the inserted break tags
            // survive while markup inside the reason is shown as text.
            sb.AppendLine($"<div class='reason'><b>なぜ分かるか</b><br>{WebUtility.HtmlEncode(reason).Replace("\n", "<br>")}</div>");
        }
        else if (recheckSuggested)
        {
            // A recheck card still shows the OK line, then the reason as an explanatory note
            // rather than as a fault block.
            sb.AppendLine($"<p class='ok'>{okText}</p>");
            sb.AppendLine($"<div class='note'><b>わかりやすい説明</b><br>{WebUtility.HtmlEncode(reason).Replace("\n", "<br>")}</div>");
        }
        else
        {
            sb.AppendLine($"<p class='ok'>{okText}</p>");
        }

        sb.AppendLine("</div>");
    }
}
