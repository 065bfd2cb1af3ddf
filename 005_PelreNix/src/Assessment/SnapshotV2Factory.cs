/*
 * Validates a creation context and turns the session's stored assessment into a new
 * schema-version-2 document. Bad input produces a failure code instead of an exception. TryCreate
 * runs its checks in a fixed order, and the first failing check decides the error code: context
 * fields, legacy compatibility consistency, whether the session was evaluated, the live primary
 * status, and then the three code arrays. Only after every check passes is the document assembled.
 * Each optional nested object from the context is rebuilt as a new instance by a Clone helper, and
 * its collections are copied into new arrays.
 */
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

/// <summary>
/// Builds a sanitized live v2 document from issue-time session data and schema code metadata.
/// </summary>
public static class SnapshotV2Factory
{
    /// <summary>
    /// Requires eight digits, an underscore and six digits, optionally followed by an underscore
    /// and three more digits, with nothing before or after. For example, "12345678_123456" and
    /// "12345678_123456_007" match, while "12345678_123456_7" does not.
    /// </summary>
    private static readonly Regex SnapshotIdPattern = new(
        @"^\d{8}_\d{6}(?:_\d{3})?$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);
    /// <summary>
    /// Throws only when an argument is null. Every other problem becomes a Failure result carrying
    /// one SnapshotV2CreationErrorCode.
    /// </summary>
    public static SnapshotV2CreationResult TryCreate(
        DiagnosticSession session,
        SnapshotV2CreationContext context)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(context);

        // Context validation runs before the session is inspected. A malformed ID is therefore
        // reported as InvalidSnapshotId even when the session has no assessment.
        if (!ValidateContext(context, out var errorCode))
            return SnapshotV2CreationResult.Failure(errorCode);

        // Rejects a compatibility block that carries a legacy health status while also saying no
        // legacy assessment is available. A null or empty status passes this check.
        if (context.Compatibility is not null
            && !context.Compatibility.LegacyAssessmentAvailable
            && !string.IsNullOrEmpty(context.Compatibility.LegacyHealthStatus))
            return SnapshotV2CreationResult.Failure(SnapshotV2CreationErrorCode.InvalidContext);

        // The session must hold a non-null assessment snapshot. Without one the result is
        // SessionNotEvaluated.
        if (!session.TryGetAssessmentSnapshot(out var snapshot) || snapshot is null)
            return SnapshotV2CreationResult.Failure(SnapshotV2CreationErrorCode.SessionNotEvaluated);

        var assessment = snapshot.Result;
        var evaluatedAt = snapshot.EvaluatedAt;
        // The primary status must pass both tests: it must not be a legacy status, and it must be
        // one the rules accept as live.
        if (HardwareAssessmentStatusDisplay.IsLegacy(assessment.PrimaryStatus)
            || !HardwareAssessmentStatusRules.IsLivePrimaryStatus(assessment.PrimaryStatus))
        {
            return SnapshotV2CreationResult.Failure(SnapshotV2CreationErrorCode.InvalidLiveStatus);
        }

        // The three arrays are built in order, and the chain stops at the first one that fails. A
        // failure in any of them yields InvalidCode, whichever array it came from.
        if (!SnapshotV2CodeArrayBuilder.TryBuild(assessment.ConfirmationReasons, out var confirmationReasonCodes, out var detailCode)
            || !SnapshotV2CodeArrayBuilder.TryBuild(assessment.UnconfirmedItems, out var unconfirmedItemCodes, out detailCode)
            || !SnapshotV2CodeArrayBuilder.TryBuild(assessment.InformationalItems, out var informationalItemCodes, out detailCode))
        {
            return SnapshotV2CreationResult.Failure(SnapshotV2CreationErrorCode.InvalidCode);
        }

        // SchemaVersion is fixed at 2. SavedAt is the context's CreatedAt written in round-trip
        // "O" format, so the offset is kept. AssessmentEvaluatedAt comes from the session
        // snapshot, not from the context.
        var document = new SnapshotV2Document
        {
            SchemaVersion = SnapshotV2Document.CurrentSchemaVersion,
            Id = context.SnapshotId,
            Label = context.Label,
            SavedAt = context.CreatedAt.ToString("O"),
            AppVersion = context.AppVersion,
            AssessmentModelVersion = context.AssessmentModelVersion,
            TextBundleVersion = context.TextBundleVersion,
            AssessmentKind = SnapshotAssessmentKind.LiveV2,
            HardwareAssessment = new SnapshotV2HardwareAssessment
            {
                PrimaryStatus = assessment.PrimaryStatus,
                ConfirmationReasonCodes = confirmationReasonCodes,
                UnconfirmedItemCodes = unconfirmedItemCodes,
                InformationalItemCodes = informationalItemCodes,
                AssessmentEvaluatedAt = evaluatedAt
            },
            HardwareMetadata = CloneMetadata(context.HardwareMetadata),
            ComparisonData = CloneComparisonData(context.ComparisonData),
            Identity = CloneIdentity(context.Identity),
            Compatibility = CloneCompatibility(context.Compatibility),
            StoredComparisonResult = CloneStoredComparisonResult(context.StoredComparisonResult)
        };

        return SnapshotV2CreationResult.Success(document);
    }

    /// <summary>
    /// Returns false with the first failing error code, or true with None.
    /// </summary>
    private static bool ValidateContext(
        SnapshotV2CreationContext context,
        out SnapshotV2CreationErrorCode errorCode)
    {
        errorCode = SnapshotV2CreationErrorCode.None;

        // A null, blank or pattern-mismatched ID all map to InvalidSnapshotId.
        if (string.IsNullOrWhiteSpace(context.SnapshotId)
            || !SnapshotIdPattern.IsMatch(context.SnapshotId))
        {
            errorCode = SnapshotV2CreationErrorCode.InvalidSnapshotId;
            return false;
        }

        // Label and AppVersion must contain non-whitespace text. Both version numbers must be at
        // least 1, so 0 and negative values are rejected.
        if (string.IsNullOrWhiteSpace(context.Label)
            || string.IsNullOrWhiteSpace(context.AppVersion)
            || context.AssessmentModelVersion <= 0
            || context.TextBundleVersion <= 0)
        {
            errorCode = SnapshotV2CreationErrorCode.InvalidContext;
            return false;
        }

        // Identity and comparison data are optional. A null value skips its validator, and only a
        // present value that fails validation makes the context invalid.
        if (context.Identity is not null
            && !SnapshotIdentityValidator.TryValidate(context.Identity, out _))
        {
            errorCode = SnapshotV2CreationErrorCode.InvalidContext;
            return false;
        }

        if (context.ComparisonData is not null
            && !SnapshotComparisonDataValidator.TryValidate(context.ComparisonData, out _))
        {
            errorCode = SnapshotV2CreationErrorCode.InvalidContext;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies every metadata property into a new instance. A null input stays null in the document.
    /// </summary>
    private static SnapshotV2HardwareMetadata? CloneMetadata(SnapshotV2HardwareMetadata? metadata)
    {
        if (metadata is null) return null;

        return new SnapshotV2HardwareMetadata
        {
            CpuTemperatureCelsius = metadata.CpuTemperatureCelsius,
            CpuTemperatureSourceKind = metadata.CpuTemperatureSourceKind,
            CpuTemperatureCapturedAt = metadata.CpuTemperatureCapturedAt,
            CpuUsagePercentAtCapture = metadata.CpuUsagePercentAtCapture,
            CapturePhase = metadata.CapturePhase,
            SmartAvailability = metadata.SmartAvailability,
            SmartCriticalAssessment = metadata.SmartCriticalAssessment,
            ComparisonState = metadata.ComparisonState,
            ComparisonDetailCode = metadata.ComparisonDetailCode,
            WmiReportedClockMhz = metadata.WmiReportedClockMhz,
            CpuOfficialBaseClockMhz = metadata.CpuOfficialBaseClockMhz,
            CpuOfficialBoostClockMhz = metadata.CpuOfficialBoostClockMhz,
            CpuMaxMemoryGb = metadata.CpuMaxMemoryGb,
            PcManufacturerMaxMemoryGb = metadata.PcManufacturerMaxMemoryGb,
            BiosReportedMaxMemoryGb = metadata.BiosReportedMaxMemoryGb
        };
    }

    private static SnapshotV2ComparisonData? CloneComparisonData(SnapshotV2ComparisonData? data)
    {
        if (data is null) return null;

        return new SnapshotV2ComparisonData
        {
            SystemDriveIdentity = data.SystemDriveIdentity,
            SmartPowerOnHours = data.SmartPowerOnHours,
            SmartPowerCycleCount = data.SmartPowerCycleCount,
            SmartUnsafeShutdownCount = data.SmartUnsafeShutdownCount,
            SmartMediaErrorCount = data.SmartMediaErrorCount,
            SmartTotalWrittenBytes = data.SmartTotalWrittenBytes,
            SmartPercentageUsed = data.SmartPercentageUsed,
            CapturedAt = data.CapturedAt
        };
    }

    /// <summary>
    /// ComponentsAvailable is copied into a new array, so later changes to the caller's collection
    /// do not reach the document.
    /// </summary>
    private static SnapshotV2Identity? CloneIdentity(SnapshotV2Identity? identity)
    {
        if (identity is null) return null;

        return new SnapshotV2Identity
        {
            IdentityVersion = identity.IdentityVersion,
            IdentityHash = identity.IdentityHash,
            IdentityConfidence = identity.IdentityConfidence,
            ComponentsAvailable = identity.ComponentsAvailable.ToArray()
        };
    }

    private static SnapshotV2Compatibility? CloneCompatibility(SnapshotV2Compatibility? compatibility)
    {
        if (compatibility is null) return null;

        return new SnapshotV2Compatibility
        {
            LegacyHealthStatus = compatibility.LegacyHealthStatus,
            LegacyAssessmentAvailable = compatibility.LegacyAssessmentAvailable,
            LegacyDiagnosticAnyWarn = compatibility.LegacyDiagnosticAnyWarn
        };
    }

    /// <summary>
    /// Each row is projected into a new row object, and the rows are collected into a new array.
    /// </summary>
    private static SnapshotV2StoredComparisonResult? CloneStoredComparisonResult(
        SnapshotV2StoredComparisonResult? stored)
    {
        if (stored is null) return null;

        return new SnapshotV2StoredComparisonResult
        {
            PreviousSnapshotId = stored.PreviousSnapshotId,
            PreviousSavedAt = stored.PreviousSavedAt,
            ComparedAt = stored.ComparedAt,
            ComparisonEngineStatus = stored.ComparisonEngineStatus,
            DriveIdentityStatus = stored.DriveIdentityStatus,
            Rows = stored.Rows.Select(row => new SnapshotV2StoredComparisonRow
            {
                FieldKind = row.FieldKind,
                Status = row.Status,
                PreviousCounter = row.PreviousCounter,
                CurrentCounter = row.CurrentCounter,
                SignedDelta = row.SignedDelta,
                PreviousPercentage = row.PreviousPercentage,
                CurrentPercentage = row.CurrentPercentage,
                PercentageDelta = row.PercentageDelta,
                PreviousIdentity = row.PreviousIdentity,
                CurrentIdentity = row.CurrentIdentity,
                AnomalyReason = row.AnomalyReason
            }).ToArray()
        };
    }
}
