/*
 * Maps a warning code to a severity string: five stored-comparison codes are Information, and any
 * other code, including unknown ones, is Warning.
 */
namespace PelreNix.Assessment.ExternalApi;

public static class ExternalApiWarningSeverityResolver
{
    public static string Resolve(string warningCode)
    {
        return warningCode switch
        {
            "StoredComparisonSectionInvalid" => "Information",
            "StoredComparisonRowsMissing" => "Information",
            "StoredComparisonRowCountMismatch" => "Information",
            "StoredComparisonFieldKindUnknown" => "Information",
            "StoredComparisonRestoreSkipped" => "Information",
            _ => "Warning"
        };
    }
}
