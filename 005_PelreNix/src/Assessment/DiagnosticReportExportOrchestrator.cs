/*
 * Builds a DiagnosticReportModelCreationResult from either a live assessment context or a saved
 * snapshot read result, and hands a finished model to ReportGenerationService to be written to
 * disk. The creation methods throw only for null arguments; the checks here report missing
 * session, document, metadata or stored fields as a Failure result with a status and a short code.
 * The legacy V1 path reads the snapshot file a second time through its source path to get the
 * stored fields, so that file must still exist when CreateHistoricalModel runs. Export is a
 * separate step: callers create a model first, then pass it in with an output directory and
 * formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using PelreNix.Reporting;

namespace PelreNix.Assessment;

/// <summary>
/// Live セッション・保存済み<c>.hgd</c> の顧客向け統合モデル作成とエクスポートの共有経路。
/// 埋め込み<see cref="CustomerReportPipelineResult"/> は参照しない（<see cref="ScanAssessmentContext.CustomerReport"/> は破棄）。
/// </summary>
public static class DiagnosticReportExportOrchestrator
{
    /// <summary>
    /// Returns MissingLiveSessionResult without calling the factory unless the assessment succeeded
    /// and produced a session; the comparison from the context is passed through as it is.
    /// </summary>
    public static DiagnosticReportModelCreationResult CreateLiveModel(
        ScanAssessmentContext context,
        SystemInfo systemInfo,
        string? appVersion,
        DateTimeOffset generatedAt)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(systemInfo);

        // Both conditions are checked because a succeeded flag alone would still let a null
        // session reach LiveReportInput.Session.
        if (!context.AssessmentSucceeded || context.AssessmentSession is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingLiveSessionResult,
                "MissingLiveSessionResult");
        }

        return DiagnosticReportModelFactory.CreateFromLiveSession(new LiveReportInput
        {
            Session = context.AssessmentSession,
            SystemInfo = systemInfo,
            Comparison = context.DiagnosticComparison,
            AppVersion = appVersion,
            GeneratedAt = generatedAt
        });
    }

    /// <summary>
    /// Only SuccessV2 and SuccessLegacyV1 can produce a model. Every other status falls through to
    /// UnsupportedSource, carrying the read's ErrorCode, or the status name when ErrorCode is null.
    /// </summary>
    public static DiagnosticReportModelCreationResult CreateHistoricalModel(
        SnapshotReadResult readResult,
        DateTimeOffset generatedAt)
    {
        ArgumentNullException.ThrowIfNull(readResult);

        if (readResult.Status == SnapshotReadStatus.SuccessV2)
        {
            // A V2 success status without a parsed document is reported as
            // MissingHardwareAssessment with the code "MissingDocument".
            if (readResult.V2Document is null)
            {
                return DiagnosticReportModelCreationResult.Failure(
                    DiagnosticReportModelCreationStatus.MissingHardwareAssessment,
                    "MissingDocument");
            }

            return DiagnosticReportModelFactory.CreateFromSnapshotV2(new SnapshotV2ReportInput
            {
                ReadStatus = readResult.Status,
                Document = readResult.V2Document,
                GeneratedAt = generatedAt,
                SourceFilePath = readResult.SourcePath
            });
        }

        if (readResult.Status == SnapshotReadStatus.SuccessLegacyV1)
        {
            if (readResult.LegacySnapshot is null)
            {
                return DiagnosticReportModelCreationResult.Failure(
                    DiagnosticReportModelCreationStatus.MissingMetadata,
                    "MissingMetadata");
            }

            // Legacy metadata alone is not enough. The stored fields come from deserializing the
            // source file again, and if that yields null the result is MissingStoredFields.
            Snapshot? storedFields = TryReadLegacyStoredFields(readResult);
            if (storedFields is null)
            {
                return DiagnosticReportModelCreationResult.Failure(
                    DiagnosticReportModelCreationStatus.MissingStoredFields,
                    "StoredFieldsDeserializeFailed");
            }

            return DiagnosticReportModelFactory.CreateFromLegacyV1(new LegacyReportInput
            {
                ReadStatus = readResult.Status,
                Metadata = readResult.LegacySnapshot,
                StoredFields = storedFields,
                GeneratedAt = generatedAt
            });
        }

        // For example, a failed read with a null ErrorCode produces a failure whose code is the
        // status enum's name.
        return DiagnosticReportModelCreationResult.Failure(
            DiagnosticReportModelCreationStatus.UnsupportedSource,
            readResult.ErrorCode ?? readResult.Status.ToString());
    }

    /// <summary>
    /// Collapses every failure into null: a non-legacy status, a blank or missing path, and any
    /// exception thrown while reading or deserializing. Callers therefore cannot tell these cases
    /// apart. The whole file is parsed as UTF-8 JSON into a Snapshot, using the shared options
    /// without indentation.
    /// </summary>
    public static Snapshot? TryReadLegacyStoredFields(SnapshotReadResult readResult)
    {
        if (readResult.Status != SnapshotReadStatus.SuccessLegacyV1)
            return null;

        if (string.IsNullOrWhiteSpace(readResult.SourcePath) || !File.Exists(readResult.SourcePath))
            return null;

        try
        {
            string json = File.ReadAllText(readResult.SourcePath, Encoding.UTF8);
            return JsonSerializer.Deserialize<Snapshot>(json, SnapshotJsonSerializerOptions.Create(indented: false));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Checks the model, a non-blank output directory and the format list, then builds the
    /// generation request. The report language defaults to Japanese.
    /// </summary>
    public static ReportGenerationResult ExportDiagnosticReport(
        DiagnosticReportModel model,
        string outputDirectory,
        IReadOnlyList<ReportFormatKind> requestedFormats,
        DateTimeOffset requestedAt,
        ReportLanguage reportLanguage = ReportLanguage.Japanese,
        ReportGenerationService? service = null,
        IReportFileSystem? fileSystem = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputDirectory);
        ArgumentNullException.ThrowIfNull(requestedFormats);

        // If a service is passed in, fileSystem is ignored. Otherwise a new service is built
        // around fileSystem, which may itself be null.
        service ??= new ReportGenerationService(fileSystem);
        return service.GenerateAndSave(new DiagnosticReportGenerationRequest
        {
            Model = model,
            OutputDirectory = outputDirectory,
            RequestedFormats = requestedFormats,
            RequestedAt = requestedAt,
            ReportLanguage = reportLanguage
        });
    }
}
