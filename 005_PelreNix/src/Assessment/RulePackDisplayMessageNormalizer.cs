/*
 * Trims a rule-pack display message and replaces any message containing the MAK or KMS licence
 * phrase with fixed wording; blank input becomes an empty string.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Rule Pack から取得した表示用メッセージを正規化する。
/// </summary>
public static class RulePackDisplayMessageNormalizer
{
    public static string Normalize(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return "";
        }

        var trimmed = message.Trim();
        // The MAK check runs first, so a message containing both phrases gets the MAK wording.
        if (trimmed.Contains("MAKライセンス", StringComparison.Ordinal))
        {
            return "企業向けボリュームライセンスが検出されました。";
        }

        if (trimmed.Contains("KMSによるライセンス認証", StringComparison.Ordinal))
        {
            return "企業向けボリュームライセンス（KMS認証）が検出されました。";
        }

        return trimmed;
    }
}
