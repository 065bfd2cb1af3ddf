/*
 * Turns a DiagnosticReportModel into an ExternalApiReportDto. If any code or value falls outside
 * the allow-lists, it throws and rejects the whole report rather than dropping data. Map is the
 * single entry point: it checks the source/profile pair, then builds each part through the private
 * Map* helpers, each of which reads only the model. The report profile steers the output. The
 * legacy profile swaps assessment items and hardware sections for a Legacy block, and comparison
 * output depends on both the profile and the stored comparison section. Hardware values go through
 * code resolution, exclusion, policy lookup, value shaping and a length limit, in that order.
 */
using System.Text.RegularExpressions;


namespace PelreNix.Assessment.ExternalApi;

public static partial class ExternalApiReportMapper
{
    /// <summary>
    /// Builds the DTO in one pass, so any exception from a helper aborts the whole mapping and the
    /// caller never gets a partly filled report. The source/profile check runs before any metadata
    /// is read, so an unsupported combination fails with ExternalApiUnsupportedProfile instead of a
    /// later, less specific error.
    /// </summary>
    public static ExternalApiReportDto Map(DiagnosticReportModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (!DiagnosticReportModelValidation.IsSupportedSourceProfilePair(model.SourceKind, model.ReportProfile))
        {
            throw new ExternalApiMappingException("ExternalApiUnsupportedProfile");
        }

        var metadata = model.ReportMetadata;
        var assessmentEvaluatedAt = metadata.AssessmentEvaluatedAt;
        var generatedAt = metadata.GeneratedAt;
        var snapshotId = metadata.SnapshotId;
        // The report id is computed from the source kind, the profile, both metadata timestamps
        // and the snapshot id read just above.
        var reportId = ExternalApiReportIdGenerator.Generate(
            model.SourceKind,
            model.ReportProfile,
            assessmentEvaluatedAt,
            generatedAt,
            snapshotId);

        // Legacy reports get a Legacy block while AssessmentItems and HardwareSections stay null;
        // other profiles get the reverse. MapComparison reports through its out parameter whether
        // the comparison key should be omitted.
        return new ExternalApiReportDto
        {
            ApiSchemaVersion = ExternalApiSchemaVersion.Current,
            SourceKind = ExternalApiEnumMapper.MapSourceKind(model.SourceKind),
            ReportProfile = ExternalApiEnumMapper.MapReportProfile(model.ReportProfile),
            ReportId = reportId,
            GeneratedAt = ExternalApiReportIdGenerator.FormatDateTime(generatedAt),
            Metadata = MapMetadata(model),
            Summary = MapSummary(model),
            AssessmentItems = model.ReportProfile == ReportProfile.LegacyHistoricalReport
                ? null
                : MapAssessmentItems(model),
            HardwareSections = model.ReportProfile == ReportProfile.LegacyHistoricalReport
                ? null
                : MapHardwareSections(model),
            Comparison = MapComparison(model, out var omitComparisonKey),
            OmitComparisonKey = omitComparisonKey,
            Legacy = model.ReportProfile == ReportProfile.LegacyHistoricalReport
                ? MapLegacy(model)
                : null,
            Warnings = MapWarnings(model),
            Capabilities = MapCapabilities(model)
        };
    }

    /// <summary>
    /// Fills version fields per profile. App and assessment-model versions are set only for full
    /// and historical reports. Snapshot schema version and saved-at are set only for historical
    /// reports, and the snapshot id for historical and legacy reports. Every other combination
    /// leaves the field null, while both timestamps are formatted for every profile.
    /// </summary>
    private static ExternalApiMetadataDto MapMetadata(DiagnosticReportModel model)
    {
        var m = model.ReportMetadata;
        string? appVersion = null;
        int? assessmentModelVersion = null;
        int? snapshotSchemaVersion = null;
        string? snapshotId = null;
        string? sourceSavedAt = null;

        switch (model.ReportProfile)
        {
            case ReportProfile.FullDiagnosticReport:
            case ReportProfile.HistoricalAssessmentReport:
                appVersion = m.AppVersion;
                assessmentModelVersion = m.AssessmentModelVersion;
                break;
        }

        switch (model.ReportProfile)
        {
            case ReportProfile.HistoricalAssessmentReport:
                snapshotSchemaVersion = m.SnapshotSchemaVersion;
                snapshotId = m.SnapshotId;
                // The historical profile expects SourceSavedAt to be set; if it is null, Value
                // throws InvalidOperationException rather than an External API exception.
                sourceSavedAt = ExternalApiReportIdGenerator.FormatDateTime(m.SourceSavedAt!.Value);
                break;
            case ReportProfile.LegacyHistoricalReport:
                snapshotId = m.SnapshotId;
                break;
        }

        return new ExternalApiMetadataDto
        {
            DiagnosedAt = ExternalApiReportIdGenerator.FormatDateTime(m.AssessmentEvaluatedAt),
            GeneratedAt = ExternalApiReportIdGenerator.FormatDateTime(m.GeneratedAt),
            AssessmentMethodCode = ExternalApiEnumMapper.MapAssessmentMethodCode(model.ReportProfile),
            AppVersion = appVersion,
            AssessmentModelVersion = assessmentModelVersion,
            SnapshotSchemaVersion = snapshotSchemaVersion,
            SnapshotId = snapshotId,
            SourceSavedAt = sourceSavedAt
        };
    }

    /// <summary>
    /// Legacy summaries use the legacy status mapping and leave all three counts null. Other
    /// profiles use the live status mapping and copy the counts as they are.
    /// </summary>
    private static ExternalApiSummaryDto MapSummary(DiagnosticReportModel model)
    {
        var s = model.AssessmentSummary;
        if (model.ReportProfile == ReportProfile.LegacyHistoricalReport)
        {
            return new ExternalApiSummaryDto
            {
                Status = ExternalApiEnumMapper.MapLegacyPrimaryStatus(s.PrimaryStatus),
                StatusCode = s.PrimaryStatusCode,
                ConfirmationCount = null,
                UnconfirmedCount = null,
                InformationalCount = null
            };
        }

        return new ExternalApiSummaryDto
        {
            Status = ExternalApiEnumMapper.MapLivePrimaryStatus(s.PrimaryStatus),
            StatusCode = s.PrimaryStatusCode,
            ConfirmationCount = s.ConfirmationCount,
            UnconfirmedCount = s.UnconfirmedCount,
            InformationalCount = s.InformationalCount
        };
    }

    private static ExternalApiAssessmentItemsDto MapAssessmentItems(DiagnosticReportModel model)
    {
        return new ExternalApiAssessmentItemsDto
        {
            Confirmation = MapAssessmentItemList(model.ConfirmationItems),
            Unconfirmed = MapAssessmentItemList(model.UnconfirmedItems),
            Informational = MapAssessmentItemList(model.InformationalItems)
        };
    }

    /// <summary>
    /// Keeps input order, and an empty list yields an empty list. A single code that fails
    /// ExternalApiAssessmentCodePolicy.IsAllowed throws a privacy exception for the whole report
    /// instead of being skipped.
    /// </summary>
    private static IReadOnlyList<ExternalApiAssessmentItemDto> MapAssessmentItemList(
        IReadOnlyList<DiagnosticReportItem> items)
    {
        var result = new List<ExternalApiAssessmentItemDto>(items.Count);
        foreach (var item in items)
        {
            if (!ExternalApiAssessmentCodePolicy.IsAllowed(item.Code))
            {
                throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
            }

            result.Add(new ExternalApiAssessmentItemDto
            {
                Code = item.Code,
                Category = ExternalApiEnumMapper.MapCategory(item.Category),
                ItemType = ExternalApiEnumMapper.MapAssessmentItemType(item.ItemType),
                EvidenceKind = ExternalApiEnumMapper.MapEvidenceKind(item.EvidenceKind)
            });
        }

        return result;
    }

    private static ExternalApiHardwareSectionsDto MapHardwareSections(DiagnosticReportModel model)
    {
        var h = model.HardwareSections;
        return new ExternalApiHardwareSectionsDto
        {
            Hardware = MapCategorySection(h.Hardware, model.SourceKind),
            Windows = MapCategorySection(h.Windows, model.SourceKind),
            License = MapCategorySection(h.License, model.SourceKind),
            Security = MapCategorySection(h.Security, model.SourceKind),
            Network = MapCategorySection(h.Network, model.SourceKind),
            BasicPerformance = MapCategorySection(h.BasicPerformance, model.SourceKind),
            Smart = MapCategorySection(h.Smart, model.SourceKind),
            OfficialSpecifications = MapCategorySection(h.OfficialSpecifications, model.SourceKind)
        };
    }

    /// <summary>
    /// Items for which TryMapHardwareItem returns null are dropped. Items may therefore be empty
    /// while category, availability and evaluation state are still reported.
    /// </summary>
    private static ExternalApiHardwareCategoryDto MapCategorySection(
        DiagnosticCategorySection section,
        ReportSourceKind sourceKind)
    {
        var items = new List<ExternalApiHardwareItemDto>();
        foreach (var detail in section.Items)
        {
            var mapped = TryMapHardwareItem(section.Category, detail, sourceKind);
            if (mapped is not null)
            {
                items.Add(mapped);
            }
        }

        return new ExternalApiHardwareCategoryDto
        {
            Category = ExternalApiEnumMapper.MapCategory(section.Category),
            Availability = ExternalApiEnumMapper.MapSectionAvailability(section.Availability),
            EvaluationState = ExternalApiEnumMapper.MapCategoryEvaluationState(section.EvaluationState),
            Items = items
        };
    }

    /// <summary>
    /// Returns null only for codes on the exclusion list. A missing code, a code without an Include
    /// policy, or an oversized value throws instead. The exclusion check runs before the policy
    /// lookup, so an excluded code is dropped without being looked up.
    /// </summary>
    private static ExternalApiHardwareItemDto? TryMapHardwareItem(
        DiagnosticReportCategory category,
        DiagnosticHardwareDetailItem item,
        ReportSourceKind sourceKind)
    {
        var code = ResolveHardwareItemCode(category, item, sourceKind);
        if (code is null)
        {
            return null;
        }

        if (ExternalApiValueCodePolicy.IsExcluded(code))
        {
            return null;
        }

        if (!ExternalApiValueCodePolicy.TryGetPolicy(code, out var policy) ||
            policy.Handling != ExternalApiValueHandling.Include)
        {
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
        }

        var transformedValue = TransformValue(code, item.Value);
        // The limit applies to the value after TransformValue. A temperature such as "72 °C" is
        // measured as "72" (length 2), not as the raw text.
        if (transformedValue.Length > policy.MaxLength)
        {
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
        }

        return new ExternalApiHardwareItemDto
        {
            Code = code,
            Value = transformedValue,
            Unit = string.IsNullOrWhiteSpace(item.Unit) ? null : item.Unit,
            IsInformational = item.IsInformational
        };
    }

    /// <summary>
    /// An explicit item code always wins. Only live reports may fall back to a synthetic code
    /// looked up from the category and the item's label. For historical or legacy sources, or when
    /// no synthetic entry exists, the item is treated as a privacy violation.
    /// </summary>
    internal static string? ResolveHardwareItemCode(
        DiagnosticReportCategory category,
        DiagnosticHardwareDetailItem item,
        ReportSourceKind sourceKind)
    {
        if (!string.IsNullOrWhiteSpace(item.Code))
        {
            return item.Code;
        }

        if (sourceKind != ReportSourceKind.LiveSession)
        {
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
        }

        if (ExternalApiLiveSyntheticCodeRegistry.TryResolveSyntheticCode(category, item.Label, out var syntheticCode))
        {
            return syntheticCode;
        }

        throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
    }

    /// <summary>
    /// Only the three temperature codes are reduced to their first number, so "  45.5 °C" becomes
    /// "45.5". If no digits are found, as with "N/A", the trimmed raw text is returned. All other
    /// codes are only trimmed.
    /// </summary>
    private static string TransformValue(string code, string rawValue)
    {
        if (code is "hardware.cpu.temperature" or "hardware.cpu.system_temperature_reference" or "hardware.ssd.temperature")
        {
            var extracted = DigitExtract().Match(rawValue);
            if (!extracted.Success)
            {
                return rawValue.Trim();
            }

            return extracted.Value;
        }

        return rawValue.Trim();
    }

    /// <summary>
    /// Matches an unsigned integer with an optional decimal part, such as 45 or 45.5.
    /// </summary>
    [GeneratedRegex(@"\d+(?:\.\d+)?", RegexOptions.CultureInvariant)]
    private static partial Regex DigitExtract();

    /// <summary>
    /// omitComparisonKey is true only when no comparison object is returned: full reports without a
    /// section, and every profile other than full and historical. A historical report must have a
    /// section or mapping fails. If its stored section is marked invalid, the method returns a
    /// placeholder with the unavailable flag set, empty rows and the report's own evaluation time,
    /// and the key is kept.
    /// </summary>
    private static ExternalApiComparisonDto? MapComparison(
        DiagnosticReportModel model,
        out bool omitComparisonKey)
    {
        omitComparisonKey = false;

        switch (model.ReportProfile)
        {
            case ReportProfile.FullDiagnosticReport:
                if (model.ComparisonSection is null)
                {
                    omitComparisonKey = true;
                    return null;
                }

                return MapStoredComparison(model.ComparisonSection);

            case ReportProfile.HistoricalAssessmentReport:
                var comparison = model.ComparisonSection
                    ?? throw new ExternalApiMappingException("ExternalApiMappingFailed");

                if (!comparison.StoredComparisonSectionValid)
                {
                    return new ExternalApiComparisonDto
                    {
                        ComparisonState = ExternalApiEnumMapper.MapComparisonState(comparison.ComparisonState),
                        EvaluatedAt = ExternalApiReportIdGenerator.FormatDateTime(model.ReportMetadata.AssessmentEvaluatedAt),
                        StoredComparisonUnavailable = true,
                        Rows = Array.Empty<ExternalApiComparisonRowDto>()
                    };
                }

                return MapStoredComparison(comparison);

            default:
                omitComparisonKey = true;
                return null;
        }
    }

    /// <summary>
    /// Rows keep their stored order and are copied into an array. PreviousSavedAt goes through
    /// NormalizeOptionalIsoDateTime so that, when it parses, it shares the output date format.
    /// </summary>
    private static ExternalApiComparisonDto MapStoredComparison(DiagnosticComparisonSection section)
    {
        var rows = section.Rows
            .Select(row => new ExternalApiComparisonRowDto
            {
                FieldKind = ExternalApiEnumMapper.MapComparableFieldKind(row.FieldKind),
                FieldStatus = ExternalApiEnumMapper.MapFieldComparisonStatus(row.FieldStatus),
                AnomalyReason = ExternalApiEnumMapper.MapComparisonAnomalyReason(row.AnomalyReason)
            })
            .ToArray();

        return new ExternalApiComparisonDto
        {
            ComparisonState = ExternalApiEnumMapper.MapComparisonState(section.ComparisonState),
            ComparisonDetailCode = section.ComparisonDetailCode,
            EvaluatedAt = ExternalApiReportIdGenerator.FormatDateTime(section.EvaluatedAt),
            PreviousSnapshotId = section.PreviousSnapshotId,
            PreviousSavedAt = NormalizeOptionalIsoDateTime(section.PreviousSavedAt),
            Rows = rows
        };
    }

    /// <summary>
    /// Null stays null. A string that parses with an explicit offset is reformatted; any other
    /// string is returned unchanged rather than rejected.
    /// </summary>
    private static string? NormalizeOptionalIsoDateTime(string? value)
    {
        if (value is null)
        {
            return null;
        }

        if (DiagnosticReportTimestampParser.TryParseRequiredOffset(value, out var parsed))
        {
            return ExternalApiReportIdGenerator.FormatDateTime(parsed);
        }

        return value;
    }

    /// <summary>
    /// Walks the eight sections in EnumerateHardwareSections order, skipping those marked
    /// NotStoredInSource. Unlike TryMapHardwareItem, every item must already carry a code, with no
    /// synthetic fallback and no exclusion check. Values are only trimmed, never
    /// temperature-shaped. A legacy report with no stored details at all fails with
    /// ExternalApiMappingFailed.
    /// </summary>
    private static ExternalApiLegacySectionDto MapLegacy(DiagnosticReportModel model)
    {
        var details = new List<ExternalApiLegacyStoredDetailDto>();
        foreach (var section in EnumerateHardwareSections(model.HardwareSections))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
            {
                continue;
            }

            foreach (var item in section.Items)
            {
                if (string.IsNullOrWhiteSpace(item.Code))
                {
                    throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
                }

                if (!ExternalApiValueCodePolicy.TryGetPolicy(item.Code, out var policy) ||
                    policy.Handling != ExternalApiValueHandling.Include)
                {
                    throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
                }

                var trimmed = item.Value.Trim();
                if (trimmed.Length > policy.MaxLength)
                {
                    throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
                }

                details.Add(new ExternalApiLegacyStoredDetailDto
                {
                    Code = item.Code,
                    Value = trimmed
                });
            }
        }

        if (details.Count == 0)
        {
            throw new ExternalApiMappingException("ExternalApiMappingFailed");
        }

        // The format and method codes are constants, the same for every legacy report.
        return new ExternalApiLegacySectionDto
        {
            LegacyHealthStatusCode = ExternalApiEnumMapper.MapLegacyPrimaryStatus(model.AssessmentSummary.PrimaryStatus),
            LegacyFormatCode = "LegacySnapshotV1",
            LegacyAssessmentMethodCode = "LegacyHistoricalV1",
            StoredDetails = details
        };
    }

    /// <summary>
    /// Produces one warning per model warning, in model order, with the severity derived from the
    /// code by ExternalApiWarningSeverityResolver.
    /// </summary>
    private static IReadOnlyList<ExternalApiWarningDto> MapWarnings(DiagnosticReportModel model)
    {
        return model.OutputWarnings
            .Select(warning => new ExternalApiWarningDto
            {
                Code = warning.Code,
                Severity = ExternalApiWarningSeverityResolver.Resolve(warning.Code)
            })
            .ToArray();
    }

    /// <summary>
    /// NotStoredInSourceSections lists category codes in section enumeration order. If only Smart
    /// and Network are not stored, the list is Network then Smart. ReEvaluationProhibited is true
    /// for every profile.
    /// </summary>
    private static ExternalApiCapabilitiesDto MapCapabilities(DiagnosticReportModel model)
    {
        var notStored = new List<string>();
        foreach (var section in EnumerateHardwareSections(model.HardwareSections))
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
            {
                notStored.Add(ExternalApiEnumMapper.MapCategory(section.Category));
            }
        }

        return new ExternalApiCapabilitiesDto
        {
            ReEvaluationProhibited = true,
            NotStoredInSourceSections = notStored,
            HistoricalComparisonLimited = DiagnosticReportModelValidation.ResolveHistoricalComparisonLimited(model),
            LegacyFormat = model.ReportProfile == ReportProfile.LegacyHistoricalReport
        };
    }

    /// <summary>
    /// Yields the eight sections lazily, in the same order MapHardwareSections assigns them.
    /// MapLegacy and MapCapabilities take their output order from this sequence.
    /// </summary>
    private static IEnumerable<DiagnosticCategorySection> EnumerateHardwareSections(
        DiagnosticHardwareSections sections)
    {
        yield return sections.Hardware;
        yield return sections.Windows;
        yield return sections.License;
        yield return sections.Security;
        yield return sections.Network;
        yield return sections.BasicPerformance;
        yield return sections.Smart;
        yield return sections.OfficialSpecifications;
    }
}
