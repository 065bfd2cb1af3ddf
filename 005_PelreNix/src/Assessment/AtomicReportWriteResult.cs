/*
 * Immutable outcome of an atomic report write: either Success with the final path or Failed with
 * an error code string. Instances are created only through the two factory methods.
 */
namespace PelreNix.Assessment;

public sealed class AtomicReportWriteResult
{
    private AtomicReportWriteResult(ReportFileStatus status, string? finalPath, string? errorCode)
    {
        Status = status;
        FinalPath = finalPath;
        ErrorCode = errorCode;
    }

    public ReportFileStatus Status { get; }

    public string? FinalPath { get; }

    public string? ErrorCode { get; }

    public bool IsSuccess => Status == ReportFileStatus.Success;

    public static AtomicReportWriteResult Success(string finalPath) => new(ReportFileStatus.Success, finalPath, null);

    public static AtomicReportWriteResult Failure(string errorCode) => new(ReportFileStatus.Failed, null, errorCode);
}
