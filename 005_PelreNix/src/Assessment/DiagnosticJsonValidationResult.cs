/*
 * Holds the outcome of checking rendered JSON. Success sets IsValid with no error code, and
 * Failure clears IsValid and records the code; both stay fixed after creation.
 */
namespace PelreNix.Assessment;

/// <summary>
/// <see cref="DiagnosticJsonReportRenderer.Render(DiagnosticReportModel)"/> の出力を検査した結果。
/// </summary>
public sealed class DiagnosticJsonValidationResult
{
    public bool IsValid { get; init; }

    public string? ErrorCode { get; init; }

    public static DiagnosticJsonValidationResult Success() => new() { IsValid = true };

    public static DiagnosticJsonValidationResult Failure(string errorCode) =>
        new() { IsValid = false, ErrorCode = errorCode };
}
