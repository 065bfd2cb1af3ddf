/*
 * Rewrites report text before it goes into a PDF. It swaps a fixed set of symbols, full-width
 * punctuation and the ideographic space for ASCII characters or the words 度 and 注, using one
 * ordinal Replace after another; all other characters are left as they are.
 */
using System;

namespace PelreNix.Assessment;

/// <summary>
/// PDF 出力専用のテキスト正規化。
/// フォントで表示できない可能性のある記号を、表示可能な文字へ置き換える。
/// </summary>
internal static class DiagnosticPdfTextNormalizer
{
    /// <summary>
    /// Each Replace runs over the whole string in turn, so "CPU：45℃ → 50℃" becomes "CPU:45度 -&gt;
    /// 50度". No replacement produces text that a later step matches, so reordering the steps does
    /// not change the result.
    /// </summary>
    public static string ForPdf(string text)
    {
        // An empty string is returned unchanged and skips every Replace.
        if (string.IsNullOrEmpty(text))
        {
            // Null comes back as an empty string, so the result is never null.
            return text ?? string.Empty;
        }

        // 温度単位の記号を「度」表記へ置き換える
        return text
            .Replace("℃", "度", StringComparison.Ordinal)
            .Replace("℉", "度F", StringComparison.Ordinal)
            .Replace("°C", "度", StringComparison.Ordinal)
            .Replace("°F", "度F", StringComparison.Ordinal)
            // U+25B3 は「注」へ置き換える
            .Replace("△", "注", StringComparison.Ordinal)
            // 矢印は ASCII の -> へ
            .Replace("→", "->", StringComparison.Ordinal)
            // 箇条書き記号・ダッシュ系はハイフンへ
            .Replace("•", "-", StringComparison.Ordinal)
            .Replace("—", "-", StringComparison.Ordinal)
            .Replace("−", "-", StringComparison.Ordinal)
            // 乗算記号は x へ
            .Replace("×", "x", StringComparison.Ordinal)
            // 全角記号を ASCII へ
            .Replace("％", "%", StringComparison.Ordinal)
            .Replace("：", ":", StringComparison.Ordinal)
            .Replace("\u3000", " ", StringComparison.Ordinal)
            .Replace("～", "~", StringComparison.Ordinal)
            .Replace("–", "-", StringComparison.Ordinal)
            .Replace("―", "-", StringComparison.Ordinal)
            // 全角角括弧は ASCII の角括弧へ
            .Replace("［", "[", StringComparison.Ordinal)
            .Replace("］", "]", StringComparison.Ordinal)
            // 句読点は ASCII へ
            .Replace("、", ",", StringComparison.Ordinal)
            .Replace("。", ".", StringComparison.Ordinal)
            // 米印と中点
            .Replace("※", "注:", StringComparison.Ordinal)
            .Replace("・", "-", StringComparison.Ordinal);
    }
}
