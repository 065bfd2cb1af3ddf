/*
 * Checks a stored comparison section field by field and stops at the first failure, reporting a
 * single error code through the out parameter. The order of the checks therefore decides which
 * code a section with several problems gets.
 */
namespace PelreNix.Assessment;

internal static class SnapshotV2StoredComparisonValidator
{
    public static bool TryValidate(SnapshotV2StoredComparisonResult section, out string errorCode)
    {
        // Set before any check, so the out value is defined on success as well as on failure.
        errorCode = "";

        if (string.IsNullOrWhiteSpace(section.PreviousSnapshotId))
        {
            errorCode = "InvalidStoredComparisonPreviousSnapshotId";
            return false;
        }

        if (string.IsNullOrWhiteSpace(section.ComparedAt) ||
            !DiagnosticReportTimestampParser.TryParseRequiredOffset(section.ComparedAt, out _))
        {
            errorCode = "InvalidStoredComparisonComparedAt";
            return false;
        }

        // Null means no previous save time was stored and is accepted; a value that is present
        // must be non-blank and parse with an offset.
        if (section.PreviousSavedAt is not null)
        {
            if (string.IsNullOrWhiteSpace(section.PreviousSavedAt) ||
                !DiagnosticReportTimestampParser.TryParseRequiredOffset(section.PreviousSavedAt, out _))
            {
                errorCode = "InvalidStoredComparisonPreviousSavedAt";
                return false;
            }
        }

        if (!SnapshotV2StoredComparisonEnums.IsDefinedKnownEngineStatus(section.ComparisonEngineStatus))
        {
            errorCode = "InvalidStoredComparisonEngineStatus";
            return false;
        }

        if (!SnapshotV2StoredComparisonEnums.IsDefinedKnownDriveIdentityStatus(section.DriveIdentityStatus))
        {
            errorCode = "InvalidStoredComparisonDriveIdentityStatus";
            return false;
        }

        if (section.Rows is null)
        {
            errorCode = "InvalidStoredComparisonRows";
            return false;
        }

        // The restore step drops bad rows one at a time, but here a single undefined enum value in
        // any row rejects the whole section.
        foreach (var row in section.Rows)
        {
            if (!SnapshotV2StoredComparisonEnums.IsDefinedKnownFieldKind(row.FieldKind) ||
                !SnapshotV2StoredComparisonEnums.IsDefinedKnownFieldStatus(row.Status) ||
                !SnapshotV2StoredComparisonEnums.IsDefinedKnownAnomalyReason(row.AnomalyReason))
            {
                errorCode = "InvalidStoredComparisonRow";
                return false;
            }
        }

        return true;
    }
}
