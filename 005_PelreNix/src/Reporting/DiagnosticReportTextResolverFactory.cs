/*
 * Builds a resolver for the requested report language.
 */
using PelreNix.Reporting;

namespace PelreNix.Assessment;

internal static class DiagnosticReportTextResolverFactory
{
    public static IDiagnosticReportTextResolver Create(ReportLanguage language)
    {
        return new DiagnosticReportTextResolver(language);
    }
}
