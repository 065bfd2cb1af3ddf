/*
 * Builds the QuestPDF text styles for report PDFs. Body sets 9 pt with Lato first and Noto Sans JP
 * second in the family list. Title, SectionTitle, Meta and Footer start from Body and change only
 * size, weight or colour. The two Latin variants start from the default style with Lato alone.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PelreNix.Assessment;

/// <summary>
/// QuestPDF の既定フォント名 Lato 上で Noto Sans JP をフォールバックに使う共通テキストスタイル。
/// </summary>
internal static class PdfTextStyle
{
    public static TextStyle Body() =>
        TextStyle.Default.FontFamily("Lato", "Noto Sans JP").FontSize(9);

    public static TextStyle Title() => Body().FontSize(14).SemiBold();

    public static TextStyle SectionTitle() => Body().FontSize(11).SemiBold();

    public static TextStyle Meta() => Body().FontSize(8).FontColor(Colors.Grey.Darken2);

    /// <summary>
    /// Lato のみを使う PDF 専用の軽量スタイル。
    /// </summary>
    public static TextStyle MetaLatin() =>
        TextStyle.Default.FontFamily("Lato").FontSize(8).FontColor(Colors.Grey.Darken2);

    public static TextStyle Footer() => Body().FontSize(7).FontColor(Colors.Grey.Medium);

    /// <summary>
    /// Lato のみを使う PDF 専用の軽量スタイル。
    /// </summary>
    public static TextStyle FooterLatin() =>
        TextStyle.Default.FontFamily("Lato").FontSize(7).FontColor(Colors.Grey.Medium);
}
