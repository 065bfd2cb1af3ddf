/*
 * Loads the embedded report string tables and checks format templates for the resolver. Japanese
 * is the required table, and a missing or unloadable one throws
 * LocalizationResourceCorruptException. For other languages English is tried first and then
 * Japanese, and the exception names en-US if both fail. Placeholder indices must start at 0 and
 * run without gaps, and the argument count must equal the number of distinct indices.
 */
using System.Collections.Frozen;
using System.Globalization;
using System.Text.RegularExpressions;

using PelreNix.Assessment;

namespace PelreNix.Reporting;

public sealed partial class DiagnosticReportTextResolver
{
    /// <summary>
    /// Matches only plain numeric placeholders such as {0}; braces holding anything besides digits
    /// are not matched.
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(@"\{(\d+)\}", RegexOptions.Compiled);

    internal static IReadOnlyDictionary<string, string> ResolveJapaneseRequired()
    {
        if (EmbeddedReportStringsLoader.TryLoadRequired("ja-JP",
                out var dictionary))
        {
            return dictionary;
        }

        throw new LocalizationResourceCorruptException("ja-JP");
    }

    /// <summary>
    /// For English the order is en-US, then ja-JP, so a missing English table still yields Japanese
    /// text rather than an error.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> ResolvePrimary(ReportLanguage language)
    {
        if (language == ReportLanguage.Japanese)
        {
            return ResolveJapaneseRequired();
        }

        if (EmbeddedReportStringsLoader.TryLoadRequired("en-US",
                out var english))
        {
            return english;
        }

        if (EmbeddedReportStringsLoader.TryLoadRequired("ja-JP",
                out var japanese))
        {
            return japanese;
        }

        throw new LocalizationResourceCorruptException("en-US");
    }

    /// <summary>
    /// Returns each distinct index once in ascending order, so "{1} {0} {1}" gives 0 and 1.
    /// </summary>
    internal static IReadOnlySet<int> GetPlaceholderIndices(string template)
    {
        var indices = new SortedSet<int>();
        foreach (Match match in PlaceholderPattern.Matches(template))
        {
            // The pattern guarantees digits, so parsing fails only when the number is too large
            // for int.
            if (!int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
            {
                throw new InvalidOperationException($"Invalid placeholder in template: {template}");
            }

            indices.Add(index);
        }

        return indices;
    }

    internal static void ValidateFormatArguments(ReportTextKey key, string template, int argumentCount)
    {
        var indices = GetPlaceholderIndices(template);
        if (indices.Count == 0)
        {
            if (argumentCount != 0)
            {
                throw new FormatException(
                    $"Placeholder count mismatch for {key}: expected 0, got {argumentCount}.");
            }

            return;
        }

        // "{0} {2}" has a max of 2 but no 1, so it throws; "{0} {1} {0}" passes this loop and then
        // needs exactly two arguments.
        var max = indices.Max();
        for (var expected = 0; expected <= max; expected++)
        {
            if (!indices.Contains(expected))
            {
                throw new InvalidOperationException(
                    $"Template for {key} contains a gap in placeholder indices: {template}");
            }
        }

        var expectedCount = indices.Count;
        if (argumentCount != expectedCount)
        {
            throw new FormatException(
                $"Placeholder count mismatch for {key}: expected {expectedCount}, got {argumentCount}.");
        }
    }

    /// <summary>
    /// Blank or whitespace entries count as missing, so the caller moves on to the next table.
    /// </summary>
    private static bool TryResolve(
        string resourceKey,
        IReadOnlyDictionary<string, string> dictionary,
        out string value)
    {
        if (dictionary.TryGetValue(resourceKey, out var candidate) && !string.IsNullOrWhiteSpace(candidate))
        {
            value = candidate;
            return true;
        }

        value = string.Empty;
        return false;
    }
}
