/*
 * Runs one history-save cycle after an inspection. It prepares the snapshot directory, builds the
 * machine identity, maps the drive counters, allocates a unique ID, picks the previous snapshot
 * from the directory's JSON files, compares counters, assembles the context, creates the document
 * and saves it. Each stage's outcome is collected into a SnapshotV2PipelineResult, and most stages
 * log only their status code. An unevaluated session returns before any disk access. A failed ID
 * allocation or a failed creation returns before the save step.
 */
using System.IO;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// Input gathered after normal diagnostic inspection completes.
/// No window, RecheckService, or watch-folder dependency.
/// </summary>
public sealed class SnapshotV2LivePipelineRequest
{
    public required DiagnosticSession Session { get; init; }
    public required PelreNix.SystemInfo SystemInfo { get; init; }
    /// <summary>
    /// Evaluation and Profile are optional and are passed only to the legacy compatibility
    /// computation.
    /// </summary>
    public RulePackEvaluation? Evaluation { get; init; }
    public DiagnosticProfile? Profile { get; init; }
    public required string Label { get; init; }
    public required DateTimeOffset CollectedAt { get; init; }
    /// <summary>
    /// This directory is created when missing and then serves the temporary-file maintenance, ID
    /// allocation, the candidate scan and the save.
    /// </summary>
    public required string SnapshotDirectory { get; init; }
    public required string AppVersion { get; init; }
}

/// <summary>
/// Foundation pipeline connecting identity, selection, algorithm, creation, and save.
/// Independent of UI, WMI, RecheckService, legacy compare, network sender, and ExportService.
/// </summary>
public sealed class SnapshotV2LivePipeline
{
    /// <summary>
    /// Collaborators for each stage. The public constructor builds default instances, and the
    /// internal constructor accepts substitutes.
    /// </summary>
    private readonly SnapshotIdentityBuilder _identityBuilder;
    private readonly SnapshotComparisonSelector _selector;
    private readonly SnapshotComparisonEngine _comparisonEngine;
    private readonly SnapshotV2SaveService _saveService;
    private readonly SnapshotTemporaryFileMaintenance _temporaryFileMaintenance;

    public SnapshotV2LivePipeline()
        : this(
            new SnapshotIdentityBuilder(),
            new SnapshotComparisonSelector(),
            new SnapshotComparisonEngine(),
            new SnapshotV2SaveService(),
            new SnapshotTemporaryFileMaintenance())
    {
    }

    internal SnapshotV2LivePipeline(
        SnapshotIdentityBuilder identityBuilder,
        SnapshotComparisonSelector selector,
        SnapshotComparisonEngine comparisonEngine,
        SnapshotV2SaveService saveService,
        SnapshotTemporaryFileMaintenance temporaryFileMaintenance)
    {
        _identityBuilder = identityBuilder;
        _selector = selector;
        _comparisonEngine = comparisonEngine;
        _saveService = saveService;
        _temporaryFileMaintenance = temporaryFileMaintenance;
    }

    /// <summary>
    /// Argument null checks are the only throws written here. Stage failures become fields of the
    /// returned result.
    /// </summary>
    public SnapshotV2PipelineResult Execute(SnapshotV2LivePipelineRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Returns before touching the disk. With no assessment time available, CollectedAt stands
        // in as evaluatedAt and every stage is reported as not run.
        if (!request.Session.TryGetAssessmentSnapshot(out var snapshot) || snapshot is null)
        {
            return SnapshotV2PipelineResult.Create(
                identityBuildStatus: SnapshotIdentityBuildStatus.NotEvaluated,
                selection: null,
                comparison: null,
                creation: null,
                save: null,
                evaluatedAt: request.CollectedAt,
                diagnosticComparison: null);
        }

        // Creating the directory first lets maintenance, ID allocation and the save rely on it
        // existing. If the directory is already there, the call does nothing.
        Directory.CreateDirectory(request.SnapshotDirectory);

        // Maintenance runs on every execution, before the candidate scan and the save.
        _temporaryFileMaintenance.Run(new SnapshotTemporaryFileMaintenance.MaintenanceRequest
        {
            SnapshotDirectory = request.SnapshotDirectory
        });

        var identityResult = _identityBuilder.Build(
            SnapshotIdentityInputMapper.Map(request.SystemInfo));
        SnapshotV2PipelineLogger.LogIdentityBuildStatus(identityResult.Status);

        // Null when the mapped data has no comparable field at all.
        var currentComparisonData = MapComparisonData(request.SystemInfo, request.CollectedAt);

        // The ID is derived from the directory contents and CollectedAt. It is allocated before
        // selection so the selector receives it. A failure is reported as a creation failure with
        // InvalidSnapshotId, and no selection or comparison is recorded.
        if (!SnapshotIdRules.TryAllocateUniqueId(
                request.SnapshotDirectory,
                request.CollectedAt,
                out var snapshotId))
        {
            return SnapshotV2PipelineResult.Create(
                identityBuildStatus: identityResult.Status,
                selection: null,
                comparison: null,
                creation: SnapshotV2CreationResult.Failure(SnapshotV2CreationErrorCode.InvalidSnapshotId),
                save: null,
                evaluatedAt: snapshot.EvaluatedAt,
                diagnosticComparison: null);
        }

        // Only top-level *.json files become candidates; subfolders are not searched.
        var candidatePaths = Directory.Exists(request.SnapshotDirectory)
            ? Directory.GetFiles(request.SnapshotDirectory, "*.json", SearchOption.TopDirectoryOnly)
            : Array.Empty<string>();

        var selection = _selector.Select(new SnapshotComparisonRequest
        {
            CurrentSnapshotId = snapshotId,
            CurrentIdentity = identityResult.Identity,
            CandidatePaths = candidatePaths
        });
        SnapshotV2PipelineLogger.LogSelectionStatus(selection.Status);

        SnapshotComparisonResult? comparison = null;
        DiagnosticComparisonSnapshot? diagnosticComparison = null;
        // A comparison runs only when selection succeeded and the chosen previous document carries
        // comparison data.
        if (selection.IsSuccess
            && selection.SelectedDocument?.ComparisonData is { } previousComparisonData)
        {
            comparison = _comparisonEngine.Compare(new SnapshotComparisonEngine.CompareRequest
            {
                Previous = previousComparisonData,
                Current = currentComparisonData,
                PreviousSnapshotId = selection.SelectedDocument.Id,
                PreviousSavedAt = selection.SelectedDocument.SavedAt
            });
            SnapshotV2PipelineLogger.LogComparisonStatus(comparison.Status);
            diagnosticComparison = new DiagnosticComparisonSnapshot(
                selection,
                comparison,
                snapshot.EvaluatedAt);
        }
        else
        {
            // From this point diagnosticComparison is never null. When no comparison ran, it holds
            // the selection with a null comparison.
            diagnosticComparison = new DiagnosticComparisonSnapshot(
                selection,
                null,
                snapshot.EvaluatedAt);
        }

        var comparisonMetadata = SnapshotComparisonMetadataResolver.Resolve(selection, comparison);
        var hardwareMetadata = SnapshotV2HardwareMetadataFactory.Create(request.SystemInfo, comparisonMetadata);
        var compatibility = BuildCompatibility(request.SystemInfo, request.Evaluation, request.Profile);
        var storedComparisonResult = SnapshotV2StoredComparisonBuilder.TryBuild(
            comparison, snapshot.EvaluatedAt);

        // Both version numbers are fixed at 1, which satisfies the factory's requirement that they
        // be at least 1.
        var context = new SnapshotV2CreationContext
        {
            SnapshotId = snapshotId,
            Label = request.Label,
            CreatedAt = request.CollectedAt,
            AppVersion = request.AppVersion,
            AssessmentModelVersion = SnapshotV2Versioning.AssessmentModelVersion,
            TextBundleVersion = SnapshotV2Versioning.TextBundleVersion,
            HardwareMetadata = hardwareMetadata,
            Identity = identityResult.Identity,
            ComparisonData = currentComparisonData,
            Compatibility = compatibility,
            StoredComparisonResult = storedComparisonResult,
        };

        // If creation fails, the method returns without saving, and the result then carries the
        // user notice.
        var creation = SnapshotV2Factory.TryCreate(request.Session, context);
        if (!creation.IsSuccess)
        {
            return SnapshotV2PipelineResult.Create(
                identityBuildStatus: identityResult.Status,
                selection: selection,
                comparison: comparison,
                creation: creation,
                save: null,
                evaluatedAt: snapshot.EvaluatedAt,
                diagnosticComparison: diagnosticComparison);
        }

        // The Document property is non-null here because creation succeeded. A save failure is
        // logged only as its status and error code.
        var save = _saveService.Save(
            creation.Document!,
            new SnapshotV2SaveContext { DestinationDirectory = request.SnapshotDirectory });
        if (!save.IsSuccess)
            SnapshotV2PipelineLogger.LogSaveFailure(save.Status, save.ErrorCode);

        return SnapshotV2PipelineResult.Create(
            identityBuildStatus: identityResult.Status,
            selection: selection,
            comparison: comparison,
            creation: creation,
            save: save,
            evaluatedAt: snapshot.EvaluatedAt,
            diagnosticComparison: diagnosticComparison);
    }

    /// <summary>
    /// Returns null instead of a document with nothing comparable, so the context then carries no
    /// comparison data.
    /// </summary>
    private static SnapshotV2ComparisonData? MapComparisonData(
        PelreNix.SystemInfo info,
        DateTimeOffset capturedAt)
    {
        var data = SnapshotV2ComparisonDataMapper.Map(
            new SnapshotV2ComparisonDataMapper.MapInput
            {
                SystemInfo = info,
                CapturedAt = capturedAt
            });
        return SnapshotComparisonDataValidator.HasAnyComparableField(data) ? data : null;
    }

    /// <summary>
    /// Always marks the legacy assessment as available with a non-empty status, "ReviewRecommended"
    /// or "Good". This keeps the factory's compatibility consistency check satisfied.
    /// </summary>
    private static SnapshotV2Compatibility BuildCompatibility(
        PelreNix.SystemInfo info,
        RulePackEvaluation? evaluation,
        DiagnosticProfile? profile)
    {
        var legacyCategoryStatus = PelreNix.DiagnosticStatusHelper.Compute(info, evaluation, profile);
        var legacyHealthStatus = PelreNix.HardwareStatusReasonHelper.HasHardwareConcerns(info, evaluation, profile)
            ? "ReviewRecommended"
            : "Good";

        return new SnapshotV2Compatibility
        {
            LegacyAssessmentAvailable = true,
            LegacyHealthStatus = legacyHealthStatus,
            LegacyDiagnosticAnyWarn = legacyCategoryStatus.AnyWarn
        };
    }
}
