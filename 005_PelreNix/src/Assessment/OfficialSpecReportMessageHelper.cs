/*
 * Turns official-spec messages into report text and spots the case where no maker name could be
 * found, by searching for the white-label prefix constant anywhere in the message. Messages with
 * that marker become a short fixed value in report cells. Detail text gets no-break spaces so the
 * sentence ending does not wrap awkwardly.
 */
namespace PelreNix.Assessment;

internal static class OfficialSpecReportMessageHelper
{
    public const string WhiteLabelManufacturerMissPrefix = "本体・基板・製品情報ともにメーカー名が判別できませんでした";
    public const string WhiteLabelShortValue = "未取得（メーカー名未判別）";

    /// <summary>
    /// This is an ordinal substring search, not a prefix test, so the marker matches wherever it
    /// appears. Null, empty or whitespace input never matches.
    /// </summary>
    public static bool IsWhiteLabelManufacturerMiss(string? message)
    {
        return !string.IsNullOrWhiteSpace(message)
            && message.Contains(WhiteLabelManufacturerMissPrefix, StringComparison.Ordinal);
    }

    public static string FormatReportValue(string? message)
    {
        if (IsWhiteLabelManufacturerMiss(message))
            return WhiteLabelShortValue;
        return message ?? string.Empty;
    }

    public static string FormatReportDetailDescription(string? message)
    {
        return PreventAwkwardLineBreaks(message);
    }

    /// <summary>
    /// メーカー最大メモリの基準見出しと説明を返す。
    /// </summary>
    public static (string Basis, string Description) ResolvePcMakerMaxMemoryInformational(string? memoryOfficialMessage)
    {
        // There are three outcomes: a white-label miss gets its own heading plus the message with
        // no-break spaces, any other non-blank message is kept as is, and blank or null gets a
        // fixed fallback description.
        if (IsWhiteLabelManufacturerMiss(memoryOfficialMessage))
        {
            return (
                "PCメーカー情報未判別",
                FormatReportDetailDescription(memoryOfficialMessage ?? string.Empty));
        }

        if (!string.IsNullOrWhiteSpace(memoryOfficialMessage))
            return ("PCメーカー公式最大メモリ未確認", memoryOfficialMessage);

        return ("PCメーカー公式最大メモリ未確認", "PCメーカー公式の最大メモリ情報がありません。");
    }

    public static bool IsDuplicateOfficialSpecStorageMessage(SystemInfo info)
    {
        if (string.IsNullOrWhiteSpace(info.OfficialSpecMessage))
            return false;

        // This returns true only when the memory message already carries the marker and the
        // storage message does too; in every other case it returns false.
        if (IsWhiteLabelManufacturerMiss(info.MemoryOfficialMessage))
            return IsWhiteLabelManufacturerMiss(info.OfficialSpecMessage)
                   || info.OfficialSpecMessage.Contains(WhiteLabelManufacturerMissPrefix, StringComparison.Ordinal);
        return false;
    }

    /// <summary>
    /// 「ありませんでした」付近で折り返されないようノーブレークスペースを挿入
    /// </summary>
    private static string PreventAwkwardLineBreaks(string? message)
    {
        // Order matters because the second pattern is contained in the first. Doing the longer
        // phrase first leaves it with a space after its third character, so the second Replace no
        // longer matches it and only bare occurrences get the space before their last two
        // characters.
        return message!
            .Replace("もありませんでした", "もあり\u00A0ませんでした", StringComparison.Ordinal)
            .Replace("ありませんでした", "ありません\u00A0でした", StringComparison.Ordinal);
    }
}
