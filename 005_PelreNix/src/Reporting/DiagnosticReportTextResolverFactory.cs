/*
 * Builds a resolver for the requested report language.
 */
using PelreNix.Assessment;

namespace PelreNix.Reporting;

internal static class DiagnosticReportTextResolverFactory
{
    public static IDiagnosticReportTextResolver Create(ReportLanguage language)
    {
        return new DiagnosticReportTextResolver(language);
    }
}
