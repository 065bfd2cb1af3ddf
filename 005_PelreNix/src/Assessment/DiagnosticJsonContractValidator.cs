/*
 * Checks an exported JSON report against the in-memory report model it was built from, and returns
 * either success or the code of the first failed check. Validate runs its checks in a fixed order.
 * First comes a recursive scan for forbidden paths and serial-like property names, then the
 * schema-version literal, source kind and profile, and the profile-specific keys. After those come
 * metadata, primary status, findings and hardware sections (non-legacy only), comparison, the
 * legacy block (legacy only), output warnings and capabilities. Each helper returns null when it
 * passes, so the first non-null result ends the run. Expected display text comes from a localized
 * text object, and model timestamps go through one shared formatter before string comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;


namespace PelreNix.Assessment;

public static class DiagnosticJsonContractValidator
{
    /// <summary>
    /// JSON property names under hardwareSections; each must be present as an object. Validation
    /// walks them in this order, so the first missing or mismatched key decides the failure. Every
    /// name needs an arm in GetHardwareSectionByKey, or that lookup throws.
    /// </summary>
    private static readonly string[] HardwareSectionKeys =
    [
        "hardware",
        "windows",
        "license",
        "security",
        "network",
        "basicPerformance",
        "smart",
        "officialSpecifications"
    ];

    /// <summary>
    /// Exact, case-sensitive locations that may not appear anywhere.
    /// ScanForbiddenPathsAndSerialNames builds each path as "$" plus ".name" per property and "[i]"
    /// per array item, so an entry matches only at that exact spot. For example, "$.productKey"
    /// rejects a root productKey but not metadata.productKey.
    /// </summary>
    private static readonly HashSet<string> ForbiddenExactPaths = new(StringComparer.Ordinal)
    {
        "$.storage.serial",
        "$.report.version",
        "$.hardware.serial",
        "$.identityHash",
        "$.pepper",
        "$.productKey",
        "$.metadata.sourcePath",
        "$.exception.stackTrace",
        "$.windows.username"
    };

    /// <summary>
    /// Leaves the resolver null, so the full overload falls back to Japanese text for every
    /// expected label.
    /// </summary>
    public static DiagnosticJsonValidationResult Validate(
        JsonDocument document,
        DiagnosticReportModel model) =>
        Validate(document, model, null);

    /// <summary>
    /// Returns a failure carrying a short code for the first check that fails, or success when all
    /// checks pass. Throughout, a missing property, a JSON null and an empty string all count as
    /// absent. Some model inconsistencies throw instead of returning a failure, for example a
    /// historical profile with no ComparisonSection, a missing version on the model, or an unknown
    /// comparison state.
    /// </summary>
    public static DiagnosticJsonValidationResult Validate(
        JsonDocument document,
        DiagnosticReportModel model,
        IDiagnosticReportTextResolver? textResolver)
    {
        if (model is null)
            return DiagnosticJsonValidationResult.Failure("NullModel");

        // Every expected label, status text and explanation below comes from this text object. The
        // JSON therefore passes only if it was written in the same language: Japanese when no
        // resolver is supplied.
        textResolver ??= DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese);
        var text = new DiagnosticHtmlLocalizedText(textResolver);
        // Computed once and handed to ValidateLegacy, where it affects how hardware detail labels
        // are resolved.
        bool isLegacyProfile = model.ReportProfile == ReportProfile.LegacyHistoricalReport;

        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidRoot");

        // The privacy scan runs before any content check. A report containing a property such as
        // diskSerialNumber therefore fails with that scan's code, even if other parts are also
        // wrong.
        var forbiddenCheck = ScanForbiddenPathsAndSerialNames(root, "$");
        if (forbiddenCheck is not null)
            return forbiddenCheck;

        // The version must be present and not null; ValidateReportSchemaVersionLiteral then
        // enforces the exact literal.
        if (!TryGetRequiredProperty(root, "reportSchemaVersion", out var reportSchemaVersionElement))
            return DiagnosticJsonValidationResult.Failure("MissingReportSchemaVersion");

        var reportSchemaVersionError = ValidateReportSchemaVersionLiteral(reportSchemaVersionElement);
        if (reportSchemaVersionError is not null)
            return DiagnosticJsonValidationResult.Failure(reportSchemaVersionError);

        if (!TryGetRequiredString(root, "sourceKind", out var sourceKind))
            return DiagnosticJsonValidationResult.Failure("MissingSourceKind");
        if (!TryGetRequiredString(root, "reportProfile", out var reportProfile))
            return DiagnosticJsonValidationResult.Failure("MissingReportProfile");

        // Both strings must equal the mapper output for the model's enums, ordinally. JSON
        // produced from a different model, or written with different casing, stops here.
        if (!string.Equals(sourceKind, DiagnosticJsonEnumMapper.Map(model.SourceKind), StringComparison.Ordinal))
            return DiagnosticJsonValidationResult.Failure("SourceKindMismatch");
        if (!string.Equals(reportProfile, DiagnosticJsonEnumMapper.Map(model.ReportProfile), StringComparison.Ordinal))
            return DiagnosticJsonValidationResult.Failure("ReportProfileMismatch");
        // Even when JSON and model agree, a source kind and profile combination that the model
        // validation does not support is rejected.
        if (!DiagnosticReportModelValidation.IsSupportedSourceProfilePair(model.SourceKind, model.ReportProfile))
            return DiagnosticJsonValidationResult.Failure("UnsupportedSourceProfilePair");

        // Key presence is checked per profile before any GetProperty call below, because
        // JsonElement.GetProperty throws KeyNotFoundException for a missing key. The later lookups
        // of assessmentItems, hardwareSections, comparison and legacy rely on this step.
        var profileValidation = ValidateProfileKeys(root, model.ReportProfile);
        if (profileValidation is not null)
            return profileValidation;

        const string metadataKey = "metadata";
        const string primaryStatusKey = "primaryStatus";
        const string assessmentItemsKey = "assessmentItems";
        const string hardwareSectionsKey = "hardwareSections";
        const string comparisonKey = "comparison";
        const string legacyKey = "legacy";
        const string outputWarningsKey = "outputWarnings";
        const string capabilitiesKey = "capabilities";

        // These four keys are required for every profile. The failure code upper-cases the first
        // letter of the key, so a missing primaryStatus gives MissingPrimaryStatus and a null
        // outputWarnings gives NullOutputWarnings. After this loop, GetProperty on these keys
        // cannot throw.
        foreach (var key in new[] { metadataKey, primaryStatusKey, capabilitiesKey, outputWarningsKey })
        {
            if (!root.TryGetProperty(key, out var presence))
                return DiagnosticJsonValidationResult.Failure($"Missing{char.ToUpperInvariant(key[0])}{key[1..]}");
            if (presence.ValueKind == JsonValueKind.Null)
                return DiagnosticJsonValidationResult.Failure($"Null{char.ToUpperInvariant(key[0])}{key[1..]}");
        }

        var metadataValidation = ValidateMetadata(root.GetProperty(metadataKey), model, text);
        if (metadataValidation is not null)
            return metadataValidation;

        var primaryStatusValidation = ValidatePrimaryStatus(root.GetProperty(primaryStatusKey), model, text);
        if (primaryStatusValidation is not null)
            return primaryStatusValidation;

        // Legacy reports carry neither findings nor hardware sections; ValidateProfileKeys already
        // rejected them if present.
        if (model.ReportProfile != ReportProfile.LegacyHistoricalReport)
        {
            var assessmentItemsValidation = ValidateAssessmentItems(root.GetProperty(assessmentItemsKey), model);
            if (assessmentItemsValidation is not null)
                return assessmentItemsValidation;

            var hardwareSectionsValidation = ValidateHardwareSections(root.GetProperty(hardwareSectionsKey), model);
            if (hardwareSectionsValidation is not null)
                return hardwareSectionsValidation;
        }

        // Called for every profile; ValidateComparison checks nothing for the legacy profile,
        // whose comparison key was forbidden earlier.
        var comparisonValidation = ValidateComparison(root, model, text);
        if (comparisonValidation is not null)
            return comparisonValidation;

        // This condition matches isLegacyProfile, so the flag passed to ValidateLegacy is always
        // true here.
        if (model.ReportProfile == ReportProfile.LegacyHistoricalReport)
        {
            var legacyValidation = ValidateLegacy(root.GetProperty(legacyKey), model, text, isLegacyProfile);
            if (legacyValidation is not null)
                return legacyValidation;
        }

        var outputWarningsValidation = ValidateOutputWarnings(root.GetProperty(outputWarningsKey), model, text);
        if (outputWarningsValidation is not null)
            return outputWarningsValidation;

        var capabilitiesValidation = ValidateCapabilities(root.GetProperty(capabilitiesKey), model);
        if (capabilitiesValidation is not null)
            return capabilitiesValidation;

        return DiagnosticJsonValidationResult.Success();
    }

    /// <summary>
    /// Enforces which top-level keys must or must not exist for each profile. Only presence is
    /// checked, plus the object kind for the historical comparison. For the full profile,
    /// comparison may be a JSON null, which ValidateComparison later accepts when the model has no
    /// comparison section. A profile value outside these three passes with no checks.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateProfileKeys(
        JsonElement root,
        ReportProfile profile)
    {
        switch (profile)
        {
            case ReportProfile.FullDiagnosticReport:
                if (!root.TryGetProperty("comparison", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingComparison");
                if (!root.TryGetProperty("assessmentItems", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingAssessmentItems");
                if (!root.TryGetProperty("hardwareSections", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingHardwareSections");
                if (root.TryGetProperty("legacy", out _))
                    return DiagnosticJsonValidationResult.Failure("ForbiddenLegacyKey");
                break;

            // Unlike the full profile, a historical report cannot carry a null comparison; it must
            // be an object.
            case ReportProfile.HistoricalAssessmentReport:
                if (!root.TryGetProperty("comparison", out var comparisonElement)
                    || comparisonElement.ValueKind != JsonValueKind.Object)
                {
                    return DiagnosticJsonValidationResult.Failure("MissingComparisonObject");
                }

                if (!root.TryGetProperty("assessmentItems", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingAssessmentItems");
                if (!root.TryGetProperty("hardwareSections", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingHardwareSections");
                if (root.TryGetProperty("legacy", out _))
                    return DiagnosticJsonValidationResult.Failure("ForbiddenLegacyKey");
                break;

            // The legacy profile forbids all three newer blocks and requires legacy by presence
            // only; ValidateLegacy checks its kind later.
            case ReportProfile.LegacyHistoricalReport:
                if (root.TryGetProperty("assessmentItems", out _))
                    return DiagnosticJsonValidationResult.Failure("ForbiddenAssessmentItemsKey");
                if (root.TryGetProperty("hardwareSections", out _))
                    return DiagnosticJsonValidationResult.Failure("ForbiddenHardwareSectionsKey");
                if (root.TryGetProperty("comparison", out _))
                    return DiagnosticJsonValidationResult.Failure("ForbiddenComparisonKey");
                if (!root.TryGetProperty("legacy", out _))
                    return DiagnosticJsonValidationResult.Failure("MissingLegacy");
                break;
        }

        return null;
    }

    /// <summary>
    /// Requires the raw JSON token to be exactly 2. Because GetRawText is compared, numerically
    /// equal spellings such as 2.0 or 2e0 are rejected even though they are numbers. TryGetInt32
    /// then confirms the parsed value.
    /// </summary>
    private static string? ValidateReportSchemaVersionLiteral(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Number)
            return "InvalidReportSchemaVersion";
        if (!string.Equals(element.GetRawText(), "2", StringComparison.Ordinal))
            return "InvalidReportSchemaVersion";
        if (!element.TryGetInt32(out var parsed) || parsed != 2)
            return "InvalidReportSchemaVersion";
        return null;
    }

    /// <summary>
    /// Compares metadata fields against model.ReportMetadata. Timestamps are read only as non-empty
    /// strings and compared with FormatDateTime of the model value, so they must match that output
    /// character for character; no date parsing takes place. The profile decides the remaining
    /// keys. Snapshot fields are required for historical reports, snapshotId is required for legacy
    /// reports, and the snapshot fields are forbidden for full reports.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateMetadata(
        JsonElement metadata,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        if (metadata.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidMetadata");

        var metadataModel = model.ReportMetadata;
        if (!TryGetRequiredIsoDateTime(metadata, "diagnosedAt", out var diagnosedAt)
            || diagnosedAt != FormatDateTime(metadataModel.AssessmentEvaluatedAt))
        {
            return DiagnosticJsonValidationResult.Failure("MetadataDiagnosedAtMismatch");
        }

        if (!TryGetRequiredIsoDateTime(metadata, "generatedAt", out var generatedAt)
            || generatedAt != FormatDateTime(metadataModel.GeneratedAt))
        {
            return DiagnosticJsonValidationResult.Failure("MetadataGeneratedAtMismatch");
        }

        // The label is derived from the whole model by the localized text rather than read from
        // metadata, so it follows the resolver language.
        if (!TryGetRequiredString(metadata, "assessmentMethodLabel", out var assessmentMethodLabel)
            || !string.Equals(assessmentMethodLabel, text.AssessmentMethodLabel(model), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("MetadataAssessmentMethodLabelMismatch");
        }

        if (model.ReportProfile is ReportProfile.HistoricalAssessmentReport or ReportProfile.FullDiagnosticReport)
        {
            if (!TryGetRequiredString(metadata, "appVersion", out var appVersion)
                || !string.Equals(appVersion, metadataModel.AppVersion, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("MetadataAppVersionMismatch");
            }

            // The model must carry AssessmentModelVersion for these two profiles. Nullable.Value
            // throws InvalidOperationException when it is null, and that exception leaves Validate
            // instead of becoming a failure. TryGetExactInt32 always sets the error code when it
            // returns false.
            if (!TryGetExactInt32(metadata, "assessmentModelVersion", metadataModel.AssessmentModelVersion!.Value, out var modelVersionError))
                return DiagnosticJsonValidationResult.Failure(modelVersionError!);
        }

        switch (model.ReportProfile)
        {
            case ReportProfile.HistoricalAssessmentReport:
                // SnapshotSchemaVersion and SourceSavedAt must likewise be set on the model for
                // historical reports, or Value throws.
                if (!TryGetExactInt32(metadata, "snapshotSchemaVersion", metadataModel.SnapshotSchemaVersion!.Value, out var snapshotSchemaError))
                    return DiagnosticJsonValidationResult.Failure(snapshotSchemaError!);
                if (!TryGetRequiredString(metadata, "snapshotId", out var snapshotId)
                    || !string.Equals(snapshotId, metadataModel.SnapshotId, StringComparison.Ordinal))
                {
                    return DiagnosticJsonValidationResult.Failure("MetadataSnapshotIdMismatch");
                }

                if (!TryGetRequiredIsoDateTime(metadata, "sourceSavedAt", out var sourceSavedAt)
                    || sourceSavedAt != FormatDateTime(metadataModel.SourceSavedAt!.Value))
                {
                    return DiagnosticJsonValidationResult.Failure("MetadataSourceSavedAtMismatch");
                }

                break;

            case ReportProfile.LegacyHistoricalReport:
                if (!TryGetRequiredString(metadata, "snapshotId", out var legacySnapshotId)
                    || !string.Equals(legacySnapshotId, metadataModel.SnapshotId, StringComparison.Ordinal))
                {
                    return DiagnosticJsonValidationResult.Failure("MetadataSnapshotIdMismatch");
                }

                // A legacy report keeps snapshotId but must not carry appVersion,
                // assessmentModelVersion or sourceSavedAt.
                if (metadata.TryGetProperty("appVersion", out _)
                    || metadata.TryGetProperty("assessmentModelVersion", out _)
                    || metadata.TryGetProperty("sourceSavedAt", out _))
                {
                    return DiagnosticJsonValidationResult.Failure("ForbiddenLegacyMetadataKey");
                }

                break;

            case ReportProfile.FullDiagnosticReport:
                // A full report is checked as not tied to a saved snapshot, so any of these
                // snapshot fields is rejected.
                if (metadata.TryGetProperty("snapshotId", out _)
                    || metadata.TryGetProperty("snapshotSchemaVersion", out _)
                    || metadata.TryGetProperty("sourceSavedAt", out _))
                {
                    return DiagnosticJsonValidationResult.Failure("ForbiddenLiveMetadataKey");
                }

                break;
        }

        return null;
    }

    /// <summary>
    /// Checks the headline status. Legacy reports map the status through the legacy mapping and
    /// must omit the three counts. Other profiles use the live mapping and need all three counts as
    /// non-negative integers equal to the summary. statusCode, statusText and explanation are then
    /// checked for every profile.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidatePrimaryStatus(
        JsonElement primaryStatus,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        if (primaryStatus.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidPrimaryStatus");

        var summary = model.AssessmentSummary;
        if (model.ReportProfile == ReportProfile.LegacyHistoricalReport)
        {
            var expectedStatus = DiagnosticJsonEnumMapper.MapLegacyPrimaryStatus(summary.PrimaryStatus);
            if (!TryGetRequiredString(primaryStatus, "status", out var status)
                || !string.Equals(status, expectedStatus, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("PrimaryStatusMismatch");
            }

            if (primaryStatus.TryGetProperty("confirmationCount", out _)
                || primaryStatus.TryGetProperty("unconfirmedCount", out _)
                || primaryStatus.TryGetProperty("informationalCount", out _))
            {
                return DiagnosticJsonValidationResult.Failure("ForbiddenLegacyPrimaryStatusCount");
            }
        }
        else
        {
            var expectedStatus = DiagnosticJsonEnumMapper.MapLivePrimaryStatus(summary.PrimaryStatus);
            if (!TryGetRequiredString(primaryStatus, "status", out var status)
                || !string.Equals(status, expectedStatus, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("PrimaryStatusMismatch");
            }

            // A missing, null, fractional or negative count fails here with the same
            // ModelCountMismatch code as a wrong value. For example, -1 or 1.5 for
            // confirmationCount fails even when the summary holds 0.
            if (!TryGetNonNegativeInt(primaryStatus, "confirmationCount", out var confirmationCount)
                || confirmationCount != summary.ConfirmationCount)
            {
                return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
            }

            if (!TryGetNonNegativeInt(primaryStatus, "unconfirmedCount", out var unconfirmedCount)
                || unconfirmedCount != summary.UnconfirmedCount)
            {
                return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
            }

            if (!TryGetNonNegativeInt(primaryStatus, "informationalCount", out var informationalCount)
                || informationalCount != summary.InformationalCount)
            {
                return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
            }
        }

        if (!TryGetRequiredString(primaryStatus, "statusCode", out var statusCode)
            || !string.Equals(statusCode, summary.PrimaryStatusCode, StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("PrimaryStatusCodeMismatch");
        }

        if (!TryGetRequiredString(primaryStatus, "statusText", out var statusText)
            || !string.Equals(statusText, text.PrimaryStatusLabel(summary.PrimaryStatus), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("PrimaryStatusTextMismatch");
        }

        // The expected explanation is resolved from profile, status and the summary's stored
        // explanation together, not taken from the summary alone.
        var expectedExplanation = text.PrimaryStatusExplanation(model.ReportProfile, summary.PrimaryStatus, summary.PrimaryStatusExplanation);

        if (!TryGetRequiredString(primaryStatus, "explanation", out var explanation)
            || !string.Equals(explanation, expectedExplanation, StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("PrimaryStatusExplanationMismatch");
        }

        return null;
    }

    /// <summary>
    /// Validates the three finding groups in fixed order. Each JSON array must match its model list
    /// in length and, element by element, in order.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateAssessmentItems(
        JsonElement assessmentItems,
        DiagnosticReportModel model)
    {
        if (assessmentItems.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidAssessmentItems");

        var confirmation = ValidateAssessmentItemArray(assessmentItems, "confirmation", model.ConfirmationItems);
        if (confirmation is not null)
            return confirmation;

        var unconfirmed = ValidateAssessmentItemArray(assessmentItems, "unconfirmed", model.UnconfirmedItems);
        if (unconfirmed is not null)
            return unconfirmed;

        return ValidateAssessmentItemArray(assessmentItems, "informational", model.InformationalItems);
    }

    private static DiagnosticJsonValidationResult? ValidateAssessmentItemArray(
        JsonElement assessmentItems,
        string propertyName,
        IReadOnlyList<DiagnosticReportItem> expectedItems)
    {
        // A missing or non-array property reports the same count failure as a wrong length. The
        // length check also keeps expectedItems[index] in range in the loop: with 3 model items,
        // an array of 4 fails here instead of indexing past the list.
        if (!TryGetRequiredArray(assessmentItems, propertyName, out var array)
            || array.GetArrayLength() != expectedItems.Count)
        {
            return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
        }

        var index = 0;
        foreach (var element in array.EnumerateArray())
        {
            var expected = expectedItems[index];
            // Per item, only code, category, itemType and evidenceKind are compared. Order
            // matters, so swapping two otherwise correct items fails on the first code.
            if (!TryGetRequiredString(element, "code", out var code)
                || !string.Equals(code, expected.Code, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("AssessmentItemContentMismatch");
            }

            if (!TryGetRequiredString(element, "category", out var category)
                || !string.Equals(category, DiagnosticJsonEnumMapper.Map(expected.Category), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("AssessmentItemEnumMismatch");
            }

            if (!TryGetRequiredString(element, "itemType", out var itemType)
                || !string.Equals(itemType, DiagnosticJsonEnumMapper.Map(expected.ItemType), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("AssessmentItemEnumMismatch");
            }

            if (!TryGetRequiredString(element, "evidenceKind", out var evidenceKind)
                || !string.Equals(evidenceKind, DiagnosticJsonEnumMapper.Map(expected.EvidenceKind), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("AssessmentItemEnumMismatch");
            }

            index++;
        }

        return null;
    }

    /// <summary>
    /// Each fixed key must hold an object that matches the model section of the same name;
    /// properties outside HardwareSectionKeys are not examined.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateHardwareSections(
        JsonElement hardwareSections,
        DiagnosticReportModel model)
    {
        if (hardwareSections.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidHardwareSections");

        foreach (var key in HardwareSectionKeys)
        {
            if (!hardwareSections.TryGetProperty(key, out var section)
                || section.ValueKind != JsonValueKind.Object)
            {
                return DiagnosticJsonValidationResult.Failure("MissingHardwareSectionKey");
            }

            var expected = GetHardwareSectionByKey(model.HardwareSections, key);
            var sectionValidation = ValidateHardwareSection(section, expected);
            if (sectionValidation is not null)
                return sectionValidation;
        }

        return null;
    }

    private static DiagnosticJsonValidationResult? ValidateHardwareSection(
        JsonElement section,
        DiagnosticCategorySection expected)
    {
        if (!TryGetRequiredString(section, "category", out var category)
            || !string.Equals(category, DiagnosticJsonEnumMapper.Map(expected.Category), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("HardwareSectionEnumMismatch");
        }

        if (!TryGetRequiredString(section, "availability", out var availability)
            || !string.Equals(availability, DiagnosticJsonEnumMapper.Map(expected.Availability), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("HardwareSectionEnumMismatch");
        }

        if (!TryGetRequiredString(section, "evaluationState", out var evaluationState)
            || !string.Equals(evaluationState, DiagnosticJsonEnumMapper.Map(expected.EvaluationState), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("HardwareSectionEnumMismatch");
        }

        // Items are compared by count only. A missing, null or non-array items property reports
        // ModelCountMismatch.
        if (!section.TryGetProperty("items", out var items)
            || items.ValueKind != JsonValueKind.Array
            || items.GetArrayLength() != expected.Items.Count)
        {
            return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
        }

        return null;
    }

    /// <summary>
    /// Dispatches on profile. For full reports, a null model comparison requires a JSON null;
    /// otherwise the object is checked state, time and rows. Historical reports always need an
    /// object, which is checked against the snapshot rules. The legacy profile has nothing to check
    /// here.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateComparison(
        JsonElement root,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        switch (model.ReportProfile)
        {
            case ReportProfile.FullDiagnosticReport:
                // GetProperty cannot throw here, because ValidateProfileKeys required the key for
                // this profile.
                var comparison = root.GetProperty("comparison");
                if (model.ComparisonSection is null)
                {
                    if (comparison.ValueKind != JsonValueKind.Null)
                        return DiagnosticJsonValidationResult.Failure("LiveComparisonMustBeNull");
                }
                else
                {
                    var liveValidation = ValidateLiveComparisonObject(comparison, model.ComparisonSection);
                    if (liveValidation is not null)
                        return liveValidation;
                }

                break;

            case ReportProfile.HistoricalAssessmentReport:
                var v2Comparison = root.GetProperty("comparison");
                if (v2Comparison.ValueKind != JsonValueKind.Object)
                    return DiagnosticJsonValidationResult.Failure("MissingComparisonObject");

                var v2Validation = ValidateV2ComparisonObject(v2Comparison, model, text);
                if (v2Validation is not null)
                    return v2Validation;

                break;
        }

        return null;
    }

    /// <summary>
    /// Checks state, evaluation time and every row in order. The row count is compared before the
    /// loop, so expected.Rows[index] stays in range.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateLiveComparisonObject(
        JsonElement comparison,
        DiagnosticComparisonSection expected)
    {
        if (comparison.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidComparisonObject");

        if (!TryGetRequiredString(comparison, "comparisonState", out var comparisonState)
            || !string.Equals(comparisonState, DiagnosticJsonEnumMapper.Map(expected.ComparisonState), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("ComparisonEnumMismatch");
        }

        if (!TryGetRequiredIsoDateTime(comparison, "evaluatedAt", out var evaluatedAt)
            || evaluatedAt != FormatDateTime(expected.EvaluatedAt))
        {
            return DiagnosticJsonValidationResult.Failure("ComparisonEvaluatedAtMismatch");
        }

        if (!comparison.TryGetProperty("rows", out var rows)
            || rows.ValueKind != JsonValueKind.Array
            || rows.GetArrayLength() != expected.Rows.Count)
        {
            return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");
        }

        var index = 0;
        foreach (var element in rows.EnumerateArray())
        {
            var expectedRow = expected.Rows[index];
            if (!TryGetRequiredString(element, "fieldKind", out var fieldKind)
                || !string.Equals(fieldKind, DiagnosticJsonEnumMapper.Map(expectedRow.FieldKind), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("ComparisonEnumMismatch");
            }

            if (!TryGetRequiredString(element, "fieldStatus", out var fieldStatus)
                || !string.Equals(fieldStatus, DiagnosticJsonEnumMapper.Map(expectedRow.FieldStatus), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("ComparisonEnumMismatch");
            }

            if (!TryGetRequiredString(element, "anomalyReason", out var anomalyReason)
                || !string.Equals(anomalyReason, DiagnosticJsonEnumMapper.Map(expectedRow.AnomalyReason), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("ComparisonEnumMismatch");
            }


            index++;
        }

        return null;
    }

    /// <summary>
    /// Applies the historical comparison rules. The model must have a ComparisonSection; otherwise
    /// this throws rather than returning a failure. When the stored comparison section is valid,
    /// the object is checked like a live one. Otherwise evaluatedAt must equal the metadata's
    /// assessment time, the explanation must match the state, and rows must be an empty array.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateV2ComparisonObject(
        JsonElement comparison,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        var section = model.ComparisonSection ?? throw new InvalidOperationException("Snapshot v2 report requires ComparisonSection.");

        if (!TryGetRequiredString(comparison, "comparisonState", out var comparisonState)
            || !string.Equals(comparisonState, DiagnosticJsonEnumMapper.Map(section.ComparisonState), StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("ComparisonEnumMismatch");
        }

        if (section.StoredComparisonSectionValid)
        {
            // In this branch evaluatedAt is taken from the section itself rather than from the
            // report metadata, and rows must match section.Rows one for one.
            return ValidateLiveComparisonObject(comparison, section);
        }

        // Without a valid stored section, the expected timestamp is the report's own
        // AssessmentEvaluatedAt, formatted the same way as the metadata diagnosedAt value.
        if (!TryGetRequiredIsoDateTime(comparison, "evaluatedAt", out var evaluatedAt)
            || evaluatedAt != FormatDateTime(model.ReportMetadata.AssessmentEvaluatedAt))
        {
            return DiagnosticJsonValidationResult.Failure("ComparisonEvaluatedAtMismatch");
        }

        var expectedExplanation = ResolveHistoricalExplanation(section, text);

        if (!TryGetRequiredString(comparison, "historicalExplanation", out var actualExplanation)
            || !string.Equals(actualExplanation, expectedExplanation, StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("ComparisonContentMismatch");
        }

        // An absent rows property, a non-array and an array with even one row all fail with the
        // same code.
        if (!comparison.TryGetProperty("rows", out var rows)
            || rows.ValueKind != JsonValueKind.Array
            || rows.GetArrayLength() != 0)
        {
            return DiagnosticJsonValidationResult.Failure("V2ComparisonRowsMustBeEmpty");
        }

        return null;
    }

    /// <summary>
    /// Validates the legacy block: the health status text, two fixed labels and the ordered
    /// stored-details list. The labels come from the localized text, so they must be in the
    /// resolver's language.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateLegacy(
        JsonElement legacy,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        if (legacy.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidLegacy");

        var legacySection = model.LegacySection;
        if (legacySection is null)
            return DiagnosticJsonValidationResult.Failure("MissingLegacySectionModel");

        // The expected text is built from both the summary's primary status and the section's
        // saved health text.
        if (!TryGetRequiredString(legacy, "legacyHealthStatusText", out var healthStatusText)
            || !string.Equals(
                healthStatusText,
                text.LegacyBannerSavedStatusValue(model.AssessmentSummary.PrimaryStatus, legacySection.LegacyHealthStatusText),
                StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("LegacyHealthStatusTextMismatch");
        }

        if (!TryGetRequiredString(legacy, "legacyFormatLabel", out var formatLabel)
            || !string.Equals(formatLabel, text.LegacyFormatLabel, StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("LegacyContentMismatch");
        }

        if (!TryGetRequiredString(legacy, "legacyAssessmentMethodLabel", out var methodLabel)
            || !string.Equals(methodLabel, text.LegacyAssessmentMethodValue, StringComparison.Ordinal))
        {
            return DiagnosticJsonValidationResult.Failure("LegacyContentMismatch");
        }

        // A missing or non-array storedDetails fails with LegacyStoredDetailsEmpty. An empty array
        // passes when the model also yields no details.
        if (!legacy.TryGetProperty("storedDetails", out var storedDetails)
            || storedDetails.ValueKind != JsonValueKind.Array)
        {
            return DiagnosticJsonValidationResult.Failure("LegacyStoredDetailsEmpty");
        }

        // Expected entries are built from the model in legacy order, and the count check guards
        // the indexed reads below. For example, Hardware with 3 items, Network marked
        // NotStoredInSource with 2 items, Smart with 1 item and every other section empty gives 4
        // entries: the three Hardware items, then the Smart item.
        var expectedStoredDetails = CollectLegacyStoredDetails(model, text, isLegacyProfile);
        if (storedDetails.GetArrayLength() != expectedStoredDetails.Count)
        {
            return DiagnosticJsonValidationResult.Failure("LegacyContentMismatch");
        }

        var index = 0;
        foreach (var element in storedDetails.EnumerateArray())
        {
            var expectedDetail = expectedStoredDetails[index];
            if (!TryGetRequiredString(element, "label", out var label)
                || !string.Equals(label, expectedDetail.DisplayLabel, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("LegacyContentMismatch");
            }

            if (!TryGetRequiredString(element, "value", out var value)
                || !string.Equals(value, expectedDetail.DisplayValue, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("LegacyContentMismatch");
            }

            index++;
        }

        return null;
    }

    /// <summary>
    /// Warnings must match the model list one for one and in order. Each message is the localized
    /// form of the warning's code and stored message, not the raw message.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateOutputWarnings(
        JsonElement outputWarnings,
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text)
    {
        if (outputWarnings.ValueKind != JsonValueKind.Array)
            return DiagnosticJsonValidationResult.Failure("InvalidOutputWarnings");

        // The length is compared first, so model.OutputWarnings[index] in the loop stays in range.
        if (outputWarnings.GetArrayLength() != model.OutputWarnings.Count)
            return DiagnosticJsonValidationResult.Failure("ModelCountMismatch");

        var index = 0;
        foreach (var element in outputWarnings.EnumerateArray())
        {
            var expected = model.OutputWarnings[index];
            if (!TryGetRequiredString(element, "code", out var code)
                || !string.Equals(code, expected.Code, StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("OutputWarningMismatch");
            }

            if (!TryGetRequiredString(element, "message", out var message)
                || !string.Equals(message, text.ResolveWarningMessage(expected.Code, expected.Message), StringComparison.Ordinal))
            {
                return DiagnosticJsonValidationResult.Failure("OutputWarningMismatch");
            }

            index++;
        }

        return null;
    }

    /// <summary>
    /// Checks the capability flags. reEvaluationProhibited must be the literal true. The two other
    /// flags must be real JSON booleans equal to their model-derived values, so the string "true"
    /// fails. notStoredInSourceSections must list the mapped categories in the order
    /// CollectNotStoredCategories yields them.
    /// </summary>
    private static DiagnosticJsonValidationResult? ValidateCapabilities(
        JsonElement capabilities,
        DiagnosticReportModel model)
    {
        if (capabilities.ValueKind != JsonValueKind.Object)
            return DiagnosticJsonValidationResult.Failure("InvalidCapabilities");

        if (!capabilities.TryGetProperty("reEvaluationProhibited", out var reEvaluationProhibited)
            || reEvaluationProhibited.ValueKind != JsonValueKind.True)
        {
            return DiagnosticJsonValidationResult.Failure("InvalidCapabilities");
        }

        var expectedLimited = DiagnosticReportModelValidation.ResolveHistoricalComparisonLimited(model);
        // The kind test runs before GetBoolean, which throws on non-boolean kinds; short-circuit
        // evaluation keeps this line from throwing.
        if (!capabilities.TryGetProperty("historicalComparisonLimited", out var historicalComparisonLimited)
            || (historicalComparisonLimited.ValueKind is not JsonValueKind.True and not JsonValueKind.False)
            || historicalComparisonLimited.GetBoolean() != expectedLimited)
        {
            return DiagnosticJsonValidationResult.Failure("InvalidCapabilities");
        }

        var expectedLegacyFormat = model.ReportProfile == ReportProfile.LegacyHistoricalReport;
        if (!capabilities.TryGetProperty("legacyFormat", out var legacyFormat)
            || (legacyFormat.ValueKind is not JsonValueKind.True and not JsonValueKind.False)
            || legacyFormat.GetBoolean() != expectedLegacyFormat)
        {
            return DiagnosticJsonValidationResult.Failure("InvalidCapabilities");
        }

        if (!capabilities.TryGetProperty("notStoredInSourceSections", out var notStored)
            || notStored.ValueKind != JsonValueKind.Array)
        {
            return DiagnosticJsonValidationResult.Failure("InvalidCapabilities");
        }

        // Example: if only Smart and OfficialSpecifications are NotStoredInSource, the array must
        // hold exactly their two mapped categories in that order. An extra, missing or reordered
        // entry fails.
        var expectedNotStored = CollectNotStoredCategories(model).ToArray();
        if (notStored.GetArrayLength() != expectedNotStored.Length)
            return DiagnosticJsonValidationResult.Failure("CapabilitiesMismatch");

        var idx = 0;
        foreach (var entry in notStored.EnumerateArray())
        {
            if (entry.ValueKind != JsonValueKind.String)
                return DiagnosticJsonValidationResult.Failure("CapabilitiesMismatch");

            if (!string.Equals(entry.GetString(), expectedNotStored[idx], StringComparison.Ordinal))
                return DiagnosticJsonValidationResult.Failure("CapabilitiesMismatch");

            idx++;
        }

        return null;
    }

    /// <summary>
    /// Yields the mapped category names of sections the source did not store, in
    /// EnumerateHardwareSections order.
    /// </summary>
    private static IEnumerable<string> CollectNotStoredCategories(DiagnosticReportModel model)
    {
        foreach (var section in EnumerateHardwareSections(model))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
                yield return DiagnosticJsonEnumMapper.Map(section.Category);
        }
    }

    /// <summary>
    /// The same order as HardwareSectionKeys; this order is the required order of
    /// notStoredInSourceSections.
    /// </summary>
    private static IEnumerable<DiagnosticCategorySection> EnumerateHardwareSections(DiagnosticReportModel model)
    {
        yield return model.HardwareSections.Hardware;
        yield return model.HardwareSections.Windows;
        yield return model.HardwareSections.License;
        yield return model.HardwareSections.Security;
        yield return model.HardwareSections.Network;
        yield return model.HardwareSections.BasicPerformance;
        yield return model.HardwareSections.Smart;
        yield return model.HardwareSections.OfficialSpecifications;
    }

    /// <summary>
    /// Builds the ordered label and value pairs expected in legacy storedDetails. Sections the
    /// source did not store and sections with no items are skipped.
    /// </summary>
    private static IReadOnlyList<(string DisplayLabel, string DisplayValue, string Code)> CollectLegacyStoredDetails(
        DiagnosticReportModel model,
        DiagnosticHtmlLocalizedText text,
        bool isLegacyProfile)
    {
        var list = new List<(string DisplayLabel, string DisplayValue, string Code)>();
        foreach (var section in EnumerateLegacyStoredDetailSections(model))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource || section.Items.Count == 0)
                continue;

            foreach (var item in section.Items)
            {
                list.Add((text.HardwareDetailLabel(item, isLegacyProfile), text.HardwareDetailValue(item), item.Code));
            }
        }

        return list;
    }

    /// <summary>
    /// Unlike EnumerateHardwareSections, Smart comes before BasicPerformance here, and
    /// storedDetails must follow this order.
    /// </summary>
    private static IEnumerable<DiagnosticCategorySection> EnumerateLegacyStoredDetailSections(DiagnosticReportModel model)
    {
        yield return model.HardwareSections.Hardware;
        yield return model.HardwareSections.Windows;
        yield return model.HardwareSections.License;
        yield return model.HardwareSections.Security;
        yield return model.HardwareSections.Network;
        yield return model.HardwareSections.Smart;
        yield return model.HardwareSections.BasicPerformance;
        yield return model.HardwareSections.OfficialSpecifications;
    }

    /// <summary>
    /// Maps a HardwareSectionKeys name to its model section. Any other key throws
    /// InvalidOperationException, so a key added to the array needs a matching arm here.
    /// </summary>
    private static DiagnosticCategorySection GetHardwareSectionByKey(
        DiagnosticHardwareSections sections,
        string key)
    {
        return key switch
        {
            "hardware" => sections.Hardware,
            "windows" => sections.Windows,
            "license" => sections.License,
            "security" => sections.Security,
            "network" => sections.Network,
            "basicPerformance" => sections.BasicPerformance,
            "smart" => sections.Smart,
            "officialSpecifications" => sections.OfficialSpecifications,
            _ => throw new InvalidOperationException("Unknown hardware section key: " + key)
        };
    }

    /// <summary>
    /// Picks the historical explanation by comparison state; for a successful comparison the text
    /// also depends on whether the stored section was valid. Any other state throws
    /// DiagnosticJsonEnumMappingException, which propagates out of Validate.
    /// </summary>
    private static string ResolveHistoricalExplanation(
        DiagnosticComparisonSection section,
        DiagnosticHtmlLocalizedText text)
    {
        return section.ComparisonState switch
        {
            SnapshotComparisonState.ComparisonSucceeded => text.HistoricalComparisonSucceededExplanation(section.StoredComparisonSectionValid),
            SnapshotComparisonState.NoPreviousSnapshot => text.HistoricalComparisonNoPreviousExplanation(),
            SnapshotComparisonState.ComparisonFailed => text.HistoricalComparisonFailedExplanation(),
            _ => throw new DiagnosticJsonEnumMappingException("UnknownComparisonState")
        };
    }

    /// <summary>
    /// Walks the whole JSON tree depth first. Each property name is checked against the exact-path
    /// set and for the substring "serial", ignoring case. Names like SerialNumber or diskSerial
    /// therefore fail anywhere in the tree, while the other forbidden entries match only at their
    /// exact path. Array items get "[i]" suffixes; the first warning, for instance, is at
    /// $.outputWarnings[0].
    /// </summary>
    private static DiagnosticJsonValidationResult? ScanForbiddenPathsAndSerialNames(
        JsonElement element,
        string path)
    {
        if (ForbiddenExactPaths.Contains(path))
            return DiagnosticJsonValidationResult.Failure("ForbiddenPath");

        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    var childPath = path + "." + property.Name;
                    if (ForbiddenExactPaths.Contains(childPath))
                        return DiagnosticJsonValidationResult.Failure("ForbiddenPath");

                    if (property.Name.Contains("serial", StringComparison.OrdinalIgnoreCase))
                        return DiagnosticJsonValidationResult.Failure("ForbiddenSerialPropertyName");

                    var nested = ScanForbiddenPathsAndSerialNames(property.Value, childPath);
                    if (nested is not null)
                        return nested;
                }

                break;

            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    var nested = ScanForbiddenPathsAndSerialNames(item, $"{path}[{index}]");
                    if (nested is not null)
                        return nested;

                    index++;
                }

                break;
        }

        return null;
    }

    /// <summary>
    /// Requires propertyName to hold a number that fits in Int32 and equals expected. On failure,
    /// errorCode names the field for the two metadata versions and is InvalidIntegerField for any
    /// other name; on success it stays null.
    /// </summary>
    private static bool TryGetExactInt32(
        JsonElement element,
        string propertyName,
        int expected,
        out string? errorCode)
    {
        errorCode = null;
        if (!element.TryGetProperty(propertyName, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt32(out var actual)
            || actual != expected)
        {
            errorCode = propertyName switch
            {
                "assessmentModelVersion" => "MetadataAssessmentModelVersionMismatch",
                "snapshotSchemaVersion" => "MetadataSnapshotSchemaVersionMismatch",
                _ => "InvalidIntegerField"
            };
            return false;
        }

        return true;
    }

    /// <summary>
    /// Treats a JSON null the same as a missing property and resets value to default in that case.
    /// </summary>
    private static bool TryGetRequiredProperty(
        JsonElement element,
        string propertyName,
        out JsonElement value)
    {
        if (element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(propertyName, out value)
            && value.ValueKind != JsonValueKind.Null)
        {
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Succeeds only for a present, non-null, non-empty string. On every failure value is the empty
    /// string, so callers never compare against null.
    /// </summary>
    private static bool TryGetRequiredString(
        JsonElement element,
        string propertyName,
        out string value)
    {
        value = string.Empty;
        if (!TryGetRequiredProperty(element, propertyName, out var nested)
            || nested.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        value = nested.GetString() ?? string.Empty;
        return value.Length > 0;
    }

    /// <summary>
    /// Succeeds only for a present, non-null array; otherwise value is default.
    /// </summary>
    private static bool TryGetRequiredArray(
        JsonElement element,
        string propertyName,
        out JsonElement value)
    {
        if (TryGetRequiredProperty(element, propertyName, out value)
            && value.ValueKind == JsonValueKind.Array)
        {
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Reads the property directly rather than through TryGetRequiredProperty; a null value still
    /// fails because its kind is not Number. Values beyond Int32 range or with a fraction fail
    /// TryGetInt32.
    /// </summary>
    private static bool TryGetNonNegativeInt(
        JsonElement element,
        string propertyName,
        out int value)
    {
        value = 0;
        if (!element.TryGetProperty(propertyName, out var nested)
            || nested.ValueKind != JsonValueKind.Number
            || !nested.TryGetInt32(out value)
            || value < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks only for a non-empty string and does not parse the ISO shape, so correctness rests on
    /// the exact comparison with FormatDateTime output.
    /// </summary>
    private static bool TryGetRequiredIsoDateTime(
        JsonElement element,
        string propertyName,
        out string value) =>
        TryGetRequiredString(element, propertyName, out value);

    /// <summary>
    /// Delegates to DiagnosticCsvEncoding.FormatDateTime. Every timestamp comparison in this class
    /// goes through it, so changing that formatter changes which JSON times are accepted.
    /// </summary>
    private static string FormatDateTime(DateTimeOffset value) =>
        DiagnosticCsvEncoding.FormatDateTime(value);
}
