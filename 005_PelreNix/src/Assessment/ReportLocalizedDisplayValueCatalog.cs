/*
 * Translates fixed Japanese placeholder words and stored detail descriptions into texts for the
 * chosen language at output time. Display values go through an exact lookup after trimming. Detail
 * descriptions go through a fixed priority chain that also consults the hardware detail catalog.
 */
using System;
using System.Collections.Generic;

namespace PelreNix.Assessment;

/// <summary>
/// レポート出力直前で、プレースホルダー語・項目説明を
/// 言語別の ReportTextKey に解決するカタログ。
/// 保存時には出力言語で文言を焼き込まない。
/// </summary>
internal static class ReportLocalizedDisplayValueCatalog
{
    /// <summary>
    /// Keys are compared ordinally after the caller trims the value, so only the whole word
    /// matches. A longer phrase that contains one of these words is not translated.
    /// </summary>
    private static readonly Dictionary<string, ReportTextKey> KnownJapaneseLiterals =
        new(StringComparer.Ordinal)
        {
            ["未取得"] = ReportTextKey.DisplayValue_NotAcquired,
            ["未計測"] = ReportTextKey.DisplayValue_NotMeasured,
            ["なし"] = ReportTextKey.DisplayValue_None,
            ["不明"] = ReportTextKey.Common_Unknown,
            ["取得不可"] = ReportTextKey.DisplayValue_Unavailable,
            ["利用不可"] = ReportTextKey.DisplayValue_NotUsable,
            ["計測不可"] = ReportTextKey.DisplayValue_MeasurementUnavailable,
            ["保存情報なし"] = ReportTextKey.DisplayValue_NoSavedInformation,
        };

    private static readonly Dictionary<string, ReportTextKey> KnownJapaneseDescriptions =
        new(StringComparer.Ordinal)
        {
            ["Snapshot v1 に保存された情報です。"] = ReportTextKey.Legacy_Detail_SavedInfoDescription,
        };

    /// <summary>
    /// プレースホルダー語を、指定言語の表示テキストへ解決する。
    /// 固定日本語リテラルの完全一致（trim 後、大文字小文字区別）のみ対象とする。
    /// 該当なしまたは空文字は false。
    /// </summary>
    public static bool TryResolveDisplayValue(string? value, out ReportTextKey key)
    {
        // Callers must use the return value, because the out key has meaning only when it is true.
        key = ReportTextKey.Report_TitleSuffix;
        if (string.IsNullOrWhiteSpace(value)) return false;
        return KnownJapaneseLiterals.TryGetValue(value.Trim(), out key);
    }

    /// <summary>
    /// プレースホルダー語を言語別文言へ解決し、該当しなければ元の文字列をそのまま返す。
    /// HTML/CSV/PDF/JSON/ブラウザプレビューの全レンダラー共通の出力値文言経路。
    /// 出力値補完は「出力時」のみ行い、保存値には補完値を保存しない。
    /// </summary>
    public static string ResolveDisplayValue(IDiagnosticReportTextResolver resolver, string? value)
    {
        // Example: a listed word with surrounding spaces is translated, an unmatched value comes
        // back untrimmed, and null becomes an empty string.
        return TryResolveDisplayValue(value, out var key)
            ? resolver.Get(key)
            : value ?? string.Empty;
    }

    /// <summary>
    /// 保存済み詳細の説明文（Description）を言語別文言へ解決する。
    /// Legacy. Code 接頭辞 → 固定日本語説明の完全一致 →
    /// Code に対応する説明キー → 旧診断形式の説明 の優先順。部分一致・テンプレート化を行わない。
    /// </summary>
    public static string ResolveDescription(IDiagnosticReportTextResolver resolver, DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        // A code starting with Legacy. wins over every later rule, even when the hardware detail
        // catalog has a key for that code.
        if (!string.IsNullOrWhiteSpace(item.Code) && item.Code.StartsWith("Legacy.", StringComparison.Ordinal))
            return resolver.Get(ReportTextKey.Legacy_Detail_SavedInfoDescription);

        // This lookup uses the description exactly as stored, without trimming, unlike the
        // display-value lookup.
        if (!string.IsNullOrWhiteSpace(item.Description)
            && KnownJapaneseDescriptions.TryGetValue(item.Description, out var legacyDescriptionKey))
        {
            return resolver.Get(legacyDescriptionKey);
        }

        if (!string.IsNullOrWhiteSpace(item.Code)
            && ReportLocalizedHardwareDetailCatalog.TryGetDescriptionKey(item.Code, out var codeDescriptionKey))
        {
            return resolver.Get(codeDescriptionKey);
        }

        // In a legacy profile, a non-blank description that nothing above matched is replaced by
        // the generic saved-information text instead of being printed.
        if (isLegacyProfile && !string.IsNullOrWhiteSpace(item.Description))
            return resolver.Get(ReportTextKey.Legacy_Detail_SavedInfoDescription);

        // Otherwise the stored description is returned unchanged, whatever it holds.
        return item.Description;
    }
}
