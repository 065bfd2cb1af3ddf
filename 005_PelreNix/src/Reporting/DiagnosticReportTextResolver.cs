/*
 * Returns report text for a language by looking a key up in a primary table. For non-Japanese
 * languages it falls back to the Japanese table when the primary lacks the key. Format adds
 * placeholder validation before invariant-culture formatting.
 */
using System.Collections.Frozen;
using System.Globalization;

using PelreNix.Assessment;

namespace PelreNix.Reporting;

public sealed partial class DiagnosticReportTextResolver : IDiagnosticReportTextResolver
{
    private readonly IReadOnlyDictionary<string, string> _primary;
    private readonly IReadOnlyDictionary<string, string> _japaneseFallback;

    /// <summary>
    /// Loads both tables here, so a corrupt or missing Japanese table fails construction even for
    /// English.
    /// </summary>
    public DiagnosticReportTextResolver(ReportLanguage language)
        : this(language, ResolvePrimary(language), ResolveJapaneseRequired())
    {
    }

    /// <summary>
    /// Takes ready tables instead of loading embedded resources.
    /// </summary>
    internal DiagnosticReportTextResolver(
        ReportLanguage language,
        IReadOnlyDictionary<string, string> primary,
        IReadOnlyDictionary<string, string> japaneseFallback)
    {
        Language = language;
        _primary = primary;
        _japaneseFallback = japaneseFallback;
    }

    public ReportLanguage Language { get; }

    public string Get(ReportTextKey key)
    {
        var resourceKey = key.ToResourceKey();
        if (TryResolve(resourceKey, _primary, out var value))
        {
            return value;
        }

        // For Japanese the primary already is the Japanese table, so the second lookup is skipped;
        // a key that is blank in both tables throws.
        if (Language != ReportLanguage.Japanese && TryResolve(resourceKey, _japaneseFallback, out value))
        {
            return value;
        }

        throw new LocalizationKeyMissingException(resourceKey, Language);
    }

    /// <summary>
    /// Throws FormatException when args does not match the template's distinct placeholder count,
    /// before string.Format runs.
    /// </summary>
    public string Format(ReportTextKey key, params object[] args)
    {
        var template = Get(key);
        ValidateFormatArguments(key, template, args.Length);
        return string.Format(CultureInfo.InvariantCulture, template, args);
    }
}
