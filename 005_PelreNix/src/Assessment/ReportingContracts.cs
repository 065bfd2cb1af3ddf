/*
 * Shared enums for a report run: the data source, the report profile, the file formats, each
 * file's outcome, the overall generation status, section availability and the export screen kind.
 * The first member of each enum is its default value.
 */
namespace PelreNix.Assessment;

public enum ReportSourceKind
{
    LiveSession,
    SnapshotV2,
    LegacySnapshotV1,
    UnsupportedSnapshot,
    InvalidSnapshot,
}

public enum ReportProfile
{
    FullDiagnosticReport,
    HistoricalAssessmentReport,
    LegacyHistoricalReport,
}

public enum ReportFormatKind
{
    Html,
    CsvSummary,
    CsvItems,
    Pdf,
    Json,
}

public enum ReportFileStatus
{
    Success,
    Failed,
    Skipped,
}

public enum ReportGenerationStatus
{
    Success,
    PartialSuccess,
    InvalidSource,
    UnsupportedSnapshot,
    MissingLiveSessionResult,
    RenderFailed,
    AccessDenied,
    WriteFailed,
    InvalidOutputPath,
    UnsupportedFormat,
}

public enum SectionAvailability
{
    Available,
    NotStoredInSource,
    Unavailable,
    Unsupported,
}

public enum ReportExportUiKind
{
    Live,
    Historical,
}
