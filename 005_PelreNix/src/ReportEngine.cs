/*
 * Turns one SystemInfo snapshot into five outputs: a dark-themed diagnostic HTML page, a
 * review-style HTML page, a three-column CSV, an indented JSON document and an A4 PDF built with
 * QuestPDF. Each Generate method builds a complete string from the same SystemInfo fields. Its
 * Save counterpart writes that string to the given path and returns the path, while SavePdf writes
 * through QuestPDF directly and SaveReport chooses a timestamped HTML file name inside a folder.
 * Shared private helpers decide which optional rows appear, so the formats stay consistent. CPU
 * TDP and launch rows appear only when CpuOfficialSpecHelper returns non-null, and the onboard
 * memory summary only when MemoryLayoutHelper allows it. Official-spec sections appear only when a
 * lookup was attempted and, for storage, its message is not flagged as a duplicate. The static
 * constructor sets the QuestPDF licence type before any PDF is produced.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using PelreNix.Assessment;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PelreNix
{
    /// <summary>
    /// Holds no instance state, so one instance can serve every report format in any order; all
    /// data comes from the SystemInfo argument of each call.
    /// </summary>
    public class ReportEngine
    {
        /// <summary>
        /// QuestPDF refuses to generate documents until a licence type is set, and a static
        /// constructor runs exactly once before the type is first used, so every later SavePdf call
        /// finds the setting in place.
        /// </summary>
        static ReportEngine()
        {
            QuestPDF.Settings.License = LicenseType.Community;
        }

        /// <summary>
        /// Normalises the storage interface for the CSV, JSON, PDF and review outputs. A null,
        /// blank or already-placeholder value all become the same "未取得" text, so every format shows
        /// one consistent placeholder. Example: "" gives "未取得", and "NVMe" passes through
        /// unchanged.
        /// </summary>
        private static string DisplayInterface(SystemInfo info)
        {
            return !string.IsNullOrWhiteSpace(info.DiskInterface) && info.DiskInterface != "未取得"
                ? info.DiskInterface
                : "未取得";
        }

        /// <summary>オンボードメモリ構成のHTML行</summary>
        private static string BuildOnboardMemorySummaryHtmlRow(SystemInfo info)
        {
            // Returning an empty string makes the interpolation in GenerateHtml contribute
            // nothing, so the row simply vanishes instead of showing an empty label.
            if (!MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
                return "";
            // The null-forgiving operator relies on the summary existing whenever
            // ShouldUseOnboardMemorySummary is true; even a null here would become an empty string
            // through HtmlEscape.
            var summary = HtmlEscape(MemoryLayoutHelper.BuildOnboardChannelSplitSummary(info)!);
            // The trailing CRLF matters because the row is interpolated on a line of its own
            // inside the GenerateHtml template.
            return $"    <div class=\"row\"><span class=\"label\">メモリ構成</span><span class=\"val\">{summary}</span></div>\r\n";
        }

        /// <summary>PDFレポート用のハードウェア行</summary>
        private static (string k, string v)[] BuildLegacyHardwarePdfRows(SystemInfo info)
        {
            // PdfSection prints rows in array order, so this list fixes the PDF's hardware order:
            // CPU rows first, then any TDP and launch rows, then memory rows and the optional
            // layout row. Example: with no TDP but a known launch value, the row after the boost
            // row is the launch row.
            var rows = new System.Collections.Generic.List<(string k, string v)>
            {
                ("CPU", info.CpuName),
                ("コア / スレッド", $"{info.CpuCores} コア / {info.CpuThreads} スレッド"),
                ("ベースクロック", info.CpuClock),
                ("公式最大ブースト", CpuClockDisplayHelper.FormatOfficialBoostValue(info)),
            };
            // A null result means there is no value to show, so the row is omitted rather than
            // printed as a placeholder; GenerateHtml, GenerateCsv and the review page use the same
            // rule.
            var tdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(info);
            if (tdp != null)
                rows.Add(("公称TDP", tdp));
            var launch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info);
            if (launch != null)
                rows.Add(("発売時期（公称）", launch));
            rows.AddRange(new[]
            {
                ("CPU温度", info.CpuTemperature),
                ("メモリ", info.RamTotal),
                ("使用中 / 空き", $"{info.RamUsed} / {info.RamFree}"),
                ("メモリ規格", info.RamSpec),
                ("メモリチャネル", info.RamChannel),
            });
            // This is the same test the HTML, CSV and review outputs use, so the memory layout row
            // appears in all formats or in none.
            if (MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
                rows.Add(("メモリ構成", MemoryLayoutHelper.BuildOnboardChannelSplitSummary(info)!));
            return rows.ToArray();
        }

        /// <summary>
        /// Produces zero, one or two newline-terminated rows. When both helpers return null the
        /// result is an empty string, and GenerateHtml then inserts only a blank line.
        /// </summary>
        private static string BuildCpuOfficialSpecHtmlRows(SystemInfo info)
        {
            var sb = new StringBuilder();
            var tdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(info);
            if (tdp != null)
                sb.AppendLine($"    <div class=\"row\"><span class=\"label\">公称TDP</span><span class=\"val\">{HtmlEscape(tdp)}</span></div>");
            var launch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info);
            if (launch != null)
                sb.AppendLine($"    <div class=\"row\"><span class=\"label\">発売時期（公称）</span><span class=\"val\">{HtmlEscape(launch)}</span></div>");
            return sb.ToString();
        }

        /// <summary>
        /// Maps the lookup status code to display text. Only the two exact codes get a specific
        /// label, and anything else, including null, empty or an unexpected code, falls through to
        /// "確認できず". The same codes drive the badge switch in GenerateReviewHtml.
        /// </summary>
        private static string OfficialSpecStatusLabel(string status)
        {
            return status switch
            {
                "nvme_capable" => "NVMe対応の可能性あり（要本人確認）",
                "sata_only" => "SATA専用の可能性あり（要本人確認）",
                _ => "確認できず",
            };
        }

        /// <summary>
        /// The warn flag takes precedence over good. For example, (false, true) gives "val-warn",
        /// (true, false) gives "val-good" and (false, false) gives plain "val". Callers that pass
        /// warn = !good therefore get only the green or amber style.
        /// </summary>
        private static string HtmlValClass(bool good, bool warn = false)
        {
            if (warn) return "val-warn";
            return good ? "val-good" : "val";
        }

        /// <summary>
        /// Replacing the ampersand first matters: if it ran last, the "&amp;lt;" produced for
        /// "&lt;" would turn into "&amp;amp;lt;". Example: "a&lt;b &amp; c" becomes "a&amp;lt;b
        /// &amp;amp; c". Single quotes are left as they are, because every attribute in this file
        /// is double-quoted. Null and empty input both give "".
        /// </summary>
        private static string HtmlEscape(string? text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }

        /// <summary>出典URLのリンクHTML（http/https以外は文字列として表示）</summary>
        private static string BuildSourceLinkHtml(string url)
        {
            // Only absolute http or https URIs become anchors. A relative path, a different scheme
            // or unparsable text is shown as escaped plain text instead. The href uses the parsed
            // AbsoluteUri, and that value is escaped too because it sits inside a double-quoted
            // attribute.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return $"<a href=\"{HtmlEscape(uri.AbsoluteUri)}\" style=\"color:#00e5ff\">確認したページを開く</a>";
            return HtmlEscape(url);
        }

        /// <summary>
        /// The plain-text form is for callers such as ReviewRow that escape on their own; using the
        /// escaped form there would double-escape ampersands.
        /// </summary>
        private static string FormatCpuTemperatureForText(SystemInfo info)
            => CpuTemperatureReader.FormatReportValue(info);

        /// <summary>
        /// The escaped form is for direct interpolation into the GenerateHtml template, which does
        /// no escaping of its own.
        /// </summary>
        private static string FormatCpuTemperature(SystemInfo info)
            => HtmlEscape(FormatCpuTemperatureForText(info));

        /// <summary>基本診断レポート用：グリッド列のセキュリティカード</summary>
        private static string BuildSecurityCardHtml(SystemInfo info)
        {
            // These are exact string comparisons, so any other value, such as a placeholder or a
            // differently worded status, counts as not good.
            var defGood = info.DefenderStatus == "有効";
            var rtGood = info.DefenderRealtime == "有効";
            var sbGood = info.SecureBoot == "有効";
            // Only the exact string "2.0" is treated as good. For example, "1.2" or a placeholder
            // renders in the neutral style.
            var tpmGood = info.TpmVersion == "2.0";

            var extraRows = "";
            // A warning row is added only when its flag is set and a reason text exists; a flag
            // without a reason adds nothing.
            if (info.StartupWarn && !string.IsNullOrEmpty(info.StartupWarnReason))
                extraRows += $"<div class=\"row\"><span class=\"label\">自動起動</span><span class=\"val-warn\">{HtmlEscape(info.StartupWarnReason)}</span></div>";
            if (info.CertWarn && !string.IsNullOrEmpty(info.CertWarnReason))
                extraRows += $"<div class=\"row\"><span class=\"label\">証明書</span><span class=\"val-warn\">{HtmlEscape(info.CertWarnReason)}</span></div>";

            // The Defender and real-time rows pass warn = !good, so they are always green or
            // amber. Secure Boot and TPM pass only good, so a failed check falls back to the
            // neutral style rather than amber. The extra rows are appended at the end of the card.
            return $@"
  <div class=""card"">
    <h2>セキュリティ</h2>
    <div class=""row""><span class=""label"">Defender</span><span class=""{HtmlValClass(defGood, !defGood)}"">{HtmlEscape(info.DefenderStatus)}</span></div>
    <div class=""row""><span class=""label"">リアルタイム保護</span><span class=""{HtmlValClass(rtGood, !rtGood)}"">{HtmlEscape(info.DefenderRealtime)}</span></div>
    <div class=""row""><span class=""label"">Secure Boot</span><span class=""{HtmlValClass(sbGood)}"">{HtmlEscape(info.SecureBoot)}</span></div>
    <div class=""row""><span class=""label"">TPM</span><span class=""{HtmlValClass(tpmGood)}"">{HtmlEscape(info.TpmVersion)}</span></div>
    {extraRows}
  </div>";
        }

        /// <summary>
        /// Returns an empty string, which drops the whole section from GenerateHtml, when no lookup
        /// was attempted or when the helper reports the storage message as a duplicate. The CSV,
        /// PDF and review outputs apply the same two conditions.
        /// </summary>
        private string BuildOfficialSpecSection(SystemInfo info)
        {
            if (!info.OfficialSpecChecked)
                return "";

            if (OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info))
                return "";

            // BuildSourceLinkHtml already escapes its output, so the result is inserted as markup;
            // a missing URL shows "不明".
            var sourceLink = !string.IsNullOrWhiteSpace(info.OfficialSpecSourceUrl)
                ? BuildSourceLinkHtml(info.OfficialSpecSourceUrl)
                : "不明";

            // The advice text falls back to the plain lookup message when the advice is null or
            // blank, and whichever text is chosen is escaped once. The CSV, PDF and review outputs
            // use the same fallback.
            var upgradeAdv = HtmlEscape(!string.IsNullOrWhiteSpace(info.OfficialSpecUpgradeAdvice)
                ? info.OfficialSpecUpgradeAdvice
                : info.OfficialSpecMessage);

            // This yields an empty string when no search term was recorded, so the template's
            // search row disappears.
            var searchMeta = BuildOfficialSpecSearchMetaHtml(info.OfficialSpecSearchTerm, info.OfficialSpecSearchMethod);

            // The status label is inserted without escaping, which works because
            // OfficialSpecStatusLabel only returns fixed literals.
            return $@"
<p class=""section-title"">公式スペック確認（参考情報・要本人確認）</p>
<div class=""grid"">
  <div class=""card"">
    <h2>確認結果</h2>
    <div class=""row""><span class=""label"">対応状況</span><span class=""val"">{OfficialSpecStatusLabel(info.OfficialSpecStatus)}</span></div>
    <div class=""row""><span class=""label"">確認したメーカー</span><span class=""val"">{HtmlEscape(info.OfficialSpecManufacturer)}</span></div>
    {searchMeta}
    <div class=""row""><span class=""label"">出典</span><span class=""val"">{sourceLink}</span></div>
  </div>
  <div class=""card"">
    <h2>換装アドバイス</h2>
    <div class=""row"" style=""display:block; border-bottom:none;""><span class=""val"" style=""font-weight:400; line-height:1.6; display:block;"">{upgradeAdv}</span></div>
  </div>
</div>";
        }

        /// <summary>
        /// Turns the maximum-capacity string into display text. "unknown", null and whitespace all
        /// give "確認できず"; otherwise the value gets a GB suffix, so "32" becomes "32GB（要本人確認）". No
        /// numeric check is made, so any other text is wrapped the same way.
        /// </summary>
        private static string MemoryOfficialMaxLabel(string maxGb)
        {
            if (maxGb == "unknown" || string.IsNullOrWhiteSpace(maxGb))
                return "確認できず";
            return $"{maxGb}GB（要本人確認）";
        }

        /// <summary>
        /// Builds the HTML search-term row for both official-spec sections. An empty term drops the
        /// row, and the search-method label, if any, is appended in full-width parentheses after
        /// the escaped term.
        /// </summary>
        private static string BuildOfficialSpecSearchMetaHtml(string? searchTerm, string? searchMethod)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
                return "";
            var suffix = FormatSearchMethodSuffixHtml(searchMethod);
            return $"<div class=\"row\"><span class=\"label\">検索語</span><span class=\"val\">{HtmlEscape(searchTerm)}{suffix}</span></div>";
        }

        /// <summary>
        /// A blank label from PcIdentityHelper adds nothing; otherwise a label L becomes "（L）" with
        /// the label escaped.
        /// </summary>
        private static string FormatSearchMethodSuffixHtml(string? searchMethod)
        {
            var line = PcIdentityHelper.FormatSearchMethodLabel(searchMethod);
            return string.IsNullOrWhiteSpace(line) ? "" : $"（{HtmlEscape(line)}）";
        }

        /// <summary>
        /// Produces plain, unescaped text. The review page also uses it because ReviewRow escapes
        /// its values, and the HTML variant would be escaped twice there.
        /// </summary>
        private static string FormatSearchMetaForCsv(string? searchTerm, string? searchMethod)
            => PcIdentityHelper.FormatSearchMetaLine(searchTerm, searchMethod);

        /// <summary>
        /// Mirrors BuildOfficialSpecSection for the memory lookup, but it has no duplicate-message
        /// check: the section depends only on MemoryOfficialSpecChecked.
        /// </summary>
        private string BuildMemoryOfficialSpecSection(SystemInfo info)
        {
            if (!info.MemoryOfficialSpecChecked)
                return "";

            // Missing URL shows "不明"; otherwise the link helper decides between an anchor and
            // escaped text.
            var sourceLink = !string.IsNullOrWhiteSpace(info.MemoryOfficialSourceUrl)
                ? BuildSourceLinkHtml(info.MemoryOfficialSourceUrl)
                : "不明";

            // This uses the same advice-or-message fallback as the storage section.
            var upgradeAdv = HtmlEscape(!string.IsNullOrWhiteSpace(info.MemoryOfficialUpgradeAdvice)
                ? info.MemoryOfficialUpgradeAdvice
                : info.MemoryOfficialMessage);

            var searchMeta = BuildOfficialSpecSearchMetaHtml(info.MemoryOfficialSearchTerm, info.MemoryOfficialSearchMethod);

            // MemoryOfficialMaxLabel's output is escaped here because, unlike the storage status
            // label, it can carry text taken from the lookup.
            return $@"
<p class=""section-title"">メモリ公式スペック確認（参考情報・要本人確認）</p>
<div class=""grid"">
  <div class=""card"">
    <h2>確認結果</h2>
    <div class=""row""><span class=""label"">最大メモリ容量</span><span class=""val"">{HtmlEscape(MemoryOfficialMaxLabel(info.MemoryOfficialMaxCapacityGb))}</span></div>
    <div class=""row""><span class=""label"">確認したメーカー</span><span class=""val"">{HtmlEscape(info.MemoryOfficialManufacturer)}</span></div>
    {searchMeta}
    <div class=""row""><span class=""label"">出典</span><span class=""val"">{sourceLink}</span></div>
  </div>
  <div class=""card"">
    <h2>増設アドバイス</h2>
    <div class=""row"" style=""display:block; border-bottom:none;""><span class=""val"" style=""font-weight:400; line-height:1.6; display:block;"">{upgradeAdv}</span></div>
  </div>
</div>";
        }

        /// <summary>
        /// Builds the diagnostic page as one interpolated verbatim string, so CSS braces are
        /// doubled to stay literal. The layout is a two-column hardware and Windows grid, a
        /// four-column SSD, licence, security and network grid, a two-column SMART and benchmark
        /// grid, and then the two optional official-spec sections, each of which may be an empty
        /// string.
        /// </summary>
        public string GenerateHtml(SystemInfo info)
        {
            // This uses local time with no time-zone marker, with month and day unpadded and hours
            // in 24-hour form.
            var now = DateTime.Now.ToString("yyyy年M月d日 HH:mm");
            // The maker and model rows use PcIdentityHelper's display forms, while the CSV and PDF
            // write the raw PcMaker and PcModel fields, so these values can differ between
            // formats.
            return $@"<!DOCTYPE html>
<html lang=""ja"">
<head>
<meta charset=""UTF-8"">
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<title>CALRIVAN PC Inspector — 診断レポート</title>
<style>
  * {{ box-sizing: border-box; margin: 0; padding: 0; }}
  body {{ background: #0d1117; color: #c0d8e8; font-family: 'Segoe UI', sans-serif; padding: 24px; }}
  .header {{ border-bottom: 1px solid #1c2a3a; padding-bottom: 16px; margin-bottom: 24px; }}
  .header h1 {{ color: #00e5ff; font-size: 22px; margin-bottom: 4px; }}
  .header p {{ color: #4a6a7a; font-size: 13px; }}
  .grid {{ display: grid; grid-template-columns: 1fr 1fr; gap: 16px; margin-bottom: 16px; }}
  .grid4 {{ display: grid; grid-template-columns: 1fr 1fr 1fr 1fr; gap: 12px; margin-bottom: 16px; }}
  .card {{ background: #111820; border: 1px solid #1c2a3a; border-radius: 10px; padding: 16px; }}
  .card h2 {{ font-size: 13px; color: #a0b8c8; margin-bottom: 12px; font-weight: 500; }}
  .row {{ display: flex; justify-content: space-between; padding: 5px 0; border-bottom: 1px solid #151f2a; font-size: 12px; }}
  .row:last-child {{ border-bottom: none; }}
  .label {{ color: #4a6a7a; }}
  .val {{ color: #c0d8e8; font-weight: 500; }}
  .val-good {{ color: #5DCAA5; font-weight: 500; }}
  .val-warn {{ color: #EF9F27; font-weight: 500; }}
  .footer {{ margin-top: 24px; padding-top: 16px; border-top: 1px solid #1c2a3a; color: #2a4a5a; font-size: 11px; text-align: center; }}
  .section-title {{ color: #4a6a7a; font-size: 11px; letter-spacing: 0.1em; margin-bottom: 8px; }}
</style>
</head>
<body>

<div class=""header"">
  <h1>CALRIVAN PC Inspector — 診断レポート</h1>
  <p>診断日時：{now}　／　本レポートはオフラインで生成されました</p>
</div>

<p class=""section-title"">ハードウェア・Windows</p>
<div class=""grid"">
  <div class=""card"">
    <h2>ハードウェア状態</h2>
    <div class=""row""><span class=""label"">CPU</span><span class=""val"">{info.CpuName}</span></div>
    <div class=""row""><span class=""label"">コア / スレッド</span><span class=""val"">{info.CpuCores} コア / {info.CpuThreads} スレッド</span></div>
    <div class=""row""><span class=""label"">ベースクロック</span><span class=""val"">{info.CpuClock}</span></div>
    <div class=""row""><span class=""label"">公式最大ブースト</span><span class=""val"">{CpuClockDisplayHelper.FormatOfficialBoostValue(info)}</span></div>
{BuildCpuOfficialSpecHtmlRows(info)}
    <div class=""row""><span class=""label"">CPU温度（診断時）</span><span class=""val"">{FormatCpuTemperature(info)}</span></div>
    <div class=""row""><span class=""label"">メモリ</span><span class=""val-good"">{info.RamTotal}</span></div>
    <div class=""row""><span class=""label"">使用中 / 空き</span><span class=""val"">{info.RamUsed} / {info.RamFree}</span></div>
    <div class=""row""><span class=""label"">メモリ規格</span><span class=""val"">{info.RamSpec}</span></div>
    <div class=""row""><span class=""label"">メモリチャネル</span><span class=""val"">{info.RamChannel}</span></div>
{BuildOnboardMemorySummaryHtmlRow(info)}
  </div>
  <div class=""card"">
    <h2>Windows 状態</h2>
    <div class=""row""><span class=""label"">OS</span><span class=""val"">{info.OsName}</span></div>
    <div class=""row""><span class=""label"">ビルド</span><span class=""val"">{info.OsBuild}</span></div>
    <div class=""row""><span class=""label"">稼働時間</span><span class=""val"">{info.Uptime}</span></div>
    <div class=""row""><span class=""label"">最終起動</span><span class=""val"">{info.LastBoot}</span></div>
    <div class=""row""><span class=""label"">PCメーカー</span><span class=""val"">{HtmlEscape(PcIdentityHelper.DisplayPcMaker(info))}</span></div>
    <div class=""row""><span class=""label"">モデル</span><span class=""val"">{HtmlEscape(PcIdentityHelper.DisplayPcModel(info))}</span></div>
  </div>
</div>

<p class=""section-title"">SSD・ライセンス・セキュリティ・ネットワーク</p>
<div class=""grid4"">
  <div class=""card"">
    <h2>SSD</h2>
    <div class=""row""><span class=""label"">モデル</span><span class=""val"">{info.DiskModel}</span></div>
    <div class=""row""><span class=""label"">容量</span><span class=""val"">{info.DiskTotal}</span></div>
    <div class=""row""><span class=""label"">空き</span><span class=""val-good"">{info.DiskFree}</span></div>
    <div class=""row""><span class=""label"">使用済み</span><span class=""val"">{info.DiskUsed}</span></div>
    <div class=""row""><span class=""label"">BIOS</span><span class=""val"">{info.BiosVersion}</span></div>
  </div>
  <div class=""card"">
    <h2>ライセンス</h2>
    <div class=""row""><span class=""label"">状態</span><span class=""val-good"">{info.LicenseStatus}</span></div>
    <div class=""row""><span class=""label"">種別</span><span class=""val"">{info.LicenseType}</span></div>
  </div>
{BuildSecurityCardHtml(info)}
  <div class=""card"">
    <h2>ネットワーク</h2>
    <div class=""row""><span class=""label"">Proxy</span><span class=""val-good"">{info.ProxyEnabled}</span></div>
    <div class=""row""><span class=""label"">Hosts</span><span class=""val-good"">{info.HostsStatus}</span></div>
    <div class=""row""><span class=""label"">DNS</span><span class=""val"">{info.DnsServer}</span></div>
  </div>
</div>

<p class=""section-title"">SMART・ベンチマーク</p>
<div class=""grid"">
  <div class=""card"">
    <h2>SMART 健康情報</h2>
    <div class=""row""><span class=""label"">健康状態</span><span class=""val-good"">{info.SmartStatus}</span></div>
    <div class=""row""><span class=""label"">温度</span><span class=""val"">{info.DiskTemperature}</span></div>
    <div class=""row""><span class=""label"">SSD電源投入回数</span><span class=""val"">{info.SmartPowerCycles}</span></div>
    <div class=""row""><span class=""label"">使用時間</span><span class=""val"">{info.SmartPowerOnHours}</span></div>
    <div class=""row""><span class=""label"">総書込量</span><span class=""val"">{info.SmartTotalWritten}</span></div>
    <div class=""row""><span class=""label"">総読込量</span><span class=""val"">{info.SmartTotalRead}</span></div>
  </div>
  <div class=""card"">
    <h2>基本性能（簡易ベンチマーク）</h2>
    <div class=""row""><span class=""label"">SSD 読み込み</span><span class=""val"">{info.BenchDiskRead}</span></div>
    <div class=""row""><span class=""label"">SSD 書き込み</span><span class=""val"">{info.BenchDiskWrite}</span></div>
    <div class=""row""><span class=""label"">メモリ 読み込み</span><span class=""val"">{info.BenchRamRead}</span></div>
    <div class=""row""><span class=""label"">メモリ 書き込み</span><span class=""val"">{info.BenchRamWrite}</span></div>
  </div>
</div>

{BuildOfficialSpecSection(info)}

{BuildMemoryOfficialSpecSection(info)}

<div class=""footer"">
  本レポートは CALRIVAN PC Inspector によって生成されました。通信なし・データ送信なし・アカウント不要
</div>

</body>
</html>";
        }

        /// <summary>
        /// File.WriteAllText replaces any existing file at the path. The same path is returned so
        /// callers can chain or report it.
        /// </summary>
        public string SaveHtml(SystemInfo info, string filePath)
        {
            var html = GenerateHtml(info);
            File.WriteAllText(filePath, html, System.Text.Encoding.UTF8);
            return filePath;
        }

        // =====================
        // CSV形式
        // =====================
        public string GenerateCsv(SystemInfo info)
        {
            // Every row has the form "category,item,value" under a fixed header row. Rows are
            // written in a fixed order, and optional rows are skipped entirely rather than left
            // with an empty value.
            var sb = new StringBuilder();
            sb.AppendLine("カテゴリ,項目,値");

            // ハードウェア
            CsvRow(sb, "ハードウェア", "CPU", info.CpuName);
            // CsvRow takes strings, so these fields are passed as stored; only ActiveConnections
            // below needs an explicit conversion.
            CsvRow(sb, "ハードウェア", "コア数", info.CpuCores);
            CsvRow(sb, "ハードウェア", "スレッド数", info.CpuThreads);
            CsvRow(sb, "ハードウェア", "ベースクロック", info.CpuClock);
            CsvRow(sb, "ハードウェア", "公式最大ブースト", CpuClockDisplayHelper.FormatOfficialBoostValue(info));
            // This applies the same null-means-omit rule for TDP and launch rows as the HTML and
            // PDF outputs.
            var csvTdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(info);
            if (csvTdp != null)
                CsvRow(sb, "ハードウェア", "公称TDP", csvTdp);
            var csvLaunch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info);
            if (csvLaunch != null)
                CsvRow(sb, "ハードウェア", "発売時期（公称）", csvLaunch);
            CsvRow(sb, "ハードウェア", "CPU温度", info.CpuTemperature);
            CsvRow(sb, "ハードウェア", "メモリ容量", info.RamTotal);
            CsvRow(sb, "ハードウェア", "メモリ使用中", info.RamUsed);
            CsvRow(sb, "ハードウェア", "メモリ空き", info.RamFree);
            CsvRow(sb, "ハードウェア", "メモリ規格", info.RamSpec);
            CsvRow(sb, "ハードウェア", "メモリチャネル", info.RamChannel);
            // The condition matches the other formats; the summary is written raw and CsvRow
            // handles any quoting it needs.
            if (MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
                CsvRow(sb, "ハードウェア", "メモリ構成", MemoryLayoutHelper.BuildOnboardChannelSplitSummary(info)!);

            // Windows
            CsvRow(sb, "Windows", "OS", info.OsName);
            CsvRow(sb, "Windows", "ビルド", info.OsBuild);
            CsvRow(sb, "Windows", "インストール日", info.OsInstallDate);
            CsvRow(sb, "Windows", "最終起動", info.LastBoot);
            CsvRow(sb, "Windows", "稼働時間", info.Uptime);
            // Unlike the diagnostic HTML, this writes the raw maker and model fields rather than
            // PcIdentityHelper's display forms.
            CsvRow(sb, "Windows", "PCメーカー", info.PcMaker);
            CsvRow(sb, "Windows", "モデル", info.PcModel);
            CsvRow(sb, "Windows", "BIOS", info.BiosVersion);

            // SSD
            CsvRow(sb, "ストレージ", "モデル", info.DiskModel);
            CsvRow(sb, "ストレージ", "メーカー", info.DiskMaker);
            CsvRow(sb, "ストレージ", "シリアル", info.DiskSerial);
            // DisplayInterface maps a missing interface to the shared placeholder.
            CsvRow(sb, "ストレージ", "接続方式", DisplayInterface(info));
            CsvRow(sb, "ストレージ", "総容量", info.DiskTotal);
            CsvRow(sb, "ストレージ", "空き容量", info.DiskFree);
            CsvRow(sb, "ストレージ", "使用済み", info.DiskUsed);
            // The official-spec rows follow the same two conditions as BuildOfficialSpecSection,
            // so the CSV and HTML agree on when the block exists.
            if (info.OfficialSpecChecked && !OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info))
            {
                CsvRow(sb, "公式スペック確認", "対応状況", OfficialSpecStatusLabel(info.OfficialSpecStatus));
                CsvRow(sb, "公式スペック確認", "確認したメーカー", info.OfficialSpecManufacturer);
                // The search-term row is written only when a term exists. Its value combines term
                // and method through PcIdentityHelper and may contain commas, which CsvRow quotes.
                if (!string.IsNullOrWhiteSpace(info.OfficialSpecSearchTerm))
                    CsvRow(sb, "公式スペック確認", "検索語", FormatSearchMetaForCsv(info.OfficialSpecSearchTerm, info.OfficialSpecSearchMethod));
                // The URL is written as raw text, even when it is empty, because CSV has no link
                // form.
                CsvRow(sb, "公式スペック確認", "出典URL", info.OfficialSpecSourceUrl);
                // This uses the same advice-or-message fallback as the HTML section.
                CsvRow(sb, "公式スペック確認", "アドバイス", string.IsNullOrWhiteSpace(info.OfficialSpecUpgradeAdvice) ? info.OfficialSpecMessage : info.OfficialSpecUpgradeAdvice);
            }

            // The memory block depends only on whether a lookup was attempted, with no duplicate
            // check.
            if (info.MemoryOfficialSpecChecked)
            {
                CsvRow(sb, "メモリ公式スペック確認", "最大メモリ容量", MemoryOfficialMaxLabel(info.MemoryOfficialMaxCapacityGb));
                CsvRow(sb, "メモリ公式スペック確認", "確認したメーカー", info.MemoryOfficialManufacturer);
                if (!string.IsNullOrWhiteSpace(info.MemoryOfficialSearchTerm))
                    CsvRow(sb, "メモリ公式スペック確認", "検索語", FormatSearchMetaForCsv(info.MemoryOfficialSearchTerm, info.MemoryOfficialSearchMethod));
                CsvRow(sb, "メモリ公式スペック確認", "出典URL", info.MemoryOfficialSourceUrl);
                CsvRow(sb, "メモリ公式スペック確認", "アドバイス", string.IsNullOrWhiteSpace(info.MemoryOfficialUpgradeAdvice) ? info.MemoryOfficialMessage : info.MemoryOfficialUpgradeAdvice);
            }

            // SMART
            CsvRow(sb, "SMART", "健康状態", info.SmartStatus);
            CsvRow(sb, "SMART", "温度", info.DiskTemperature);
            CsvRow(sb, "SMART", "電源投入回数", info.SmartPowerCycles);
            CsvRow(sb, "SMART", "使用時間", info.SmartPowerOnHours);
            CsvRow(sb, "SMART", "総書込量", info.SmartTotalWritten);
            CsvRow(sb, "SMART", "総読込量", info.SmartTotalRead);

            // ライセンス
            CsvRow(sb, "ライセンス", "認証状態", info.LicenseStatus);
            CsvRow(sb, "ライセンス", "種別", info.LicenseType);
            CsvRow(sb, "ライセンス", "チャネル", info.LicenseChannel);

            // セキュリティ
            CsvRow(sb, "セキュリティ", "Defender", info.DefenderStatus);
            CsvRow(sb, "セキュリティ", "リアルタイム保護", info.DefenderRealtime);
            CsvRow(sb, "セキュリティ", "Secure Boot", info.SecureBoot);
            CsvRow(sb, "セキュリティ", "TPM", info.TpmVersion);

            // ネットワーク
            CsvRow(sb, "ネットワーク", "DNS", info.DnsServer);
            CsvRow(sb, "ネットワーク", "DNSモード", info.DnsMode);
            CsvRow(sb, "ネットワーク", "Proxy", info.ProxyEnabled);
            CsvRow(sb, "ネットワーク", "Hosts", info.HostsStatus);
            // ActiveConnections is not a string, so it is converted explicitly to match CsvRow's
            // parameter.
            CsvRow(sb, "ネットワーク", "通信中接続数", info.ActiveConnections.ToString());

            // ベンチマーク
            CsvRow(sb, "ベンチマーク", "SSD読み込み", info.BenchDiskRead);
            CsvRow(sb, "ベンチマーク", "SSD書き込み", info.BenchDiskWrite);
            CsvRow(sb, "ベンチマーク", "メモリ読み込み", info.BenchRamRead);
            CsvRow(sb, "ベンチマーク", "メモリ書き込み", info.BenchRamWrite);

            // The result ends with a newline because every row goes through AppendLine.
            return sb.ToString();
        }

        public string SaveCsv(SystemInfo info, string filePath)
        {
            // GenerateCsv does all the formatting; this method only chooses the encoding and
            // writes the file, replacing any existing one.
            var csv = GenerateCsv(info);
            // Excel対応のBOM付きUTF-8
            File.WriteAllText(filePath, csv, new UTF8Encoding(true));
            return filePath;
        }

        /// <summary>
        /// Only the value is quoted. Category and item are written raw, so callers must pass labels
        /// without commas, quotes or line breaks.
        /// </summary>
        private void CsvRow(StringBuilder sb, string category, string item, string value)
        {
            // カンマ・引用符・改行を含む値はダブルクォートで囲む
            string val = (value ?? "").Replace("\"", "\"\"");
            // Quotes are doubled before the test, so one quote both escapes and triggers wrapping.
            // For example, a"b becomes "a""b" and 1,234 becomes "1,234". A CRLF line break is
            // caught by the "\n" test. A null value yields an empty field.
            if (val.Contains(",") || val.Contains("\"") || val.Contains("\n"))
                val = $"\"{val}\"";
            sb.AppendLine($"{category},{item},{val}");
        }

        // =====================
        // JSON形式
        // =====================
        public string GenerateJson(SystemInfo info)
        {
            // Anonymous-type property names become JSON keys exactly as written, because no naming
            // policy is set. Unlike the other formats, both official-spec groups are always
            // present with an attempted flag, and message and advice are emitted separately
            // instead of merged. The hardware group carries fewer fields than the other formats:
            // there is no boost, TDP, launch or channel.
            var data = new
            {
                report = new
                {
                    generated = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    generator = "CALRIVAN PC Inspector",
                    version = "1.0"
                },
                hardware = new
                {
                    cpu = info.CpuName,
                    cores = info.CpuCores,
                    threads = info.CpuThreads,
                    clock = info.CpuClock,
                    cpuTemp = info.CpuTemperature,
                    ram = info.RamTotal,
                    ramUsed = info.RamUsed,
                    ramFree = info.RamFree,
                    ramSpec = info.RamSpec
                },
                windows = new
                {
                    os = info.OsName,
                    build = info.OsBuild,
                    install = info.OsInstallDate,
                    boot = info.LastBoot,
                    uptime = info.Uptime,
                    maker = info.PcMaker,
                    model = info.PcModel,
                    bios = info.BiosVersion
                },
                storage = new
                {
                    model = info.DiskModel,
                    maker = info.DiskMaker,
                    serial = info.DiskSerial,
                    iface = DisplayInterface(info),
                    total = info.DiskTotal,
                    free = info.DiskFree,
                    used = info.DiskUsed,
                    smart = info.SmartStatus,
                    temp = info.DiskTemperature,
                    powerOn = info.SmartPowerOnHours,
                    cycles = info.SmartPowerCycles,
                    written = info.SmartTotalWritten,
                    read = info.SmartTotalRead
                },
                officialSpec = new
                {
                    attempted = info.OfficialSpecChecked,
                    status = info.OfficialSpecStatus,
                    manufacturer = info.OfficialSpecManufacturer,
                    sourceUrl = info.OfficialSpecSourceUrl,
                    message = info.OfficialSpecMessage,
                    upgradeAdvice = info.OfficialSpecUpgradeAdvice
                },
                memoryOfficialSpec = new
                {
                    attempted = info.MemoryOfficialSpecChecked,
                    maxCapacityGb = info.MemoryOfficialMaxCapacityGb,
                    manufacturer = info.MemoryOfficialManufacturer,
                    sourceUrl = info.MemoryOfficialSourceUrl,
                    message = info.MemoryOfficialMessage,
                    upgradeAdvice = info.MemoryOfficialUpgradeAdvice
                },
                license = new
                {
                    status = info.LicenseStatus,
                    type = info.LicenseType,
                    channel = info.LicenseChannel
                },
                security = new
                {
                    defender = info.DefenderStatus,
                    realtime = info.DefenderRealtime,
                    secureBoot = info.SecureBoot,
                    tpm = info.TpmVersion
                },
                network = new
                {
                    dns = info.DnsServer,
                    dnsMode = info.DnsMode,
                    proxy = info.ProxyEnabled,
                    hosts = info.HostsStatus,
                    connections = info.ActiveConnections
                },
                benchmark = new
                {
                    diskRead = info.BenchDiskRead,
                    diskWrite = info.BenchDiskWrite,
                    ramRead = info.BenchRamRead,
                    ramWrite = info.BenchRamWrite
                }
            };

            return JsonSerializer.Serialize(data, new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            });
        }

        /// <summary>
        /// The JSON is written as UTF-8, and any existing file at the path is replaced.
        /// </summary>
        public string SaveJson(SystemInfo info, string filePath)
        {
            var json = GenerateJson(info);
            File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
            return filePath;
        }

        /// <summary>
        /// Builds the PDF layout with QuestPDF's fluent API and writes it straight to filePath in
        /// GeneratePdf. One page definition is given, and QuestPDF flows the content onto as many
        /// A4 pages as needed, repeating the header and footer on each page.
        /// </summary>
        public string SavePdf(SystemInfo info, string filePath)
        {
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    // QuestPDF measures in points by default, so this sets a 30-point margin on
                    // every side.
                    page.Margin(30);
                    // Every text element inherits 9-point grey text unless it overrides the size
                    // or colour, as the title and footer do.
                    page.DefaultTextStyle(x => x.FontSize(9).FontColor("#333333"));

                    page.Header().Column(col =>
                    {
                        col.Item().Row(row =>
                        {
                            row.RelativeItem().Text("CALRIVAN PC Inspector — 診断レポート")
                                .FontSize(16).Bold().FontColor("#00A0C0");
                        });
                        // The timestamp is evaluated while the document is being composed, in
                        // local time with the same format as the HTML report.
                        col.Item().PaddingTop(4).Text($"診断日時：{DateTime.Now:yyyy年M月d日 HH:mm}　／　オフライン生成")
                            .FontSize(8).FontColor("#888888");
                        col.Item().PaddingTop(8).LineHorizontal(1).LineColor("#CCCCCC");
                    });

                    page.Content().PaddingTop(12).Column(col =>
                    {
                        // The hardware rows come from a helper because they include optional rows;
                        // the other sections use fixed inline arrays.
                        PdfSection(col, "ハードウェア", BuildLegacyHardwarePdfRows(info));
                        PdfSection(col, "Windows", new[] {
                            ("OS", info.OsName), ("ビルド", info.OsBuild),
                            ("インストール日", info.OsInstallDate), ("稼働時間", info.Uptime),
                            ("最終起動", info.LastBoot),
                            ("PCメーカー", info.PcMaker), ("モデル", info.PcModel),
                            ("BIOS", info.BiosVersion),
                        });
                        // The storage rows pass through DisplayInterface so a missing interface
                        // shows the shared placeholder; other null values are replaced inside
                        // PdfSection.
                        PdfSection(col, "ストレージ / SMART", new[] {
                            ("SSDモデル", info.DiskModel), ("メーカー", info.DiskMaker),
                            ("接続方式", DisplayInterface(info)),
                            ("総容量", info.DiskTotal), ("空き", info.DiskFree),
                            ("使用済み", info.DiskUsed), ("SMART健康状態", info.SmartStatus),
                            ("SSD温度", info.DiskTemperature), ("電源投入回数", info.SmartPowerCycles),
                            ("使用時間", info.SmartPowerOnHours), ("総書込量", info.SmartTotalWritten),
                            ("総読込量", info.SmartTotalRead),
                        });
                        // This uses the same two conditions as the HTML and CSV official-spec
                        // blocks. The PDF has no search-term row, and the URL appears as plain
                        // text.
                        if (info.OfficialSpecChecked && !OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info))
                        {
                            PdfSection(col, "公式スペック確認（参考情報・要本人確認）", new[] {
                                ("対応状況", OfficialSpecStatusLabel(info.OfficialSpecStatus)),
                                ("確認したメーカー", info.OfficialSpecManufacturer),
                                ("出典URL", info.OfficialSpecSourceUrl),
                                ("アドバイス", string.IsNullOrWhiteSpace(info.OfficialSpecUpgradeAdvice) ? info.OfficialSpecMessage : info.OfficialSpecUpgradeAdvice),
                            });
                        }

                        // The memory section depends only on whether a lookup was attempted.
                        if (info.MemoryOfficialSpecChecked)
                        {
                            PdfSection(col, "メモリ公式スペック確認（参考情報・要本人確認）", new[] {
                                ("最大メモリ容量", MemoryOfficialMaxLabel(info.MemoryOfficialMaxCapacityGb)),
                                ("確認したメーカー", info.MemoryOfficialManufacturer),
                                ("出典URL", info.MemoryOfficialSourceUrl),
                                ("アドバイス", string.IsNullOrWhiteSpace(info.MemoryOfficialUpgradeAdvice) ? info.MemoryOfficialMessage : info.MemoryOfficialUpgradeAdvice),
                            });
                        }

                        PdfSection(col, "ライセンス", new[] {
                            ("認証状態", info.LicenseStatus), ("種別", info.LicenseType),
                            ("チャネル", info.LicenseChannel),
                        });
                        PdfSection(col, "セキュリティ", new[] {
                            ("Defender", info.DefenderStatus), ("リアルタイム保護", info.DefenderRealtime),
                            ("Secure Boot", info.SecureBoot), ("TPM", info.TpmVersion),
                        });
                        // ActiveConnections needs ToString because each row is a pair of strings.
                        PdfSection(col, "ネットワーク", new[] {
                            ("DNS", info.DnsServer), ("DNSモード", info.DnsMode),
                            ("Proxy", info.ProxyEnabled), ("Hosts", info.HostsStatus),
                            ("通信中接続数", info.ActiveConnections.ToString()),
                        });
                        PdfSection(col, "ベンチマーク（簡易）", new[] {
                            ("SSD読み込み", info.BenchDiskRead), ("SSD書き込み", info.BenchDiskWrite),
                            ("メモリ読み込み", info.BenchRamRead), ("メモリ書き込み", info.BenchRamWrite),
                        });
                    });

                    // The footer is a single centred line, and QuestPDF repeats it on every page.
                    page.Footer().AlignCenter()
                        .Text("本レポートは CALRIVAN PC Inspector によって生成されました。通信なし・データ送信なし")
                        .FontSize(7).FontColor("#AAAAAA");
                });
            }).GeneratePdf(filePath);

            // GeneratePdf has already written the file by this point, so the path is returned
            // unchanged.
            return filePath;
        }

        /// <summary>
        /// Renders a bold title followed by a two-column table whose widths are in a 3:5 ratio,
        /// giving labels three eighths of the width. A null value prints "未取得", while an empty
        /// string prints as blank. An empty rows array leaves a title over an empty table.
        /// </summary>
        private void PdfSection(ColumnDescriptor col, string title, (string k, string v)[] rows)
        {
            col.Item().PaddingTop(10).Text(title)
                .FontSize(11).Bold().FontColor("#00A0C0");
            col.Item().PaddingTop(4).Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn(3);
                    c.RelativeColumn(5);
                });
                // Each tuple adds two cells, and the table fills them left to right, so cells must
                // come in label-then-value pairs to keep rows aligned.
                foreach (var (k, v) in rows)
                {
                    table.Cell().BorderBottom(1).BorderColor("#EEEEEE")
                        .Padding(4).Text(k).FontSize(9).FontColor("#666666");
                    table.Cell().BorderBottom(1).BorderColor("#EEEEEE")
                        .Padding(4).AlignRight().Text(v ?? "未取得").FontSize(9);
                }
            });
        }
        /// <summary>
        /// Picks a file name from the local time to the second, such as
        /// HG_Report_yyyyMMdd_HHmmss.html, and saves the diagnostic HTML there. Two calls in the
        /// same second produce the same name, and the later write replaces the earlier file.
        /// </summary>
        public string SaveReport(SystemInfo info, string folderPath)
        {
            // ファイル名を日時付きで自動生成
            var fileName = $"HG_Report_{DateTime.Now:yyyyMMdd_HHmmss}.html";
            // Path.Combine supplies the directory separator; the folder has to exist already for
            // the write to succeed.
            var filePath = Path.Combine(folderPath, fileName);
            return SaveHtml(info, filePath);
        }

        // =====================
        // レビュー用レポート生成
        // =====================
        public string GenerateReviewHtml(SystemInfo info)
        {
            // The review page is built in pieces with a StringBuilder: head and header, benchmark
            // score cards, spec tables, optional official-spec tables, licence, security and
            // temperatures, then the footer. Most values pass through ReviewRow, which escapes
            // them.
            var now = DateTime.Now.ToString("yyyy年M月d日 HH:mm");
            var sb = new StringBuilder();

            // The literal CSS braces are doubled because this block is an interpolated verbatim
            // string.
            sb.Append($@"<!DOCTYPE html>
<html lang=""ja"">
<head>
<meta charset=""UTF-8"">
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<title>CALRIVAN PC Inspector — レビューレポート</title>
<style>
  * {{ box-sizing: border-box; margin: 0; padding: 0; }}
  body {{ background: #0d1117; color: #c0d8e8; font-family: 'Segoe UI', sans-serif; padding: 24px; max-width: 900px; margin: 0 auto; }}
  .header {{ border-bottom: 2px solid #00e5ff; padding-bottom: 16px; margin-bottom: 24px; }}
  .header h1 {{ color: #00e5ff; font-size: 24px; }}
  .header p {{ color: #4a6a7a; font-size: 13px; margin-top: 4px; }}
  .spec-table {{ width: 100%; border-collapse: collapse; margin-bottom: 24px; }}
  .spec-table th {{ text-align: left; background: #111820; color: #00e5ff; padding: 10px 14px; font-size: 13px; font-weight: 500; border-bottom: 1px solid #1c2a3a; }}
  .spec-table td {{ padding: 8px 14px; border-bottom: 1px solid #151f2a; font-size: 12px; }}
  .spec-table td:first-child {{ color: #4a6a7a; width: 180px; }}
  .spec-table td:last-child {{ font-weight: 500; }}
  .section-title {{ color: #00e5ff; font-size: 15px; font-weight: 600; margin: 24px 0 12px; padding-bottom: 6px; border-bottom: 1px solid #1c2a3a; }}
  .badge {{ display: inline-block; padding: 3px 10px; border-radius: 4px; font-size: 11px; font-weight: 600; margin-left: 8px; }}
  .badge-good {{ background: #0a2a1a; border: 1px solid #0f6e56; color: #5DCAA5; }}
  .badge-warn {{ background: #2a1a0a; border: 1px solid #854f0b; color: #EF9F27; }}
  .score-box {{ display: flex; gap: 16px; margin: 20px 0; }}
  .score-card {{ flex: 1; background: #111820; border: 1px solid #1c2a3a; border-radius: 10px; padding: 16px; text-align: center; }}
  .score-card .value {{ font-size: 28px; font-weight: bold; color: #00e5ff; }}
  .score-card .label {{ font-size: 11px; color: #4a6a7a; margin-top: 4px; }}
  .footer {{ margin-top: 32px; padding-top: 16px; border-top: 1px solid #1c2a3a; color: #2a4a5a; font-size: 11px; text-align: center; }}
</style>
</head>
<body>
<div class=""header"">
  <h1>CALRIVAN PC Inspector — レビューレポート</h1>
  <p>{info.PcMaker} {info.PcModel}　／　{now}　／　オフライン生成</p>
</div>");

            // ベンチマークスコアカード
            sb.Append($@"
<div class=""score-box"">
  <div class=""score-card""><div class=""value"">{info.BenchDiskRead}</div><div class=""label"">SSD 読み込み</div></div>
  <div class=""score-card""><div class=""value"">{info.BenchDiskWrite}</div><div class=""label"">SSD 書き込み</div></div>
  <div class=""score-card""><div class=""value"">{info.BenchRamRead}</div><div class=""label"">メモリ 読み込み</div></div>
  <div class=""score-card""><div class=""value"">{info.BenchRamWrite}</div><div class=""label"">メモリ 書き込み</div></div>
</div>");

            sb.Append("<div class=\"section-title\">基本スペック</div>");
            sb.Append("<table class=\"spec-table\">");
            // Row labels are fixed literals because ReviewRow inserts labels without escaping.
            ReviewRow(sb, "CPU", info.CpuName);
            ReviewRow(sb, "コア / スレッド", $"{info.CpuCores} コア / {info.CpuThreads} スレッド");
            ReviewRow(sb, "ベースクロック", info.CpuClock);
            ReviewRow(sb, "公式最大ブースト", CpuClockDisplayHelper.FormatOfficialBoostValue(info));
            var reviewTdp = CpuOfficialSpecHelper.FormatOfficialTdpValue(info);
            if (reviewTdp != null)
                ReviewRow(sb, "公称TDP", reviewTdp);
            var reviewLaunch = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info);
            if (reviewLaunch != null)
                ReviewRow(sb, "発売時期（公称）", reviewLaunch);
            // The memory row shows either the onboard summary or a composite
            // "total（spec・channel）", never both.
            if (MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
                ReviewRow(sb, "メモリ", MemoryLayoutHelper.BuildOnboardChannelSplitSummary(info)!);
            else
                ReviewRow(sb, "メモリ", $"{info.RamTotal}（{info.RamSpec}・{info.RamChannel}）");
            // The composite rows are assembled as plain text and escaped once by ReviewRow.
            ReviewRow(sb, "ストレージ", $"{info.DiskModel}（{info.DiskMaker}・{info.DiskTotal}）");
            ReviewRow(sb, "接続方式", DisplayInterface(info));
            ReviewRow(sb, "OS", $"{info.OsName}（Build {info.OsBuild}）");
            ReviewRow(sb, "BIOS", info.BiosVersion);
            sb.Append("</table>");

            // SMART健康状態
            sb.Append("<div class=\"section-title\">SSD 健康状態（SMART）</div>");
            sb.Append("<table class=\"spec-table\">");
            ReviewRow(sb, "健康状態", info.SmartStatus);
            ReviewRow(sb, "温度", info.DiskTemperature);
            ReviewRow(sb, "使用時間", info.SmartPowerOnHours);
            ReviewRow(sb, "電源投入回数", info.SmartPowerCycles);
            ReviewRow(sb, "総書込量", info.SmartTotalWritten);
            ReviewRow(sb, "総読込量", info.SmartTotalRead);
            ReviewRow(sb, "空き容量", $"{info.DiskFree}（使用済み: {info.DiskUsed}）");
            sb.Append("</table>");

            // This uses the same conditions as the other formats for showing the storage
            // official-spec block.
            if (info.OfficialSpecChecked && !OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info))
            {
                // Only the two known status codes get a badge; any other status leaves the heading
                // without one.
                var statusBadge1 = info.OfficialSpecStatus switch
                {
                    "nvme_capable" => "<span class=\"badge badge-good\">アップグレード余地あり</span>",
                    "sata_only" => "<span class=\"badge badge-warn\">SATA専用の可能性</span>",
                    _ => "",
                };
                sb.Append($"<div class=\"section-title\">公式スペック確認（参考情報・要本人確認） {statusBadge1}</div>");
                sb.Append("<table class=\"spec-table\">");
                ReviewRow(sb, "対応状況", OfficialSpecStatusLabel(info.OfficialSpecStatus));
                ReviewRow(sb, "確認したメーカー", info.OfficialSpecManufacturer);
                if (!string.IsNullOrWhiteSpace(info.OfficialSpecSearchTerm))
                    ReviewRow(sb, "検索語", FormatSearchMetaForCsv(info.OfficialSpecSearchTerm, info.OfficialSpecSearchMethod));
                ReviewRow(sb, "アドバイス", string.IsNullOrWhiteSpace(info.OfficialSpecUpgradeAdvice) ? info.OfficialSpecMessage : info.OfficialSpecUpgradeAdvice);
                // The source row bypasses ReviewRow because BuildSourceLinkHtml already returns
                // escaped markup. Passing it through ReviewRow would show the anchor tag as
                // visible text.
                if (!string.IsNullOrWhiteSpace(info.OfficialSpecSourceUrl))
                    sb.Append($"<tr><td>出典</td><td>{BuildSourceLinkHtml(info.OfficialSpecSourceUrl)}</td></tr>");
                sb.Append("</table>");
            }

            if (info.MemoryOfficialSpecChecked)
            {
                // The green badge appears only when a maximum capacity is known; "unknown", null
                // or blank give no badge.
                var memBadge = info.MemoryOfficialMaxCapacityGb != "unknown" && !string.IsNullOrWhiteSpace(info.MemoryOfficialMaxCapacityGb)
                    ? "<span class=\"badge badge-good\">最大容量が判明</span>"
                    : "";
                sb.Append($"<div class=\"section-title\">メモリ公式スペック確認（参考情報・要本人確認） {memBadge}</div>");
                sb.Append("<table class=\"spec-table\">");
                ReviewRow(sb, "最大メモリ容量", MemoryOfficialMaxLabel(info.MemoryOfficialMaxCapacityGb));
                ReviewRow(sb, "確認したメーカー", info.MemoryOfficialManufacturer);
                if (!string.IsNullOrWhiteSpace(info.MemoryOfficialSearchTerm))
                    ReviewRow(sb, "検索語", FormatSearchMetaForCsv(info.MemoryOfficialSearchTerm, info.MemoryOfficialSearchMethod));
                ReviewRow(sb, "アドバイス", string.IsNullOrWhiteSpace(info.MemoryOfficialUpgradeAdvice) ? info.MemoryOfficialMessage : info.MemoryOfficialUpgradeAdvice);
                if (!string.IsNullOrWhiteSpace(info.MemoryOfficialSourceUrl))
                    sb.Append($"<tr><td>出典</td><td>{BuildSourceLinkHtml(info.MemoryOfficialSourceUrl)}</td></tr>");
                sb.Append("</table>");
            }

            // ライセンス・セキュリティ
            var licBadge = info.LicenseType == "OEM" || info.LicenseType == "Retail"
                ? "<span class=\"badge badge-good\">良好</span>"
                : "<span class=\"badge badge-warn\">確認推奨</span>";
            // The licence badge is green only when the type is exactly "OEM" or "Retail"; any
            // other type, including a placeholder, gets the amber 確認推奨 badge.
            sb.Append($"<div class=\"section-title\">ライセンス {licBadge}</div>");
            sb.Append("<table class=\"spec-table\">");
            ReviewRow(sb, "認証状態", info.LicenseStatus);
            ReviewRow(sb, "種別", info.LicenseType);
            ReviewRow(sb, "チャネル", info.LicenseChannel);
            sb.Append("</table>");

            sb.Append("<div class=\"section-title\">セキュリティ</div>");
            sb.Append("<table class=\"spec-table\">");
            ReviewRow(sb, "Windows Defender", info.DefenderStatus);
            ReviewRow(sb, "リアルタイム保護", info.DefenderRealtime);
            ReviewRow(sb, "Secure Boot", info.SecureBoot);
            ReviewRow(sb, "TPM", info.TpmVersion);
            sb.Append("</table>");

            // The CPU temperature uses the plain-text formatter because ReviewRow escapes it.
            sb.Append("<div class=\"section-title\">温度（アイドル時）</div>");
            sb.Append("<table class=\"spec-table\">");
            ReviewRow(sb, "CPU温度", FormatCpuTemperatureForText(info));
            ReviewRow(sb, "SSD温度", info.DiskTemperature);
            sb.Append("</table>");

            // The footer also closes body and html, so it must be the last text appended.
            sb.Append("<div class=\"footer\">本レポートは CALRIVAN PC Inspector のレビューモードで生成されました。通信なし・データ送信なし</div>\r\n</body></html>");

            return sb.ToString();
        }

        /// <summary>
        /// This writes the review page as UTF-8 and replaces any existing file at the path.
        /// </summary>
        public string SaveReviewHtml(SystemInfo info, string filePath)
        {
            var html = GenerateReviewHtml(info);
            File.WriteAllText(filePath, html, System.Text.Encoding.UTF8);
            return filePath;
        }

        /// <summary>
        /// Wraps one label and value in a table row. A null value shows "未取得" and the value is
        /// escaped, but the label is inserted as is, so callers pass literal labels only.
        /// </summary>
        private void ReviewRow(StringBuilder sb, string label, string value)
        {
            sb.Append($"<tr><td>{label}</td><td>{HtmlEscape(value ?? "未取得")}</td></tr>");
        }
    }
}
