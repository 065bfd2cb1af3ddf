/*
 * Holds the fixed result of PDF rendering. Success carries the bytes with no error, and Failure
 * carries a status, error code and optional detail with no bytes. IsSuccess depends only on
 * Status.
 */
namespace PelreNix.Assessment;

public sealed class DiagnosticPdfRenderResult
{
    /// <summary>
    /// Private so that results come only from Success or Failure, which keeps bytes and an error
    /// code from being set together.
    /// </summary>
    private DiagnosticPdfRenderResult(
        DiagnosticPdfRenderStatus status,
        byte[]? pdfBytes,
        string? errorCode,
        string? errorDetail = null)
    {
        Status = status;
        PdfBytes = pdfBytes;
        ErrorCode = errorCode;
        ErrorDetail = errorDetail;
    }

    public DiagnosticPdfRenderStatus Status { get; }

    public byte[]? PdfBytes { get; }

    public string? ErrorCode { get; }

    public string? ErrorDetail { get; }

    public bool IsSuccess => Status == DiagnosticPdfRenderStatus.Success;

    public static DiagnosticPdfRenderResult Success(byte[] pdfBytes) =>
        new(DiagnosticPdfRenderStatus.Success, pdfBytes, null, null);

    public static DiagnosticPdfRenderResult Failure(
        DiagnosticPdfRenderStatus status,
        string errorCode,
        string? errorDetail = null) =>
        new(status, null, errorCode, errorDetail);
}
