/*
 * Builds the display strings for the HTML diagnostic report from one injected
 * IDiagnosticReportTextResolver. Most members either read a fixed key or map an enum value to a
 * key, and enum values with no mapping fall back to their own ToString() name. Assessment items,
 * hardware details and display values are resolved by static catalogs that receive the same
 * resolver, so they use the same language. Date formatting and CSS classes come from static
 * helpers that are never given the resolver. The resolver is the only state and nothing is cached,
 * so each property read queries it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelreNix.Assessment;

/// <summary>
/// HTML Renderer 専用の表示文字列解決。
/// SnapshotComparableFieldKind / SnapshotFieldComparisonStatus / SmartAssessmentItem.Reason などの
/// 判定契約や JSON 保存値は変更しない。
/// </summary>
internal sealed class DiagnosticHtmlLocalizedText
{
    /// <summary>
    /// Set once by the constructor; it decides both the language and every resolved text read
    /// through it.
    /// </summary>
    private readonly IDiagnosticReportTextResolver _resolver;

    public DiagnosticHtmlLocalizedText(IDiagnosticReportTextResolver resolver)
    {
        // Failing here means the later members can call the resolver without null checks.
        ArgumentNullException.ThrowIfNull(resolver);
        _resolver = resolver;
    }

    public ReportLanguage Language => _resolver.Language;

    /// <summary>
    /// Any language other than English, including enum values added later, yields "ja".
    /// </summary>
    public string HtmlLangAttribute => Language == ReportLanguage.English ? "en" : "ja";

    public string ProductName => _resolver.Get(ReportTextKey.Report_ProductName);

    public string ReportTitleSuffix => _resolver.Get(ReportTextKey.Report_TitleSuffix);

    /// <summary>
    /// Joined with a spaced em dash, for example product "A" and suffix "B" give "A — B".
    /// </summary>
    public string ReportTitle => ProductName + " — " + ReportTitleSuffix;

    /// <summary>
    /// Delegates to a static helper that receives no resolver, so this output does not follow
    /// Language.
    /// </summary>
    public string FormatReportDateTime(DateTimeOffset value)
    {
        return DiagnosticReportDisplayTextResolver.FormatReportDateTime(value);
    }

    public string MetadataDiagnosedAtLabel => _resolver.Get(ReportTextKey.Metadata_DiagnosedAt);

    public string MetadataGeneratedAtLabel => _resolver.Get(ReportTextKey.Metadata_GeneratedAt);

    public string MetadataSourceKindLabel => _resolver.Get(ReportTextKey.Metadata_SourceKind);

    public string MetadataAppVersionLabel => _resolver.Get(ReportTextKey.Metadata_AppVersion);

    public string MetadataAssessmentMethodLabel => _resolver.Get(ReportTextKey.Metadata_AssessmentMethod);

    /// <summary>
    /// An unmapped kind shows its raw enum name instead of throwing.
    /// </summary>
    public string SourceKindLabel(ReportSourceKind kind) => kind switch
    {
        ReportSourceKind.LiveSession => _resolver.Get(ReportTextKey.SourceKind_LiveSession),
        ReportSourceKind.SnapshotV2 => _resolver.Get(ReportTextKey.SourceKind_SnapshotV2),
        ReportSourceKind.LegacySnapshotV1 => _resolver.Get(ReportTextKey.SourceKind_LegacyV1),
        _ => kind.ToString()
    };

    /// <summary>
    /// Chooses by the model's profile. Unlike the other switches here, an unknown profile falls
    /// back to the live-method text and not to the enum name.
    /// </summary>
    public string AssessmentMethodLabel(DiagnosticReportModel model)
    {
        return model.ReportProfile switch
        {
            ReportProfile.FullDiagnosticReport => _resolver.Get(ReportTextKey.MetadataMethod_Live),
            ReportProfile.HistoricalAssessmentReport => _resolver.Get(ReportTextKey.MetadataMethod_HistoricalV2),
            ReportProfile.LegacyHistoricalReport => _resolver.Get(ReportTextKey.MetadataMethod_Legacy),
            _ => _resolver.Get(ReportTextKey.MetadataMethod_Live)
        };
    }

    public string SectionConfirmationItems => _resolver.Get(ReportTextKey.Section_ConfirmationItems);

    public string SectionUnconfirmedItems => _resolver.Get(ReportTextKey.Section_UnconfirmedItems);

    public string SectionInformationalItems => _resolver.Get(ReportTextKey.Section_InformationalItems);

    /// <summary>
    /// The count is the single format argument; the resolver handles the number formatting and the
    /// pattern.
    /// </summary>
    public string FormatSummaryConfirmationCount(int count) =>
        _resolver.Format(ReportTextKey.Format_SummaryConfirmationCount, [count]);

    public string FormatSummaryUnconfirmedCount(int count) =>
        _resolver.Format(ReportTextKey.Format_SummaryUnconfirmedCount, [count]);

    public string FormatSummaryInformationalCount(int count) =>
        _resolver.Format(ReportTextKey.Format_SummaryInformationalCount, [count]);

    /// <summary>
    /// The legacy statuses use the legacy status keys, which are the same texts
    /// LegacyBannerSavedStatusValue returns for them.
    /// </summary>
    public string PrimaryStatusLabel(HardwareAssessmentStatus status)
    {
        return status switch
        {
            HardwareAssessmentStatus.Good => _resolver.Get(ReportTextKey.PrimaryStatus_Good),
            HardwareAssessmentStatus.ReviewRecommended => _resolver.Get(ReportTextKey.PrimaryStatus_ReviewRecommended),
            HardwareAssessmentStatus.PartiallyUnverified => _resolver.Get(ReportTextKey.PrimaryStatus_PartiallyUnverified),
            HardwareAssessmentStatus.LegacyGood => _resolver.Get(ReportTextKey.Legacy_Status_Good),
            HardwareAssessmentStatus.LegacyReviewRecommended => _resolver.Get(ReportTextKey.Legacy_Status_ReviewRecommended),
            _ => status.ToString()
        };
    }

    /// <summary>
    /// The class depends only on the status and not on the language, so the stylesheet hooks are
    /// the same in every language.
    /// </summary>
    public string PrimaryStatusCssClass(HardwareAssessmentStatus status)
    {
        return DiagnosticReportDisplayTextResolver.PrimaryStatusCssClass(status);
    }

    /// <summary>
    /// Legacy and non-legacy profiles are resolved separately. LegacyGood reported under a live
    /// profile matches no case below and falls back to the model's explanation, while Good under a
    /// legacy profile does the same above.
    /// </summary>
    public string PrimaryStatusExplanation(ReportProfile profile, HardwareAssessmentStatus status, string modelExplanation)
    {
        if (profile == ReportProfile.LegacyHistoricalReport)
        {
            // Under the legacy profile, both legacy statuses show the reevaluation notice instead
            // of their own explanation.
            return status is HardwareAssessmentStatus.LegacyGood or HardwareAssessmentStatus.LegacyReviewRecommended
                ? _resolver.Get(ReportTextKey.Legacy_Banner_ReevaluationNotice)
                : ResolveUnknownExplanation(modelExplanation);
        }

        return status switch
        {
            HardwareAssessmentStatus.Good => _resolver.Get(ReportTextKey.PrimaryStatus_Explanation_Good),
            HardwareAssessmentStatus.ReviewRecommended => _resolver.Get(ReportTextKey.PrimaryStatus_Explanation_ReviewRecommended),
            HardwareAssessmentStatus.PartiallyUnverified => _resolver.Get(ReportTextKey.PrimaryStatus_Explanation_PartiallyUnverified),
            _ => ResolveUnknownExplanation(modelExplanation)
        };
    }

    /// <summary>
    /// Blank or null model text is replaced by the shared unknown text, so the caller never
    /// receives an empty explanation from this path.
    /// </summary>
    private string ResolveUnknownExplanation(string? modelExplanation)
    {
        return string.IsNullOrWhiteSpace(modelExplanation)
            ? _resolver.Get(ReportTextKey.Common_Unknown)
            : modelExplanation;
    }

    /// <summary>
    /// Six states have their own label; any other value shows its enum name.
    /// </summary>
    public string CategoryEvaluationLabel(CategoryEvaluationState state)
    {
        return state switch
        {
            CategoryEvaluationState.EvaluatedGood => _resolver.Get(ReportTextKey.CategoryEvaluation_Good),
            CategoryEvaluationState.ReviewRecommended => _resolver.Get(ReportTextKey.CategoryEvaluation_ReviewRecommended),
            CategoryEvaluationState.PartiallyUnverified => _resolver.Get(ReportTextKey.CategoryEvaluation_PartiallyUnverified),
            CategoryEvaluationState.NotEvaluated => _resolver.Get(ReportTextKey.CategoryEvaluation_NotEvaluated),
            CategoryEvaluationState.Unavailable => _resolver.Get(ReportTextKey.CategoryEvaluation_Unavailable),
            CategoryEvaluationState.Informational => _resolver.Get(ReportTextKey.CategoryEvaluation_Informational),
            _ => state.ToString()
        };
    }

    public string CategoryEvaluationCssClass(CategoryEvaluationState state)
    {
        return DiagnosticReportDisplayTextResolver.CategoryEvaluationCssClass(state);
    }

    public string NotEvaluatedExplanation => _resolver.Get(ReportTextKey.Category_NotEvaluatedExplanation);

    /// <summary>
    /// Section titles for the report categories; an unlisted category shows its enum name.
    /// </summary>
    public string CategorySectionTitle(DiagnosticReportCategory category) => category switch
    {
        DiagnosticReportCategory.Hardware => _resolver.Get(ReportTextKey.Category_Hardware),
        DiagnosticReportCategory.Windows => _resolver.Get(ReportTextKey.Category_Windows),
        DiagnosticReportCategory.License => _resolver.Get(ReportTextKey.Category_License),
        DiagnosticReportCategory.Security => _resolver.Get(ReportTextKey.Category_Security),
        DiagnosticReportCategory.Network => _resolver.Get(ReportTextKey.Category_Network),
        DiagnosticReportCategory.BasicPerformance => _resolver.Get(ReportTextKey.Category_BasicPerformance),
        DiagnosticReportCategory.Smart => _resolver.Get(ReportTextKey.Category_Smart),
        DiagnosticReportCategory.OfficialSpecifications => _resolver.Get(ReportTextKey.Category_OfficialSpecifications),
        _ => category.ToString()
    };

    /// <summary>
    /// Live and historical reports use different headings for the same three comparison states.
    /// </summary>
    public string ComparisonStateHeading(SnapshotComparisonState state, bool isHistorical)
    {
        return isHistorical
            ? HistoricalComparisonStateHeading(state)
            : LiveComparisonStateHeading(state);
    }

    public string LiveComparisonStateHeading(SnapshotComparisonState state) => state switch
    {
        SnapshotComparisonState.ComparisonSucceeded => _resolver.Get(ReportTextKey.Comparison_Live_SucceededHeading),
        SnapshotComparisonState.NoPreviousSnapshot => _resolver.Get(ReportTextKey.Comparison_Live_NoPreviousHeading),
        SnapshotComparisonState.ComparisonFailed => _resolver.Get(ReportTextKey.Comparison_Live_FailedHeading),
        _ => state.ToString()
    };

    public string HistoricalComparisonStateHeading(SnapshotComparisonState state) => state switch
    {
        SnapshotComparisonState.ComparisonSucceeded => _resolver.Get(ReportTextKey.Comparison_Historical_SucceededHeading),
        SnapshotComparisonState.NoPreviousSnapshot => _resolver.Get(ReportTextKey.Comparison_Historical_NoPreviousHeading),
        SnapshotComparisonState.ComparisonFailed => _resolver.Get(ReportTextKey.Comparison_Historical_FailedHeading),
        _ => state.ToString()
    };

    /// <summary>
    /// The live explanation helpers take no state; the caller chooses which one to call for the
    /// state it is showing.
    /// </summary>
    public string ComparisonFailedExplanation() =>
        _resolver.Get(ReportTextKey.Comparison_Live_FailedExplanation);

    public string ComparisonNoPreviousExplanation() =>
        _resolver.Get(ReportTextKey.Comparison_Live_NoPreviousExplanation);

    /// <summary>
    /// A valid stored section gives an empty string so the caller can show nothing, and an invalid
    /// one gives the stored-invalid notice.
    /// </summary>
    public string HistoricalComparisonSucceededExplanation(bool storedComparisonSectionValid)
    {
        return storedComparisonSectionValid
            ? string.Empty
            : _resolver.Get(ReportTextKey.Comparison_Historical_SucceededStoredInvalid);
    }

    public string HistoricalComparisonFailedExplanation() =>
        _resolver.Get(ReportTextKey.Comparison_Historical_FailedExplanation);

    public string HistoricalComparisonNoPreviousExplanation() =>
        _resolver.Get(ReportTextKey.Comparison_Historical_NoPreviousExplanation);

    /// <summary>
    /// Label prefixes shown ahead of the previous snapshot's diagnosis time and ID.
    /// </summary>
    public string ComparisonMetadataPreviousDiagnosedAtPrefix =>
        _resolver.Get(ReportTextKey.Comparison_Metadata_PreviousDiagnosedAt);

    public string ComparisonMetadataPreviousSnapshotIdPrefix =>
        _resolver.Get(ReportTextKey.Comparison_Metadata_PreviousSnapshotId);

    public string ComparisonFieldPreviousValue =>
        _resolver.Get(ReportTextKey.Comparison_Field_PreviousValue);

    public string ComparisonFieldCurrentValue =>
        _resolver.Get(ReportTextKey.Comparison_Field_CurrentValue);

    public string ComparisonFieldDelta =>
        _resolver.Get(ReportTextKey.Comparison_Field_Delta);

    public string ComparisonDriveIdentityChangeNotice =>
        _resolver.Get(ReportTextKey.Comparison_DriveIdentityChangeNotice);

    /// <summary>
    /// The given label is inserted as the only format argument, unchanged.
    /// </summary>
    public string FormatComparisonFieldStatus(string statusLabel) =>
        _resolver.Format(ReportTextKey.Format_ComparisonFieldStatus, [statusLabel]);

    /// <summary>
    /// Labels for the compared fields; an unlisted kind shows its enum name.
    /// </summary>
    public string ComparableFieldLabel(SnapshotComparableFieldKind kind)
    {
        return kind switch
        {
            SnapshotComparableFieldKind.SystemDriveIdentity => _resolver.Get(ReportTextKey.Comparison_Field_SystemDriveIdentity),
            SnapshotComparableFieldKind.SmartPowerOnHours => _resolver.Get(ReportTextKey.Comparison_Field_SmartPowerOnHours),
            SnapshotComparableFieldKind.SmartPowerCycleCount => _resolver.Get(ReportTextKey.Comparison_Field_SmartPowerCycleCount),
            SnapshotComparableFieldKind.SmartUnsafeShutdownCount => _resolver.Get(ReportTextKey.Comparison_Field_SmartUnsafeShutdownCount),
            SnapshotComparableFieldKind.SmartMediaErrorCount => _resolver.Get(ReportTextKey.Comparison_Field_SmartMediaErrorCount),
            SnapshotComparableFieldKind.SmartTotalWrittenBytes => _resolver.Get(ReportTextKey.Comparison_Field_SmartTotalWrittenBytes),
            SnapshotComparableFieldKind.SmartPercentageUsed => _resolver.Get(ReportTextKey.Comparison_Field_SmartPercentageUsed),
            _ => kind.ToString()
        };
    }

    /// <summary>
    /// Ten statuses are mapped to texts; any other value shows its enum name.
    /// </summary>
    public string FieldComparisonStatusLabel(SnapshotFieldComparisonStatus status)
    {
        return status switch
        {
            SnapshotFieldComparisonStatus.Unchanged => _resolver.Get(ReportTextKey.FieldComparison_Unchanged),
            SnapshotFieldComparisonStatus.Increased => _resolver.Get(ReportTextKey.FieldComparison_Increased),
            SnapshotFieldComparisonStatus.Decreased => _resolver.Get(ReportTextKey.FieldComparison_Decreased),
            SnapshotFieldComparisonStatus.CurrentValueUnavailable => _resolver.Get(ReportTextKey.FieldComparison_CurrentValueUnavailable),
            SnapshotFieldComparisonStatus.PreviousValueUnavailable => _resolver.Get(ReportTextKey.FieldComparison_PreviousValueUnavailable),
            SnapshotFieldComparisonStatus.NotComparable => _resolver.Get(ReportTextKey.FieldComparison_NotComparable),
            SnapshotFieldComparisonStatus.DriveIdentityChanged => _resolver.Get(ReportTextKey.FieldComparison_DriveIdentityChanged),
            SnapshotFieldComparisonStatus.CounterResetOrSourceChanged => _resolver.Get(ReportTextKey.FieldComparison_CounterResetOrSourceChanged),
            SnapshotFieldComparisonStatus.InvalidCurrentValue => _resolver.Get(ReportTextKey.FieldComparison_InvalidCurrentValue),
            SnapshotFieldComparisonStatus.InvalidPreviousValue => _resolver.Get(ReportTextKey.FieldComparison_InvalidPreviousValue),
            _ => status.ToString()
        };
    }

    /// <summary>
    /// Only Unavailable and Unsupported produce a notice; any other availability returns an empty
    /// string, so no notice is shown.
    /// </summary>
    public string AvailabilityNotice(SectionAvailability availability)
    {
        return availability switch
        {
            SectionAvailability.Unavailable => _resolver.Get(ReportTextKey.Availability_Unavailable),
            SectionAvailability.Unsupported => _resolver.Get(ReportTextKey.Availability_Unsupported),
            _ => string.Empty
        };
    }

    public string FormatHardwareDetailSource(string sourceLabel) =>
        _resolver.Format(ReportTextKey.Format_HardwareDetail_Source, [sourceLabel]);

    public string FormatHardwareDetailMeasurement(string measurementCondition) =>
        _resolver.Format(ReportTextKey.Format_HardwareDetail_Measurement, [measurementCondition]);

    public string HardwareDetailClassificationInformational =>
        _resolver.Get(ReportTextKey.HardwareDetail_Classification_Informational);

    /// <summary>
    /// Row titles for the CSV export, read through the same resolver as the HTML text.
    /// </summary>
    public string CsvRowCategoryEvaluationStateTitle =>
        _resolver.Get(ReportTextKey.Csv_Row_CategoryEvaluationState);

    public string CsvRowSectionAvailabilityTitle =>
        _resolver.Get(ReportTextKey.Csv_Row_SectionAvailability);

    /// <summary>
    /// Builds a multi-line text in a fixed order: source, measurement, description, then the
    /// informational marker. Each blank part is skipped. For example, an item with a source, a
    /// blank measurement, a description and IsInformational set gives three lines, and an item with
    /// none of these gives an empty string.
    /// </summary>
    public string HardwareDetailCsvDescription(DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        var parts = new List<string>();

        // The raw SourceLabel is formatted here, without the catalog lookup that
        // HardwareDetailSourceLabel applies.
        if (!string.IsNullOrWhiteSpace(item.SourceLabel))
        {
            parts.Add(FormatHardwareDetailSource(item.SourceLabel));
        }

        // The condition is translated before the blank test, so a condition that resolves to blank
        // text is left out.
        var measurement = HardwareDetailMeasurementCondition(item.MeasurementCondition);
        if (!string.IsNullOrWhiteSpace(measurement))
        {
            parts.Add(FormatHardwareDetailMeasurement(measurement));
        }

        // Uses the same legacy flag as the label, so the CSV text matches the rendered
        // description.
        var description = HardwareDetailDescription(item, isLegacyProfile);
        if (!string.IsNullOrWhiteSpace(description))
        {
            parts.Add(description);
        }

        if (item.IsInformational)
        {
            parts.Add(HardwareDetailClassificationInformational);
        }

        // Environment.NewLine is CRLF on Windows, so each part sits on its own line in the CSV
        // cell.
        return string.Join(Environment.NewLine, parts);
    }

    /// <summary>
    /// The assessment catalog gets this resolver, so titles and descriptions follow the report
    /// language.
    /// </summary>
    public string AssessmentItemTitle(DiagnosticReportItem item)
    {
        return ReportLocalizedAssessmentCatalog.ResolveTitle(_resolver, item);
    }

    public string AssessmentItemDescription(DiagnosticReportItem item)
    {
        return ReportLocalizedAssessmentCatalog.ResolveDescription(_resolver, item);
    }

    /// <summary>
    /// Label, description, value and measurement text all come from the hardware detail catalog
    /// with this resolver; label and description also depend on the legacy flag.
    /// </summary>
    public string HardwareDetailLabel(DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        return ReportLocalizedHardwareDetailCatalog.ResolveLabel(_resolver, item, isLegacyProfile);
    }

    public string HardwareDetailDescription(DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        return ReportLocalizedHardwareDetailCatalog.ResolveDescription(_resolver, item, isLegacyProfile);
    }

    public string HardwareDetailValue(DiagnosticHardwareDetailItem item)
    {
        return ReportLocalizedHardwareDetailCatalog.ResolveValue(_resolver, item);
    }

    public string HardwareDetailMeasurementCondition(string? measurementCondition)
    {
        return ReportLocalizedHardwareDetailCatalog.ResolveMeasurementCondition(_resolver, measurementCondition);
    }

    /// <summary>
    /// Blank or null input is returned as given, without a catalog lookup; any other value is
    /// passed to the display-value catalog.
    /// </summary>
    public string ComparisonDisplayValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value!;
        }

        return ReportLocalizedDisplayValueCatalog.ResolveDisplayValue(_resolver, value);
    }

    /// <summary>
    /// Same rule as ComparisonDisplayValue: blank input is returned as given, and any other input
    /// goes through the display-value catalog.
    /// </summary>
    public string HardwareDetailSourceLabel(string? sourceLabel)
    {
        if (string.IsNullOrWhiteSpace(sourceLabel))
        {
            return sourceLabel!;
        }

        return ReportLocalizedDisplayValueCatalog.ResolveDisplayValue(_resolver, sourceLabel);
    }

    /// <summary>
    /// Reads the same key as LegacyBannerHistoryFormatValue, so both return the same text.
    /// </summary>
    public string LegacyFormatLabel => _resolver.Get(ReportTextKey.Legacy_Banner_HistoryFormatValue);

    public string LegacySectionHeading => _resolver.Get(ReportTextKey.Legacy_SectionHeading);

    public string LegacyStoredDetailsHeading => _resolver.Get(ReportTextKey.Legacy_StoredDetailsHeading);

    public string LegacyBannerHistoryFormatLabel => _resolver.Get(ReportTextKey.Legacy_Banner_HistoryFormat);

    public string LegacyBannerHistoryFormatValue => _resolver.Get(ReportTextKey.Legacy_Banner_HistoryFormatValue);

    public string LegacyBannerAssessmentMethodLabel => _resolver.Get(ReportTextKey.Legacy_Banner_AssessmentMethod);

    /// <summary>
    /// Same key that AssessmentMethodLabel uses for the legacy profile.
    /// </summary>
    public string LegacyAssessmentMethodValue => _resolver.Get(ReportTextKey.MetadataMethod_Legacy);

    public string LegacyBannerSavedStatusLabel => _resolver.Get(ReportTextKey.Legacy_Banner_SavedStatus);

    public string LegacyBannerReevaluationNotice => _resolver.Get(ReportTextKey.Legacy_Banner_ReevaluationNotice);

    /// <summary>
    /// The two legacy statuses are localized; any other status shows the stored legacy text exactly
    /// as given.
    /// </summary>
    public string LegacyBannerSavedStatusValue(HardwareAssessmentStatus status, string? legacyHealthStatusText)
    {
        return status switch
        {
            HardwareAssessmentStatus.LegacyGood => _resolver.Get(ReportTextKey.Legacy_Status_Good),
            HardwareAssessmentStatus.LegacyReviewRecommended => _resolver.Get(ReportTextKey.Legacy_Status_ReviewRecommended),
            _ => legacyHealthStatusText!
        };
    }

    /// <summary>
    /// Resolution order is: a recognized code, then the existing message, then the shared unknown
    /// text. For example, an unrecognized code "X" with message "m" gives "m", and a blank code
    /// with a blank message gives the unknown text.
    /// </summary>
    public string ResolveWarningMessage(string code, string? existingMessage)
    {
        if (!string.IsNullOrWhiteSpace(code))
        {
            var resolved = TryResolveWarningByCode(code);
            // If a recognized code resolves to blank text, the existing message is used instead.
            if (!string.IsNullOrWhiteSpace(resolved))
            {
                return resolved;
            }
        }

        if (!string.IsNullOrWhiteSpace(existingMessage))
        {
            return existingMessage;
        }

        return _resolver.Get(ReportTextKey.Common_Unknown);
    }

    /// <summary>
    /// Whole-code matches are tried before the prefix form, and both comparisons are ordinal and
    /// case-sensitive. An unrecognized code returns null.
    /// </summary>
    private string? TryResolveWarningByCode(string code)
    {
        switch (code)
        {
            case "StoredComparisonSectionInvalid":
                return _resolver.Get(ReportTextKey.Warning_StoredComparisonSectionInvalid_Message);
            case "StoredComparisonComparedAtInvalid":
                return _resolver.Get(ReportTextKey.Warning_StoredComparisonComparedAtInvalid_Message);
            case "PreviousSnapshotReferenceNotFound":
                return _resolver.Get(ReportTextKey.Warning_PreviousSnapshotReferenceNotFound_Message);
        }

        // The text after the prefix is the format argument. For example,
        // "StoredComparisonRowSkipped:abc" passes "abc", and the bare prefix passes an empty
        // string.
        const string skippedPrefix = "StoredComparisonRowSkipped:";
        if (code.StartsWith(skippedPrefix, StringComparison.Ordinal))
        {
            return _resolver.Format(ReportTextKey.Format_Warning_StoredComparisonRowSkipped,
                [code[skippedPrefix.Length..]]);
        }

        return null;
    }

    /// <summary>
    /// Only the product name is localized. The invariant culture keeps the number's digits the same
    /// in every language, so version 3 gives "&lt;product&gt; — ReportSchemaVersion 3".
    /// </summary>
    public string FooterReportSchemaVersion(int reportSchemaVersion)
    {
        return ProductName + " — ReportSchemaVersion " + reportSchemaVersion.ToString(CultureInfo.InvariantCulture);
    }
}
