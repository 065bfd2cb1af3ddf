/*
 * Walks serialized report JSON recursively and throws ExternalApiPrivacyException on the first
 * forbidden item it finds. Each element's path is built from "$", adding ".name" for properties
 * and "[i]" for array items. An element fails if its path is on the exact-path list, if any
 * property name anywhere is on the forbidden-name set, or if a string value contains identifier
 * keywords, a MAC address, a network-style IPv4 address or a Windows drive path. Strings under id
 * and timestamp keys skip the value scan. ValidateDto serializes first, so it checks the exact
 * bytes that would be published.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Rejects forbidden field names and high-risk values before external API output.
/// </summary>
public static class ExternalApiPrivacyValidator
{
    /// <summary>
    /// Compared ordinally against the path of every element visited, so any value at one of these
    /// locations fails, whatever its content.
    /// </summary>
    private static readonly string[] ForbiddenExactPaths =
    [
        "$.storage.serial",
        "$.hardware.serial",
        "$.identityHash",
        "$.productKey",
        "$.metadata.sourcePath",
        "$.exception.stackTrace",
        "$.windows.username",
    ];

    /// <summary>
    /// Matches six hex pairs separated by colons or hyphens, for example "0a:1b:2c:3d:4e:5f",
    /// anywhere in the text.
    /// </summary>
    private static readonly Regex MacPattern = new(
        @"\b([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}\b",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Four dotted octets in the range 0–255 bounded by word breaks. A match alone is not enough to
    /// reject; LooksLikeNetworkAddress decides.
    /// </summary>
    private static readonly Regex IPv4Pattern = new(
        @"\b(?:(?:25[0-5]|2[0-4]\d|[01]?\d?\d)\.){3}(?:25[0-5]|2[0-4]\d|[01]?\d?\d)\b",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a drive letter, a colon, a backslash and a run of non-space characters. The scan
    /// runs on the unescaped string, so the JSON text "C:\\x" is seen as C:\x and matches.
    /// </summary>
    private static readonly Regex WindowsPathPattern = new(
        @"[A-Za-z]:\\[^\s""]+",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Case-insensitive, and checked for every object at every depth. Display-text keys such as
    /// "message", "title" or "label" are therefore rejected anywhere in the output, not just under
    /// a specific section.
    /// </summary>
    private static readonly HashSet<string> ForbiddenPropertyNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "serial",
        "productKey",
        "productId",
        "machineGuid",
        "deviceId",
        "identityHash",
        "systemDriveIdentity",
        "stackTrace",
        "message",
        "title",
        "description",
        "targetComponent",
        "previousDisplay",
        "currentDisplay",
        "deltaDisplay",
        "historicalExplanation",
        "label",
        "sourceLabel",
        "measurementCondition",
    };

    /// <summary>Validates serialized DTO for forbidden content.</summary>
    public static void ValidateDto(ExternalApiReportDto dto)
    {
        // The DTO is serialized to text and parsed back, so the scan sees exactly what the
        // serializer emits.
        using var document = JsonDocument.Parse(
            ExternalApiJsonSerializer.SerializeToString(dto),
            new JsonDocumentOptions());
        ValidateJson(document);
    }

    /// <summary>Validates serialized UTF-8 JSON for forbidden content.</summary>
    public static void ValidateJson(JsonDocument document)
    {
        var root = document.RootElement;
        // A root that is an array or a scalar is rejected outright.
        if (root.ValueKind != JsonValueKind.Object)
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");

        ScanElement(root, path: "$");
    }

    /// <summary>Validates serialized UTF-8 bytes for forbidden content.</summary>
    public static void ValidateBytes(byte[] utf8Json)
    {
        using var document = JsonDocument.Parse(utf8Json, new JsonDocumentOptions());
        ValidateJson(document);
    }

    private static void ScanElement(JsonElement element, string path)
    {
        // The path is checked before the element's kind, so objects, arrays and scalars at a
        // forbidden path all fail.
        if (ForbiddenExactPaths.Contains(path, StringComparer.Ordinal))
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");

        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    if (ForbiddenPropertyNames.Contains(property.Name))
                        throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
                    // The name is appended without escaping, so the path for the metadata snapshot
                    // id is "$.metadata.snapshotId".
                    ScanElement(property.Value, $"{path}.{property.Name}");
                }
                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    ScanElement(item, $"{path}[{index}]");
                    index++;
                }
                break;
            case JsonValueKind.String:
                // Only strings are scanned for content; numbers, booleans and nulls pass without a
                // value check.
                var text = element.GetString() ?? string.Empty;
                if (ShouldScanStringValue(path) && ContainsForbiddenValue(text))
                    throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
                break;
        }
    }

    /// <summary>
    /// The exemption is matched by path suffix, so any property with one of these names at any
    /// depth skips the value scan. This covers both "$.generatedAt" and "$.metadata.generatedAt".
    /// </summary>
    private static bool ShouldScanStringValue(string path)
    {
        if (path.EndsWith(".reportId", StringComparison.Ordinal)
            || path.EndsWith(".snapshotId", StringComparison.Ordinal)
            || path.EndsWith(".previousSnapshotId", StringComparison.Ordinal)
            || path.EndsWith(".appVersion", StringComparison.Ordinal)
            || path.EndsWith(".diagnosedAt", StringComparison.Ordinal)
            || path.EndsWith(".generatedAt", StringComparison.Ordinal)
            || path.EndsWith(".evaluatedAt", StringComparison.Ordinal)
            || path.EndsWith(".sourceSavedAt", StringComparison.Ordinal)
            || path.EndsWith(".previousSavedAt", StringComparison.Ordinal))
        {
            return false;
        }

        return true;
    }

    private static bool ContainsForbiddenValue(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;

        // These are case-insensitive substring tests, so "systemdriveidentity: x" also fails.
        if (text.Contains("IdentityHash", StringComparison.OrdinalIgnoreCase)
            || text.Contains("SystemDriveIdentity", StringComparison.OrdinalIgnoreCase)
            || text.Contains("MachineGuid", StringComparison.OrdinalIgnoreCase)
            || text.Contains("ProductKey", StringComparison.OrdinalIgnoreCase)
            || text.Contains("StackTrace", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (MacPattern.IsMatch(text) || LooksLikeNetworkAddress(text))
            return true;

        if (WindowsPathPattern.IsMatch(text))
            return true;

        return false;
    }

    private static bool LooksLikeNetworkAddress(string text)
    {
        if (!IPv4Pattern.IsMatch(text))
            return false;

        if (SemVerLikePattern.IsMatch(text) && !PrivateIPv4Pattern.IsMatch(text))
            return false;

        return true;
    }

    /// <summary>
    /// Anchored to the whole string, so it exempts only values that are entirely four dotted digit
    /// groups, and none of those in a private, loopback or link-local range.
    /// </summary>
    private static readonly Regex SemVerLikePattern = new(
        @"^\d+\.\d+\.\d+\.\d+$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// The first groups of a private, loopback or link-local IPv4 address, which a lone address
    /// such as a DNS server's keeps forbidden.
    /// </summary>
    private static readonly Regex PrivateIPv4Pattern = new(
        @"^(?:10|127|192\.168|169\.254|172\.(?:1[6-9]|2\d|3[01]))\.",
        RegexOptions.CultureInvariant);
}
