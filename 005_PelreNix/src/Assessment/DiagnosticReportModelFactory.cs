/*
 * Turns three kinds of source into one DiagnosticReportModel: a live assessment session, a saved
 * v2 snapshot document, or a legacy v1 snapshot. Each factory method checks its input in a fixed
 * order and, at the first problem, returns a failure result carrying a status and a short error
 * code. Only after every check passes does it map items, hardware sections, comparison data and a
 * summary. The live and v2 paths share item mapping, the informational-item filter and summary
 * construction, and they differ in where items come from: sorted live items versus stored code
 * arrays that are rebuilt through the code catalog. The legacy path carries only a mapped status,
 * stored hardware fields and a legacy section.
 */
using System.Globalization;

namespace PelreNix.Assessment;

/// <summary>
/// Pairing rules between a report's source kind and its profile, plus the test for whether a
/// historical report's comparison data is limited.
/// </summary>
internal static class DiagnosticReportModelValidation
{
    /// <summary>
    /// Each source kind is allowed with exactly one profile. Any other combination, including an
    /// enum value not listed, returns false.
    /// </summary>
    public static bool IsSupportedSourceProfilePair(
        ReportSourceKind sourceKind,
        ReportProfile reportProfile)
    {
        return sourceKind switch
        {
            ReportSourceKind.LiveSession => reportProfile == ReportProfile.FullDiagnosticReport,
            ReportSourceKind.SnapshotV2 => reportProfile == ReportProfile.HistoricalAssessmentReport,
            ReportSourceKind.LegacySnapshotV1 => reportProfile == ReportProfile.LegacyHistoricalReport,
            _ => false
        };
    }

    /// <summary>
    /// True only for the historical profile, and only when the comparison section is absent or its
    /// stored comparison was not valid. Live and legacy profiles always give false here, whatever
    /// their comparison data.
    /// </summary>
    public static bool ResolveHistoricalComparisonLimited(DiagnosticReportModel model)
    {
        return model.ReportProfile == ReportProfile.HistoricalAssessmentReport
               && (model.ComparisonSection is null || !model.ComparisonSection.StoredComparisonSectionValid);
    }
}

internal static class DiagnosticReportCollectionRules
{
    /// <summary>
    /// ToArray copies the items, so later changes to the source sequence do not reach the report. A
    /// null sequence yields an empty array instead of null, so callers can read Count without a
    /// null check.
    /// </summary>
    public static IReadOnlyList<DiagnosticReportItem> FreezeReportItems(IEnumerable<DiagnosticReportItem>? items)
    {
        return (items?.ToArray()) ?? Array.Empty<DiagnosticReportItem>();
    }

    public static IReadOnlyList<DiagnosticHardwareDetailItem> FreezeItems(IEnumerable<DiagnosticHardwareDetailItem>? items)
    {
        return (items?.ToArray()) ?? Array.Empty<DiagnosticHardwareDetailItem>();
    }

    public static IReadOnlyList<DiagnosticComparisonRow> FreezeRows(IEnumerable<DiagnosticComparisonRow>? rows)
    {
        return (rows?.ToArray()) ?? Array.Empty<DiagnosticComparisonRow>();
    }

    public static IReadOnlyList<DiagnosticOutputWarning> FreezeWarnings(IEnumerable<DiagnosticOutputWarning>? warnings)
    {
        return (warnings?.ToArray()) ?? Array.Empty<DiagnosticOutputWarning>();
    }

    /// <summary>
    /// Throws at the first item whose type differs from the expected one and names that item's
    /// code. An empty list passes.
    /// </summary>
    public static void EnsureItemTypes(IReadOnlyList<DiagnosticReportItem> items, DiagnosticReportItemType expected)
    {
        foreach (var item in items)
        {
            if (item.ItemType != expected)
            {
                throw new ArgumentException($"Item '{item.Code}' has type {item.ItemType}, expected {expected}.");
            }
        }
    }
}

public static class DiagnosticReportModelFactory
{
    /// <summary>
    /// Builds a full diagnostic report from a running session. Missing input parts fail as
    /// InvalidInput, and a session with no assessment result fails with its own status.
    /// </summary>
    public static DiagnosticReportModelCreationResult CreateFromLiveSession(LiveReportInput? input)
    {
        if (input is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "NullInput");
        }

        if (input.Session is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "MissingSession");
        }

        if (input.SystemInfo is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "MissingSystemInfo");
        }

        if (string.IsNullOrWhiteSpace(input.AppVersion))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "MissingAppVersion");
        }

        // Both a false return and a null snapshot count as the same missing-result failure. The
        // status check below would otherwise dereference null.
        if (!input.Session.TryGetAssessmentSnapshot(out var assessmentSnapshot)
            || assessmentSnapshot is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingLiveSessionResult,
                "MissingLiveSessionResult");
        }

        var assessment = assessmentSnapshot.Result;
        // Only statuses accepted by IsLivePrimaryStatus can reach the summary. Any other status is
        // rejected before any mapping work is done.
        if (!HardwareAssessmentStatusRules.IsLivePrimaryStatus(assessment.PrimaryStatus))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "InvalidLivePrimaryStatus");
        }

        // MapItems sorts each list by DisplayOrder and then by code. The resolver passed in
        // decides how each source item becomes a report item.
        var confirmationItems = MapItems(
            assessment.ConfirmationReasons,
            DiagnosticReportCodeResolver.FromConfirmationItem);
        var unconfirmedItems = MapItems(
            assessment.UnconfirmedItems,
            DiagnosticReportCodeResolver.FromUnconfirmedItem);
        var informationalItems = MapItems(
            assessment.InformationalItems,
            DiagnosticReportCodeResolver.FromInformationalItem);
        // Sections and comparison are mapped first because the informational filter below needs
        // the hardware items and the comparison state.
        var sections = DiagnosticReportSystemInfoMapper.MapSections(input.SystemInfo, assessment);
        var comparison = DiagnosticComparisonSectionMapper.Map(input.Comparison);
        // The summary counts its informational items from this filtered list. If the filter drops
        // any item, that count no longer equals the assessment's own count, and
        // BuildOutputWarnings then adds SummaryCountMismatch.
        informationalItems = AssessmentItemPresentationPolicy.FilterReportInformationalItems(
            informationalItems,
            sections.Hardware.Items,
            comparison?.ComparisonState);

        var summary = new DiagnosticAssessmentSummary(
            assessment.PrimaryStatus,
            assessment.PrimaryStatus.ToString(),
            HardwareAssessmentStatusDisplay.ToDisplayText(assessment.PrimaryStatus),
            HardwareAssessmentUiPresenter.GetStatusDescription(assessment.PrimaryStatus),
            confirmationItems.Count,
            unconfirmedItems.Count,
            informationalItems.Count);

        // The assessment's evaluation time fills both timestamp slots. GeneratedAt comes from the
        // caller, so the two times can differ.
        var metadata = new DiagnosticReportMetadata(
            DiagnosticReportModelConstants.ReportSchemaVersion,
            ReportSourceKind.LiveSession,
            ReportProfile.FullDiagnosticReport,
            assessmentSnapshot.EvaluatedAt,
            input.GeneratedAt,
            "新方式",
            assessmentSnapshot.EvaluatedAt,
            DiagnosticReportModelConstants.AssessmentModelVersion,
            input.AppVersion);

        // Consistency warnings are only computed on the live path. The snapshot path uses the
        // warnings returned by the comparison restore instead.
        var warnings = BuildOutputWarnings(assessment, summary);

        // The null argument is the legacy section, which only the v1 path supplies.
        var model = new DiagnosticReportModel(
            ReportSourceKind.LiveSession,
            ReportProfile.FullDiagnosticReport,
            metadata,
            summary,
            confirmationItems,
            unconfirmedItems,
            informationalItems,
            sections,
            comparison,
            null,
            warnings);

        return DiagnosticReportModelCreationResult.Success(model);
    }

    /// <summary>
    /// Rebuilds a historical report from a saved v2 document. Checks run in this order: read
    /// status, document, schema version, assessment and its code arrays, primary status, hardware
    /// metadata, identity fields, saved time, and blank codes.
    /// </summary>
    public static DiagnosticReportModelCreationResult CreateFromSnapshotV2(SnapshotV2ReportInput? input)
    {
        if (input is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "NullInput");
        }

        // The read status is checked before the document is touched, so a document read as another
        // format is rejected even when it is present.
        if (input.ReadStatus != SnapshotReadStatus.SuccessV2)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.UnsupportedSnapshot,
                "UnsupportedReadStatus");
        }

        var document = input.Document;
        if (document is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingHardwareAssessment,
                "MissingDocument");
        }

        // Only schema version 2 is accepted. Any other value fails as UnsupportedSnapshot rather
        // than InvalidInput.
        if (document.SchemaVersion != SnapshotV2Document.CurrentSchemaVersion)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.UnsupportedSnapshot,
                "UnsupportedSchemaVersion");
        }

        var assessment = document.HardwareAssessment;
        // A null code array counts as a missing assessment. Arrays that are present but contain
        // blank entries are caught later, by TryValidateStoredCodeArrays, and fail as
        // InvalidInput.
        if (assessment is null
            || assessment.ConfirmationReasonCodes is null
            || assessment.UnconfirmedItemCodes is null
            || assessment.InformationalItemCodes is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingHardwareAssessment,
                "MissingHardwareAssessment");
        }

        if (!HardwareAssessmentStatusRules.IsLivePrimaryStatus(assessment.PrimaryStatus))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidPrimaryStatus,
                "InvalidPrimaryStatus");
        }

        if (document.HardwareMetadata is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingMetadata,
                "MissingMetadata");
        }

        if (string.IsNullOrWhiteSpace(document.Id)
            || string.IsNullOrWhiteSpace(document.SavedAt)
            || string.IsNullOrWhiteSpace(document.AppVersion))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "InvalidDocumentFields");
        }

        // SavedAt has already passed the blank check above, so a failure here means a value that
        // is present but cannot be parsed as a timestamp offset.
        if (!DiagnosticReportSnapshotV2Mapper.TryParseSavedAt(document, out var savedAt))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "InvalidSavedAt");
        }

        var assessmentEvaluatedAt = assessment.AssessmentEvaluatedAt;
        // This must run before MapStoredCodes. CreateAssessmentItem throws on a blank code, and
        // this check turns that case into a failure result with a specific error code.
        if (!TryValidateStoredCodeArrays(assessment, out var codeError))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                codeError);
        }

        // Stored codes keep their saved order. Each array index becomes DisplayOrder, so no sort
        // is applied, unlike the live path.
        var confirmationItems = MapStoredCodes(
            assessment.ConfirmationReasonCodes,
            DiagnosticReportCodeResolver.FromConfirmationItem);
        var unconfirmedItems = MapStoredCodes(
            assessment.UnconfirmedItemCodes,
            DiagnosticReportCodeResolver.FromUnconfirmedItem);
        var informationalItems = MapStoredCodes(
            assessment.InformationalItemCodes,
            DiagnosticReportCodeResolver.FromInformationalItem);

        var sections = DiagnosticReportSnapshotV2Mapper.MapHardwareSections(document);
        // The restore yields both the comparison section and the warnings, and those warnings
        // become the model's warnings unchanged.
        var comparisonRestore = SnapshotV2StoredComparisonRestore.Restore(document, savedAt, input.SourceFilePath);
        var comparison = comparisonRestore.Section;
        informationalItems = AssessmentItemPresentationPolicy.FilterReportInformationalItems(
            informationalItems,
            sections.Hardware.Items,
            comparison?.ComparisonState);
        var summary = new DiagnosticAssessmentSummary(
            assessment.PrimaryStatus,
            assessment.PrimaryStatus.ToString(),
            HardwareAssessmentStatusDisplay.ToDisplayText(assessment.PrimaryStatus),
            HardwareAssessmentUiPresenter.GetStatusDescription(assessment.PrimaryStatus),
            confirmationItems.Count,
            unconfirmedItems.Count,
            informationalItems.Count);

        // SavedAt, not the stored evaluation time, fills the first timestamp slot and the last
        // one. The stored evaluation time is passed separately.
        var metadata = new DiagnosticReportMetadata(
            DiagnosticReportModelConstants.ReportSchemaVersion,
            ReportSourceKind.SnapshotV2,
            ReportProfile.HistoricalAssessmentReport,
            savedAt,
            input.GeneratedAt,
            "新方式（保存時）",
            assessmentEvaluatedAt,
            document.AssessmentModelVersion,
            document.AppVersion,
            SnapshotV2Document.CurrentSchemaVersion,
            document.Id,
            savedAt);

        var model = new DiagnosticReportModel(
            ReportSourceKind.SnapshotV2,
            ReportProfile.HistoricalAssessmentReport,
            metadata,
            summary,
            confirmationItems,
            unconfirmedItems,
            informationalItems,
            sections,
            comparison,
            null,
            comparisonRestore.Warnings);

        return DiagnosticReportModelCreationResult.Success(model);
    }

    /// <summary>
    /// Rebuilds a legacy report from a v1 snapshot. It carries no assessment items, and its status
    /// comes from the stored legacy health value.
    /// </summary>
    public static DiagnosticReportModelCreationResult CreateFromLegacyV1(LegacyReportInput? input)
    {
        if (input is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "NullInput");
        }

        if (input.ReadStatus != SnapshotReadStatus.SuccessLegacyV1)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.UnsupportedSnapshot,
                "UnsupportedReadStatus");
        }

        var metadata = input.Metadata;
        if (metadata is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingMetadata,
                "MissingMetadata");
        }

        if (input.StoredFields is null)
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.MissingStoredFields,
                "MissingStoredFields");
        }

        if (string.IsNullOrWhiteSpace(metadata.Id))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                "MissingSnapshotId");
        }

        // The status text must be non-blank before the status value is mapped, because the text is
        // shown unchanged in the legacy section below.
        if (string.IsNullOrWhiteSpace(metadata.LegacyHealthStatusText))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidLegacyHealthStatus,
                "MissingLegacyHealthStatus");
        }

        // An unmapped legacy status fails with the same status as a missing one, but with a
        // different error code.
        if (!DiagnosticLegacyHealthStatusResolver.TryMapToReportStatus(
                metadata.LegacyHealthStatus,
                out var mappedStatus,
                out var mappedStatusCode,
                out var mappedStatusText))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidLegacyHealthStatus,
                "InvalidLegacyHealthStatus");
        }

        // The pair check returns the diagnosis time, which then fills both timestamp slots of the
        // metadata.
        if (!DiagnosticReportLegacyV1Mapper.TryValidateLegacyPair(
                metadata,
                input.StoredFields,
                out var diagnosedAt,
                out var pairError))
        {
            return DiagnosticReportModelCreationResult.Failure(
                DiagnosticReportModelCreationStatus.InvalidInput,
                pairError);
        }

        var reportMetadata = new DiagnosticReportMetadata(
            DiagnosticReportModelConstants.ReportSchemaVersion,
            ReportSourceKind.LegacySnapshotV1,
            ReportProfile.LegacyHistoricalReport,
            diagnosedAt,
            input.GeneratedAt,
            "従来方式",
            diagnosedAt,
            null,
            null,
            null,
            metadata.Id);

        // All three counts are zero to match the empty item lists passed to the model.
        var summary = new DiagnosticAssessmentSummary(
            mappedStatus,
            mappedStatusCode,
            mappedStatusText,
            "この履歴は保存時の従来判定を表示しています。現在の新しい総合判定基準では再評価されていません。",
            0,
            0,
            0);

        var legacySection = new DiagnosticLegacySection(
            metadata.LegacyHealthStatusText,
            "Snapshot v1",
            "従来方式");

        var sections = DiagnosticReportLegacyV1Mapper.MapHardwareSections(input.StoredFields);

        var model = new DiagnosticReportModel(
            ReportSourceKind.LegacySnapshotV1,
            ReportProfile.LegacyHistoricalReport,
            reportMetadata,
            summary,
            Array.Empty<DiagnosticReportItem>(),
            Array.Empty<DiagnosticReportItem>(),
            Array.Empty<DiagnosticReportItem>(),
            sections,
            null,
            legacySection,
            Array.Empty<DiagnosticOutputWarning>());

        return DiagnosticReportModelCreationResult.Success(model);
    }

    /// <summary>
    /// Checks the three arrays in a fixed order and reports the first one that contains a blank
    /// code. Empty arrays pass.
    /// </summary>
    private static bool TryValidateStoredCodeArrays(
        SnapshotV2HardwareAssessment assessment,
        out string errorCode)
    {
        if (ContainsBlankCode(assessment.ConfirmationReasonCodes))
        {
            errorCode = "BlankConfirmationCode";
            return false;
        }

        if (ContainsBlankCode(assessment.UnconfirmedItemCodes))
        {
            errorCode = "BlankUnconfirmedCode";
            return false;
        }

        if (ContainsBlankCode(assessment.InformationalItemCodes))
        {
            errorCode = "BlankInformationalCode";
            return false;
        }

        // On success the error code is an empty string, never null, which keeps the out parameter
        // non-nullable.
        errorCode = "";
        return true;
    }

    /// <summary>
    /// Returns on the first null, empty or whitespace-only entry. For example, ["a", " "] gives
    /// true at index 1, and an empty list gives false.
    /// </summary>
    private static bool ContainsBlankCode(IReadOnlyList<string> codes)
    {
        for (var i = 0; i < codes.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(codes[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds an assessment item from each stored code, using its array index as the display order,
    /// then applies the section-specific mapper. For example, the codes ["x","y"] get orders 0 and
    /// 1.
    /// </summary>
    private static IReadOnlyList<DiagnosticReportItem> MapStoredCodes(
        IReadOnlyList<string> codes,
        Func<HardwareAssessmentItem, DiagnosticReportItem> mapper)
    {
        var mapped = new List<DiagnosticReportItem>(codes.Count);
        for (var i = 0; i < codes.Count; i++)
        {
            var item = DiagnosticReportStoredCodeCatalog.CreateAssessmentItem(codes[i], i);
            mapped.Add(mapper(item));
        }

        return mapped;
    }

    /// <summary>
    /// Sorts by DisplayOrder and then by ordinal code, so ties have a fixed order. For example, two
    /// items both at order 1 with codes "b" and "a" come out as "a", "b". The result is a new
    /// array, independent of the source list.
    /// </summary>
    private static IReadOnlyList<DiagnosticReportItem> MapItems(
        IReadOnlyList<HardwareAssessmentItem> source,
        Func<HardwareAssessmentItem, DiagnosticReportItem> mapper)
    {
        return source
            .OrderBy(item => item.DisplayOrder)
            .ThenBy(item => item.Code, StringComparer.Ordinal)
            .Select(mapper)
            .ToArray();
    }

    /// <summary>
    /// Flags inconsistencies in the live assessment as warnings without failing the report. The
    /// list is empty when everything agrees.
    /// </summary>
    private static IReadOnlyList<DiagnosticOutputWarning> BuildOutputWarnings(
        HardwareAssessmentResult assessment,
        DiagnosticAssessmentSummary summary)
    {
        var warnings = new List<DiagnosticOutputWarning>();

        // A Good status with any confirmation reason is contradictory, so it is flagged.
        if (assessment.PrimaryStatus == HardwareAssessmentStatus.Good
            && assessment.ConfirmationReasons.Count > 0)
        {
            warnings.Add(new DiagnosticOutputWarning(
                "PrimaryStatusConfirmationMismatch",
                "PrimaryStatus is Good while confirmation reasons are present."));
        }

        // ReviewRecommended is flagged only when there are no confirmation reasons and no
        // unconfirmed items. Informational items alone do not count as a reason.
        if (assessment.PrimaryStatus == HardwareAssessmentStatus.ReviewRecommended
            && assessment.ConfirmationReasons.Count == 0
            && assessment.UnconfirmedItems.Count == 0)
        {
            warnings.Add(new DiagnosticOutputWarning(
                "PrimaryStatusReviewWithoutItems",
                "PrimaryStatus is ReviewRecommended without confirmation or unconfirmed items."));
        }

        // Compares the summary counts with the raw assessment collections, so a difference in any
        // of the three lists raises a single warning.
        if (summary.ConfirmationCount != assessment.ConfirmationReasons.Count
            || summary.UnconfirmedCount != assessment.UnconfirmedItems.Count
            || summary.InformationalCount != assessment.InformationalItems.Count)
        {
            warnings.Add(new DiagnosticOutputWarning(
                "SummaryCountMismatch",
                "Assessment summary counts do not match source collections."));
        }

        return warnings;
    }
}

internal static class DiagnosticReportSnapshotV2Mapper
{
    /// <summary>
    /// In a v2 snapshot only the SMART section can be Available, and only when at least one stored
    /// SSD counter exists. Every other category is marked as not stored.
    /// </summary>
    public static DiagnosticHardwareSections MapHardwareSections(SnapshotV2Document document)
    {
        var smartItems = BuildSmartReferenceItems(document.ComparisonData);
        var hasSmart = smartItems.Count > 0;

        return new DiagnosticHardwareSections(
            NotStored(DiagnosticReportCategory.Hardware),
            NotStored(DiagnosticReportCategory.Windows),
            NotStored(DiagnosticReportCategory.License),
            NotStored(DiagnosticReportCategory.Security),
            NotStored(DiagnosticReportCategory.Network),
            NotStored(DiagnosticReportCategory.BasicPerformance),
            hasSmart
                ? new DiagnosticCategorySection(
                    DiagnosticReportCategory.Smart,
                    SectionAvailability.Available,
                    CategoryEvaluationState.Informational,
                    smartItems)
                : NotStored(DiagnosticReportCategory.Smart),
            NotStored(DiagnosticReportCategory.OfficialSpecifications));
    }

    /// <summary>
    /// Returns null when hardware metadata is absent. Otherwise it returns only the section part of
    /// the restore and drops the warnings.
    /// </summary>
    public static DiagnosticComparisonSection? MapComparisonSection(
        SnapshotV2Document document,
        DateTimeOffset diagnosedAt,
        string? sourceFilePath)
    {
        if (document.HardwareMetadata is null)
        {
            return null;
        }

        var restore = SnapshotV2StoredComparisonRestore.Restore(document, diagnosedAt, sourceFilePath);
        return restore.Section;
    }

    public static bool TryParseSavedAt(SnapshotV2Document document, out DateTimeOffset savedAt)
    {
        return DiagnosticReportTimestampParser.TryParseRequiredOffset(document.SavedAt, out savedAt);
    }

    /// <summary>
    /// Null comparison data yields an empty list, which makes the SMART section NotStored.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildSmartReferenceItems(
        SnapshotV2ComparisonData? data)
    {
        if (data is null)
        {
            return Array.Empty<DiagnosticHardwareDetailItem>();
        }

        var items = new List<DiagnosticHardwareDetailItem>();
        // Each counter that has no value is skipped, so the list holds only the counters that were
        // saved.
        AddCounterItem(items, "通電時間", data.SmartPowerOnHours, "snapshot.comparison.power_on_hours", "時間", DiagnosticReportHardwareDetailTextResolver.SsdHistoryDescription);
        AddCounterItem(items, "電源投入回数", data.SmartPowerCycleCount, "snapshot.comparison.power_cycles", "回", DiagnosticReportHardwareDetailTextResolver.SsdHistoryDescription);
        AddCounterItem(items, "異常シャットダウン報告回数", data.SmartUnsafeShutdownCount, "snapshot.comparison.unsafe_shutdowns", "回", "SSDが報告した異常シャットダウンの累積回数です。この値だけでは故障を断定できません。");
        AddCounterItem(items, "メディアエラー報告数", data.SmartMediaErrorCount, "snapshot.comparison.media_errors", "件", "SSDが報告したメディアエラーの累積件数です。この値だけでは故障を断定できません。");
        // The unit is null because FormatBytes adds a TB or GB suffix itself. Values below 1 GiB
        // come out as a bare byte count with no unit.
        AddCounterItem(items, "総書込量", data.SmartTotalWrittenBytes, "snapshot.comparison.total_written", null, DiagnosticReportHardwareDetailTextResolver.TotalWrittenDescription, formatBytes: true);
        // The resolver returns both the text and the unit for the percentage value, unlike the
        // counters above, which use fixed units.
        if (data.SmartPercentageUsed.HasValue)
        {
            var (percentText, percentUnit) = DiagnosticReportHardwareDetailTextResolver.FormatPercentageUsed(data.SmartPercentageUsed.Value);
            items.Add(new DiagnosticHardwareDetailItem(
                "SSD使用率報告値",
                percentText,
                "snapshot.comparison.percentage_used",
                percentUnit,
                DiagnosticReportHardwareDetailTextResolver.PercentageUsedDescription));
        }

        return items;
    }

    private static void AddCounterItem(
        List<DiagnosticHardwareDetailItem> items,
        string label,
        ulong? value,
        string code,
        string? unit,
        string description,
        bool formatBytes = false)
    {
        if (!value.HasValue)
        {
            return;
        }

        // Plain counters use the invariant culture, so 12345 renders as "12345" with no group
        // separators in any locale.
        var formattedValue = formatBytes ? FormatBytes(value.Value) : value.Value.ToString(CultureInfo.InvariantCulture);
        items.Add(new DiagnosticHardwareDetailItem(label, formattedValue, code, unit, description));
    }

    /// <summary>
    /// Uses binary units with one decimal place. For example, 1649267441664 bytes is 1.5×1024⁴ and
    /// gives "1.5TB", 1073741824 gives "1.0GB", and 500 gives "500".
    /// </summary>
    private static string FormatBytes(ulong bytes)
    {
        const ulong tb = 1024UL * 1024UL * 1024UL * 1024UL;
        const ulong gb = 1024UL * 1024UL * 1024UL;
        if (bytes >= tb)
        {
            return (bytes / (double)tb).ToString("0.0", CultureInfo.InvariantCulture) + "TB";
        }

        if (bytes >= gb)
        {
            return (bytes / (double)gb).ToString("0.0", CultureInfo.InvariantCulture) + "GB";
        }

        return bytes.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Sections that are absent from the source are NotStoredInSource with NotEvaluated state and
    /// no items, so they are kept apart from sections that were evaluated.
    /// </summary>
    private static DiagnosticCategorySection NotStored(DiagnosticReportCategory category)
    {
        return new DiagnosticCategorySection(
            category,
            SectionAvailability.NotStoredInSource,
            CategoryEvaluationState.NotEvaluated,
            Array.Empty<DiagnosticHardwareDetailItem>());
    }
}

internal static class DiagnosticReportStoredCodeCatalog
{
    /// <summary>
    /// Throws on a null or blank code. A category known to the display catalog takes precedence
    /// over the category inferred from the code's prefix.
    /// </summary>
    public static HardwareAssessmentItem CreateAssessmentItem(string code, int displayOrder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        DiagnosticReportAssessmentItemDisplayCatalog.TryGetDisplayText(code, out var title, out var description);

        var category = DiagnosticReportAssessmentItemDisplayCatalog.TryGetCategory(code, out var knownCategory)
            ? knownCategory
            : InferCategory(code);

        return new HardwareAssessmentItem
        {
            Code = code,
            Category = category,
            DisplayOrder = displayOrder,
            Title = title,
            Description = description
        };
    }

    /// <summary>
    /// Checks are ordered, and the first match wins. Under "required.", the keywords are tested in
    /// the order memory, smart, storage. For example, "required.memory.smart" gives Memory, and
    /// "required.x" gives Cpu. A code with no known prefix falls back to RulePack.
    /// </summary>
    private static AssessmentItemCategory InferCategory(string code)
    {
        if (code.StartsWith("required.", StringComparison.Ordinal))
        {
            if (code.Contains("memory", StringComparison.Ordinal)) return AssessmentItemCategory.Memory;
            if (code.Contains("smart", StringComparison.Ordinal)) return AssessmentItemCategory.Smart;
            if (code.Contains("storage", StringComparison.Ordinal)) return AssessmentItemCategory.Storage;
            return AssessmentItemCategory.Cpu;
        }

        if (code.StartsWith("smart.", StringComparison.Ordinal)
            || code.StartsWith("ssd.", StringComparison.Ordinal))
        {
            return AssessmentItemCategory.Smart;
        }

        if (code.StartsWith("comparison.", StringComparison.Ordinal))
        {
            return AssessmentItemCategory.Comparison;
        }

        if (code.StartsWith("info.", StringComparison.Ordinal))
        {
            return AssessmentItemCategory.Specification;
        }

        if (code.StartsWith("validator.", StringComparison.Ordinal))
        {
            return AssessmentItemCategory.Validator;
        }

        return AssessmentItemCategory.RulePack;
    }
}
