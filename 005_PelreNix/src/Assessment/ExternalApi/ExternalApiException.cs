/*
 * Carries a machine-readable error code with every external API failure, with one subclass for
 * each failing stage (mapping, privacy and schema validation), each with its own default code.
 */
namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// 外部 API 変換・検証・エクスポート失敗の基底例外。
/// </summary>
public class ExternalApiException : Exception
{
    /// <summary>
    /// With only a code, the code also becomes the exception message.
    /// </summary>
    public ExternalApiException(string errorCode)
        : base(errorCode)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Lets the message text differ from the code, which stays available in ErrorCode.
    /// </summary>
    public ExternalApiException(string errorCode, string message)
        : base(message)
    {
        ErrorCode = errorCode;
    }

    public string ErrorCode { get; }
}

public sealed class ExternalApiMappingException : ExternalApiException
{
    public ExternalApiMappingException(string errorCode = "ExternalApiMappingFailed")
        : base(errorCode)
    {
    }
}

public sealed class ExternalApiPrivacyException : ExternalApiException
{
    public ExternalApiPrivacyException(string errorCode = "ExternalApiPrivacyViolation")
        : base(errorCode)
    {
    }
}

public sealed class ExternalApiSchemaValidationException : ExternalApiException
{
    public ExternalApiSchemaValidationException(string errorCode = "ExternalApiSchemaValidationFailed")
        : base(errorCode)
    {
    }
}
