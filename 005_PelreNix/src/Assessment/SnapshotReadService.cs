/*
 * Reads one saved snapshot file: schema version 2 becomes a validated V2 document, a file with no
 * or an older schema version becomes a legacy V1 view (the shape SnapshotEngine saves), and anything
 * unreadable a failure result.
 */
using System.IO;
using System.Text.Json;
using PelreNix.Contracts;

namespace PelreNix.Assessment;

public sealed class SnapshotReadService : ISnapshotDocumentReader
{
    public SnapshotReadResult Read(string sourcePath)
    {
        // A blank path and a path that does not exist both report NotFound; a null path is passed
        // on as an empty string, so the failure result always carries a non-null path.
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
            return SnapshotReadResult.Failure(SnapshotReadStatus.NotFound, sourcePath ?? "");

        var json = File.ReadAllText(sourcePath);
        int? schemaVersion;
        try
        {
            // Trailing commas and comments are accepted, so lightly hand-edited files still parse.
            // The parsed document is disposed when the try block exits, so every use of root,
            // including the legacy read, must stay inside it.
            using var parsed = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = parsed.RootElement;
            // A top-level array or scalar is Corrupt rather than legacy, because the legacy reader
            // needs named properties.
            if (root.ValueKind != JsonValueKind.Object)
                return SnapshotReadResult.Failure(SnapshotReadStatus.Corrupt, sourcePath);
            // The lookup is case-sensitive on "SchemaVersion". If it is missing, the file is
            // legacy. A number that fits in an int is taken. A string, a fraction such as 2.5, or
            // an out-of-range number is InvalidSchemaVersion.
            if (!root.TryGetProperty(nameof(SnapshotV2Document.SchemaVersion), out var version))
                schemaVersion = null;
            else if (version.ValueKind == JsonValueKind.Number && version.TryGetInt32(out var number))
                schemaVersion = number;
            else
                return SnapshotReadResult.Failure(SnapshotReadStatus.InvalidSchemaVersion, sourcePath);

            // A missing version or one below the current version gives the legacy view, which
            // keeps the original number (null when missing); a version above the current one fails
            // as UnsupportedSchema.
            if (schemaVersion is null or < SnapshotV2Document.CurrentSchemaVersion)
                return SnapshotReadResult.FromLegacyV1(ReadLegacy(root, sourcePath, schemaVersion), sourcePath, schemaVersion);
            if (schemaVersion != SnapshotV2Document.CurrentSchemaVersion)
                return SnapshotReadResult.Failure(SnapshotReadStatus.UnsupportedSchema, sourcePath, schemaVersion);

            // A type mismatch inside the document throws JsonException and is reported below as
            // Corrupt.
            var document = root.Deserialize<SnapshotV2Document>(SnapshotJsonSerializerOptions.Create());
            if (document is null)
                return SnapshotReadResult.Failure(SnapshotReadStatus.Corrupt, sourcePath, schemaVersion);
            // Only the InvalidPrimaryStatus code gets its own status; every other validator code
            // becomes InvalidDocument, with the code kept for detail.
            if (!SnapshotV2DocumentValidator.TryValidateLiveDocumentCore(document, out var errorCode))
                return SnapshotReadResult.Failure(
                    errorCode == "InvalidPrimaryStatus" ? SnapshotReadStatus.InvalidPrimaryStatus : SnapshotReadStatus.InvalidDocument,
                    sourcePath, schemaVersion, errorCode);
            return SnapshotReadResult.FromV2(document, sourcePath);
        }
        catch (JsonException)
        {
            // Parse and deserialize errors carry no schema version, since it may not have been
            // read yet.
            return SnapshotReadResult.Failure(SnapshotReadStatus.Corrupt, sourcePath);
        }
    }

    /// <summary>
    /// Only a few top-level strings are read; missing or non-string properties become empty
    /// strings, never failures.
    /// </summary>
    private static LegacySnapshotView ReadLegacy(JsonElement root, string sourcePath, int? schemaVersion)
    {
        string Text(string name) =>
            root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() ?? "" : "";

        // Only the two exact known health texts map to Good and ReviewRecommended. Any other text,
        // including an empty one, is NotEvaluated, while the raw text is kept alongside.
        var healthText = Text("HealthStatus");
        return new LegacySnapshotView
        {
            LegacyHealthStatus = healthText switch
            {
                "良好" => LegacySnapshotHealthStatus.Good,
                "確認推奨" => LegacySnapshotHealthStatus.ReviewRecommended,
                _ => LegacySnapshotHealthStatus.NotEvaluated
            },
            LegacyHealthStatusText = healthText,
            Id = Text("Id"),
            Label = Text("Label"),
            CreatedAt = Text("SavedAt"),
            SourcePath = sourcePath,
            OriginalSchemaVersion = schemaVersion
        };
    }
}
