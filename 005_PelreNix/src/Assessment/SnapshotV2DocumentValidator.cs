/*
 * Checks a snapshot document before saving and reports the first failure as a short error-code
 * string. The save check runs the live-document core checks first, then the snapshot id, then the
 * required text and version fields, then the stored comparison result if one is present. The core
 * checks cover schema version, kind, primary status, code lists, identity and comparison data, and
 * they can be called on their own.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

internal static class SnapshotV2DocumentValidator
{
    /// <summary>
    /// The pattern is eight digits, an underscore, six digits and an optional underscore plus three
    /// digits. For example, 12345678_123456 and 12345678_123456_001 match, while 1234567_123456
    /// does not.
    /// </summary>
    private static readonly Regex SnapshotIdPattern = new(
        @"^\d{8}_\d{6}(?:_\d{3})?$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    public static bool TryValidateForSave(SnapshotV2Document? document, out string errorCode)
    {
        errorCode = "";
        if (document is null)
        {
            errorCode = "NullDocument";
            return false;
        }

        // The core check writes its own code into errorCode, so a failure there passes through
        // unchanged.
        if (!TryValidateLiveDocumentCore(document, out errorCode))
            return false;

        if (!IsValidSnapshotId(document.Id))
        {
            errorCode = "InvalidSnapshotId";
            return false;
        }

        // The model and text-bundle versions must be positive, so the default of 0 fails here.
        if (string.IsNullOrWhiteSpace(document.Label) ||
            string.IsNullOrWhiteSpace(document.SavedAt) ||
            string.IsNullOrWhiteSpace(document.AppVersion) ||
            document.AssessmentModelVersion <= 0 ||
            document.TextBundleVersion <= 0)
        {
            errorCode = "InvalidDocumentFields";
            return false;
        }

        // The stored comparison result is optional and is checked only when present. Its validator
        // supplies the error code.
        if (document.StoredComparisonResult is not null &&
            !SnapshotV2StoredComparisonValidator.TryValidate(document.StoredComparisonResult, out errorCode))
        {
            return false;
        }

        return true;
    }

    public static bool TryValidateLiveDocumentCore(SnapshotV2Document document, out string errorCode)
    {
        errorCode = "";
        if (document.SchemaVersion != SnapshotV2Document.CurrentSchemaVersion)
        {
            errorCode = "InvalidSchemaVersion";
            return false;
        }

        if (document.AssessmentKind != SnapshotAssessmentKind.LiveV2)
        {
            errorCode = "InvalidAssessmentKind";
            return false;
        }

        if (!HardwareAssessmentStatusRules.IsLivePrimaryStatus(document.HardwareAssessment.PrimaryStatus))
        {
            errorCode = "InvalidPrimaryStatus";
            return false;
        }

        if (document.HardwareAssessment.ConfirmationReasonCodes is null ||
            document.HardwareAssessment.UnconfirmedItemCodes is null ||
            document.HardwareAssessment.InformationalItemCodes is null)
        {
            errorCode = "NullCodeArrays";
            return false;
        }

        if (!SnapshotIdentityValidator.TryValidate(document.Identity, out errorCode))
            return false;

        // The comparison data is also optional here. The identity section above is always passed
        // to its validator, even when it is null.
        if (document.ComparisonData is not null &&
            !SnapshotComparisonDataValidator.TryValidate(document.ComparisonData, out errorCode))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Blank ids are rejected first, so the other checks only see real text.
    /// </summary>
    public static bool IsValidSnapshotId(string? id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return false;

        // On Windows, control characters are invalid file-name characters, so this catches a
        // trailing newline that the regex's $ anchor would otherwise accept.
        if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return false;

        // The rejected path sequences also cannot match the pattern. Checking them here keeps the
        // id from leaving the target folder, whatever the regex allows.
        if (id.Contains("..", StringComparison.Ordinal) ||
            id.Contains('/', StringComparison.Ordinal) ||
            id.Contains('\\', StringComparison.Ordinal))
        {
            return false;
        }

        return SnapshotIdPattern.IsMatch(id);
    }
}
