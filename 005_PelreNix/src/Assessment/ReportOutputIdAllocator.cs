/*
 * Names the files of one report run. ExpandFormats turns the requested formats into the set that
 * will be rendered: duplicates go, and either CSV kind brings the other, because one CSV render
 * produces both files. AllocateBaseId takes the request time as HG_Report_yyyyMMdd_HHmmss and, like
 * snapshot IDs, appends _001 to _999 until no final or temporary file of any expanded format
 * exists. GetFinalFileName adds the per-format suffix and extension to the base ID.
 */
using System.Globalization;
using System.IO;

namespace PelreNix.Assessment;

internal static class ReportOutputIdAllocator
{
    public static ReportFormatKind[] ExpandFormats(IReadOnlyList<ReportFormatKind> requestedFormats)
    {
        var formats = new HashSet<ReportFormatKind>(requestedFormats);
        if (formats.Contains(ReportFormatKind.CsvSummary) || formats.Contains(ReportFormatKind.CsvItems))
        {
            formats.Add(ReportFormatKind.CsvSummary);
            formats.Add(ReportFormatKind.CsvItems);
        }

        return formats.Order().ToArray();
    }

    /// <summary>Throws InvalidOperationException when every suffix for that second is taken.</summary>
    public static string AllocateBaseId(
        DateTimeOffset requestedAt,
        string outputDirectory,
        IReadOnlyList<ReportFormatKind> formats,
        Func<string, bool> fileExists)
    {
        var baseId = "HG_Report_" + requestedAt.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        if (IsFree(baseId))
            return baseId;

        for (var suffix = 1; suffix <= 999; suffix++)
        {
            var candidate = baseId + "_" + suffix.ToString("D3", CultureInfo.InvariantCulture);
            if (IsFree(candidate))
                return candidate;
        }

        throw new InvalidOperationException("No free report base ID for " + baseId + ".");

        bool IsFree(string id) => formats.All(format =>
        {
            var path = Path.Combine(outputDirectory, GetFinalFileName(id, format));
            return !fileExists(path) && !fileExists(path + ".tmp");
        });
    }

    public static string GetFinalFileName(string baseId, ReportFormatKind format) => format switch
    {
        ReportFormatKind.Html => baseId + ".html",
        ReportFormatKind.CsvSummary => baseId + "_summary.csv",
        ReportFormatKind.CsvItems => baseId + "_items.csv",
        ReportFormatKind.Pdf => baseId + ".pdf",
        ReportFormatKind.Json => baseId + ".json",
        _ => throw new ArgumentOutOfRangeException(nameof(format), format, null)
    };
}
