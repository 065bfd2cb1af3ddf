/*
 * Defines immutable report-model types that check their own arguments, plus a mapper that fills
 * them from old-format snapshots. Each constructor throws on blank required text, negative counts
 * or missing sections, so a finished DiagnosticReportModel already keeps its rules. List arguments
 * pass through DiagnosticReportCollectionRules freeze helpers before they are stored.
 * DiagnosticReportModel joins metadata, summary, three item lists, eight category sections,
 * comparison, legacy section and warnings, and it checks that the summary counts equal the list
 * sizes. For old-format input, TryValidateLegacyPair checks that the metadata and stored fields
 * agree and yields the diagnosis time, and MapHardwareSections turns the stored strings into
 * category sections.
 */
using PelreNix.Contracts;
using System.Collections.Generic;
using System.Globalization;

namespace PelreNix.Assessment;

/// <summary>
/// Result of building a <see cref="DiagnosticReportModel"/>.
/// </summary>
public sealed class DiagnosticReportModelCreationResult
{
    /// <summary>
    /// Private, so instances come only from Success or Failure. A result from Success always
    /// carries a model and a null ErrorCode, and a result from Failure always carries a null Model.
    /// </summary>
    private DiagnosticReportModelCreationResult(
        DiagnosticReportModelCreationStatus status,
        DiagnosticReportModel? model,
        string? errorCode)
    {
        Status = status;
        Model = model;
        ErrorCode = errorCode;
    }

    public DiagnosticReportModelCreationStatus Status { get; }

    public DiagnosticReportModel? Model { get; }

    public string? ErrorCode { get; }

    /// <summary>
    /// Reads Status alone and does not look at Model or ErrorCode.
    /// </summary>
    public bool IsSuccess => Status == DiagnosticReportModelCreationStatus.Success;

    public static DiagnosticReportModelCreationResult Success(DiagnosticReportModel model) =>
        new(DiagnosticReportModelCreationStatus.Success, model, null);

    /// <summary>
    /// The caller picks the failing status; the error code is a short identifier, such as the codes
    /// TryValidateLegacyPair produces for legacy input.
    /// </summary>
    public static DiagnosticReportModelCreationResult Failure(
        DiagnosticReportModelCreationStatus status,
        string errorCode) =>
        new(status, null, errorCode);
}

/// <summary>
/// Live result input.
/// </summary>
public sealed class LiveReportInput
{
    /// <summary>
    /// The required modifier forces the object initializer to set every property except Comparison,
    /// which is null when no comparison snapshot is supplied.
    /// </summary>
    public required DiagnosticSession Session { get; init; }

    public required SystemInfo SystemInfo { get; init; }

    public DiagnosticComparisonSnapshot? Comparison { get; init; }

    public required string AppVersion { get; init; }

    public required DateTimeOffset GeneratedAt { get; init; }
}

/// <summary>
/// Snapshot v2 report input.
/// </summary>
public sealed class SnapshotV2ReportInput
{
    /// <summary>
    /// The read status travels with the document so a builder can report how the file was read, not
    /// only what it contained.
    /// </summary>
    public required SnapshotReadStatus ReadStatus { get; init; }

    public required SnapshotV2Document Document { get; init; }

    public required DateTimeOffset GeneratedAt { get; init; }

    /// <summary>
    /// Optional; left null when the document did not come from a file on disk.
    /// </summary>
    public string? SourceFilePath { get; init; }
}

/// <summary>
/// Legacy v1 report input.
/// </summary>
public sealed class LegacyReportInput
{
    public required SnapshotReadStatus ReadStatus { get; init; }

    /// <summary>
    /// Together with StoredFields this forms the pair checked by TryValidateLegacyPair, where ids,
    /// creation time and health text must all agree.
    /// </summary>
    public required LegacySnapshotView Metadata { get; init; }

    public required Snapshot StoredFields { get; init; }

    public required DateTimeOffset GeneratedAt { get; init; }
}

/// <summary>
/// UI-independent report metadata. Assessment model version and app version are required
/// for every profile except the legacy historical report.
/// </summary>
public sealed class DiagnosticReportMetadata
{
    /// <summary>
    /// Profile-dependent rules: every profile needs a positive schema version and a non-blank
    /// method label, but only non-legacy profiles also need a positive model version and a
    /// non-blank app version.
    /// </summary>
    public DiagnosticReportMetadata(
        int reportSchemaVersion,
        ReportSourceKind sourceKind,
        ReportProfile reportProfile,
        DateTimeOffset diagnosedAt,
        DateTimeOffset generatedAt,
        string assessmentMethodLabel,
        DateTimeOffset assessmentEvaluatedAt,
        int? assessmentModelVersion = null,
        string? appVersion = null,
        int? snapshotSchemaVersion = null,
        string? snapshotId = null,
        DateTimeOffset? sourceSavedAt = null)
    {
        // Zero or negative schema versions are rejected here; DiagnosticReportModel is stricter
        // still and accepts only 2.
        if (reportSchemaVersion <= 0)
            throw new ArgumentOutOfRangeException(nameof(reportSchemaVersion));
        ArgumentException.ThrowIfNullOrWhiteSpace(assessmentMethodLabel);
        if (reportProfile != ReportProfile.LegacyHistoricalReport)
        {
            // Catches both null and non-positive values. For example, a live report built with
            // model version 0 throws, while a LegacyHistoricalReport with no model version passes.
            if (assessmentModelVersion is null or <= 0)
                throw new ArgumentOutOfRangeException(
                    nameof(assessmentModelVersion),
                    "AssessmentModelVersion is required for non-legacy reports.");
            if (string.IsNullOrWhiteSpace(appVersion))
                throw new ArgumentException("AppVersion is required for non-legacy reports.", nameof(appVersion));
        }
        ReportSchemaVersion = reportSchemaVersion;
        SourceKind = sourceKind;
        ReportProfile = reportProfile;
        DiagnosedAt = diagnosedAt;
        GeneratedAt = generatedAt;
        AssessmentEvaluatedAt = assessmentEvaluatedAt;
        SourceSavedAt = sourceSavedAt;
        AssessmentModelVersion = assessmentModelVersion;
        // A legacy report may omit the app version, so null is stored as an empty string and
        // AppVersion itself is never null.
        AppVersion = appVersion ?? "";
        AssessmentMethodLabel = assessmentMethodLabel;
        SnapshotSchemaVersion = snapshotSchemaVersion;
        SnapshotId = snapshotId;
    }

    public int ReportSchemaVersion { get; }

    public ReportSourceKind SourceKind { get; }

    public ReportProfile ReportProfile { get; }

    public int? SnapshotSchemaVersion { get; }

    public string? SnapshotId { get; }

    public DateTimeOffset DiagnosedAt { get; }

    public DateTimeOffset GeneratedAt { get; }

    public DateTimeOffset AssessmentEvaluatedAt { get; }

    public DateTimeOffset? SourceSavedAt { get; }

    public int? AssessmentModelVersion { get; }

    public string AppVersion { get; }

    public string AssessmentMethodLabel { get; }
}

/// <summary>
/// Headline status of a report together with the sizes of its three item lists.
/// </summary>
public sealed class DiagnosticAssessmentSummary
{
    public DiagnosticAssessmentSummary(
        HardwareAssessmentStatus primaryStatus,
        string primaryStatusCode,
        string primaryStatusText,
        string primaryStatusExplanation,
        int confirmationCount,
        int unconfirmedCount,
        int informationalCount)
    {
        PrimaryStatus = primaryStatus;
        ArgumentException.ThrowIfNullOrWhiteSpace(primaryStatusCode);
        ArgumentException.ThrowIfNullOrWhiteSpace(primaryStatusText);
        ArgumentException.ThrowIfNullOrWhiteSpace(primaryStatusExplanation);
        // All three counts must be zero or more; DiagnosticReportModel later requires each one to
        // equal the size of its matching item list.
        if (confirmationCount < 0 || unconfirmedCount < 0 || informationalCount < 0)
            throw new ArgumentOutOfRangeException(nameof(confirmationCount));
        PrimaryStatusCode = primaryStatusCode;
        PrimaryStatusText = primaryStatusText;
        PrimaryStatusExplanation = primaryStatusExplanation;
        ConfirmationCount = confirmationCount;
        UnconfirmedCount = unconfirmedCount;
        InformationalCount = informationalCount;
    }

    public HardwareAssessmentStatus PrimaryStatus { get; }

    public string PrimaryStatusCode { get; }

    public string PrimaryStatusText { get; }

    public string PrimaryStatusExplanation { get; }

    public int ConfirmationCount { get; }

    public int UnconfirmedCount { get; }

    public int InformationalCount { get; }
}

public sealed class DiagnosticReportItem
{
    /// <summary>
    /// Code, title and description must be non-blank. The item type decides which model list the
    /// item may sit in, because the model rejects an item of the wrong type.
    /// </summary>
    public DiagnosticReportItem(
        string code,
        string title,
        string description,
        DiagnosticReportCategory category,
        DiagnosticReportItemType itemType,
        DiagnosticEvidenceKind evidenceKind,
        string? targetComponent = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        ArgumentException.ThrowIfNullOrWhiteSpace(title);
        ArgumentException.ThrowIfNullOrWhiteSpace(description);
        Code = code;
        Title = title;
        Description = description;
        Category = category;
        ItemType = itemType;
        EvidenceKind = evidenceKind;
        TargetComponent = targetComponent;
    }

    public string Code { get; }

    public string Title { get; }

    public string Description { get; }

    public DiagnosticReportCategory Category { get; }

    public DiagnosticReportItemType ItemType { get; }

    public DiagnosticEvidenceKind EvidenceKind { get; }

    public string? TargetComponent { get; }
}

public sealed class DiagnosticHardwareDetailItem
{
    /// <summary>
    /// Label and value must be non-blank, which is why the legacy mapper skips empty stored fields
    /// instead of passing them in. All other fields are optional annotations.
    /// </summary>
    public DiagnosticHardwareDetailItem(
        string label,
        string value,
        string? code = null,
        string? Unit = null,
        string? Description = null,
        bool IsInformational = false,
        string? SourceLabel = null,
        string? MeasurementCondition = null,
        string? SubgroupText = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(label);
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        Label = label;
        Value = value;
        Code = code;
        this.Unit = Unit;
        this.Description = Description;
        this.IsInformational = IsInformational;
        this.SourceLabel = SourceLabel;
        this.MeasurementCondition = MeasurementCondition;
        Subgroup = SubgroupText;
    }

    /// <summary>
    /// The item is immutable, so changing the subgroup means building a copy with every other field
    /// unchanged.
    /// </summary>
    public DiagnosticHardwareDetailItem WithSubgroup(string? subgroup) =>
        new(Label, Value, Code, Unit, Description, IsInformational, SourceLabel, MeasurementCondition, subgroup);

    public string? Code { get; }

    public string Label { get; }

    public string Value { get; }

    public string? Unit { get; }

    public string? Description { get; }

    public bool IsInformational { get; }

    /// <summary>
    /// Optional note about where the value came from.
    /// </summary>
    public string? SourceLabel { get; }

    /// <summary>
    /// Optional note about the measurement condition.
    /// </summary>
    public string? MeasurementCondition { get; }

    /// <summary>
    /// Optional subgroup within a category.
    /// </summary>
    public string? Subgroup { get; }
}

/// <summary>
/// One report category with its availability, how it was evaluated, and its detail rows.
/// </summary>
public sealed class DiagnosticCategorySection
{
    public DiagnosticCategorySection(
        DiagnosticReportCategory category,
        SectionAvailability availability,
        CategoryEvaluationState evaluationState,
        IReadOnlyList<DiagnosticHardwareDetailItem> items)
    {
        Category = category;
        Availability = availability;
        EvaluationState = evaluationState;
        // Items go through DiagnosticReportCollectionRules.FreezeItems and are stored in the form
        // that helper returns, not as the caller's list.
        Items = DiagnosticReportCollectionRules.FreezeItems(items);
    }

    public DiagnosticReportCategory Category { get; }

    public SectionAvailability Availability { get; }

    public CategoryEvaluationState EvaluationState { get; }

    public IReadOnlyList<DiagnosticHardwareDetailItem> Items { get; }
}

public sealed class DiagnosticHardwareSections
{
    /// <summary>
    /// All eight sections are required and null throws. A category with no data is therefore a
    /// section marked NotStoredInSource, as the legacy mapper builds it, never a missing section.
    /// </summary>
    public DiagnosticHardwareSections(
        DiagnosticCategorySection hardware,
        DiagnosticCategorySection windows,
        DiagnosticCategorySection license,
        DiagnosticCategorySection security,
        DiagnosticCategorySection network,
        DiagnosticCategorySection basicPerformance,
        DiagnosticCategorySection smart,
        DiagnosticCategorySection officialSpecifications)
    {
        Hardware = hardware ?? throw new ArgumentNullException(nameof(hardware));
        Windows = windows ?? throw new ArgumentNullException(nameof(windows));
        License = license ?? throw new ArgumentNullException(nameof(license));
        Security = security ?? throw new ArgumentNullException(nameof(security));
        Network = network ?? throw new ArgumentNullException(nameof(network));
        BasicPerformance = basicPerformance ?? throw new ArgumentNullException(nameof(basicPerformance));
        Smart = smart ?? throw new ArgumentNullException(nameof(smart));
        OfficialSpecifications = officialSpecifications ?? throw new ArgumentNullException(nameof(officialSpecifications));
    }

    public DiagnosticCategorySection Hardware { get; }

    public DiagnosticCategorySection Windows { get; }

    public DiagnosticCategorySection License { get; }

    public DiagnosticCategorySection Security { get; }

    public DiagnosticCategorySection Network { get; }

    public DiagnosticCategorySection BasicPerformance { get; }

    public DiagnosticCategorySection Smart { get; }

    public DiagnosticCategorySection OfficialSpecifications { get; }
}

/// <summary>
/// One compared field of a snapshot comparison.
/// </summary>
public sealed class DiagnosticComparisonRow
{
    /// <summary>
    /// Values are stored as given and no argument is checked. The previous, current and delta
    /// columns are kept as ready-made display strings.
    /// </summary>
    public DiagnosticComparisonRow(
        SnapshotComparableFieldKind fieldKind,
        SnapshotFieldComparisonStatus fieldStatus,
        string previousDisplay,
        string currentDisplay,
        string deltaDisplay,
        SnapshotComparisonAnomalyReason anomalyReason)
    {
        FieldKind = fieldKind;
        FieldStatus = fieldStatus;
        PreviousDisplay = previousDisplay;
        CurrentDisplay = currentDisplay;
        DeltaDisplay = deltaDisplay;
        AnomalyReason = anomalyReason;
    }

    public SnapshotComparableFieldKind FieldKind { get; }

    public SnapshotFieldComparisonStatus FieldStatus { get; }

    public string PreviousDisplay { get; }

    public string CurrentDisplay { get; }

    public string DeltaDisplay { get; }

    public SnapshotComparisonAnomalyReason AnomalyReason { get; }
}

public sealed class DiagnosticComparisonSection
{
    /// <summary>
    /// PreviousSavedAt stays a string and is not parsed. StoredComparisonSectionValid is false
    /// unless the caller passes true.
    /// </summary>
    public DiagnosticComparisonSection(
        SnapshotComparisonState comparisonState,
        string? comparisonDetailCode,
        DateTimeOffset evaluatedAt,
        string? previousSnapshotId,
        string? previousSavedAt,
        IReadOnlyList<DiagnosticComparisonRow> rows,
        bool storedComparisonSectionValid = false)
    {
        ComparisonState = comparisonState;
        EvaluatedAt = evaluatedAt;
        PreviousSnapshotId = previousSnapshotId;
        PreviousSavedAt = previousSavedAt;
        // Rows are stored in the form returned by DiagnosticReportCollectionRules.FreezeRows.
        Rows = DiagnosticReportCollectionRules.FreezeRows(rows);
        ComparisonDetailCode = comparisonDetailCode;
        StoredComparisonSectionValid = storedComparisonSectionValid;
    }

    public SnapshotComparisonState ComparisonState { get; }

    public string? ComparisonDetailCode { get; }

    public DateTimeOffset EvaluatedAt { get; }

    public string? PreviousSnapshotId { get; }

    public string? PreviousSavedAt { get; }

    public IReadOnlyList<DiagnosticComparisonRow> Rows { get; }

    public bool StoredComparisonSectionValid { get; }
}

public sealed class DiagnosticLegacySection
{
    /// <summary>
    /// All three texts must be non-blank.
    /// </summary>
    public DiagnosticLegacySection(
        string legacyHealthStatusText,
        string legacyFormatLabel,
        string legacyAssessmentMethodLabel)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(legacyHealthStatusText);
        ArgumentException.ThrowIfNullOrWhiteSpace(legacyFormatLabel);
        ArgumentException.ThrowIfNullOrWhiteSpace(legacyAssessmentMethodLabel);
        LegacyHealthStatusText = legacyHealthStatusText;
        LegacyFormatLabel = legacyFormatLabel;
        LegacyAssessmentMethodLabel = legacyAssessmentMethodLabel;
    }

    /// <summary>Historical v1 health summary text.</summary>
    public string LegacyHealthStatusText { get; }

    public string LegacyFormatLabel { get; }

    public string LegacyAssessmentMethodLabel { get; }
}

public sealed class DiagnosticOutputWarning
{
    /// <summary>
    /// Code and message must both be non-blank.
    /// </summary>
    public DiagnosticOutputWarning(string code, string message)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        ArgumentException.ThrowIfNullOrWhiteSpace(message);
        Code = code;
        Message = message;
    }

    public string Code { get; }

    public string Message { get; }
}

/// <summary>
/// UI-independent source of truth for report content.
/// </summary>
public sealed class DiagnosticReportModel
{
    /// <summary>
    /// Public entry point. It always runs the source/profile pair check, then every other check in
    /// the private constructor.
    /// </summary>
    public DiagnosticReportModel(
        ReportSourceKind sourceKind,
        ReportProfile reportProfile,
        DiagnosticReportMetadata reportMetadata,
        DiagnosticAssessmentSummary assessmentSummary,
        IReadOnlyList<DiagnosticReportItem> confirmationItems,
        IReadOnlyList<DiagnosticReportItem> unconfirmedItems,
        IReadOnlyList<DiagnosticReportItem> informationalItems,
        DiagnosticHardwareSections hardwareSections,
        DiagnosticComparisonSection comparisonSection,
        DiagnosticLegacySection legacySection,
        IReadOnlyList<DiagnosticOutputWarning> outputWarnings)
        : this(
            skipSourceProfileCheck: false,
            sourceKind,
            reportProfile,
            reportMetadata,
            assessmentSummary,
            confirmationItems,
            unconfirmedItems,
            informationalItems,
            hardwareSections,
            comparisonSection,
            legacySection,
            outputWarnings)
    {
    }

    /// <summary>
    /// Internal and meant for renderer tests: it skips only the source/profile pair check, while
    /// the schema version, item type and count checks still run.
    /// </summary>
    internal static DiagnosticReportModel CreateForRendererContractTest(
        ReportSourceKind sourceKind,
        ReportProfile reportProfile,
        DiagnosticReportMetadata reportMetadata,
        DiagnosticAssessmentSummary assessmentSummary,
        IReadOnlyList<DiagnosticReportItem> confirmationItems,
        IReadOnlyList<DiagnosticReportItem> unconfirmedItems,
        IReadOnlyList<DiagnosticReportItem> informationalItems,
        DiagnosticHardwareSections hardwareSections,
        DiagnosticComparisonSection comparisonSection,
        DiagnosticLegacySection legacySection,
        IReadOnlyList<DiagnosticOutputWarning> outputWarnings) =>
        new(
            skipSourceProfileCheck: true,
            sourceKind,
            reportProfile,
            reportMetadata,
            assessmentSummary,
            confirmationItems,
            unconfirmedItems,
            informationalItems,
            hardwareSections,
            comparisonSection,
            legacySection,
            outputWarnings);

    private DiagnosticReportModel(
        bool skipSourceProfileCheck,
        ReportSourceKind sourceKind,
        ReportProfile reportProfile,
        DiagnosticReportMetadata reportMetadata,
        DiagnosticAssessmentSummary assessmentSummary,
        IReadOnlyList<DiagnosticReportItem> confirmationItems,
        IReadOnlyList<DiagnosticReportItem> unconfirmedItems,
        IReadOnlyList<DiagnosticReportItem> informationalItems,
        DiagnosticHardwareSections hardwareSections,
        DiagnosticComparisonSection comparisonSection,
        DiagnosticLegacySection legacySection,
        IReadOnlyList<DiagnosticOutputWarning> outputWarnings)
    {
        // Pairs not accepted by DiagnosticReportModelValidation.IsSupportedSourceProfilePair
        // throw, with sourceKind as the reported value.
        if (!skipSourceProfileCheck && !DiagnosticReportModelValidation.IsSupportedSourceProfilePair(sourceKind, reportProfile))
            throw new ArgumentOutOfRangeException(
                nameof(sourceKind),
                sourceKind,
                $"Unsupported source/profile pair: {sourceKind}/{reportProfile}.");
        // Only schema version 2 is accepted. Metadata built with version 1 passes its own
        // constructor, because that only needs a positive value, but fails here.
        if (reportMetadata.ReportSchemaVersion != DiagnosticReportModelConstants.ReportSchemaVersion)
            throw new ArgumentException("ReportSchemaVersion must match DiagnosticReportModelConstants.ReportSchemaVersion.", nameof(reportMetadata));

        reportMetadata = reportMetadata ?? throw new ArgumentNullException(nameof(reportMetadata));
        assessmentSummary = assessmentSummary ?? throw new ArgumentNullException(nameof(assessmentSummary));
        hardwareSections = hardwareSections ?? throw new ArgumentNullException(nameof(hardwareSections));

        // Each list is frozen first, so the type checks, the count comparison and the stored
        // properties all use the same frozen collections.
        var confirmations = DiagnosticReportCollectionRules.FreezeReportItems(confirmationItems);
        var unconfirmed = DiagnosticReportCollectionRules.FreezeReportItems(unconfirmedItems);
        var informational = DiagnosticReportCollectionRules.FreezeReportItems(informationalItems);
        var warnings = DiagnosticReportCollectionRules.FreezeWarnings(outputWarnings);

        // Each list is checked against the one item type it may hold, for example an Unconfirmed
        // item placed in the confirmation list.
        DiagnosticReportCollectionRules.EnsureItemTypes(confirmations, DiagnosticReportItemType.Confirmation);
        DiagnosticReportCollectionRules.EnsureItemTypes(unconfirmed, DiagnosticReportItemType.Unconfirmed);
        DiagnosticReportCollectionRules.EnsureItemTypes(informational, DiagnosticReportItemType.Informational);

        // Example: a summary with ConfirmationCount 2 given three confirmation items throws, even
        // if every other count matches.
        if (assessmentSummary.ConfirmationCount != confirmations.Count
            || assessmentSummary.UnconfirmedCount != unconfirmed.Count
            || assessmentSummary.InformationalCount != informational.Count)
        {
            throw new ArgumentException("Assessment summary counts must match item collection sizes.");
        }

        SourceKind = sourceKind;
        ReportProfile = reportProfile;
        ReportMetadata = reportMetadata;
        AssessmentSummary = assessmentSummary;
        ConfirmationItems = confirmations;
        UnconfirmedItems = unconfirmed;
        InformationalItems = informational;
        HardwareSections = hardwareSections;
        ComparisonSection = comparisonSection;
        LegacySection = legacySection;
        OutputWarnings = warnings;
    }

    public ReportSourceKind SourceKind { get; }

    public ReportProfile ReportProfile { get; }

    public DiagnosticReportMetadata ReportMetadata { get; }

    public DiagnosticAssessmentSummary AssessmentSummary { get; }

    public IReadOnlyList<DiagnosticReportItem> ConfirmationItems { get; }

    public IReadOnlyList<DiagnosticReportItem> UnconfirmedItems { get; }

    public IReadOnlyList<DiagnosticReportItem> InformationalItems { get; }

    public DiagnosticHardwareSections HardwareSections { get; }

    public DiagnosticComparisonSection ComparisonSection { get; }

    public DiagnosticLegacySection LegacySection { get; }

    public IReadOnlyList<DiagnosticOutputWarning> OutputWarnings { get; }
}

/// <summary>
/// Turns a validated old-format snapshot into the hardware section set. Every detail item it makes
/// is marked informational and carries a code starting with Legacy.
/// </summary>
internal static class DiagnosticReportLegacyV1Mapper
{
    /// <summary>
    /// Both timestamps go through the same parser, so the created and saved times get the same
    /// fixed offset and can be compared directly.
    /// </summary>
    public static bool TryParseCreatedAt(LegacySnapshotView metadata, out DateTimeOffset createdAt) =>
        TryParseSavedAtString(metadata.CreatedAt, out createdAt);

    public static bool TryParseSavedAt(Snapshot storedFields, out DateTimeOffset savedAt) =>
        TryParseSavedAtString(storedFields.SavedAt, out savedAt);

    /// <summary>
    /// Checks run in a fixed order and the first failure sets errorCode and returns false;
    /// diagnosedAt stays default on failure. On success errorCode is left empty.
    /// </summary>
    public static bool TryValidateLegacyPair(
        LegacySnapshotView metadata,
        Snapshot storedFields,
        out DateTimeOffset diagnosedAt,
        out string errorCode)
    {
        diagnosedAt = default;
        errorCode = "";
        // If the metadata id is blank the code is MissingSnapshotId. If only the stored id is
        // blank, the pair is treated as mismatched.
        if (string.IsNullOrWhiteSpace(metadata.Id) || string.IsNullOrWhiteSpace(storedFields.Id))
        {
            errorCode = string.IsNullOrWhiteSpace(metadata.Id) ? "MissingSnapshotId" : "LegacySnapshotIdMismatch";
            return false;
        }

        // Ordinal comparison, so ids that differ only in letter case are a mismatch.
        if (!string.Equals(metadata.Id, storedFields.Id, StringComparison.Ordinal))
        {
            errorCode = "LegacySnapshotIdMismatch";
            return false;
        }

        // An unparseable metadata creation time maps to InvalidSavedAt, and an unparseable stored
        // time maps to InvalidStoredSavedAt, so the code shows which side failed.
        if (!TryParseCreatedAt(metadata, out var createdAt))
        {
            errorCode = "InvalidSavedAt";
            return false;
        }

        if (!TryParseSavedAt(storedFields, out var storedSavedAt))
        {
            errorCode = "InvalidStoredSavedAt";
            return false;
        }

        // Both values carry the same offset, so this compares the parsed minute. Strings that
        // differ only in surrounding whitespace still match because the parser trims them.
        if (createdAt != storedSavedAt)
        {
            errorCode = "LegacySavedAtMismatch";
            return false;
        }

        // Exact ordinal match of the health text recorded in both places; any difference,
        // including case or spacing, rejects the pair.
        if (!string.Equals(metadata.LegacyHealthStatusText, storedFields.HealthStatus, StringComparison.Ordinal))
        {
            errorCode = "LegacyHealthStatusMismatch";
            return false;
        }

        // On success the diagnosis time is the metadata creation time, which at this point equals
        // the stored save time.
        diagnosedAt = createdAt;
        return true;
    }

    private static bool TryParseSavedAtString(string savedAt, out DateTimeOffset parsed) =>
        DiagnosticReportLegacyV1TimestampParser.TryParseWallClock(savedAt, out parsed);

    /// <summary>
    /// Seven categories come from stored fields. The first five are marked NotEvaluated, while
    /// benchmark and SMART are Informational. Official specifications are always NotStored because
    /// nothing for them exists in this format.
    /// </summary>
    public static DiagnosticHardwareSections MapHardwareSections(Snapshot storedFields)
    {
        return new DiagnosticHardwareSections(
            BuildSection(
                DiagnosticReportCategory.Hardware,
                CategoryEvaluationState.NotEvaluated,
                BuildHardwareItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.Windows,
                CategoryEvaluationState.NotEvaluated,
                BuildWindowsItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.License,
                CategoryEvaluationState.NotEvaluated,
                BuildLicenseItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.Security,
                CategoryEvaluationState.NotEvaluated,
                BuildSecurityItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.Network,
                CategoryEvaluationState.NotEvaluated,
                BuildNetworkItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.BasicPerformance,
                CategoryEvaluationState.Informational,
                BuildBenchmarkItems(storedFields)),
            BuildSection(
                DiagnosticReportCategory.Smart,
                CategoryEvaluationState.Informational,
                BuildSmartItems(storedFields)),
            NotStored(DiagnosticReportCategory.OfficialSpecifications));
    }

    /// <summary>
    /// The order of the TryAddString calls sets the row order in the section. Blank fields produce
    /// no row and leave no gap.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildHardwareItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "CPU名", fields.CpuName, nameof(Snapshot.CpuName));
        TryAddString(items, "CPUコア数", fields.CpuCores, nameof(Snapshot.CpuCores));
        TryAddString(items, "メモリ総容量", fields.RamTotal, nameof(Snapshot.RamTotal));
        TryAddString(items, "メモリ仕様", fields.RamSpec, nameof(Snapshot.RamSpec));
        TryAddString(items, "ストレージ型番", fields.DiskModel, nameof(Snapshot.DiskModel));
        TryAddString(items, "ストレージ容量", fields.DiskTotal, nameof(Snapshot.DiskTotal));
        TryAddString(items, "ストレージ接続", fields.DiskInterface, nameof(Snapshot.DiskInterface));
        TryAddString(items, "SSD接続方式", fields.SsdBusType, nameof(Snapshot.SsdBusType));
        TryAddString(items, "PCメーカー", fields.PcMakerDisplay, nameof(Snapshot.PcMakerDisplay));
        TryAddString(items, "PCモデル", fields.PcModelDisplay, nameof(Snapshot.PcModelDisplay));
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildWindowsItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "OS名", fields.OsName, nameof(Snapshot.OsName));
        TryAddString(items, "OSビルド", fields.OsBuild, nameof(Snapshot.OsBuild));
        TryAddString(items, "BIOSバージョン", fields.BiosVersion, nameof(Snapshot.BiosVersion));
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildLicenseItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "ライセンス状態", fields.LicenseStatus, nameof(Snapshot.LicenseStatus));
        TryAddString(items, "ライセンス種別", fields.LicenseType, nameof(Snapshot.LicenseType));
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildSecurityItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "Secure Boot", fields.SecureBoot, nameof(Snapshot.SecureBoot));
        TryAddString(items, "TPMバージョン", fields.TpmVersion, nameof(Snapshot.TpmVersion));
        TryAddString(items, "Defender状態", fields.DefenderStatus, nameof(Snapshot.DefenderStatus));
        TryAddString(items, "Defenderリアルタイム", fields.DefenderRealtime, nameof(Snapshot.DefenderRealtime));
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildNetworkItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "プロキシ", fields.ProxyEnabled, nameof(Snapshot.ProxyEnabled));
        TryAddString(items, "Hosts状態", fields.HostsStatus, nameof(Snapshot.HostsStatus));
        TryAddString(items, "DNSサーバー", fields.DnsServer, nameof(Snapshot.DnsServer));
        return items;
    }

    /// <summary>
    /// The two NVMe counters are nullable numbers, so they go through TryAddCounter. There, a
    /// stored zero still produces a row and only a missing value is skipped.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildSmartItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "SMART状態", fields.SmartStatus, nameof(Snapshot.SmartStatus));
        TryAddString(items, "通電時間", fields.SmartPowerOnHours, nameof(Snapshot.SmartPowerOnHours));
        TryAddString(items, "総書込量", fields.SmartTotalWritten, nameof(Snapshot.SmartTotalWritten));
        TryAddString(items, "SMART摩耗概要", fields.SmartWearSummary, nameof(Snapshot.SmartWearSummary));
        TryAddString(items, "SSD健康状態", fields.SsdHealthHeadline, nameof(Snapshot.SsdHealthHeadline));
        TryAddCounter(items, "異常シャットダウン", fields.SmartNvmeUnsafeShutdowns, nameof(Snapshot.SmartNvmeUnsafeShutdowns));
        TryAddCounter(items, "メディアエラー", fields.SmartNvmeMediaErrors, nameof(Snapshot.SmartNvmeMediaErrors));
        return items;
    }

    /// <summary>
    /// Benchmark values are kept as the stored display strings and are not parsed or re-measured.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildBenchmarkItems(Snapshot fields)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        TryAddString(items, "ディスク読込", fields.BenchDiskRead, nameof(Snapshot.BenchDiskRead));
        TryAddString(items, "ディスク書込（キャッシュ）", fields.BenchDiskWriteCache, nameof(Snapshot.BenchDiskWriteCache));
        TryAddString(items, "ディスク書込（実測）", fields.BenchDiskWriteReal, nameof(Snapshot.BenchDiskWriteReal));
        TryAddString(items, "メモリ読込", fields.BenchRamRead, nameof(Snapshot.BenchRamRead));
        TryAddString(items, "メモリ書込", fields.BenchRamWrite, nameof(Snapshot.BenchRamWrite));
        return items;
    }

    /// <summary>
    /// An empty item list becomes a NotStored section and the requested evaluation state is
    /// dropped. For example, a snapshot with every benchmark field blank yields NotStoredInSource
    /// with NotEvaluated, not Available with Informational.
    /// </summary>
    private static DiagnosticCategorySection BuildSection(
        DiagnosticReportCategory category,
        CategoryEvaluationState evaluationState,
        IReadOnlyList<DiagnosticHardwareDetailItem> items)
    {
        if (items.Count == 0)
            return NotStored(category);

        return new DiagnosticCategorySection(
            category,
            SectionAvailability.Available,
            evaluationState,
            items);
    }

    /// <summary>
    /// Null or whitespace values are skipped because the detail item constructor would throw on a
    /// blank value. Kept values are stored untrimmed, with code Legacy plus the field name, for
    /// example Legacy.CpuName.
    /// </summary>
    private static void TryAddString(
        List<DiagnosticHardwareDetailItem> items,
        string label,
        string? value,
        string fieldName)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        items.Add(new DiagnosticHardwareDetailItem(
            label,
            value,
            "Legacy." + fieldName,
            Description: "Snapshot v1 に保存された情報です。",
            IsInformational: true));
    }

    /// <summary>
    /// Only null is skipped; a value of 0 becomes the row value "0". Invariant formatting keeps the
    /// digits independent of the machine's culture.
    /// </summary>
    private static void TryAddCounter(
        List<DiagnosticHardwareDetailItem> items,
        string label,
        ulong? value,
        string fieldName)
    {
        if (!value.HasValue)
            return;
        items.Add(new DiagnosticHardwareDetailItem(
            label,
            value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            "Legacy." + fieldName,
            Description: "Snapshot v1 に保存された情報です。",
            IsInformational: true));
    }

    /// <summary>
    /// Marks a category as absent from the source with no rows and no evaluation.
    /// </summary>
    private static DiagnosticCategorySection NotStored(DiagnosticReportCategory category) =>
        new(
            category,
            SectionAvailability.NotStoredInSource,
            CategoryEvaluationState.NotEvaluated,
            Array.Empty<DiagnosticHardwareDetailItem>());
}

/// <summary>
/// v1 timestamps: <c>yyyy/MM/dd HH:mm</c> invariant only; no offset; treated as JST (UTC+9).
/// </summary>
internal static class DiagnosticReportLegacyV1TimestampParser
{
    /// <summary>
    /// A fixed nine-hour offset with no daylight-saving adjustment, so every old timestamp gets the
    /// same offset whatever the date.
    /// </summary>
    internal static readonly TimeSpan LegacyV1WallClockOffset = TimeSpan.FromHours(9);

    /// <summary>
    /// Exact pattern with four-digit year, two-digit month, day, hour and minute, 24-hour clock and
    /// no seconds. A value with seconds, an offset or single-digit month fails to parse.
    /// </summary>
    private const string LegacyWallClockFormat = "yyyy/MM/dd HH:mm";

    /// <summary>
    /// Null or blank input returns false before parsing. Otherwise the trimmed text must match the
    /// pattern exactly under the invariant culture, and parsed is default on any failure.
    /// </summary>
    public static bool TryParseWallClock(string value, out DateTimeOffset parsed)
    {
        parsed = default;
        if (string.IsNullOrWhiteSpace(value))
            return false;
        if (!DateTime.TryParseExact(
                value.Trim(),
                LegacyWallClockFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var wall))
        {
            return false;
        }

        // With DateTimeStyles.None the parsed time has no kind, so pairing it with any offset is
        // allowed. A local or UTC kind with a different offset would make this constructor throw.
        parsed = new DateTimeOffset(wall, LegacyV1WallClockOffset);
        return true;
    }
}
