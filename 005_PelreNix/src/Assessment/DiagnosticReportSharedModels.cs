/*
 * Declares report-facing enumerations: report categories, item types, and one status enum for each
 * export renderer (CSV, HTML, JSON, PDF). Each status begins with Success at 0.
 */
using System;

namespace PelreNix.Assessment
{
    public enum DiagnosticReportCategory
    {
        Hardware,
        Windows,
        License,
        Security,
        Network,
        BasicPerformance,
        Smart,
        OfficialSpecifications
    }

    public enum DiagnosticReportItemType
    {
        Confirmation,
        Unconfirmed,
        Informational,
        HardwareDetail,
        Comparison
    }

    /// <summary>
    /// The CSV and HTML statuses share all four members in the same order, but JSON and PDF put
    /// SourceCapabilityViolation at 3. Casting between renderer statuses by number can mislabel
    /// results.
    /// </summary>
    public enum DiagnosticCsvRenderStatus
    {
        Success,
        UnsupportedProfile,
        InvalidModel,
        NotStoredInSourceSection
    }

    public enum DiagnosticHtmlRenderStatus
    {
        Success,
        UnsupportedProfile,
        InvalidModel,
        NotStoredInSourceSection
    }

    public enum DiagnosticJsonRenderStatus
    {
        Success,
        UnsupportedProfile,
        InvalidModel,
        SourceCapabilityViolation,
        RenderFailed
    }

    public enum DiagnosticPdfRenderStatus
    {
        Success,
        UnsupportedProfile,
        InvalidModel,
        SourceCapabilityViolation,
        FontUnavailable,
        RenderFailed
    }
}
