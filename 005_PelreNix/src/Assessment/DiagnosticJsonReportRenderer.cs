/*
 * Validates a diagnostic report model and turns it into a JSON render result, so expected failures
 * come back as results rather than exceptions. Render checks in order: a null model, then the
 * source/profile pair, then, for full JSON-snapshot reports, any section marked as not stored in
 * the source. It returns a failure status and code at the first problem. Only after all three
 * checks pass does DiagnosticJsonReportDocumentWriter produce the text, and an empty string is
 * also treated as a failure.
 */
using System;

namespace PelreNix.Assessment;

/// <summary>
/// DiagnosticReportModel から JSON を生成する入口。
/// </summary>
public static class DiagnosticJsonReportRenderer
{
    public static DiagnosticJsonRenderResult Render(DiagnosticReportModel model)
    {
        // Always uses the Japanese text resolver, so callers that need another language must pass
        // a resolver to the other overload.
        return Render(model, DiagnosticReportTextResolverFactory.Create(ReportLanguage.Japanese));
    }

    public static DiagnosticJsonRenderResult Render(
        DiagnosticReportModel model,
        IDiagnosticReportTextResolver textResolver)
    {
        // A null resolver is a caller error and throws, whereas a null model is reported as an
        // InvalidModel result.
        ArgumentNullException.ThrowIfNull(textResolver);

        if (model is null)
            return DiagnosticJsonRenderResult.Failure(DiagnosticJsonRenderStatus.InvalidModel, "NullModel");

        if (!DiagnosticReportModelValidation.IsSupportedSourceProfilePair(
                model.SourceKind, model.ReportProfile))
        {
            return DiagnosticJsonRenderResult.Failure(
                DiagnosticJsonRenderStatus.UnsupportedProfile,
                "UnsupportedProfile");
        }

        if (model.ReportProfile == ReportProfile.FullDiagnosticReport
            && model.SourceKind == ReportSourceKind.SnapshotV2
            && HasNotStoredInSourceSection(model))
        {
            return DiagnosticJsonRenderResult.Failure(
                DiagnosticJsonRenderStatus.SourceCapabilityViolation,
                "SourceCapabilityViolation");
        }

        try
        {
            var json = DiagnosticJsonReportDocumentWriter.Write(model, textResolver);
            return string.IsNullOrEmpty(json)
                ? DiagnosticJsonRenderResult.Failure(DiagnosticJsonRenderStatus.RenderFailed, "EmptyJson")
                : DiagnosticJsonRenderResult.Success(json);
        }
        catch (DiagnosticJsonEnumMappingException ex)
        {
            // Enum mapping failures supply their own error code, and InvalidOperationException
            // supplies its message as the code. Any other exception type propagates to the caller.
            return DiagnosticJsonRenderResult.Failure(DiagnosticJsonRenderStatus.RenderFailed, ex.ErrorCode);
        }
        catch (InvalidOperationException ex)
        {
            return DiagnosticJsonRenderResult.Failure(DiagnosticJsonRenderStatus.RenderFailed, ex.Message);
        }
    }

    private static bool HasNotStoredInSourceSection(DiagnosticReportModel model)
    {
        var sections = new[]
        {
            model.HardwareSections.Hardware,
            model.HardwareSections.Windows,
            model.HardwareSections.License,
            model.HardwareSections.Security,
            model.HardwareSections.Network,
            model.HardwareSections.BasicPerformance,
            model.HardwareSections.Smart,
            model.HardwareSections.OfficialSpecifications
        };

        foreach (var section in sections)
        {
            if (section.Availability == SectionAvailability.NotStoredInSource)
                return true;
        }

        return false;
    }
}
