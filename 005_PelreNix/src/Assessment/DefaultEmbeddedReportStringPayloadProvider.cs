/*
 * Default payload provider for EmbeddedReportStringsLoader. It reads the assembly's manifest
 * resource named after the language's payload kind ("JaJpJson" for ja-JP, "EnUsJson" for en-US)
 * and returns its text as is. A language without such a resource has no payload, so null is
 * returned.
 */
using System.IO;
using System.Text;

namespace PelreNix.Assessment;

internal sealed class DefaultEmbeddedReportStringPayloadProvider : IEmbeddedReportStringPayloadProvider
{
    public string GetJson(string bcp47)
    {
        var kind = bcp47 switch
        {
            "ja-JP" => "JaJpJson",
            "en-US" => "EnUsJson",
            _ => null
        };
        if (kind is null)
            return null;

        var assembly = typeof(DefaultEmbeddedReportStringPayloadProvider).Assembly;
        var name = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n == kind || n.EndsWith("." + kind, StringComparison.Ordinal));
        using var stream = name is null ? null : assembly.GetManifestResourceStream(name);
        if (stream is null)
            return null;

        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }
}
