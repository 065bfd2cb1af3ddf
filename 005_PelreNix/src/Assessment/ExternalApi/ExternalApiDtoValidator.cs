/*
 * Checks a report DTO before serialization and throws ExternalApiSchemaValidationException at the
 * first rule it breaks. The order is: schema version, required root strings, report-id format,
 * timestamps, metadata rules for each profile, summary counts, and which sections the profile
 * needs. The same profile string is checked in Validate, ValidateMetadata and ValidateSummary, so
 * the rules for one profile are spread across all three. A profile that matches none of the named
 * strings gets the rules for current (non-legacy) reports, with no extra metadata checks.
 */
using System.Text.RegularExpressions;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Runtime validation before publishing external API output.
/// </summary>
public static class ExternalApiDtoValidator
{
    /// <summary>
    /// Only lowercase UUIDs of version 5 pass, where the third group starts with 5 and the fourth
    /// with 8, 9, a or b. Uppercase hex fails because the pattern has no IgnoreCase option.
    /// </summary>
    private static readonly Regex ReportIdPattern = new(
        "^[0-9a-f]{8}-[0-9a-f]{4}-5[0-9a-f]{3}-[89ab][0-9a-f]{3}-[0-9a-f]{12}$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Timestamps must have whole seconds and end with either Z or a ±hh:mm offset. A value with
    /// fractional seconds or with no offset fails.
    /// </summary>
    private static readonly Regex IsoDateTimePattern = new(
        @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}(Z|[+-]\d{2}:\d{2})$",
        RegexOptions.CultureInvariant);

    /// <summary>Throws when DTO fails API v1 validation.</summary>
    public static void Validate(ExternalApiReportDto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);

        // Only version 1 passes, and it gets its own error code, separate from the general
        // failure.
        if (dto.ApiSchemaVersion != ExternalApiSchemaVersion.Current)
            throw new ExternalApiSchemaValidationException("ExternalApiUnsupportedVersion");

        if (string.IsNullOrWhiteSpace(dto.SourceKind)
            || string.IsNullOrWhiteSpace(dto.ReportProfile)
            || string.IsNullOrWhiteSpace(dto.ReportId))
        {
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
        }

        // This check comes after the null/whitespace test, so the regex never receives a null
        // report id.
        if (!ReportIdPattern.IsMatch(dto.ReportId))
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");

        ValidateDateTime(dto.GeneratedAt);
        ValidateMetadata(dto);
        ValidateSummary(dto);

        // A legacy report must carry only the legacy section with at least one stored detail. Any
        // other profile must carry assessment items and hardware sections and no legacy section.
        // The historical profile additionally needs a comparison.
        if (dto.ReportProfile == "LegacyHistoricalReport")
        {
            if (dto.AssessmentItems != null || dto.HardwareSections != null || dto.Comparison != null)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
            if (dto.Legacy == null || dto.Legacy.StoredDetails.Count == 0)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
        }
        else
        {
            if (dto.AssessmentItems == null || dto.HardwareSections == null)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
            if (dto.Legacy != null)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
            if (dto.ReportProfile == "HistoricalAssessmentReport" && dto.Comparison == null)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
        }

        if (dto.Warnings == null)
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");

        // ReEvaluationProhibited must be true in every exported report.
        if (dto.Capabilities == null || !dto.Capabilities.ReEvaluationProhibited)
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
    }

    private static void ValidateMetadata(ExternalApiReportDto dto)
    {
        var m = dto.Metadata;
        ValidateDateTime(m.DiagnosedAt);
        ValidateDateTime(m.GeneratedAt);
        if (string.IsNullOrWhiteSpace(m.AssessmentMethodCode))
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");

        // Each profile adds its own metadata requirements; an unknown profile falls through with
        // none.
        switch (dto.ReportProfile)
        {
            case "FullDiagnosticReport":
                if (string.IsNullOrWhiteSpace(m.AppVersion) || !m.AssessmentModelVersion.HasValue)
                    throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
                break;
            case "HistoricalAssessmentReport":
                if (string.IsNullOrWhiteSpace(m.AppVersion)
                    || !m.AssessmentModelVersion.HasValue
                    || m.SnapshotSchemaVersion != SnapshotV2Document.CurrentSchemaVersion
                    || string.IsNullOrWhiteSpace(m.SnapshotId)
                    || string.IsNullOrWhiteSpace(m.SourceSavedAt))
                {
                    throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
                }

                // SourceSavedAt is format-checked only after the blank test above, so the regex
                // sees a non-blank value.
                ValidateDateTime(m.SourceSavedAt);
                break;
            case "LegacyHistoricalReport":
                if (string.IsNullOrWhiteSpace(m.SnapshotId))
                    throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
                break;
        }
    }

    private static void ValidateSummary(ExternalApiReportDto dto)
    {
        var s = dto.Summary;
        if (string.IsNullOrWhiteSpace(s.Status) || string.IsNullOrWhiteSpace(s.StatusCode))
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");

        // Legacy reports must have no counts, and every other profile must have all three.
        if (dto.ReportProfile == "LegacyHistoricalReport")
        {
            if (s.ConfirmationCount.HasValue || s.UnconfirmedCount.HasValue || s.InformationalCount.HasValue)
                throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
            return;
        }

        if (!s.ConfirmationCount.HasValue || !s.UnconfirmedCount.HasValue || !s.InformationalCount.HasValue)
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
    }

    private static void ValidateDateTime(string value)
    {
        if (!IsoDateTimePattern.IsMatch(value))
            throw new ExternalApiSchemaValidationException("ExternalApiSchemaValidationFailed");
    }
}
