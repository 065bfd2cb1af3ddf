/*
 * Works out the maker and model to show and search for when SMBIOS fields hold placeholders. It
 * walks ordered candidate lists and takes the first value that passes IsUsable for the maker or
 * IsUsableModel for the model. Model candidates run from the SMBIOS model through product name,
 * baseboard and asset tag to tokens cut from the CPU name and BIOS version. The same candidates,
 * stripped of weak and duplicate entries and expanded for runs of x, become search terms, with a
 * CPU/BIOS-first broad list as a fallback. Display helpers compare raw and resolved values, then
 * add an estimate marker, a source label or a raw-value note.
 */
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// WMI の PcMaker / PcModel が OEM 汎用値のときに、BaseBoard・型番・BIOS・CPU から
/// OEM 検索用の識別情報を推定する（HP 215 G1 の「Default string」対策）。
/// </summary>
public static class PcIdentityHelper
{
    /// <summary>保証・サポート名などに使うメーカー名（PcMaker → 製品ベンダー → 基板メーカーの順）。</summary>
    public static string HardwarePcMaker(SystemInfo? info)
    {
        // Null info gives 未取得. When no candidate is usable, the raw PcMaker is returned even if it
        // is a placeholder, so the result still has to pass IsUsable before it is trusted as
        // resolved.
        if (info is null)
            return "未取得";

        foreach (var candidate in HardwareMakerCandidates(info))
        {
            if (IsUsable(candidate))
                return candidate!;
        }

        return info.PcMaker;
    }

    /// <summary>標準保証・サポート名などに使うメーカー名。</summary>
    public static string EffectivePcMaker(SystemInfo? info) => HardwarePcMaker(info);

    /// <summary>メーカー公式への OEM 検索に使う型番。</summary>
    public static string EffectivePcModel(SystemInfo? info)
    {
        // Candidates must pass IsUsableModel, which is stricter than IsUsable. A usable but weak
        // value such as v1.02 is skipped and the next candidate is tried. With none left, the raw
        // PcModel comes back.
        if (info is null)
            return "未取得";

        foreach (var candidate in ModelCandidates(info))
        {
            if (IsUsableModel(candidate))
                return candidate!;
        }

        return info.PcModel;
    }

    /// <summary>メーカー表示（推定・出典付き）。</summary>
    public static string DisplayPcMaker(SystemInfo info)
        => FormatDisplayIdentity(info.PcMaker, EffectivePcMaker(info), InferMakerSourceLabel(info), strongEffective: false);

    /// <summary>型番表示（推定・出典付き）。</summary>
    public static string DisplayPcModel(SystemInfo info)
        => FormatDisplayIdentity(info.PcModel, EffectivePcModel(info), InferModelSourceLabel(info), strongEffective: true);

    /// <summary>生 SMBIOS 値が推定値と異なるときの補足行。</summary>
    public static string? DisplayPcIdentityNote(SystemInfo info)
    {
        // A part is added only when the raw SMBIOS value was read and differs from the resolved
        // one, e.g. a placeholder maker replaced by the baseboard maker. With no parts the method
        // returns null, so no note line is shown.
        var parts = new List<string>();
        AppendRawIdentityNote(parts, "メーカー", info.PcMaker, EffectivePcMaker(info));
        AppendRawIdentityNote(parts, "型番", info.PcModel, EffectivePcModel(info));

        return parts.Count == 0 ? null : "※ SMBIOS表記: " + string.Join(" / ", parts);
    }

    /// <summary>
    /// 公式サイト検索用のキーワード一覧（モデル > BaseBoard > SMBIOS の優先順）。
    /// PcModel が OEM 汎用値なら BaseBoard 等でキーワードを生成する。
    /// </summary>
    public static IReadOnlyList<string> BuildSearchTerms(SystemInfo info)
    {
        if (info is null)
            return Array.Empty<string>();

        // Candidate order is kept, so the first term has the highest priority. AddSearchTerm drops
        // blanks, placeholders, weak values and case-insensitive duplicates.
        var terms = new List<string>();
        foreach (var model in ModelCandidates(info))
            AddSearchTerm(model, terms);

        // Expansion runs after all candidates are in, so derived variants are appended behind
        // every direct candidate.
        ExpandWildcardSearchTerms(terms);

        return terms;
    }

    /// <summary>必要に応じて、世代・シリーズ名を補った表記を追加する。</summary>
    private static void ExpandWildcardSearchTerms(List<string> terms)
    {
        // Iterates a snapshot because the loop appends to terms. Adding while enumerating the live
        // list would throw, and the snapshot also keeps new variants from being expanded again.
        foreach (var term in terms.ToList())
        {
            if (!term.Contains('x', StringComparison.OrdinalIgnoreCase))
                continue;

            // Collapses each run of two or more x into a single 0, e.g. 15-eh1xxx becomes 15-eh10.
            // A single x leaves the text unchanged, and the duplicate check then drops it.
            AddWeakSearchTerm(Regex.Replace(term, "x{2,}", "0", RegexOptions.IgnoreCase), terms);

            // Keeps a two-digit prefix with its letter code and following digits, e.g. 15-eh1xxx
            // yields 15-eh1.
            var genPrefix = Regex.Match(term, @"(\d{2}-[a-z]{2,3}\d*)", RegexOptions.IgnoreCase);
            if (genPrefix.Success)
                AddWeakSearchTerm(genPrefix.Groups[1].Value, terms);

            // Captures the series label from its start up to the next comma.
            var seriesLabel = Regex.Match(term, @"(Pavilion\s+Aero[^,]*)", RegexOptions.IgnoreCase);
            if (seriesLabel.Success)
                AddWeakSearchTerm(seriesLabel.Groups[1].Value.Trim(), terms);
        }
    }

    /// <summary>
    /// 標準の型番候補で公式が見つからない場合に試す、CPU型番・BIOSベースの広域キーワード。
    /// ワイルドカード型番（04xx0x4xなど）では先頭トークンが汎用的すぎるためCPU帯を優先する。
    /// </summary>
    public static IReadOnlyList<string> BuildBroadSearchTerms(SystemInfo info, bool fastScan)
    {
        if (info is null)
            return Array.Empty<string>();

        // AddStrongSearchTerm applies the same blank, 未取得, placeholder, weak and duplicate
        // filters that AddSearchTerm runs.
        var strong = new List<string>();
        // In fast scan mode the SMBIOS, product, baseboard and asset tag candidates are skipped,
        // leaving only the CPU and BIOS tokens.
        if (!fastScan)
        {
            foreach (var model in ModelCandidates(info))
                AddStrongSearchTerm(model, strong);
        }

        // With a full scan these tokens already came from ModelCandidates, so the duplicate check
        // leaves the list unchanged. In fast scan they are the only entries.
        AddStrongSearchTerm(ExtractCpuModelToken(info.CpuName), strong);
        AddStrongSearchTerm(ExtractBiosSearchToken(info.BiosVersion), strong);

        // Falls back to the standard list only when no candidate or token survived the filters.
        return strong.Count > 0 ? strong : BuildSearchTerms(info);
    }

    /// <summary>広域検索に使うと誤判定が増える弱いキーワードか。</summary>
    internal static bool IsWeakSearchTerm(string? value)
    {
        // Blank input counts as weak, so callers can pass raw values unchecked.
        if (string.IsNullOrWhiteSpace(value))
            return true;

        var trimmed = value.Trim();
        // Anything under five characters is weak, e.g. 1234.
        if (trimmed.Length < 5)
            return true;

        // Plain version strings such as v1 or v1.02 are weak. v1.02 is five characters long, so
        // only this check catches it.
        if (Regex.IsMatch(trimmed, @"^v\d+(\.\d+)?$", RegexOptions.IgnoreCase))
            return true;

        // Revision markers such as Rev 1 or rev.2 are treated the same way.
        if (Regex.IsMatch(trimmed, @"^rev\.?\s*\d", RegexOptions.IgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// 広域メーカー検索専用のトリガ。検索語があり、かつメーカーまたは型番が
    /// 推定できていないときに true。
    /// </summary>
    public static bool NeedsBroadManufacturerSearch(SystemInfo info)
    {
        // With no search term at all, a broad search has nothing to query, so it is not triggered.
        if (BuildSearchTerms(info).Count == 0)
            return false;

        // Both resolvers return the raw SMBIOS value when no candidate passes, so an unresolved
        // maker or model fails these checks and triggers the broad search.
        return !IsUsable(HardwarePcMaker(info)) || !IsUsableModel(EffectivePcModel(info));
    }

    public static string? ExtractCpuModelToken(string? cpuName)
    {
        if (string.IsNullOrWhiteSpace(cpuName) || cpuName == "未取得")
            return null;

        // The boost database parser is tried first. The regexes below run only when it yields no
        // code.
        if (CpuBoostDatabaseLookup.TryExtractModelCode(cpuName, out var code))
            return code;

        // Matches 4–5 digits followed by 1–3 letters, e.g. Ryzen 7 5800H gives 5800H.
        var match = Regex.Match(cpuName, @"\b(\d{4,5}[A-Z]{1,3})\b", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value.ToUpperInvariant();

        // Catches Intel names without a suffix letter, e.g. Core i5-8250 gives I5-8250. The
        // previous pattern misses these because it needs a letter after the digits.
        match = Regex.Match(cpuName, @"\b(i[3579]-?\d{4,5}[A-Z]?)\b", RegexOptions.IgnoreCase);
        if (match.Success)
            return match.Groups[1].Value.ToUpperInvariant();

        return null;
    }

    public static string? ExtractBiosSearchToken(string? biosVersion)
    {
        if (string.IsNullOrWhiteSpace(biosVersion) || biosVersion == "未取得")
            return null;

        // Keeps the text before the first underscore, hyphen or space, e.g. ABCD12_v1 gives
        // ABCD12.
        var token = biosVersion.Split('_', '-', ' ')[0].Trim();
        // Tokens shorter than 4 or longer than 24 characters are rejected.
        if (token.Length is < 4 or > 24)
            return null;

        if (!token.Any(char.IsLetterOrDigit))
            return null;

        // These firmware vendor words name the BIOS maker rather than the machine, so they yield
        // no token.
        if (token.Equals("AMI", StringComparison.OrdinalIgnoreCase)
            || token.Equals("American", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return token;
    }

    private static string FormatDisplayIdentity(string raw, string effective, string? sourceLabel, bool strongEffective = false)
    {
        // Blank raw text becomes 未取得, and blank effective text falls back to raw, so the
        // comparisons below never see empty text.
        raw = string.IsNullOrWhiteSpace(raw) ? "未取得" : raw.Trim();
        effective = string.IsNullOrWhiteSpace(effective) ? raw : effective.Trim();

        // When the SMBIOS value was already usable and resolution kept it, it is shown without any
        // marker.
        if (IsUsable(raw) && raw.Equals(effective, StringComparison.OrdinalIgnoreCase))
            return raw;

        // Models get the stricter IsUsableModel check and makers the plain IsUsable check,
        // matching how each was resolved.
        var strongOk = strongEffective ? IsUsableModel(effective) : IsUsable(effective);
        if (strongOk)
        {
            // E.g. effective ABC123 found only on the baseboard shows as ABC123（推定・基板情報）.
            if (!string.IsNullOrWhiteSpace(sourceLabel))
                return $"{effective}（推定・{sourceLabel}）";

            return $"{effective}（推定）";
        }

        // When the resolved value is not usable either, the raw text is preferred unless it is
        // 未取得.
        if (!string.IsNullOrWhiteSpace(raw) && raw != "未取得")
            return raw;

        return effective;
    }

    private static void AppendRawIdentityNote(List<string> parts, string label, string raw, string effective)
    {
        // Nothing is noted when the raw value was never read.
        if (string.IsNullOrWhiteSpace(raw) || raw == "未取得")
            return;

        if (raw.Equals(effective, StringComparison.OrdinalIgnoreCase))
            return;

        if (!OfficialSpecLookupService.IsGenericPlaceholder(raw) && IsUsable(raw))
        {
            if (raw.Equals(effective, StringComparison.OrdinalIgnoreCase))
                return;
        }

        // Produces e.g. 型番 X. DisplayPcIdentityNote joins the parts with a slash.
        parts.Add($"{label} {raw}");
    }

    private static string? InferMakerSourceLabel(SystemInfo info, string effective)
    {
        // Checks the baseboard before the product vendor. PcMaker is not checked, because a
        // resolved maker equal to it is shown without a label.
        if (MatchesIdentity(info.BaseBoardMaker, effective))
            return "基板情報";

        if (MatchesIdentity(info.SystemProductVendor, effective))
            return "製品情報";

        return null;
    }

    private static string? InferModelSourceLabel(SystemInfo info, string effective)
    {
        // Checks follow ModelCandidates order, so a value found in several sources gets the label
        // of the earliest source after PcModel.
        if (MatchesIdentity(info.SystemProductName, effective))
            return "製品情報";

        if (MatchesIdentity(info.BaseBoardModel, effective))
            return "基板情報";

        if (MatchesIdentity(info.SmbiosAssetTag, effective))
            return "資産タグ";

        var cpuToken = ExtractCpuModelToken(info.CpuName);
        if (cpuToken is not null && cpuToken.Equals(effective, StringComparison.OrdinalIgnoreCase))
            return "CPU型番";

        var biosToken = ExtractBiosSearchToken(info.BiosVersion);
        if (biosToken is not null && biosToken.Equals(effective, StringComparison.OrdinalIgnoreCase))
            return "BIOS識別子";

        return null;
    }

    private static string? InferMakerSourceLabel(SystemInfo info)
        => InferMakerSourceLabel(info, EffectivePcMaker(info));

    private static string? InferModelSourceLabel(SystemInfo info)
        => InferModelSourceLabel(info, EffectivePcModel(info));

    /// <summary>
    /// A placeholder candidate never matches, even when its text equals the effective value. The
    /// candidate is trimmed and compared case-insensitively.
    /// </summary>
    private static bool MatchesIdentity(string? candidate, string effective)
    {
        if (!IsUsable(candidate))
            return false;

        if (!candidate!.Trim().Equals(effective, StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// A model must be usable and also not weak, so v1.02 passes IsUsable but fails here.
    /// </summary>
    internal static bool IsUsableModel(string? value)
        => IsUsable(value) && !IsWeakSearchTerm(value);

    /// <summary>メーカー名の候補（SMBIOS → 製品ベンダー → 基板メーカーの順）。</summary>
    private static IEnumerable<string?> HardwareMakerCandidates(SystemInfo info)
    {
        // Order sets priority: HardwarePcMaker returns the first usable entry.
        yield return info.PcMaker;
        yield return info.SystemProductVendor;
        yield return info.BaseBoardMaker;
    }

    private static IEnumerable<string?> MakerCandidates(SystemInfo info) => HardwareMakerCandidates(info);

    private static IEnumerable<string?> ModelCandidates(SystemInfo info)
    {
        // Raw SMBIOS sources come first. CPU and BIOS tokens are yielded only when extraction
        // succeeds, and because the sequence is lazy, a caller that stops at an earlier match
        // never runs those extractions.
        yield return info.PcModel;
        yield return info.SystemProductName;
        yield return info.BaseBoardModel;
        yield return info.SmbiosAssetTag;

        var cpuToken = ExtractCpuModelToken(info.CpuName);
        if (cpuToken is not null)
            yield return cpuToken;

        var biosToken = ExtractBiosSearchToken(info.BiosVersion);
        if (biosToken is not null)
            yield return biosToken;
    }

    /// <summary>
    /// Rejects blank text, the not-read marker 未取得, and anything OfficialSpecLookupService reports
    /// as a generic placeholder.
    /// </summary>
    internal static bool IsUsable(string? value)
        => !string.IsNullOrWhiteSpace(value)
           && value != "未取得"
           && !OfficialSpecLookupService.IsGenericPlaceholder(value);

    /// <summary>
    /// Unknown method codes pass through unchanged, and null becomes empty.
    /// </summary>
    public static string FormatSearchMethodLabel(string? searchMethod) => searchMethod switch
    {
        "cpu_broad" => "ミニPCメーカー横断検索",
        "cpu_token" => "CPU型番検索",
        "bios_token" => "BIOS識別子検索",
        "smbios" => "SMBIOS型番検索",
        _ => searchMethod ?? "",
    };

    /// <summary>
    /// Returns empty when there is no term. E.g. term 5800H with cpu_token gives 検索語:
    /// 5800H（CPU型番検索）, and an empty method label drops the parentheses.
    /// </summary>
    public static string FormatSearchMetaLine(string? searchTerm, string? searchMethod)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return "";

        var method = FormatSearchMethodLabel(searchMethod);
        return string.IsNullOrWhiteSpace(method)
            ? $"検索語: {searchTerm}"
            : $"検索語: {searchTerm}（{method}）";
    }

    /// <summary>
    /// Filters blanks, 未取得, placeholders, weak values and case-insensitive duplicates, then stores
    /// the trimmed value.
    /// </summary>
    private static void AddSearchTerm(string? value, List<string> terms)
    {
        if (string.IsNullOrWhiteSpace(value) || value == "未取得")
            return;

        if (OfficialSpecLookupService.IsGenericPlaceholder(value))
            return;

        if (IsWeakSearchTerm(value))
            return;

        if (terms.Any(t => t.Equals(value, StringComparison.OrdinalIgnoreCase)))
            return;

        terms.Add(value.Trim());
    }

    /// <summary>
    /// Used for wildcard variants. It filters blanks, 未取得, weak values and duplicates, without the
    /// placeholder check.
    /// </summary>
    private static void AddWeakSearchTerm(string? value, List<string> terms)
    {
        if (string.IsNullOrWhiteSpace(value) || value == "未取得")
            return;

        if (IsWeakSearchTerm(value))
            return;

        if (terms.Any(t => t.Equals(value, StringComparison.OrdinalIgnoreCase)))
            return;

        terms.Add(value.Trim());
    }

    private static void AddStrongSearchTerm(string? value, List<string> strong)
    {
        if (string.IsNullOrWhiteSpace(value) || value == "未取得")
            return;

        if (OfficialSpecLookupService.IsGenericPlaceholder(value))
            return;

        if (IsWeakSearchTerm(value))
            return;

        if (strong.Any(t => t.Equals(value, StringComparison.OrdinalIgnoreCase)))
            return;

        strong.Add(value.Trim());
    }
}
