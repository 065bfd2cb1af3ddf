/*
 * Holds the immutable outcome of an HTML render. The private constructor allows only Success,
 * which carries markup and no error code, or Failure, which carries a status and an error code but
 * no markup.
 */
namespace PelreNix.Assessment;

public sealed class DiagnosticHtmlRenderResult
{
    private DiagnosticHtmlRenderResult(
        DiagnosticHtmlRenderStatus status,
        string? html,
        string? errorCode)
    {
        Status = status;
        Html = html;
        ErrorCode = errorCode;
    }

    public DiagnosticHtmlRenderStatus Status { get; }

    public string? Html { get; }

    public string? ErrorCode { get; }

    public bool IsSuccess => Status == DiagnosticHtmlRenderStatus.Success;

    public static DiagnosticHtmlRenderResult Success(string html) =>
        new(DiagnosticHtmlRenderStatus.Success, html, null);

    /// <summary>
    /// Html is null on this path, so callers should check IsSuccess before reading it.
    /// </summary>
    public static DiagnosticHtmlRenderResult Failure(DiagnosticHtmlRenderStatus status, string errorCode) =>
        new(status, null, errorCode);
}
