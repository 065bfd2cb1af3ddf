/*
 * Builds the JSON settings used to read and write snapshots. Property names must match exactly,
 * nulls are left out on write, and comments and trailing commas are tolerated on read. Enums are
 * written by their declared member names, and numeric enum values are refused.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelreNix.Assessment;

/// <summary>
/// Canonical <see cref="JsonSerializerOptions"/> for the snapshot persistence layer.
/// Enums are written as strings and integer enum values are rejected; null values are
/// omitted when writing. Payloads that omit nullable fields fall back to the model
/// defaults when read.
/// </summary>
public static class SnapshotJsonSerializerOptions
{
    /// <summary>
    /// Returns a new options instance tuned for snapshot persistence.
    /// Each call builds a fresh instance so callers cannot accidentally mutate the
    /// shared options other threads might be using.
    /// </summary>
    public static JsonSerializerOptions Create(bool indented = false)
    {
        // A null naming policy keeps enum member names unchanged. A numeric enum value in the
        // input makes deserialization throw JsonException.
        return new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = false,
            WriteIndented = indented,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters =
            {
                new JsonStringEnumConverter(namingPolicy: null, allowIntegerValues: false)
            }
        };
    }
}
