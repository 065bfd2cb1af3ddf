/*
 * Builds a complete HTML document string from a diagnostic report model, or returns a failure
 * result when the model cannot be rendered. A model fails when it is null, when its source kind
 * and report profile are not a supported pair, or when it is a live report with a category section
 * marked as not stored in its source. After these checks, Render wraps the text resolver in a
 * localized-text helper and writes everything into one StringBuilder: the head with an inline
 * stylesheet, then the header, the profile-specific summary part, the comparison, eight category
 * sections and the footer. The private helpers share only that builder and append in call order,
 * so moving a call moves its block on the page. Text content passes through
 * DiagnosticHtmlEncoding.Escape, while the lang attribute and the CSS class names from the helper
 * are inserted as given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelreNix.Assessment
{
    /// <summary>
    /// Has no fields, only static methods, so each call works only on its own builder and
    /// arguments.
    /// </summary>
    public static class DiagnosticHtmlReportRenderer
    {
        /// <summary>
        /// Convenience overload that renders with the Japanese text resolver from
        /// DiagnosticReportTextResolverFactory.
        /// </summary>
        public static DiagnosticHtmlRenderResult Render(DiagnosticReportModel model)
        {
            return Render(model, DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese));
        }

        /// <summary>
        /// A null resolver throws ArgumentNullException. A null or unsuitable model instead comes
        /// back as a Failure result carrying a status and a short reason code, and no HTML is
        /// produced in that case.
        /// </summary>
        public static DiagnosticHtmlRenderResult Render(DiagnosticReportModel model, IDiagnosticReportTextResolver textResolver)
        {
            ArgumentNullException.ThrowIfNull(textResolver);

            if (model == null)
                return DiagnosticHtmlRenderResult.Failure(DiagnosticHtmlRenderStatus.InvalidModel, "NullModel");

            // Whether a pair is supported is decided by DiagnosticReportModelValidation. Only
            // SourceKind and ReportProfile are read before this check.
            if (!DiagnosticReportModelValidation.IsSupportedSourceProfilePair(model.SourceKind, model.ReportProfile))
                return DiagnosticHtmlRenderResult.Failure(
                    DiagnosticHtmlRenderStatus.UnsupportedProfile,
                    "UnsupportedProfile");

            // Only a live assessment built from a live diagnosis is refused for a
            // NotStoredInSource section. Other profiles pass here, and AppendCategorySection then
            // leaves such sections out of the page without any notice.
            if (model.ReportProfile == ReportProfile.FullDiagnosticReport &&
                model.SourceKind == ReportSourceKind.LiveSession &&
                HasNotStoredInSourceSection(model))
            {
                return DiagnosticHtmlRenderResult.Failure(
                    DiagnosticHtmlRenderStatus.NotStoredInSourceSection,
                    "NotStoredInSourceOnLive");
            }

            // All labels, date formatting, explanations and status CSS class names used below come
            // from this helper, so the output language follows the resolver passed in.
            var localizedText = new DiagnosticHtmlLocalizedText(textResolver);
            // Decides two things: which summary path is written, and which labels and descriptions
            // the category items get.
            bool isLegacyProfile = model.ReportProfile == ReportProfile.LegacyHistoricalReport;

            // 16384 characters is only the starting capacity; the builder grows as needed for
            // larger reports.
            var sb = new StringBuilder(16384);
            sb.AppendLine("<!DOCTYPE html>");
            // The language code is inserted into the attribute without escaping.
            sb.AppendLine($"<html lang=\"{localizedText.HtmlLangAttribute}\">");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset=\"UTF-8\">");
            sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
            sb.AppendLine($"<title>{DiagnosticHtmlEncoding.Escape(localizedText.ReportTitle)}</title>");
            AppendStyles(sb);
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");

            // The header is written for every profile; its snapshot rows differ by profile.
            AppendHeader(sb, model, localizedText);
            // Legacy reports get the banner and a count-free summary and no item lists. Other
            // profiles get the summary with counts plus the three item sections, and each of those
            // sections is skipped when its list is empty.
            if (isLegacyProfile)
            {
                AppendLegacyBanner(sb, model, localizedText);
                AppendLegacyAssessmentSummary(sb, model, localizedText);
            }
            else
            {
                AppendAssessmentSummary(sb, model, localizedText);
                AppendReportItemsSection(sb, localizedText.SectionConfirmationItems, model.ConfirmationItems, "confirmation-items", localizedText);
                AppendReportItemsSection(sb, localizedText.SectionUnconfirmedItems, model.UnconfirmedItems, "unconfirmed-items", localizedText);
                AppendReportItemsSection(sb, localizedText.SectionInformationalItems, model.InformationalItems, "informational-items", localizedText);
            }

            // The comparison block appears only when the model has a ComparisonSection. The
            // category sections follow in this fixed order, and each one may still be skipped by
            // the rules in AppendCategorySection.
            AppendComparisonSection(sb, model, localizedText);
            AppendCategorySection(sb, model.HardwareSections.Hardware, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.Windows, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.License, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.Security, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.Network, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.Smart, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.BasicPerformance, localizedText, isLegacyProfile);
            AppendCategorySection(sb, model.HardwareSections.OfficialSpecifications, localizedText, isLegacyProfile);

            AppendFooter(sb, model, localizedText);
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // Success carries the whole document as a single string.
            return DiagnosticHtmlRenderResult.Success(sb.ToString());
        }

        /// <summary>
        /// Tests all eight category sections. Listing order does not matter, because Any stops at
        /// the first match. A null HardwareSections or a null section here would throw
        /// NullReferenceException.
        /// </summary>
        private static bool HasNotStoredInSourceSection(DiagnosticReportModel model)
        {
            return new[]
            {
                model.HardwareSections.Hardware,
                model.HardwareSections.Windows,
                model.HardwareSections.License,
                model.HardwareSections.Security,
                model.HardwareSections.Network,
                model.HardwareSections.BasicPerformance,
                model.HardwareSections.Smart,
                model.HardwareSections.OfficialSpecifications,
            }.Any(section => section.Availability == SectionAvailability.NotStoredInSource);
        }

        /// <summary>
        /// An inline stylesheet, so the page needs no external files. The screen theme is dark, and
        /// the print media block switches the main classes to dark text on white. Any class name
        /// from the text helper that has no rule here renders unstyled.
        /// </summary>
        private static void AppendStyles(StringBuilder sb)
        {
            sb.AppendLine("<style>");
            sb.AppendLine("  * { box-sizing: border-box; margin: 0; padding: 0; }");
            sb.AppendLine("  body { background: #0d1117; color: #c0d8e8; font-family: 'Segoe UI', sans-serif; padding: 24px; line-height: 1.5; }");
            sb.AppendLine("  .report-header { border-bottom: 1px solid #1c2a3a; padding-bottom: 16px; margin-bottom: 24px; }");
            sb.AppendLine("  .report-header h1 { color: #00e5ff; font-size: 22px; margin-bottom: 8px; }");
            sb.AppendLine("  .metadata { color: #4a6a7a; font-size: 12px; }");
            sb.AppendLine("  .metadata div { margin-bottom: 4px; }");
            sb.AppendLine("  .assessment-summary { background: #111820; border: 1px solid #1c2a3a; border-radius: 10px; padding: 16px; margin-bottom: 20px; }");
            sb.AppendLine("  .assessment-summary h2 { font-size: 14px; margin-bottom: 8px; font-weight: 600; }");
            sb.AppendLine("  .assessment-summary p { font-size: 13px; margin-bottom: 8px; white-space: pre-line; }");
            sb.AppendLine("  .assessment-counts { font-size: 12px; color: #6a8a9a; }");
            sb.AppendLine("  .status-good { color: #5DCAA5; }");
            sb.AppendLine("  .status-review { color: #EF9F27; }");
            sb.AppendLine("  .status-unverified { color: #8ab4d4; }");
            sb.AppendLine("  .status-neutral { color: #a0b8c8; }");
            sb.AppendLine("  .section { margin-bottom: 20px; }");
            sb.AppendLine("  .section > h2 { font-size: 13px; color: #a0b8c8; margin-bottom: 10px; font-weight: 500; letter-spacing: 0.05em; }");
            sb.AppendLine("  .card { background: #111820; border: 1px solid #1c2a3a; border-radius: 10px; padding: 16px; }");
            sb.AppendLine("  .category-badge { font-size: 12px; margin-bottom: 8px; }");
            sb.AppendLine("  .category-note { font-size: 11px; color: #6a8a9a; margin-bottom: 10px; }");
            sb.AppendLine("  .row { display: flex; justify-content: space-between; gap: 12px; padding: 5px 0; border-bottom: 1px solid #151f2a; font-size: 12px; }");
            sb.AppendLine("  .row:last-child { border-bottom: none; }");
            sb.AppendLine("  .label { color: #4a6a7a; flex: 0 0 42%; }");
            sb.AppendLine("  .value { color: #c0d8e8; font-weight: 500; flex: 1; text-align: right; }");
            sb.AppendLine("  .value-block { display: block; text-align: left; margin-top: 4px; font-weight: 400; color: #6a8a9a; font-size: 11px; white-space: pre-line; }");
            sb.AppendLine("  .report-item { padding: 10px 0; border-bottom: 1px solid #151f2a; }");
            sb.AppendLine("  .report-item:last-child { border-bottom: none; }");
            sb.AppendLine("  .report-item-title { font-size: 13px; font-weight: 500; color: #d8e8f0; }");
            sb.AppendLine("  .report-item-desc { font-size: 12px; color: #8aa0b0; margin-top: 4px; white-space: pre-line; }");
            sb.AppendLine("  .report-item-meta { font-size: 10px; color: #4a6a7a; margin-top: 4px; }");
            sb.AppendLine("  .comparison-intro { font-size: 12px; color: #8aa0b0; margin-bottom: 10px; }");
            sb.AppendLine("  .footer { margin-top: 24px; padding-top: 16px; border-top: 1px solid #1c2a3a; color: #2a4a5a; font-size: 11px; text-align: center; }");
            sb.AppendLine("  .status-legacy-good { color: #9a7fd4; }");
            sb.AppendLine("  .status-legacy-review { color: #c9a227; }");
            sb.AppendLine("  .legacy-banner { background: #1a1428; border: 1px solid #4a3a6a; border-radius: 10px; padding: 16px; margin-bottom: 20px; }");
            sb.AppendLine("  .legacy-banner h2 { font-size: 13px; color: #c8b8e8; margin-bottom: 10px; font-weight: 600; }");
            sb.AppendLine("  .legacy-banner p { font-size: 12px; color: #a898c8; margin-bottom: 6px; white-space: pre-line; }");
            sb.AppendLine("  @media print {");
            sb.AppendLine("    body { background: #fff; color: #111; }");
            sb.AppendLine("    .card, .assessment-summary { background: #fff; border-color: #ccc; }");
            sb.AppendLine("    .report-header h1, .status-good, .status-review, .status-unverified, .status-neutral, .value, .report-item-title { color: #111; }");
            sb.AppendLine("    .label, .metadata, .category-note, .report-item-desc, .report-item-meta { color: #333; }");
            sb.AppendLine("  }");
            sb.AppendLine("</style>");
        }

        /// <summary>
        /// Rows appear in this order: diagnosed time, generated time, source kind, profile-specific
        /// snapshot rows, schema and model versions, app version and assessment method. The
        /// snapshot and version labels are fixed English strings; the others are localized.
        /// </summary>
        private static void AppendHeader(StringBuilder sb, DiagnosticReportModel model, DiagnosticHtmlLocalizedText text)
        {
            var metadata = model.ReportMetadata;
            sb.AppendLine("<header class=\"report-header\">");
            sb.AppendLine($"<h1>{DiagnosticHtmlEncoding.Escape(text.ReportTitle)}</h1>");
            sb.AppendLine("<div class=\"metadata\">");
            AppendMetadataRow(sb, text.MetadataDiagnosedAtLabel, text.FormatReportDateTime(metadata.DiagnosedAt));
            AppendMetadataRow(sb, text.MetadataGeneratedAtLabel, text.FormatReportDateTime(metadata.GeneratedAt));
            AppendMetadataRow(sb, text.MetadataSourceKindLabel, text.SourceKindLabel(metadata.SourceKind));
            // Historical reports show both Snapshot ID and SnapshotSchemaVersion, legacy reports
            // show only Snapshot ID, and live reports show neither. A null value still writes the
            // row, with a blank value.
            if (model.ReportProfile == ReportProfile.HistoricalAssessmentReport)
            {
                AppendMetadataRow(sb, "Snapshot ID", metadata.SnapshotId ?? string.Empty);
                AppendMetadataRow(sb, "SnapshotSchemaVersion",
                    metadata.SnapshotSchemaVersion?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            }
            else if (model.ReportProfile == ReportProfile.LegacyHistoricalReport)
            {
                AppendMetadataRow(sb, "Snapshot ID", metadata.SnapshotId ?? string.Empty);
            }

            // Invariant culture keeps version numbers written the same way whatever the thread
            // culture is.
            AppendMetadataRow(sb, "ReportSchemaVersion", metadata.ReportSchemaVersion.ToString(CultureInfo.InvariantCulture));
            // Optional rows are left out entirely when AssessmentModelVersion is null or
            // AppVersion is blank.
            if (metadata.AssessmentModelVersion.HasValue)
                AppendMetadataRow(sb, "AssessmentModelVersion",
                    metadata.AssessmentModelVersion.Value.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrWhiteSpace(metadata.AppVersion))
                AppendMetadataRow(sb, text.MetadataAppVersionLabel, metadata.AppVersion!);
            AppendMetadataRow(sb, text.MetadataAssessmentMethodLabel, text.AssessmentMethodLabel(model));
            sb.AppendLine("</div>");
            sb.AppendLine("</header>");
        }

        /// <summary>
        /// A missing LegacySection throws InvalidOperationException. This is not turned into a
        /// Failure result, so the exception escapes from Render.
        /// </summary>
        private static void AppendLegacyBanner(
            StringBuilder sb,
            DiagnosticReportModel model,
            DiagnosticHtmlLocalizedText text)
        {
            var section = model.LegacySection
                ?? throw new InvalidOperationException("Legacy report requires LegacySection.");

            sb.AppendLine("<section class=\"legacy-banner\">");
            sb.AppendLine($"<h2>{DiagnosticHtmlEncoding.Escape(text.LegacySectionHeading)}</h2>");
            AppendLegacyBannerLine(sb, text.LegacyBannerHistoryFormatLabel, text.LegacyBannerHistoryFormatValue);
            AppendLegacyBannerLine(sb, text.LegacyBannerAssessmentMethodLabel, text.LegacyAssessmentMethodValue);
            // The saved-status line combines the summary's primary status with the legacy health
            // text stored in the section.
            AppendLegacyBannerLine(sb, text.LegacyBannerSavedStatusLabel,
                text.LegacyBannerSavedStatusValue(model.AssessmentSummary.PrimaryStatus, section.LegacyHealthStatusText));
            sb.AppendLine($"<p>{DiagnosticHtmlEncoding.Escape(text.LegacyBannerReevaluationNotice)}</p>");
            sb.AppendLine("</section>");
        }

        private static void AppendLegacyBannerLine(StringBuilder sb, string label, string value)
        {
            // Label and value are separated by a full-width colon for every language;
            // AppendMetadataRow does the same.
            sb.AppendLine($"<p><span>{DiagnosticHtmlEncoding.Escape(label)}：</span>{DiagnosticHtmlEncoding.Escape(value)}</p>");
        }

        /// <summary>
        /// Like AppendAssessmentSummary, but with an extra class and without the three counts.
        /// </summary>
        private static void AppendLegacyAssessmentSummary(
            StringBuilder sb,
            DiagnosticReportModel model,
            DiagnosticHtmlLocalizedText text)
        {
            var summary = model.AssessmentSummary;
            string statusClass = text.PrimaryStatusCssClass(summary.PrimaryStatus);
            string statusText = text.PrimaryStatusLabel(summary.PrimaryStatus);

            sb.AppendLine("<section class=\"assessment-summary legacy-assessment-summary\">");
            sb.AppendLine($"<h2 class=\"{statusClass}\">{DiagnosticHtmlEncoding.Escape(statusText)}</h2>");
            // The helper chooses the explanation from the profile, the status and the model's own
            // explanation text.
            sb.AppendLine($"<p>{DiagnosticHtmlEncoding.Escape(text.PrimaryStatusExplanation(model.ReportProfile, summary.PrimaryStatus, summary.PrimaryStatusExplanation))}</p>");
            sb.AppendLine("</section>");
        }

        private static void AppendMetadataRow(StringBuilder sb, string label, string value)
        {
            sb.AppendLine($"<div><span>{DiagnosticHtmlEncoding.Escape(label)}：</span><span>{DiagnosticHtmlEncoding.Escape(value)}</span></div>");
        }

        /// <summary>
        /// Writes a heading coloured by the status class, then the explanation, then the three
        /// counts.
        /// </summary>
        private static void AppendAssessmentSummary(StringBuilder sb, DiagnosticReportModel model, DiagnosticHtmlLocalizedText text)
        {
            var summary = model.AssessmentSummary;
            string statusClass = text.PrimaryStatusCssClass(summary.PrimaryStatus);
            string statusText = text.PrimaryStatusLabel(summary.PrimaryStatus);
            sb.AppendLine("<section class=\"assessment-summary\">");
            sb.AppendLine($"<h2 class=\"{statusClass}\">{DiagnosticHtmlEncoding.Escape(statusText)}</h2>");
            sb.AppendLine($"<p>{DiagnosticHtmlEncoding.Escape(text.PrimaryStatusExplanation(model.ReportProfile, summary.PrimaryStatus, summary.PrimaryStatusExplanation))}</p>");
            sb.AppendLine("<div class=\"assessment-counts\">");
            sb.AppendLine(DiagnosticHtmlEncoding.Escape(text.FormatSummaryConfirmationCount(summary.ConfirmationCount)));
            // The ideographic space between counts is not one of the whitespace characters HTML
            // collapses, so it keeps a visible gap between the count texts.
            sb.AppendLine("　");
            sb.AppendLine(DiagnosticHtmlEncoding.Escape(text.FormatSummaryUnconfirmedCount(summary.UnconfirmedCount)));
            sb.AppendLine("　");
            sb.AppendLine(DiagnosticHtmlEncoding.Escape(text.FormatSummaryInformationalCount(summary.InformationalCount)));
            sb.AppendLine("</div>");
            sb.AppendLine("</section>");
        }

        /// <summary>
        /// An empty list writes nothing at all, not even a heading. A null list would throw when
        /// Count is read.
        /// </summary>
        private static void AppendReportItemsSection(
            StringBuilder sb,
            string title,
            IReadOnlyList<DiagnosticReportItem> items,
            string sectionClass,
            DiagnosticHtmlLocalizedText text)
        {
            if (items.Count == 0)
                return;

            sb.AppendLine($"<section class=\"section {sectionClass}\">");
            sb.AppendLine($"<h2>{DiagnosticHtmlEncoding.Escape(title)}</h2>");
            sb.AppendLine("<div class=\"card\">");
            foreach (var item in items)
            {
                // data-code carries the escaped item code in the markup.
                sb.AppendLine($"<div class=\"report-item\" data-code=\"{DiagnosticHtmlEncoding.Escape(item.Code)}\">");
                sb.AppendLine($"<div class=\"report-item-title\">{DiagnosticHtmlEncoding.Escape(text.AssessmentItemTitle(item))}</div>");
                sb.AppendLine($"<div class=\"report-item-desc\">{DiagnosticHtmlEncoding.Escape(text.AssessmentItemDescription(item))}</div>");
                // Category and evidence kind are written as raw enum names, not as localized text.
                sb.AppendLine($"<div class=\"report-item-meta\">{DiagnosticHtmlEncoding.Escape(item.Category.ToString())} / {DiagnosticHtmlEncoding.Escape(item.EvidenceKind.ToString())}</div>");
                sb.AppendLine("</div>");
            }
            sb.AppendLine("</div>");
            sb.AppendLine("</section>");
        }

        private static void AppendComparisonSection(
            StringBuilder sb,
            DiagnosticReportModel model,
            DiagnosticHtmlLocalizedText text)
        {
            // A missing comparison section means no comparison block is written.
            var section = model.ComparisonSection;
            if (section == null)
                return;

            // Historical reports always get an explanation, and show rows only when the stored
            // section is valid. Other profiles show rows only for ComparisonSucceeded and an
            // explanation only for ComparisonFailed. Any other state leaves just the heading and
            // an empty card.
            bool isHistorical = model.ReportProfile == ReportProfile.HistoricalAssessmentReport;
            string heading = text.ComparisonStateHeading(section.ComparisonState, isHistorical);

            sb.AppendLine("<section class=\"section comparison-section\">");
            sb.AppendLine($"<h2>{DiagnosticHtmlEncoding.Escape(heading)}</h2>");
            sb.AppendLine("<div class=\"card\">");

            if (isHistorical)
            {
                AppendHistoricalComparisonContent(sb, section, text);
                if (section.StoredComparisonSectionValid)
                {
                    AppendComparisonPreviousMetadata(sb, section, text);
                    AppendComparisonRows(sb, section.Rows, text);
                }
            }
            else if (section.ComparisonState == SnapshotComparisonState.ComparisonSucceeded)
            {
                AppendComparisonPreviousMetadata(sb, section, text);
                AppendComparisonRows(sb, section.Rows, text);
            }
            else if (section.ComparisonState == SnapshotComparisonState.ComparisonFailed)
            {
                sb.AppendLine($"<p class=\"comparison-intro\">{DiagnosticHtmlEncoding.Escape(text.ComparisonFailedExplanation())}</p>");
            }

            sb.AppendLine("</div>");
            sb.AppendLine("</section>");
        }

        /// <summary>
        /// Explanation text for historical reports depends on the comparison state. An unlisted
        /// state maps to an empty string, and that writes no paragraph.
        /// </summary>
        private static void AppendHistoricalComparisonContent(
            StringBuilder sb,
            DiagnosticComparisonSection section,
            DiagnosticHtmlLocalizedText text)
        {
            string? explanation = section.ComparisonState switch
            {
                SnapshotComparisonState.ComparisonSucceeded =>
                    text.HistoricalComparisonSucceededExplanation(section.StoredComparisonSectionValid),
                SnapshotComparisonState.NoPreviousSnapshot =>
                    text.HistoricalComparisonNoPreviousExplanation(),
                SnapshotComparisonState.ComparisonFailed =>
                    text.HistoricalComparisonFailedExplanation(),
                _ => string.Empty,
            };

            if (!string.IsNullOrEmpty(explanation))
                sb.AppendLine($"<p class=\"comparison-intro\">{DiagnosticHtmlEncoding.Escape(explanation)}</p>");

            // The detail code is shown only when the stored comparison is invalid, so for example
            // a failed comparison can show its reason code.
            if (!string.IsNullOrWhiteSpace(section.ComparisonDetailCode) && !section.StoredComparisonSectionValid)
                sb.AppendLine($"<p class=\"comparison-meta\">{DiagnosticHtmlEncoding.Escape(section.ComparisonDetailCode!)}</p>");
        }

        /// <summary>
        /// Returns without output when both values are blank. Otherwise it writes one paragraph:
        /// the saved-at part first, then the snapshot-ID part, each with its own prefix.
        /// </summary>
        private static void AppendComparisonPreviousMetadata(
            StringBuilder sb,
            DiagnosticComparisonSection section,
            DiagnosticHtmlLocalizedText text)
        {
            if (string.IsNullOrWhiteSpace(section.PreviousSnapshotId) && string.IsNullOrWhiteSpace(section.PreviousSavedAt))
                return;

            sb.AppendLine("<p class=\"comparison-intro\">");
            // PreviousSavedAt is written exactly as stored, without reformatting. Parts are joined
            // with Append, so any spacing between them must come from the prefixes.
            if (!string.IsNullOrWhiteSpace(section.PreviousSavedAt))
            {
                sb.Append(DiagnosticHtmlEncoding.Escape(text.ComparisonMetadataPreviousDiagnosedAtPrefix));
                sb.Append(DiagnosticHtmlEncoding.Escape(section.PreviousSavedAt!));
            }

            if (!string.IsNullOrWhiteSpace(section.PreviousSnapshotId))
            {
                sb.Append(DiagnosticHtmlEncoding.Escape(text.ComparisonMetadataPreviousSnapshotIdPrefix));
                sb.Append(DiagnosticHtmlEncoding.Escape(section.PreviousSnapshotId!));
            }

            sb.AppendLine("</p>");
        }

        private static void AppendComparisonRows(
            StringBuilder sb,
            IReadOnlyList<DiagnosticComparisonRow> rows,
            DiagnosticHtmlLocalizedText text)
        {
            // Each row is a block; the inline style overrides the flex layout of .row so the label
            // and values stack vertically.
            foreach (var row in rows)
            {
                string fieldStatusLabel = text.FieldComparisonStatusLabel(row.FieldStatus);

                sb.AppendLine("<div class=\"row\" style=\"display:block;border-bottom:1px solid #151f2a;padding:8px 0;\">");
                sb.AppendLine($"<div class=\"label\">{DiagnosticHtmlEncoding.Escape(text.ComparableFieldLabel(row.FieldKind))}</div>");

                // CounterResetOrSourceChanged shows the status label plus the drive-identity
                // notice. DriveIdentityChanged shows the label only. Every other status shows
                // previous, current and delta values, then the formatted status.
                if (row.FieldStatus == SnapshotFieldComparisonStatus.CounterResetOrSourceChanged)
                {
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(fieldStatusLabel)}</div>");
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(text.ComparisonDriveIdentityChangeNotice)}</div>");
                }
                else if (row.FieldStatus == SnapshotFieldComparisonStatus.DriveIdentityChanged)
                {
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(fieldStatusLabel)}</div>");
                }
                else
                {
                    AppendComparisonValueRow(sb, text.ComparisonFieldPreviousValue, row.PreviousDisplay);
                    AppendComparisonValueRow(sb, text.ComparisonFieldCurrentValue, row.CurrentDisplay);
                    AppendComparisonValueRow(sb, text.ComparisonFieldDelta, row.DeltaDisplay);
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(text.FormatComparisonFieldStatus(fieldStatusLabel))}</div>");
                }

                sb.AppendLine("</div>");
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only values skip the row. So a field with no delta shows only
        /// its previous and current values.
        /// </summary>
        private static void AppendComparisonValueRow(StringBuilder sb, string label, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            sb.AppendLine($"<div class=\"row\"><span class=\"label\">{DiagnosticHtmlEncoding.Escape(label)}</span><span class=\"value\">{DiagnosticHtmlEncoding.Escape(value)}</span></div>");
        }

        private static void AppendCategorySection(
            StringBuilder sb,
            DiagnosticCategorySection section,
            DiagnosticHtmlLocalizedText text,
            bool isLegacyProfile)
        {
            // NotStoredInSource sections never appear. Available sections with no items are
            // skipped as well. Any other availability is shown even with zero items, so its badge
            // and notice still reach the reader.
            if (section.Availability == SectionAvailability.NotStoredInSource)
                return;

            if (section.Availability == SectionAvailability.Available && section.Items.Count == 0)
                return;

            sb.AppendLine("<section class=\"section category-section\">");
            sb.AppendLine($"<h2>{DiagnosticHtmlEncoding.Escape(text.CategorySectionTitle(section.Category))}</h2>");
            sb.AppendLine("<div class=\"card\">");

            string badgeCssClass = text.CategoryEvaluationCssClass(section.EvaluationState);
            string evaluationLabel = text.CategoryEvaluationLabel(section.EvaluationState);
            sb.AppendLine($"<div class=\"category-badge\"><span class=\"{badgeCssClass}\">{DiagnosticHtmlEncoding.Escape(evaluationLabel)}</span></div>");

            // Unevaluated categories get an extra explanatory note under the badge.
            if (section.EvaluationState == CategoryEvaluationState.NotEvaluated)
                sb.AppendLine($"<div class=\"category-note\">{DiagnosticHtmlEncoding.Escape(text.NotEvaluatedExplanation)}</div>");

            // The helper returns an empty notice when the availability needs no remark.
            string availabilityNotice = text.AvailabilityNotice(section.Availability);
            if (!string.IsNullOrEmpty(availabilityNotice))
                sb.AppendLine($"<div class=\"category-note\">{DiagnosticHtmlEncoding.Escape(availabilityNotice)}</div>");

            // Holds the last subgroup heading written in this section. It starts as null for each
            // section, so every section gets its own headings.
            string? lastSubgroup = null;
            foreach (var item in section.Items)
            {
                AppendHardwareSubgroupHeader(sb, section.Category, item.Subgroup, ref lastSubgroup);

                string valueText = text.HardwareDetailValue(item);
                // A unit is appended after a space, so a value of 16 with unit GB becomes "16 GB".
                // A null unit leaves the value alone.
                string displayValue = item.Unit == null ? valueText : valueText + " " + item.Unit;

                sb.AppendLine("<div class=\"row\" style=\"display:block;border-bottom:1px solid #151f2a;padding:6px 0;\">");
                sb.AppendLine($"<div class=\"label\">{DiagnosticHtmlEncoding.Escape(text.HardwareDetailLabel(item, isLegacyProfile))}</div>");
                sb.AppendLine($"<div class=\"value\" style=\"text-align:left;margin-top:4px;\">{DiagnosticHtmlEncoding.Escape(displayValue)}</div>");

                // Source, measurement condition and description each add a line only when their
                // text is not blank.
                if (!string.IsNullOrWhiteSpace(item.SourceLabel))
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(text.FormatHardwareDetailSource(item.SourceLabel))}</div>");

                string? measurementText = text.HardwareDetailMeasurementCondition(item.MeasurementCondition);
                if (!string.IsNullOrWhiteSpace(measurementText))
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(text.FormatHardwareDetailMeasurement(measurementText))}</div>");

                string descriptionText = text.HardwareDetailDescription(item, isLegacyProfile);
                if (!string.IsNullOrWhiteSpace(descriptionText))
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(descriptionText)}</div>");

                // Items flagged as informational get an extra line with the classification text.
                if (item.IsInformational)
                    sb.AppendLine($"<div class=\"value-block\">{DiagnosticHtmlEncoding.Escape(text.HardwareDetailClassificationInformational)}</div>");

                sb.AppendLine("</div>");
            }

            sb.AppendLine("</div>");
            sb.AppendLine("</section>");
        }

        /// <summary>
        /// Subgroup headings are written only for the Hardware category. A heading appears whenever
        /// the subgroup differs from the last heading written.
        /// </summary>
        private static void AppendHardwareSubgroupHeader(
            StringBuilder sb,
            DiagnosticReportCategory category,
            string? subgroup,
            ref string? lastSubgroup)
        {
            if (category != DiagnosticReportCategory.Hardware)
                return;

            // A blank subgroup writes nothing and does not update lastSubgroup. Items A, blank, A
            // therefore share one heading, while A, B, A produce headings A, B and A again.
            if (string.IsNullOrWhiteSpace(subgroup) || subgroup == lastSubgroup)
                return;

            lastSubgroup = subgroup;
            sb.AppendLine($"<div class=\"hardware-subgroup\" style=\"font-weight:600;margin-top:12px;margin-bottom:4px;\">{DiagnosticHtmlEncoding.Escape(subgroup)}</div>");
        }

        /// <summary>
        /// The footer shows only the report schema version, formatted by the text helper.
        /// </summary>
        private static void AppendFooter(StringBuilder sb, DiagnosticReportModel model, DiagnosticHtmlLocalizedText text)
        {
            sb.AppendLine("<footer class=\"footer\">");
            sb.AppendLine(DiagnosticHtmlEncoding.Escape(text.FooterReportSchemaVersion(model.ReportMetadata.ReportSchemaVersion)));
            sb.AppendLine("</footer>");
        }
    }
}
