/*
 * Parses serialized report bytes into a JsonNode and evaluates it against the JSON Schema embedded
 * in the assembly. It throws ExternalApiSchemaValidationException on any failure. Malformed JSON
 * maps to the serialization-failed code. A literal null document and any schema violation map to
 * the validation-failed code. The schema is loaded lazily on first use and shared by every call.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Json.Schema;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Validates UTF-8 bytes against the external export JSON Schema API v1 using JsonSchema.Net.
/// </summary>
public static class ExternalApiJsonSchemaValidator
{
    private const string EmbeddedSchemaResourceName = "PelreNix.Assessment.ExternalApi.Schema.PelreNix_ExternalApiSchema_v1.json";

    /// <summary>
    /// Lazy defaults to thread-safe execution and caches an exception from the loader, so a missing
    /// resource fails every later Validate call the same way.
    /// </summary>
    private static readonly Lazy<JsonSchema> ContractSchema = new(LoadEmbeddedSchema);
    private static readonly object ValidationSync = new();

    /// <summary>Validates serialized DTO JSON against embedded external contract schema.</summary>
    public static void Validate(byte[] utf8Json)
    {
        ArgumentNullException.ThrowIfNull(utf8Json);

        JsonNode? instance;
        try
        {
            instance = JsonNode.Parse(utf8Json);
        }
        catch (JsonException)
        {
            throw new ExternalApiSchemaValidationException("ExternalApiSerializationFailed");
        }

        // A document that is just the literal null parses to a null node and is rejected here.
        if (instance == null)
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");

        EvaluationResults result;
        // Evaluation of the shared schema instance runs under a lock, so concurrent callers are
        // validated one at a time.
        lock (ValidationSync)
        {
            result = ContractSchema.Value.Evaluate(
                JsonSerializer.SerializeToElement(instance),
                new EvaluationOptions { OutputFormat = OutputFormat.List });
        }

        if (!result.IsValid)
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
    }

    /// <summary>Returns embedded schema for test use.</summary>
    internal static JsonSchema LoadEmbeddedSchemaForTesting()
        => LoadEmbeddedSchema();

    private static JsonSchema LoadEmbeddedSchema()
    {
        var assembly = typeof(ExternalApiJsonSchemaValidator).Assembly;

        // A missing resource is a build or packaging error, so it throws InvalidOperationException
        // instead of a validation exception.
        using var stream = assembly.GetManifestResourceStream(EmbeddedSchemaResourceName)
                           ?? throw new InvalidOperationException($"Embedded external API schema resource not found: {EmbeddedSchemaResourceName}");
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return JsonSchema.FromText(reader.ReadToEnd());
    }
}
