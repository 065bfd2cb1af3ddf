/*
 * Escapes text for HTML and builds links whose href only ever holds an absolute https URI; for any
 * other address only the escaped label text is emitted.
 */
namespace PelreNix.Assessment;

public static class DiagnosticHtmlEncoding
{
    public static string Escape(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        // The ampersand is replaced first so that entities added by later steps are not escaped
        // again; "<" becomes "&lt;", not "&amp;lt;".
        return text
            .Replace("&", "&amp;", System.StringComparison.Ordinal)
            .Replace("<", "&lt;", System.StringComparison.Ordinal)
            .Replace(">", "&gt;", System.StringComparison.Ordinal)
            .Replace("\"", "&quot;", System.StringComparison.Ordinal)
            .Replace("'", "&#39;", System.StringComparison.Ordinal);
    }

    /// <summary>
    /// href 属性に置くのは https スキームの絶対 URI のみとする。
    /// 不正・相対・http・javascript・data など https 以外は null を返す。
    /// </summary>
    public static string? TryGetSafeHttpsHref(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        if (!System.Uri.TryCreate(url.Trim(), System.UriKind.Absolute, out var uri))
        {
            return null;
        }

        if (!uri.Scheme.Equals(System.Uri.UriSchemeHttps, System.StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Returns the URI's normalized form, which may differ from the input text.
        return uri.ToString();
    }

    public static string BuildSafeLink(string? url, string? linkText)
    {
        var href = TryGetSafeHttpsHref(url);
        var label = Escape(linkText);
        if (href is null)
        {
            return label;
        }

        // The href is escaped again because the normalized URI text is placed inside a
        // double-quoted attribute.
        return $"<a href=\"{Escape(href)}\" rel=\"noopener noreferrer\">{label}</a>";
    }
}
