/*
 * Stable string codes for external API failures. Each value is its constant's name with
 * ExternalApi in front; MappingFailed, for example, holds ExternalApiMappingFailed.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// 外部 API の失敗コード。
/// </summary>
public static class ExternalApiErrorCodes
{
    public const string MappingFailed = "ExternalApiMappingFailed";
    public const string SerializationFailed = "ExternalApiSerializationFailed";
    public const string SchemaValidationFailed = "ExternalApiSchemaValidationFailed";
    public const string PrivacyViolation = "ExternalApiPrivacyViolation";
    public const string UnsupportedProfile = "ExternalApiUnsupportedProfile";
    public const string UnsupportedVersion = "ExternalApiUnsupportedVersion";
}
