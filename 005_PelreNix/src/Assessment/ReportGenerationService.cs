/*
 * Turns one diagnostic report request into saved report files and one overall outcome.
 * GenerateAndSave checks the request, picks the text resolver and output directory, and allocates
 * one base ID for every format. It then renders all requested formats in memory before writing any
 * of them. Each rendered text or byte payload goes through AtomicReportFileWriter with a check
 * before writing and a check of the written bytes, and each format adds a ReportFileResult.
 * Aggregate folds those per-format results into a ReportGenerationResult whose status is success,
 * partial success or a mapped failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// 診断レポートの統合生成サービス。
/// </summary>
public sealed class ReportGenerationService
{
    /// <summary>
    /// The injected file system serves the output-directory existence check and the base ID
    /// collision checks, and the writer below shares the same instance.
    /// </summary>
    private readonly IReportFileSystem _fileSystem;
    private readonly AtomicReportFileWriter _writer;

    public ReportGenerationService(IReportFileSystem? fileSystem = null)
    {
        // With no argument the service works on the physical disk. A supplied file system routes
        // every existence check and write through it instead.
        _fileSystem = fileSystem ?? new PhysicalReportFileSystem();
        _writer = new AtomicReportFileWriter(_fileSystem);
    }

    /// <summary>
    /// レポートを生成して指定ディレクトリに保存する。
    /// </summary>
    public ReportGenerationResult GenerateAndSave(DiagnosticReportGenerationRequest request)
    {
        // These early exits return before any rendering or writing. A null request has no model to
        // read SourceKind from, so LiveSession is reported.
        if (request is null)
            return BuildResult(ReportGenerationStatus.InvalidSource, ReportSourceKind.LiveSession, Array.Empty<ReportFileResult>(), "NullRequest");

        if (request.Model is null)
            return BuildResult(ReportGenerationStatus.InvalidSource, ReportSourceKind.LiveSession, Array.Empty<ReportFileResult>(), "NullModel");

        IDiagnosticReportTextResolver textResolver;
        try
        {
            // A resolver set on the request takes precedence. Otherwise one is built for
            // ReportLanguage, and a corrupt localization resource becomes RenderFailed with no
            // per-format results.
            textResolver = request.ReportTextResolver ?? DiagnosticReportTextResolverFactory.Create(request.ReportLanguage);
        }
        catch (LocalizationResourceCorruptException ex)
        {
            return BuildResult(
                ReportGenerationStatus.RenderFailed,
                request.Model.SourceKind,
                Array.Empty<ReportFileResult>(),
                "LocalizationResourceCorrupt",
                ex.Message);
        }

        // This is set before the directory and format checks, so the request carries the resolver
        // even when a later check fails.
        request.ResolvedReportTextResolver = textResolver;
        // Reads Language and discards it. The read is outside any try, so an exception from the
        // getter goes to the caller instead of becoming a result.
        _ = textResolver.Language;

        // A directory problem returns InvalidOutputPath as the overall status, with the specific
        // code from TryResolveOutputDirectory, for example RelativeOutputPath.
        if (!TryResolveOutputDirectory(request.OutputDirectory, out var outputDirectory, out var outputDirectoryError))
            return BuildResult(ReportGenerationStatus.InvalidOutputPath, request.Model.SourceKind, Array.Empty<ReportFileResult>(), outputDirectoryError);

        // A null format list is treated like an empty one, so both end as InvalidSource with
        // NoRequestedFormats.
        var requestedFormats = request.RequestedFormats?.ToArray() ?? Array.Empty<ReportFormatKind>();
        if (requestedFormats.Length == 0)
            return BuildResult(ReportGenerationStatus.InvalidSource, request.Model.SourceKind, Array.Empty<ReportFileResult>(), "NoRequestedFormats");

        // The expanded list, not the raw request, decides which base ID is free and which
        // renderers run below.
        var expandedFormats = ReportOutputIdAllocator.ExpandFormats(requestedFormats);
        string finalBaseId;
        try
        {
            // The base ID is fixed once from RequestedAt, and every format's final file name
            // derives from it, so all files of one run share a stem. The FileExists callback lets
            // the allocator test candidate names through the injected file system.
            finalBaseId = ReportOutputIdAllocator.AllocateBaseId(
                request.RequestedAt,
                outputDirectory,
                expandedFormats,
                _fileSystem.FileExists);
        }
        catch (InvalidOperationException)
        {
            // An InvalidOperationException from allocation is reported as WriteFailed with
            // BaseIdExhausted, before anything is rendered.
            return BuildResult(ReportGenerationStatus.WriteFailed, request.Model.SourceKind, Array.Empty<ReportFileResult>(), "BaseIdExhausted");
        }

        // 要求された各形式を描画し、その後に描画成功分を保存する。
        var results = new List<ReportFileResult>();
        // Each slot stays null unless its renderer succeeded. The save phase keys off these nulls,
        // so a render failure creates no final file for that format while the other formats still
        // save.
        string? renderedHtml = null;
        string? renderedSummaryCsv = null;
        string? renderedItemsCsv = null;
        byte[]? renderedPdf = null;

        if (expandedFormats.Contains(ReportFormatKind.Html))
        {
            var htmlResult = DiagnosticHtmlReportRenderer.Render(request.Model, textResolver);
            if (!htmlResult.IsSuccess)
                results.Add(new ReportFileResult(ReportFormatKind.Html, ReportFileStatus.Failed, null, htmlResult.ErrorCode));
            else
                renderedHtml = htmlResult.Html;
        }

        // One CSV render produces both files, so it runs if either CSV kind was expanded. On
        // failure, both CsvSummary and CsvItems get a Failed entry with the same error code, even
        // if only one of them was expanded.
        if (expandedFormats.Contains(ReportFormatKind.CsvSummary) || expandedFormats.Contains(ReportFormatKind.CsvItems))
        {
            var csvResult = DiagnosticCsvReportRenderer.Render(request.Model, textResolver);
            if (!csvResult.IsSuccess)
            {
                results.Add(new ReportFileResult(ReportFormatKind.CsvSummary, ReportFileStatus.Failed, null, csvResult.ErrorCode));
                results.Add(new ReportFileResult(ReportFormatKind.CsvItems, ReportFileStatus.Failed, null, csvResult.ErrorCode));
            }
            else
            {
                // The save phase checks only whether each string is non-null, not which CSV kind
                // was requested.
                renderedSummaryCsv = csvResult.SummaryCsv;
                renderedItemsCsv = csvResult.ItemsCsv;
            }
        }

        if (expandedFormats.Contains(ReportFormatKind.Pdf))
        {
            var pdfResult = DiagnosticPdfReportRenderer.Render(request.Model, textResolver);
            if (!pdfResult.IsSuccess)
            {
                // The PDF render failure is the only result here that passes an ErrorDetail on.
                results.Add(new ReportFileResult(ReportFormatKind.Pdf, ReportFileStatus.Failed, null, pdfResult.ErrorCode, pdfResult.ErrorDetail));
            }
            else
            {
                renderedPdf = pdfResult.PdfBytes;
            }
        }

        string? renderedJson = null;
        if (expandedFormats.Contains(ReportFormatKind.Json))
        {
            var jsonResult = DiagnosticJsonReportRenderer.Render(request.Model, textResolver);
            if (!jsonResult.IsSuccess)
                results.Add(new ReportFileResult(ReportFormatKind.Json, ReportFileStatus.Failed, null, jsonResult.ErrorCode));
            else
                renderedJson = jsonResult.Json;
        }

        // 描画成功分のみ保存する。描画失敗分は最終ファイルを作らない。
        if (renderedHtml is not null)
        {
            // Render failures were added first, so they come before every save result in the list.
            // Save results are then added in the fixed order Html, CsvSummary, CsvItems, Pdf,
            // Json, and Aggregate takes its first failure from this order.
            var htmlFinalPath = Path.Combine(outputDirectory, ReportOutputIdAllocator.GetFinalFileName(finalBaseId, ReportFormatKind.Html));
            results.Add(SaveFormat(
                ReportFormatKind.Html,
                htmlFinalPath,
                renderedHtml,
                ReportOutputContentValidator.ValidateHtml,
                ReportOutputContentValidator.ValidateHtmlBytes));
        }

        if (renderedSummaryCsv is not null)
        {
            var summaryFinalPath = Path.Combine(outputDirectory, ReportOutputIdAllocator.GetFinalFileName(finalBaseId, ReportFormatKind.CsvSummary));
            results.Add(SaveFormat(
                ReportFormatKind.CsvSummary,
                summaryFinalPath,
                renderedSummaryCsv,
                ReportOutputContentValidator.ValidateSummaryCsv,
                ReportOutputContentValidator.ValidateSummaryCsvBytes));
        }

        if (renderedItemsCsv is not null)
        {
            var itemsFinalPath = Path.Combine(outputDirectory, ReportOutputIdAllocator.GetFinalFileName(finalBaseId, ReportFormatKind.CsvItems));
            results.Add(SaveFormat(
                ReportFormatKind.CsvItems,
                itemsFinalPath,
                renderedItemsCsv,
                ReportOutputContentValidator.ValidateItemsCsv,
                ReportOutputContentValidator.ValidateItemsCsvBytes));
        }

        if (renderedPdf is not null)
        {
            var pdfFinalPath = Path.Combine(outputDirectory, ReportOutputIdAllocator.GetFinalFileName(finalBaseId, ReportFormatKind.Pdf));
            // PDF is written as raw bytes, so only the check of the written bytes applies and
            // there is no text check before writing.
            results.Add(SavePdfFormat(pdfFinalPath, renderedPdf));
        }

        if (renderedJson is not null)
        {
            var jsonFinalPath = Path.Combine(outputDirectory, ReportOutputIdAllocator.GetFinalFileName(finalBaseId, ReportFormatKind.Json));
            // The written JSON is checked against the model and resolver, which is why this format
            // has its own save method.
            results.Add(SaveJsonFormat(jsonFinalPath, renderedJson, request.Model, textResolver));
        }

        return Aggregate(results, request.Model.SourceKind);
    }

    private ReportFileResult SaveJsonFormat(
        string finalPath,
        string content,
        DiagnosticReportModel model,
        IDiagnosticReportTextResolver textResolver)
    {
        // Besides the string check before writing, the lambda captures the model and textResolver
        // so the written bytes can be checked against the report's contract.
        var writeResult = _writer.WriteTextAtomically(
            finalPath,
            content,
            ReportOutputContentValidator.ValidateJsonString,
            bytes => ReportOutputContentValidator.ValidateJsonBytesWithContract(bytes, model, textResolver));
        return new ReportFileResult(ReportFormatKind.Json, writeResult.Status, writeResult.FinalPath, writeResult.ErrorCode);
    }

    private ReportFileResult SavePdfFormat(string finalPath, byte[] pdfBytes)
    {
        var writeResult = _writer.WriteBytesAtomically(finalPath, pdfBytes, ReportOutputContentValidator.ValidatePdfBytes);
        return new ReportFileResult(ReportFormatKind.Pdf, writeResult.Status, writeResult.FinalPath, writeResult.ErrorCode);
    }

    private ReportFileResult SaveFormat(
        ReportFormatKind format,
        string finalPath,
        string content,
        Func<string, string> preValidateContent,
        Func<byte[], string> validateWrittenBytes)
    {
        // This is the shared save path for the text formats. The caller supplies the
        // format-specific checks, and the writer's status, path and error code are copied into the
        // per-format result without an ErrorDetail.
        var writeResult = _writer.WriteTextAtomically(finalPath, content, preValidateContent, validateWrittenBytes);
        return new ReportFileResult(format, writeResult.Status, writeResult.FinalPath, writeResult.ErrorCode);
    }

    /// <summary>
    /// 形式ごとの結果から部分成功を含む総合状態を集約する。
    /// </summary>
    internal static ReportGenerationResult Aggregate(IReadOnlyList<ReportFileResult> files, ReportSourceKind sourceKind)
    {
        // An empty list gives InvalidSource with NoFiles. Example: Html Success, Pdf Failed and
        // Json Success give PartialSuccess with the Pdf error code. Three Failed entries give the
        // mapped status of the first one, and all Skipped entries give UnsupportedFormat.
        if (files.Count == 0)
            return BuildResult(ReportGenerationStatus.InvalidSource, sourceKind, files, "NoFiles");

        var successCount = files.Count(file => file.Status == ReportFileStatus.Success);
        var failedCount = files.Count(file => file.Status == ReportFileStatus.Failed);
        var skippedCount = files.Count(file => file.Status == ReportFileStatus.Skipped);

        if (successCount == files.Count)
            return BuildResult(ReportGenerationStatus.Success, sourceKind, files);

        // Success mixed only with Skipped entries is still PartialSuccess. In that case both the
        // error code and the message are null, because there is no Failed entry.
        if (successCount > 0 && (failedCount > 0 || skippedCount > 0))
        {
            var firstFailure = files.FirstOrDefault(file => file.Status == ReportFileStatus.Failed);
            return BuildResult(ReportGenerationStatus.PartialSuccess, sourceKind, files, firstFailure?.ErrorCode, BuildPartialSuccessMessage(files));
        }

        // This is reached only with no Success entries, and any Failed entry outranks Skipped ones
        // here.
        if (failedCount > 0)
        {
            var status = MapFailureStatus(files);
            return BuildResult(status.Status, sourceKind, files, status.ErrorCode);
        }

        if (skippedCount == files.Count)
            return BuildResult(ReportGenerationStatus.UnsupportedFormat, sourceKind, files, "UnsupportedFormat");

        // This is reached only when some status is neither Success, Failed nor Skipped.
        return BuildResult(ReportGenerationStatus.InvalidSource, sourceKind, files, "UnrecognizedFileAggregation");
    }

    private static (ReportGenerationStatus Status, string? ErrorCode) MapFailureStatus(IReadOnlyList<ReportFileResult> files)
    {
        // Only the first Failed entry decides the overall status, and later failures with other
        // codes do not change it. Aggregate calls this only after counting at least one failure,
        // so First finds a match.
        var failure = files.First(file => file.Status == ReportFileStatus.Failed);
        // The listed codes map to AccessDenied, InvalidOutputPath or RenderFailed. Any other code,
        // including null, falls through to WriteFailed.
        return failure.ErrorCode switch
        {
            "AccessDenied" => (ReportGenerationStatus.AccessDenied, failure.ErrorCode),
            "InvalidOutputPath" or "OutputDirectoryNotFound" or "InvalidOutputDirectory" => (ReportGenerationStatus.InvalidOutputPath, failure.ErrorCode),
            "MissingGlyph" or "ContractViolation" or "NotStoredInSourceOnLive" or "FontRegistrationFailed" or "NullModel" or "UnsupportedProfile" or "ModelCountMismatch" or "SourceCapabilityViolation" or "FontUnavailable" or "FontFileMissing" or "InvalidReportSchemaVersion" or "PrimaryStatusMismatch" or "ForbiddenPath" or "ForbiddenSerialPropertyName" => (ReportGenerationStatus.RenderFailed, failure.ErrorCode),
            _ => (ReportGenerationStatus.WriteFailed, failure.ErrorCode)
        };
    }

    private static string? BuildPartialSuccessMessage(IReadOnlyList<ReportFileResult> files)
    {
        // Format names come from the enum's ToString, and Skipped formats appear in neither list.
        // Each list is joined with the Japanese enumeration comma into one user-facing sentence.
        var successFormats = files.Where(file => file.Status == ReportFileStatus.Success).Select(file => file.FormatKind.ToString()).ToArray();
        var failedFormats = files.Where(file => file.Status == ReportFileStatus.Failed).Select(file => file.FormatKind.ToString()).ToArray();
        // Returns null unless there is at least one success and at least one failure, which covers
        // the Success-plus-Skipped case from Aggregate.
        if (successFormats.Length == 0 || failedFormats.Length == 0)
            return null;
        return string.Join("、", successFormats) + "は保存されました。" + string.Join("、", failedFormats) + "の保存に失敗しました。";
    }

    private static ReportGenerationResult BuildResult(
        ReportGenerationStatus overallStatus,
        ReportSourceKind sourceKind,
        IReadOnlyList<ReportFileResult> files,
        string? errorCode = null,
        string? userMessage = null)
    {
        // The file list is copied into a new array here and copied again by the result
        // constructor, so later changes to the caller's list do not show in the result.
        return new ReportGenerationResult(
            overallStatus,
            sourceKind,
            files.ToArray(),
            errorCode,
            userMessage);
    }

    /// <summary>
    /// On failure, resolvedDirectory stays empty and errorCode names the first check that failed.
    /// </summary>
    private bool TryResolveOutputDirectory(string? outputDirectory, out string resolvedDirectory, out string errorCode)
    {
        resolvedDirectory = string.Empty;
        errorCode = string.Empty;
        if (string.IsNullOrWhiteSpace(outputDirectory))
        {
            errorCode = "InvalidOutputDirectory";
            return false;
        }

        // A path containing any character from GetInvalidPathChars fails here with
        // InvalidOutputDirectory, before the rooted check.
        if (outputDirectory.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            errorCode = "InvalidOutputDirectory";
            return false;
        }

        // A path such as reports\out fails as RelativeOutputPath. On Windows, a form like
        // C:reports counts as rooted and is completed by GetFullPath against that drive's current
        // directory.
        if (!Path.IsPathRooted(outputDirectory))
        {
            errorCode = "RelativeOutputPath";
            return false;
        }

        try
        {
            // Any exception from normalization becomes InvalidOutputDirectory. The normalized path
            // is the one later combined with the file names.
            resolvedDirectory = Path.GetFullPath(outputDirectory);
        }
        catch
        {
            errorCode = "InvalidOutputDirectory";
            return false;
        }

        // The directory must already exist in the injected file system, and nothing here creates
        // it.
        if (!_fileSystem.DirectoryExists(resolvedDirectory))
        {
            errorCode = "OutputDirectoryNotFound";
            return false;
        }

        errorCode = string.Empty;
        return true;
    }
}

/// <summary>
/// 形式ごとの保存結果。
/// </summary>
public sealed class ReportFileResult
{
    /// <summary>
    /// Values are stored as given. OutputPath comes from the writer on save results and is null for
    /// render failures.
    /// </summary>
    public ReportFileResult(ReportFormatKind formatKind, ReportFileStatus status, string? outputPath, string? errorCode, string? errorDetail = null)
    {
        FormatKind = formatKind;
        Status = status;
        OutputPath = outputPath;
        ErrorCode = errorCode;
        ErrorDetail = errorDetail;
    }

    /// <summary>レポート形式。</summary>
    public ReportFormatKind FormatKind { get; }

    /// <summary>形式ごとの保存状態。</summary>
    public ReportFileStatus Status { get; }

    /// <summary>保存先ファイルパス。</summary>
    public string? OutputPath { get; }

    /// <summary>失敗・スキップ・警告の機械読み取り用識別子。UI 表示文とは分離する。</summary>
    public string? ErrorCode { get; }

    /// <summary>内部診断用の詳細。</summary>
    public string? ErrorDetail { get; }
}

/// <summary>
/// レポート生成の総合結果。
/// </summary>
public sealed class ReportGenerationResult
{
    public ReportGenerationResult(
        ReportGenerationStatus overallStatus,
        ReportSourceKind sourceKind,
        IReadOnlyList<ReportFileResult> files,
        string? errorCode,
        string? userMessage)
    {
        OverallStatus = overallStatus;
        SourceKind = sourceKind;
        Files = files.ToArray();
        ErrorCode = errorCode;
        UserMessage = userMessage;
    }

    /// <summary>全体状態。</summary>
    public ReportGenerationStatus OverallStatus { get; }

    /// <summary>モデルの元情報。</summary>
    public ReportSourceKind SourceKind { get; }

    /// <summary>形式ごとの結果。</summary>
    public IReadOnlyList<ReportFileResult> Files { get; }

    /// <summary>機械読み取り用の総合エラー識別子。</summary>
    public string? ErrorCode { get; }

    /// <summary>利用者向け概要メッセージ（成功時は null でよい）。</summary>
    public string? UserMessage { get; }

    /// <summary>
    /// Only a full Success counts as success, so PartialSuccess reports false even though some
    /// files were saved.
    /// </summary>
    public bool IsSuccess => OverallStatus == ReportGenerationStatus.Success;
}

/// <summary>
/// 診断レポート生成要求の共通基底。
/// </summary>
public class DiagnosticReportGenerationRequest
{
    /// <summary>生成対象のレポートモデル。</summary>
    public required DiagnosticReportModel Model { get; init; }

    /// <summary>保存先ディレクトリ。相対パス・不正パスは InvalidOutputPath で拒否する。</summary>
    public required string OutputDirectory { get; init; }

    /// <summary>保存するレポート形式。</summary>
    public required IReadOnlyList<ReportFormatKind> RequestedFormats { get; init; }

    /// <summary>レポート生成要求時刻。ベースファイル名の時刻入力に使う。</summary>
    public required DateTimeOffset RequestedAt { get; init; }

    /// <summary>レポート出力言語。UI の共通言語状態を呼び出し側が渡す。</summary>
    public ReportLanguage ReportLanguage { get; init; }

    /// <summary>レポート出力用の文言解決サービス。未指定時は静的リソースから生成する。</summary>
    public IDiagnosticReportTextResolver? ReportTextResolver { get; init; }

    /// <summary>
    /// 解決済み文言サービスの受け渡し用。ReportGenerationService.GenerateAndSave が
    /// ReportTextResolver / ReportLanguage から一度だけ解決して格納する。
    /// </summary>
    internal IDiagnosticReportTextResolver? ResolvedReportTextResolver { get; set; }
}

/// <summary>
/// Live モードの現在測定情報からレポートを生成する要求。
/// </summary>
public sealed class LiveReportGenerationRequest : DiagnosticReportGenerationRequest;
