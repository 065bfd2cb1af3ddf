/*
 * Loads report display strings from JSON text supplied by a payload provider, which can be
 * replaced for tests, and validates that text before exposing it as a read-only dictionary. The
 * exact-looking calls throw LocalizationResourceCorruptException on any defect, and the Try
 * variants report a defect as false. ReportLanguageCodec maps between ReportLanguage and
 * "ja-JP"/"en-US" codes, with Japanese as the fallback.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace PelreNix.Assessment;

internal static class EmbeddedReportStringsLoader
{
    private static readonly IEmbeddedReportStringPayloadProvider DefaultPayloadProvider = new DefaultEmbeddedReportStringPayloadProvider();

    /// <summary>
    /// AsyncLocal keeps an override visible only to the execution context that set it and the work
    /// flowing from it, so concurrent tests do not see each other's provider.
    /// </summary>
    private static readonly AsyncLocal<IEmbeddedReportStringPayloadProvider?> TestPayloadOverride = new();

    private static IEmbeddedReportStringPayloadProvider ActivePayloadProvider => TestPayloadOverride.Value ?? DefaultPayloadProvider;

    internal static void SetPayloadProviderForTesting(IEmbeddedReportStringPayloadProvider provider)
    {
        TestPayloadOverride.Value = provider;
    }

    /// <summary>
    /// A missing payload and a malformed payload both throw with the language code as the resource
    /// name, and no inner exception.
    /// </summary>
    public static IReadOnlyDictionary<string, string> LoadRequired(string bcp47)
    {
        if (TryLoadRequired(bcp47, out var dictionary))
        {
            return dictionary!;
        }

        throw new LocalizationResourceCorruptException(bcp47);
    }

    public static bool TryLoadRequired(string bcp47, out IReadOnlyDictionary<string, string>? dictionary)
    {
        dictionary = null;

        // A null payload means the language has no embedded resource and yields false without
        // parsing.
        var json = ActivePayloadProvider.GetJson(bcp47);
        if (json is null)
        {
            return false;
        }

        return TryParse(json, bcp47, out dictionary);
    }

    /// <summary>
    /// Succeeds only for a JSON object whose every value is a non-blank string and which has at
    /// least one entry, so {"a":" "}, {"a":1} and {} all throw.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> ParseRequired(string json, string sourceName)
    {
        try
        {
            using var document = JsonDocument.Parse(json);

            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new LocalizationResourceCorruptException(sourceName);
            }

            // Ordinal comparison makes keys case-sensitive, so "Title" and "title" are separate
            // entries.
            var result = new Dictionary<string, string>(StringComparer.Ordinal);

            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (property.Value.ValueKind != JsonValueKind.String)
                {
                    throw new LocalizationResourceCorruptException(sourceName);
                }

                var value = property.Value.GetString();

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new LocalizationResourceCorruptException(sourceName);
                }

                // If the parser passes a repeated name, the later value replaces the earlier one.
                result[property.Name] = value!;
            }

            if (result.Count == 0)
            {
                throw new LocalizationResourceCorruptException(sourceName);
            }

            return result;
        }
        catch (JsonException exception)
        {
            // Malformed JSON is rethrown under the same exception type, keeping the parser error
            // as the inner exception.
            throw new LocalizationResourceCorruptException(sourceName, exception);
        }
    }

    /// <summary>
    /// Only the corruption exception is turned into false; any other exception still propagates.
    /// </summary>
    internal static bool TryParse(string json, string sourceName, out IReadOnlyDictionary<string, string>? dictionary)
    {
        try
        {
            dictionary = ParseRequired(json, sourceName);
            return true;
        }
        catch (LocalizationResourceCorruptException)
        {
            dictionary = null;
            return false;
        }
    }

    public static IReadOnlyList<string> GetEmbeddedPayloadKinds()
    {
        return ["JaJpJson", "EnUsJson"];
    }

    /// <summary>
    /// Returns the raw text without validation, honoring any test override.
    /// </summary>
    internal static string? GetPayloadJson(string bcp47)
    {
        return ActivePayloadProvider.GetJson(bcp47);
    }
}

/// <summary>
/// 報告書表示文字列が正本に存在しない場合にスローする。
/// </summary>
public sealed class LocalizationKeyMissingException : Exception
{
    public LocalizationKeyMissingException(string resourceKey, ReportLanguage language)
        : base($"Localization key '{resourceKey}' is missing for language '{ReportLanguageCodec.ToBcp47(language)}'.")
    {
        ResourceKey = resourceKey;
        Language = language;
    }

    public string ResourceKey { get; }

    public ReportLanguage Language { get; }
}

/// <summary>
/// 正式 EXE に埋め込まれた多表現言語資源が破損または欠落している場合にスローする。
/// 外部資源・Windows表示言語・診断横断言語からのフォールバックは行わない。
/// </summary>
public sealed class LocalizationResourceCorruptException : Exception
{
    public LocalizationResourceCorruptException(string resourceName, Exception? innerException = null)
        : base($"Embedded report localization resource '{resourceName}' is corrupt or unavailable.", innerException)
    {
        ResourceName = resourceName;
    }

    public string ResourceName { get; }
}

public static class ReportLanguageCodec
{
    /// <summary>
    /// Only the exact, case-sensitive "en-US" selects English, so "en-us", null or any other text
    /// falls back to Japanese.
    /// </summary>
    public static ReportLanguage Parse(string? storedValue)
    {
        return storedValue switch
        {
            "en-US" => ReportLanguage.English,
            "ja-JP" => ReportLanguage.Japanese,
            null or "" => ReportLanguage.Japanese,
            _ => ReportLanguage.Japanese
        };
    }

    public static string ToBcp47(ReportLanguage language)
    {
        // Every value other than English maps to "ja-JP", so Parse(Serialize(x)) returns x for
        // both languages.
        return language == ReportLanguage.English ? "en-US" : "ja-JP";
    }

    public static string Serialize(ReportLanguage language)
    {
        return ToBcp47(language);
    }
}

public static class ReportTextKeyExtensions
{
    public static string ToResourceKey(this ReportTextKey key)
    {
        return ReportTextKeyResourceMap.ToResourceKey(key);
    }
}
