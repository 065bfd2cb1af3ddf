/*
 * Finds a machine's page on its maker's official site and reads two facts from it: whether the
 * page names NVMe or SATA-only storage, and what memory ceiling it states. Every public entry
 * point goes through FindAndFetchOfficialPageAsync. That method builds search terms and resolves
 * the maker against the loaded database, then tries each term on the maker's site search. When a
 * system context is given but the maker is not in the database, it falls back to scanning a fixed
 * list of mini-PC makers. BuildNvmeResult and BuildMemoryResult then turn that one PageFetchResult
 * into the typed results, so a single download can answer both questions. Fetched pages are shared
 * through an instance cache that the context-based entry points clear before each lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;

namespace PelreNix;

/// <summary>
/// An instance owns the loaded database, the phrase lists, one HttpClient and the fetch cache, so
/// every call on the same instance shares them.
/// </summary>
public class OfficialSpecLookupService
{
    /// <summary>
    /// Falls back to an empty root when the JSON deserializes to null. FindManufacturer and the
    /// broad scan read its Manufacturers list.
    /// </summary>
    private readonly ManufacturerDbRoot _db;
    /// <summary>
    /// Plain phrases matched case-insensitively as substrings of the page text. They are checked
    /// before _sataOnlyPatterns, so a page carrying both kinds reports NVMe.
    /// </summary>
    private readonly List<string> _nvmePatterns;
    private readonly List<string> _sataOnlyPatterns;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Matching is by substring, so any value that merely contains a placeholder (for example
    /// "unknown") is treated as a placeholder. The input must be non-null because Trim is called on
    /// it; the callers check IsNullOrWhiteSpace first.
    /// </summary>
    internal static bool IsGenericPlaceholder(string s)
    {
        var normalized = s.Trim().ToLowerInvariant();
        return GenericModelPlaceholders.Any(p => normalized.Contains(p));
    }

    /// <summary>
    /// Appends a local-time-stamped line to Logs/diag_debug.txt under the application base
    /// directory, creating the folder on first use. Every failure is swallowed, so logging can
    /// never abort a lookup.
    /// </summary>
    private static void DebugLog(string message)
    {
        try
        {
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
            string logPath = Path.Combine(logDir, "diag_debug.txt");
            File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\n", Encoding.UTF8);
        }
        catch { /* ignore */ }
    }

    // 同一調査内でページ取得結果をキャッシュして、重複フェッチを削減する
    private readonly Dictionary<string, PageFetchResult> _fetchCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Both JSON files are read synchronously, so a missing or unreadable file throws out of the
    /// constructor. Property names match case-insensitively, and absent pattern lists become empty
    /// lists, so detection then reports Unknown.
    /// </summary>
    public OfficialSpecLookupService(string manufacturerDbPath, string nvmePatternsPath)
    {
        var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        var dbJson = File.ReadAllText(manufacturerDbPath);
        _db = JsonSerializer.Deserialize<ManufacturerDbRoot>(dbJson, opts) ?? new ManufacturerDbRoot();

        var nvmeJson = File.ReadAllText(nvmePatternsPath);
        var nvme = JsonSerializer.Deserialize<NvmePatternsRoot>(nvmeJson, opts) ?? new NvmePatternsRoot();
        _nvmePatterns = nvme.NvmeCapablePatterns ?? [];
        _sataOnlyPatterns = nvme.SataOnlyPatterns ?? [];

        _httpClient = new HttpClient();
        // FetchAsync also applies its own per-request token, so whichever of this 12-second limit
        // and that token expires first ends the request.
        _httpClient.Timeout = TimeSpan.FromSeconds(12);
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64) CALRIVAN-PC-Inspector/1.0");
    }

    /// <summary>
    /// Passing info as the context makes the search use PcIdentityHelper.BuildSearchTerms and
    /// allows the broad mini-PC scan. The term and method that were used are copied back onto info,
    /// with "" in place of null.
    /// </summary>
    public async Task<OfficialSpecResult> LookupForSystemAsync(SystemInfo info, OfficialSpecFetchOptions? options = null)
    {
        var pcMaker = PcIdentityHelper.HardwarePcMaker(info);
        var pcModel = PcIdentityHelper.EffectivePcModel(info);
        var result = await LookupAsync(pcMaker, pcModel, info.CpuName, info.BaseBoardModel, info.BaseBoardMaker, info.BiosVersion, info, options);
        info.OfficialSpecSearchTerm = result.SearchTermUsed ?? "";
        info.OfficialSpecSearchMethod = result.SearchMethod ?? "";
        return result;
    }

    /// <summary>
    /// This is the memory counterpart of LookupForSystemAsync. It runs the same search path
    /// independently, so calling both methods downloads pages twice unless the cache still holds
    /// them.
    /// </summary>
    public async Task<MemoryMaxCapacityResult> LookupMemoryForSystemAsync(SystemInfo info, OfficialSpecFetchOptions? options = null)
    {
        var pcMaker = PcIdentityHelper.HardwarePcMaker(info);
        var pcModel = PcIdentityHelper.EffectivePcModel(info);
        var result = await LookupMemoryMaxCapacityAsync(pcMaker, pcModel, info.CpuName, info.BaseBoardModel, info.BaseBoardMaker, info.BiosVersion, info, options);
        info.MemoryOfficialSearchTerm = result.SearchTermUsed ?? "";
        info.MemoryOfficialSearchMethod = result.SearchMethod ?? "";
        return result;
    }

    /// <summary>
    /// ページ取得を1回にまとめて、NVMe対応と最大メモリの両方を返す（高速スキャン用）。
    /// </summary>
    public async Task<(OfficialSpecResult Nvme, MemoryMaxCapacityResult Memory)> LookupBothForSystemAsync(
        SystemInfo info,
        OfficialSpecFetchOptions? options = null)
    {
        options ??= OfficialSpecFetchOptions.Full;
        // The cache is cleared once, and the single fetch below feeds both result builders. The
        // page is therefore downloaded once, not once per question.
        _fetchCache.Clear();

        var fetch = await FindAndFetchOfficialPageAsync(
            PcIdentityHelper.HardwarePcMaker(info),
            PcIdentityHelper.EffectivePcModel(info),
            info.CpuName,
            info.BaseBoardModel,
            info.BaseBoardMaker,
            info.BiosVersion,
            info,
            options);

        var nvme = BuildNvmeResult(fetch);
        var memory = BuildMemoryResult(fetch);

        info.OfficialSpecSearchTerm = nvme.SearchTermUsed ?? "";
        info.OfficialSpecSearchMethod = nvme.SearchMethod ?? "";
        info.MemoryOfficialSearchTerm = memory.SearchTermUsed ?? "";
        info.MemoryOfficialSearchMethod = memory.SearchMethod ?? "";

        return (nvme, memory);
    }

    /// <summary>
    /// 互換用：従来シグネチャ（単体冷やかしの場合は旧ロジックで検索）
    /// </summary>
    public Task<OfficialSpecResult> LookupAsync(
        string? pcMaker,
        string? pcModel,
        string? cpuName = null,
        string? baseBoardModel = null,
        string? baseBoardMaker = null,
        string? biosVersion = null)
    {
        // A null context selects BuildLegacySearchTerms, skips the broad mini-PC scan and leaves
        // the cache uncleared.
        return LookupAsync(pcMaker, pcModel, cpuName, baseBoardModel, baseBoardMaker, biosVersion, context: null, options: null);
    }

    public async Task<OfficialSpecResult> LookupAsync(
        string? pcMaker,
        string? pcModel,
        string? cpuName,
        string? baseBoardModel,
        string? baseBoardMaker,
        string? biosVersion,
        SystemInfo? context,
        OfficialSpecFetchOptions? options = null)
    {
        options ??= OfficialSpecFetchOptions.Full;
        // The cache is only reset for context-based calls. Legacy calls on the same instance reuse
        // earlier entries whose maker, term and link count match, without a new request.
        if (context != null) _fetchCache.Clear();
        var fetch = await FindAndFetchOfficialPageAsync(pcMaker, pcModel, cpuName, baseBoardModel, baseBoardMaker, biosVersion, context, options);
        return BuildNvmeResult(fetch);
    }

    /// <summary>
    /// 互換用：従来シグネチャ（単体冷やかし）
    /// </summary>
    public Task<MemoryMaxCapacityResult> LookupMemoryMaxCapacityAsync(
        string? pcMaker,
        string? pcModel,
        string? cpuName = null,
        string? baseBoardModel = null,
        string? baseBoardMaker = null,
        string? biosVersion = null)
    {
        // Like the legacy LookupAsync, this selects legacy search terms with no broad scan and no
        // cache reset.
        return LookupMemoryMaxCapacityAsync(pcMaker, pcModel, cpuName, baseBoardModel, baseBoardMaker, biosVersion, context: null, options: null);
    }

    public async Task<MemoryMaxCapacityResult> LookupMemoryMaxCapacityAsync(
        string? pcMaker,
        string? pcModel,
        string? cpuName,
        string? baseBoardModel,
        string? baseBoardMaker,
        string? biosVersion,
        SystemInfo? context,
        OfficialSpecFetchOptions? options = null)
    {
        options ??= OfficialSpecFetchOptions.Full;
        if (context != null) _fetchCache.Clear();
        var fetch = await FindAndFetchOfficialPageAsync(pcMaker, pcModel, cpuName, baseBoardModel, baseBoardMaker, biosVersion, context, options);
        return BuildMemoryResult(fetch);
    }

    /// <summary>
    /// When Html is null, only the fetch error is reported. A product-listing URL forces Unknown
    /// even if a phrase matched, because the page is not specific to the model. On a specific page
    /// that reads Unknown, a second explanatory message is set.
    /// </summary>
    private OfficialSpecResult BuildNvmeResult(PageFetchResult fetch)
    {
        var result = new OfficialSpecResult
        {
            ManufacturerDisplayName = fetch.MakerName,
            Region = fetch.Region,
            SearchTermUsed = fetch.SearchTerm,
            SearchMethod = fetch.SearchMethod
        };
        if (fetch.Html == null)
        {
            result.ErrorMessage = fetch.Error;
            return result;
        }
        var (status, matched) = DetectNvmeSupport(fetch.Html);
        if (IsGenericListingUrl(fetch.Url))
        {
            result.Status = OfficialSpecStatus.Unknown;
            result.MatchedPhrase = null;
            result.ErrorMessage = $"{fetch.MakerName}公式サイトの製品一覧ページのみ参照できました。機種固有のページを特定できなかったため、NVMe対応の断定は行いません。公式サイトでお使いの型番をご確認ください。";
        }
        else
        {
            result.Status = status;
            result.MatchedPhrase = matched;
        }
        result.SourceUrl = fetch.Url;
        // This condition is false for listing URLs, so the listing message set above is not
        // overwritten.
        if (!IsGenericListingUrl(fetch.Url) && status == OfficialSpecStatus.Unknown)
        {
            result.ErrorMessage = $"{fetch.MakerName}公式サイトは見つかりましたが、対応状況の記載は確認できませんでした。SMBIOSの型番がシリーズ共通表記のため、個別SKUページを特定できなかった可能性があります。※参考情報です。公式サイトでお使いの型番をご確認ください。";
        }
        return result;
    }

    /// <summary>
    /// Found becomes true only when a specific (non-listing) page yields a capacity. Listing pages
    /// are never parsed for memory, and a page that yields no number gets the "not stated" message.
    /// </summary>
    private MemoryMaxCapacityResult BuildMemoryResult(PageFetchResult fetch)
    {
        var result = new MemoryMaxCapacityResult
        {
            ManufacturerDisplayName = fetch.MakerName,
            Region = fetch.Region,
            SearchTermUsed = fetch.SearchTerm,
            SearchMethod = fetch.SearchMethod
        };
        if (fetch.Html == null)
        {
            result.ErrorMessage = fetch.Error;
            return result;
        }
        var maxGb = (!IsGenericListingUrl(fetch.Url)) ? DetectMaxMemoryCapacity(fetch.Html) : null;
        result.SourceUrl = fetch.Url;
        if (IsGenericListingUrl(fetch.Url))
        {
            result.ErrorMessage = $"{fetch.MakerName}公式サイトの製品一覧ページのみ参照できました。機種固有のページを特定できなかったため、最大メモリ容量の断定は行いません。公式サイトでお使いの型番をご確認ください。";
        }
        else if (maxGb.HasValue)
        {
            result.Found = true;
            result.MaxCapacityGb = maxGb;
        }
        else
        {
            result.ErrorMessage = $"{fetch.MakerName}公式サイトは見つかりましたが、最大メモリ容量の記載は確認できませんでした。SMBIOSの型番がシリーズ共通表記のため、個別SKUを特定できなかった可能性があります。※参考情報です。公式サイトでお使いの型番をご確認ください。";
        }
        return result;
    }

    private async Task<PageFetchResult> FindAndFetchOfficialPageAsync(
        string? pcMaker,
        string? pcModel,
        string? cpuName,
        string? baseBoardModel,
        string? baseBoardMaker,
        string? biosVersion,
        SystemInfo? context = null,
        OfficialSpecFetchOptions? options = null)
    {
        options ??= OfficialSpecFetchOptions.Full;
        // With a context, terms come from the shared identity helper. Without one, at most the
        // model, board model and BIOS token are used.
        var searchTerms = context != null
            ? PcIdentityHelper.BuildSearchTerms(context).ToList()
            : BuildLegacySearchTerms(pcModel, baseBoardModel, biosVersion);

        // The first usable name among system maker, product vendor and board maker is used. A
        // placeholder such as "Default string" is skipped and the next candidate is tried.
        var effectiveMaker = ResolveEffectiveMaker(pcMaker, baseBoardMaker, context);
        var manufacturer = effectiveMaker != null ? FindManufacturer(effectiveMaker) : null;

        if (manufacturer != null && searchTerms.Count > 0)
        {
            // Terms are tried in order, and the first term whose search page downloads wins. That
            // page can be the search results page itself when no product link qualified, because
            // the core fetch falls back to it.
            foreach (var term in searchTerms)
            {
                var page = await FetchManufacturerPageAsync(manufacturer, term, cpuName, options);
                if (page.Html != null)
                {
                    page.SearchTerm = term;
                    page.SearchMethod = ClassifySearchMethod(term, cpuName, biosVersion);
                    return page;
                }
            }
        }

        // メーカー・DBヒットの両方が検索語を満たさない場合のみ、ミニPC複数社の横断スキャン（軽い問い合わせになりやすい時は早期切り上げ）
        if (context != null && searchTerms.Count > 0 && manufacturer == null)
        {
            // FastScan is passed to the helper that builds the broad term list. The scan itself
            // further keeps at most two terms under FastScan.
            var broadTerms = PcIdentityHelper.BuildBroadSearchTerms(context, options.FastScan).ToList();
            var broad = await TryBroadMiniPcSearchAsync(broadTerms, cpuName, options);
            if (broad != null) return broad;
        }

        // Failure messages are chosen in a fixed order: no maker at all, maker not in the
        // database, no search terms, then nothing found on the maker's site.
        if (effectiveMaker == null)
        {
            return new PageFetchResult
            {
                Error = $"本体・基板・製品情報ともにメーカー名が判別できませんでした（\"Default string\" 等）。"
                    + (searchTerms.Count > 0
                        ? $" CPU型番 {string.Join(" / ", searchTerms)} でミニPCメーカー横断検索も該当なしでした。"
                        : " 検索に使える型番・CPU情報もありませんでした。")
            };
        }

        if (manufacturer == null)
        {
            return new PageFetchResult { Error = $"メーカー名「{effectiveMaker}」はデータベースに未登録のため、自動検索できませんでした。" };
        }

        if (searchTerms.Count == 0)
        {
            return new PageFetchResult
            {
                MakerName = manufacturer.DisplayName,
                Error = $"メーカーは{manufacturer.DisplayName}と判明しましたが、検索に使える型番・CPU情報がありませんでした。"
            };
        }

        return new PageFetchResult
        {
            MakerName = manufacturer.DisplayName,
            Error = $"{manufacturer.DisplayName}公式サイトを検索しましたが、該当製品ページを特定できませんでした。"
        };
    }

    /// <summary>
    /// Candidates are checked in this order, skipping blank values, the "未取得" marker and
    /// placeholders. It returns null when all three fail.
    /// </summary>
    private static string? ResolveEffectiveMaker(string? pcMaker, string? baseBoardMaker, SystemInfo? context)
    {
        foreach (var candidate in new[] { pcMaker, context?.SystemProductVendor, baseBoardMaker })
        {
            if (!string.IsNullOrWhiteSpace(candidate) && candidate != "未取得" && !IsGenericPlaceholder(candidate))
                return candidate;
        }
        return null;
    }

    /// <summary>
    /// The order is model, board model, then BIOS token, with case-insensitive duplicates dropped.
    /// For example, a model "ABC123" and a board model "abc123" produce one term. Weak terms, as
    /// judged by PcIdentityHelper, are skipped.
    /// </summary>
    private static List<string> BuildLegacySearchTerms(string? pcModel, string? baseBoardModel, string? biosVersion)
    {
        var terms = new List<string>();
        void add(string? v)
        {
            if (string.IsNullOrWhiteSpace(v) || v == "未取得" || IsGenericPlaceholder(v)) return;
            if (PcIdentityHelper.IsWeakSearchTerm(v)) return;
            if (!terms.Contains(v, StringComparer.OrdinalIgnoreCase))
                terms.Add(v);
        }

        add(pcModel);
        add(baseBoardModel);
        add(PcIdentityHelper.ExtractBiosSearchToken(biosVersion));
        return terms;
    }

    /// <summary>
    /// The CPU token is compared first, so a term equal to both the CPU token and the BIOS token
    /// reports "cpu_token". Any other term is labeled "smbios".
    /// </summary>
    private static string ClassifySearchMethod(string term, string? cpuName, string? biosVersion)
    {
        var cpuToken = PcIdentityHelper.ExtractCpuModelToken(cpuName);
        if (cpuToken != null && term.Equals(cpuToken, StringComparison.OrdinalIgnoreCase))
            return "cpu_token";
        var biosToken = PcIdentityHelper.ExtractBiosSearchToken(biosVersion);
        if (biosToken != null && term.Equals(biosToken, StringComparison.OrdinalIgnoreCase))
            return "bios_token";
        return "smbios";
    }

    private async Task<PageFetchResult> FetchManufacturerPageAsync(
        ManufacturerEntry manufacturer,
        string searchModel,
        string? cpuName,
        OfficialSpecFetchOptions options)
    {
        // The link count is part of the key because a fetch allowed fewer product links can settle
        // on a different page. The dictionary ignores case, so terms that differ only in case
        // share one entry.
        var cacheKey = $"{manufacturer.Id}|{searchModel}|{options.MaxProductLinks}";
        if (_fetchCache.TryGetValue(cacheKey, out var cached))
            return cached;

        var result = await FetchManufacturerPageCoreAsync(manufacturer, searchModel, cpuName, options);
        // Failed results are cached too, so a term that failed once is not retried within the same
        // lookup.
        _fetchCache[cacheKey] = result;
        return result;
    }

    private async Task<PageFetchResult> FetchManufacturerPageCoreAsync(
        ManufacturerEntry manufacturer,
        string searchModel,
        string? cpuName,
        OfficialSpecFetchOptions options)
    {
        var result = new PageFetchResult { MakerName = manufacturer.DisplayName };

        // A verified site with a search template is required. A Region "jp" site is preferred, and
        // otherwise the first verified site with a template is used.
        var site = manufacturer.Sites?.FirstOrDefault(s => s.Verified && !string.IsNullOrWhiteSpace(s.SiteSearchUrlTemplate) && s.Region == "jp")
                   ?? manufacturer.Sites?.FirstOrDefault(s => s.Verified && !string.IsNullOrWhiteSpace(s.SiteSearchUrlTemplate));

        if (site == null)
        {
            result.Error = $"{manufacturer.DisplayName}は検索方法がまだ確認できていないため、自動取得できませんでした。";
            return result;
        }

        try
        {
            // The term is URL-escaped before replacing {model}, so spaces and slashes in a model
            // name cannot break the query string.
            var searchUrl = site.SiteSearchUrlTemplate!.Replace("{model}", Uri.EscapeDataString(searchModel));
            DebugLog($"OfficialSpec: {manufacturer.DisplayName} 検索 URL={searchUrl}");
            var (searchHtml, _) = await FetchAsync(searchUrl, options.RequestTimeoutSeconds);
            if (searchHtml == null)
            {
                result.Error = $"{manufacturer.DisplayName}の検索ページを取得できませんでした。";
                return result;
            }

            var bestProductLink = FindBestProductLink(searchHtml, searchUrl, searchModel, cpuName, site.OfficialDomain);

            // These defaults mean that if no candidate link passes the checks below, the search
            // results page itself is returned as the page to analyse.
            string targetHtml = searchHtml;
            string targetUrl = searchUrl;
            var modelTokens = Tokenize(searchModel);
            var cpuMatchTokens = GetCpuMatchTokens(cpuName);

            var candidateLinks = new List<string>();
            if (bestProductLink != null) candidateLinks.Add(bestProductLink);
            // The best-scored link comes first. The extra top links are only added when more than
            // one link is allowed, so a limit of 1 visits just the best link.
            if (options.MaxProductLinks > 1)
                candidateLinks.AddRange(FindTopProductLinks(searchHtml, searchUrl, searchModel, cpuName, site.OfficialDomain, options.MaxProductLinks));

            // Duplicates are removed without regard to case, then the list is capped at
            // MaxProductLinks. A limit of 0 or less leaves no links, and the search page is used.
            candidateLinks = candidateLinks.Distinct(StringComparer.OrdinalIgnoreCase).Take(options.MaxProductLinks).ToList();

            foreach (var prodLink in candidateLinks)
            {
                if (!IsLikelyProductPage(prodLink)) continue;

                var (prodHtml, prodUrl) = await FetchAsync(prodLink, options.RequestTimeoutSeconds);
                if (prodHtml == null || prodUrl == null) continue;

                // The URL is checked again after redirects, because a product link can land on a
                // blog, support or listing page.
                if (!IsLikelyProductPage(prodUrl)) continue;

                // The model matches if any token appears in the page, or if the whole term appears
                // in the final URL. An empty token list counts as a match.
                var matchesModel = modelTokens.Count == 0
                    || ContainsAnyToken(prodHtml, modelTokens)
                    || prodUrl.ToLowerInvariant().Contains(searchModel.ToLowerInvariant());

                var matchesCpu = cpuMatchTokens.Count == 0 || ContainsAnyToken(prodHtml, cpuMatchTokens);

                // A page is rejected only when it matches neither the model nor the CPU, so one of
                // the two is enough.
                if (!matchesModel && !matchesCpu)
                    continue;

                // A matching page without specs is kept as the target, but the loop goes on. A
                // later match replaces it, and the first match with NVMe or memory data stops the
                // loop.
                var hasSpec = DetectNvmeSupport(prodHtml).Status != OfficialSpecStatus.Unknown
                    || DetectMaxMemoryCapacity(prodHtml) != null;

                targetHtml = prodHtml;
                targetUrl = prodUrl;
                if (hasSpec) break;
            }

            result.Html = targetHtml;
            result.Url = targetUrl;
            result.Region = site.Region;
            return result;
        }
        catch (Exception ex)
        {
            // Any exception thrown while fetching or parsing becomes an error result instead of
            // propagating to the caller.
            result.Error = "取得中にエラーが発生しました：" + ex.Message;
            return result;
        }
    }

    /// <summary>
    /// 検索語で複数メーカーを横断して一致製品ページを探す（ti8f など既知メーカー以外の機種向け）
    /// </summary>
    private async Task<PageFetchResult?> TryBroadMiniPcSearchAsync(List<string> searchTerms, string? cpuName, OfficialSpecFetchOptions options)
    {
        var cpuMatchTokens = GetCpuMatchTokens(cpuName);
        var cpuToken = PcIdentityHelper.ExtractCpuModelToken(cpuName);
        // A term equal to the CPU model token is tried first, then the remaining terms from
        // longest to shortest.
        var orderedTerms = searchTerms
            .OrderBy(t => cpuToken != null && t.Equals(cpuToken, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenByDescending(t => t.Length)
            .ToList();

        if (options.FastScan && orderedTerms.Count > 2)
            orderedTerms = orderedTerms.Take(2).ToList();

        DebugLog($"BroadSearch: 開始 語句=[{string.Join(", ", orderedTerms)}] CPU必須=[{string.Join(", ", cpuMatchTokens)}] fast={options.FastScan}");

        PageFetchResult? bestPage = null;
        int bestScore = 0;
        // The deadline is only checked before each maker and each term, so one request already in
        // flight can run past it.
        var deadline = DateTime.UtcNow.AddSeconds(options.BroadSearchBudgetSeconds);

        foreach (var mfrId in MiniPcManufacturerIds)
        {
            if (DateTime.UtcNow >= deadline)
            {
                DebugLog("BroadSearch: 時間上限に達したため打ち切り");
                break;
            }

            // Ids are looked up by exact match, and an id missing from the database is skipped
            // silently.
            var manufacturer = _db.Manufacturers.FirstOrDefault(m => m.Id == mfrId);
            if (manufacturer == null) continue;

            foreach (var term in orderedTerms)
            {
                if (DateTime.UtcNow >= deadline) break;
                var page = await FetchManufacturerPageAsync(manufacturer, term, cpuName, options);
                if (page.Html == null) continue;
                if (!IsLikelyProductPage(page.Url)) continue;

                // When CPU tokens exist, a page that names none of them is discarded however well
                // the term matched.
                if (cpuMatchTokens.Count > 0 && !ContainsAnyToken(page.Html, cpuMatchTokens))
                {
                    DebugLog($"BroadSearch: {manufacturer.DisplayName}/{term} はCPU型番不一致のためスキップ");
                    continue;
                }

                var score = ScoreBroadSearchCandidate(page.Html, page.Url!, term, cpuMatchTokens);
                DebugLog($"BroadSearch: {manufacturer.DisplayName}/{term} score={score}");

                // A strict comparison means ties keep the earlier maker in MiniPcManufacturerIds
                // order.
                if (score > bestScore)
                {
                    bestScore = score;
                    page.SearchMethod = "cpu_broad";
                    page.SearchTerm = term;
                    bestPage = page;
                }

                if (score >= options.EarlyExitScore)
                {
                    DebugLog($"BroadSearch: 早期採用 {manufacturer.DisplayName} / {term} score={score}");
                    return page;
                }
            }
        }

        if (bestPage != null)
        {
            DebugLog($"BroadSearch: 採用 {bestPage.MakerName} / {bestPage.SearchTerm} score={bestScore}");
            return bestPage;
        }

        DebugLog("BroadSearch: 該当なし");
        return null;
    }

    /// <summary>
    /// This returns one lowercased model token when the CPU name yields one, or else the tokenized
    /// full name. With no CPU name it returns an empty list, which ContainsAnyToken treats as
    /// matching anything.
    /// </summary>
    private static List<string> GetCpuMatchTokens(string? cpuName)
    {
        var cpuToken = PcIdentityHelper.ExtractCpuModelToken(cpuName);
        if (cpuToken != null)
            return new List<string> { cpuToken.ToLowerInvariant() };
        if (!string.IsNullOrWhiteSpace(cpuName))
            return Tokenize(cpuName);
        return new List<string>();
    }

    /// <summary>
    /// The substring tests work on the lowercased URL. A path with "/laptops" counts as a listing
    /// unless it also contains "/product", while "/notebooks/" and "/category/" always count.
    /// </summary>
    private static bool IsGenericListingUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        var lower = url.ToLowerInvariant();
        return lower.Contains("laptops-and-2-in-1s")
            || lower.Contains("/laptops.html")
            || lower.Contains("/notebooks/")
            || lower.Contains("/category/")
            || (lower.Contains("/laptops") && !lower.Contains("/product"));
    }

    /// <summary>
    /// A URL counts as a likely product page unless it is blank, a listing, or contains a blog,
    /// guide, news, article or support segment. Containment is by substring, so "/blogs" is
    /// excluded as well.
    /// </summary>
    private static bool IsLikelyProductPage(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        if (IsGenericListingUrl(url)) return false;
        var lower = url.ToLowerInvariant();
        return !lower.Contains("/blog")
            && !lower.Contains("/guide")
            && !lower.Contains("/news")
            && !lower.Contains("/article")
            && !lower.Contains("/support/");
    }

    /// <summary>
    /// The host must equal the official domain or end with a dot before it. A subdomain therefore
    /// passes, while a host that only ends with the same letters without the dot fails.
    /// </summary>
    private static bool IsOfficialHost(Uri uri, string officialDomain)
    {
        var host = uri.Host;
        return host.Equals(officialDomain, StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + officialDomain, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each term token found adds 10 and each CPU token adds 15. NVMe adds 200, SATA-only adds 150,
    /// and a stated memory ceiling adds 100. For example, two term tokens, one CPU token, NVMe and
    /// a memory figure give 20+15+200+100 = 335.
    /// </summary>
    private int ScoreBroadSearchCandidate(string html, string url, string searchTerm, List<string> cpuMatchTokens)
    {
        if (!IsLikelyProductPage(url)) return 0;

        int score = 0;
        foreach (var t in Tokenize(searchTerm))
        {
            if (html.Contains(t, StringComparison.OrdinalIgnoreCase)) score += 10;
        }
        foreach (var t in cpuMatchTokens)
        {
            if (html.Contains(t, StringComparison.OrdinalIgnoreCase)) score += 15;
        }

        var total = DetectNvmeSupport(html).Status;
        if (total == OfficialSpecStatus.NvmeCapable) score += 200;
        else if (total == OfficialSpecStatus.SataOnly) score += 150;
        if (DetectMaxMemoryCapacity(html) != null) score += 100;
        return score;
    }

    /// <summary>
    /// A non-success status, a timeout and any other exception all give (null, null). The final URL
    /// is read from the response's request, so it reflects redirects the client followed, and falls
    /// back to the requested URL.
    /// </summary>
    private async Task<(string? Html, string? FinalUrl)> FetchAsync(string url, int timeoutSeconds = 12)
    {
        try
        {
            // The token covers both the headers and the body read, so a slow body also counts
            // against timeoutSeconds.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            using var response = await _httpClient.GetAsync(url, cts.Token);
            if (!response.IsSuccessStatusCode) return (null, null);

            var html = await response.Content.ReadAsStringAsync(cts.Token);
            var finalUrl = response.RequestMessage?.RequestUri?.ToString() ?? url;
            return (html, finalUrl);
        }
        catch
        {
            return (null, null);
        }
    }

    /// <summary>
    /// An empty token list matches anything. The tokens must already be lowercase because only the
    /// html is lowercased here; Tokenize and GetCpuMatchTokens both produce lowercase tokens.
    /// </summary>
    private static bool ContainsAnyToken(string html, List<string> tokens)
    {
        if (tokens.Count == 0) return true;
        var lower = html.ToLowerInvariant();
        return tokens.Any(t => lower.Contains(t));
    }

    /// <summary>
    /// It returns the first manufacturer, in database order, with an alias that contains or is
    /// contained in the normalized input. Aliases shorter than 3 characters are ignored. Because
    /// containment works both ways, an input "acme pc" matches an alias "acme", and a short input
    /// can match a longer alias.
    /// </summary>
    private ManufacturerEntry? FindManufacturer(string pcMaker)
    {
        var normalizedInput = NormalizeForMatch(pcMaker);

        foreach (var m in _db.Manufacturers)
        {
            if (m.Aliases == null) continue;
            foreach (var alias in m.Aliases)
            {
                var normalizedAlias = NormalizeForMatch(alias);
                if (normalizedAlias.Length < 3) continue;

                if (normalizedInput.Contains(normalizedAlias) || normalizedAlias.Contains(normalizedInput))
                    return m;
            }
        }
        return null;
    }

    /// <summary>
    /// Lowercases the text and collapses runs of spaces, tabs and line breaks into single spaces,
    /// so differences in spacing do not block alias matches.
    /// </summary>
    private static string NormalizeForMatch(string s)
        => string.Join(" ", s.ToLowerInvariant()
            .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// Each official, product-like link scores one point per model token and two per CPU token
    /// found in its text plus href. The first link with the highest score wins, and null is
    /// returned when the model yields no tokens or nothing scores above 0. For example, model "Mini
    /// S12 Pro" tokenizes to just "mini", so a link mentioning "mini" and the CPU token scores 1+2
    /// = 3.
    /// </summary>
    private string? FindBestProductLink(string html, string baseUrl, string pcModel, string? cpuName, string officialDomain)
    {
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        var links = doc.DocumentNode.SelectNodes("//a[@href]");
        if (links == null) return null;

        var modelTokens = Tokenize(pcModel);
        if (modelTokens.Count == 0) return null;

        var cpuMatchTokens = GetCpuMatchTokens(cpuName);

        Uri baseUri;
        try { baseUri = new Uri(baseUrl); }
        catch { return null; }

        string? bestHref = null;
        int bestScore = 0;

        foreach (var a in links)
        {
            var href = a.GetAttributeValue("href", "");
            var text = a.InnerText ?? "";
            if (string.IsNullOrWhiteSpace(href)) continue;

            Uri resolved;
            try { resolved = new Uri(baseUri, href); }
            catch { continue; }

            if (!IsOfficialHost(resolved, officialDomain)) continue;
            var finalUrl = resolved.ToString();
            if (!IsLikelyProductPage(finalUrl)) continue;

            var combined = (text + " " + href).ToLowerInvariant();
            int score = modelTokens.Count(t => combined.Contains(t));
            score += cpuMatchTokens.Count(t => combined.Contains(t)) * 2;

            if (score > bestScore)
            {
                bestScore = score;
                bestHref = finalUrl;
            }
        }

        return bestScore > 0 ? bestHref : null;
    }

    /// <summary>
    /// This uses the same scoring as FindBestProductLink, but an empty model token list is allowed,
    /// so CPU tokens alone can qualify a link. The sort is stable, so equal scores keep page order.
    /// </summary>
    private List<string> FindTopProductLinks(string html, string baseUrl, string pcModel, string? cpuName, string officialDomain, int max = 3)
    {
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        var links = doc.DocumentNode.SelectNodes("//a[@href]");
        if (links == null) return [];

        var modelTokens = Tokenize(pcModel);
        var cpuMatchTokens = GetCpuMatchTokens(cpuName);
        Uri baseUri;
        try { baseUri = new Uri(baseUrl); }
        catch { return []; }

        var scored = new List<(int Score, string Url)>();
        foreach (var a in links)
        {
            var href = a.GetAttributeValue("href", "");
            var text = a.InnerText ?? "";
            if (string.IsNullOrWhiteSpace(href)) continue;
            Uri resolved;
            try { resolved = new Uri(baseUri, href); }
            catch { continue; }
            if (!IsOfficialHost(resolved, officialDomain)) continue;
            var finalUrl = resolved.ToString();
            if (!IsLikelyProductPage(finalUrl)) continue;

            var combined = (text + " " + href).ToLowerInvariant();
            int score = modelTokens.Count(t => combined.Contains(t));
            score += cpuMatchTokens.Count(t => combined.Contains(t)) * 2;
            if (score <= 0) continue;
            scored.Add((score, finalUrl));
        }

        return scored.OrderByDescending(x => x.Score).Select(x => x.Url)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(max)
            .ToList();
    }

    /// <summary>
    /// Splits on spaces and - _ / ( ), strips trailing x characters, then keeps distinct parts of
    /// at least 4 characters that are not stop words. For example, "Mini-PC_ABCDxx (v2)" gives
    /// "mini" and "abcd".
    /// </summary>
    private static List<string> Tokenize(string model)
    {
        return model.ToLowerInvariant()
            .Split(new[] { ' ', '-', '_', '/', '(', ')' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => Regex.Replace(p, @"x+$", "", RegexOptions.IgnoreCase))
            .Where(p => p.Length >= 4 && !StopWords.Contains(p))
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Only the four-letter entries can take effect, because Tokenize already drops shorter parts
    /// before this set is checked.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "the", "and", "for", "with", "from", "this", "that", "your", "you", "are", "was", "were",
        "has", "have", "had", "not", "but", "all", "can", "will", "shop", "home", "page", "more", "view",
        "buy", "new"
    };

    /// <summary>
    /// Sets the broad scan order, which also decides ties. Each id must equal a manufacturer Id in
    /// the database or it is skipped.
    /// </summary>
    private static readonly string[] MiniPcManufacturerIds =
    [
        "beelink", "gmktec", "minisforum", "acemagic", "chuwi", "nipogi", "trigkey", "kamrui", "ninkear", "mele"
    ];

    /// <summary>
    /// Patterns are tried in order, and each captures one to three digits before GB. The bounded
    /// non-digit gaps keep the label near the number. For example, "Maximum Memory: up to 64GB"
    /// matches the first pattern and yields 64.
    /// </summary>
    private static readonly string[] MaxMemoryLabelPatterns =
    [
        @"max(?:imum)?\s*memory[^0-9]{0,20}(\d{1,3})\s*GB",
        @"memory[^0-9]{0,15}up\s*to[^0-9]{0,10}(\d{1,3})\s*GB",
        @"supports?\s*up\s*to[^0-9]{0,10}(\d{1,3})\s*GB[^0-9]{0,15}(?:memory|ram)",
        @"最大メモリ(?:容量)?[^0-9]{0,10}(\d{1,3})\s*GB",
        @"メモリ[^0-9]{0,15}最大[^0-9]{0,10}(\d{1,3})\s*GB",
        @"最大[^0-9]{0,10}(\d{1,3})\s*GB(?:まで)?[^0-9]{0,15}(?:メモリ|RAM)",
        @"メモリ[^0-9]{0,20}(\d{1,3})\s*GB[^0-9]{0,10}まで",
        @"(\d{1,3})\s*GB\s*DDR\d[^0-9]{0,20}最大"
    ];

    /// <summary>
    /// Compared as lowercase substrings by IsGenericPlaceholder, so the entries must stay
    /// lowercase.
    /// </summary>
    private static readonly string[] GenericModelPlaceholders =
    {
        "to be filled by o.e.m", "to be filled by oem", "default string", "system product name",
        "system version", "system manufacturer", "not applicable", "n/a", "none", "unknown"
    };

    /// <summary>
    /// Searches the body's inner text, or the raw html when there is no body. Only the first match
    /// of each pattern is checked. A value outside 1–256, such as 512, is rejected, and the next
    /// pattern is tried.
    /// </summary>
    private static int? DetectMaxMemoryCapacity(string html)
    {
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        var text = doc.DocumentNode.SelectSingleNode("//body")?.InnerText ?? html;

        foreach (var pattern in MaxMemoryLabelPatterns)
        {
            var m = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (m.Success && int.TryParse(m.Groups[1].Value, out var gb) && gb > 0 && gb <= 256)
                return gb;
        }
        return null;
    }

    /// <summary>
    /// Returns the first NVMe phrase found, else the first SATA-only phrase, else Unknown with no
    /// phrase. The order of each JSON list decides which phrase is reported.
    /// </summary>
    private (OfficialSpecStatus Status, string? Matched) DetectNvmeSupport(string html)
    {
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        var text = doc.DocumentNode.SelectSingleNode("//body")?.InnerText ?? html;

        foreach (var pattern in _nvmePatterns)
        {
            if (text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                return (OfficialSpecStatus.NvmeCapable, pattern);
        }
        foreach (var pattern in _sataOnlyPatterns)
        {
            if (text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                return (OfficialSpecStatus.SataOnly, pattern);
        }
        return (OfficialSpecStatus.Unknown, null);
    }

    /// <summary>
    /// A null Html marks failure, with Error explaining it. A non-null Html can be a search results
    /// page rather than a product page. SearchTerm and SearchMethod are filled in by the caller
    /// after the fetch.
    /// </summary>
    private sealed class PageFetchResult
    {
        public string? Html;
        public string? Url;
        public string? MakerName;
        public string? Region;
        public string? Error;
        public string? SearchTerm;
        public string? SearchMethod;
    }
}
