/*
 * Compares two snapshot documents field by field and reports the first field that differs.
 * Top-level values and the hardware assessment's members are checked one at a time in a fixed
 * order. Metadata, identity, compatibility and comparison data are each compared as a whole
 * section through a helper that handles nulls. A mismatch is reported under that section's name.
 * The Mismatch helper records the field name and returns false, so each check can exit in a single
 * statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

internal static class SnapshotV2DocumentComparer
{
    /// <summary>
    /// The order of the checks decides which field is reported when several fields differ. For
    /// example, a document whose Id and AppVersion both differ is reported as Id.
    /// </summary>
    public static bool AreEquivalent(SnapshotV2Document expected, SnapshotV2Document actual, out string mismatchField)
    {
        // When the documents match, mismatchField stays null despite its non-nullable type, so
        // callers should read it only after a false result.
        mismatchField = null!;
        if (expected.SchemaVersion != actual.SchemaVersion) return Mismatch(nameof(SnapshotV2Document.SchemaVersion), out mismatchField);
        if (expected.Id != actual.Id) return Mismatch(nameof(SnapshotV2Document.Id), out mismatchField);
        if (expected.SavedAt != actual.SavedAt) return Mismatch(nameof(SnapshotV2Document.SavedAt), out mismatchField);
        if (expected.AppVersion != actual.AppVersion) return Mismatch(nameof(SnapshotV2Document.AppVersion), out mismatchField);
        if (expected.AssessmentModelVersion != actual.AssessmentModelVersion) return Mismatch(nameof(SnapshotV2Document.AssessmentModelVersion), out mismatchField);
        if (expected.TextBundleVersion != actual.TextBundleVersion) return Mismatch(nameof(SnapshotV2Document.TextBundleVersion), out mismatchField);
        if (expected.AssessmentKind != actual.AssessmentKind) return Mismatch(nameof(SnapshotV2Document.AssessmentKind), out mismatchField);
        // This relies on HardwareAssessment being non-null in both documents, as the document's
        // initializer provides.
        var expectedAssessment = expected.HardwareAssessment;
        var actualAssessment = actual.HardwareAssessment;
        // Hardware assessment members are reported with a dotted path. Later sections are reported
        // only by their section name.
        if (expectedAssessment.PrimaryStatus != actualAssessment.PrimaryStatus) return Mismatch("HardwareAssessment.PrimaryStatus", out mismatchField);
        // DateTimeOffset equality compares the UTC instant, so 10:00 at +02:00 equals 08:00 at
        // +00:00.
        if (expectedAssessment.AssessmentEvaluatedAt != actualAssessment.AssessmentEvaluatedAt) return Mismatch("HardwareAssessment.AssessmentEvaluatedAt", out mismatchField);
        // Code lists must hold the same strings in the same order. For example, [A, B] against [B,
        // A] is a mismatch.
        if (!SequenceEqual(expectedAssessment.ConfirmationReasonCodes, actualAssessment.ConfirmationReasonCodes)) return Mismatch("HardwareAssessment.ConfirmationReasonCodes", out mismatchField);
        if (!SequenceEqual(expectedAssessment.UnconfirmedItemCodes, actualAssessment.UnconfirmedItemCodes)) return Mismatch("HardwareAssessment.UnconfirmedItemCodes", out mismatchField);
        if (!SequenceEqual(expectedAssessment.InformationalItemCodes, actualAssessment.InformationalItemCodes)) return Mismatch("HardwareAssessment.InformationalItemCodes", out mismatchField);
        if (!MetadataEquivalent(expected.HardwareMetadata, actual.HardwareMetadata)) return Mismatch(nameof(SnapshotV2Document.HardwareMetadata), out mismatchField);
        if (!IdentityEquivalent(expected.Identity, actual.Identity)) return Mismatch(nameof(SnapshotV2Document.Identity), out mismatchField);
        if (!CompatibilityEquivalent(expected.Compatibility, actual.Compatibility)) return Mismatch(nameof(SnapshotV2Document.Compatibility), out mismatchField);
        // If the comparison data matches, the || short-circuits to true and mismatchField stays
        // null. Otherwise Mismatch sets the field and the result is false.
        return ComparisonDataEquivalent(expected.ComparisonData, actual.ComparisonData) || Mismatch(nameof(SnapshotV2Document.ComparisonData), out mismatchField);
    }

    private static bool ComparisonDataEquivalent(SnapshotV2ComparisonData? expected, SnapshotV2ComparisonData? actual)
    {
        // Two null sections count as equal, while a null section against a present one counts as a
        // difference.
        if (expected is null && actual is null) return true;
        if (expected is null || actual is null) return false;
        return expected.SystemDriveIdentity == actual.SystemDriveIdentity
            && expected.SmartPowerOnHours == actual.SmartPowerOnHours
            && expected.SmartPowerCycleCount == actual.SmartPowerCycleCount
            && expected.SmartUnsafeShutdownCount == actual.SmartUnsafeShutdownCount
            && expected.SmartMediaErrorCount == actual.SmartMediaErrorCount
            && expected.SmartTotalWrittenBytes == actual.SmartTotalWrittenBytes
            && expected.SmartPercentageUsed == actual.SmartPercentageUsed
            && expected.CapturedAt == actual.CapturedAt;
    }

    private static bool MetadataEquivalent(SnapshotV2HardwareMetadata? expected, SnapshotV2HardwareMetadata? actual)
    {
        if (expected is null && actual is null) return true;
        if (expected is null || actual is null) return false;

        // Nullable members compare null as equal only to null, so null against 0 is a difference.
        // String members compare by exact ordinal text.
        return expected.CpuTemperatureCelsius == actual.CpuTemperatureCelsius
            && expected.CpuTemperatureSourceKind == actual.CpuTemperatureSourceKind
            && expected.CpuTemperatureCapturedAt == actual.CpuTemperatureCapturedAt
            && expected.CpuUsagePercentAtCapture == actual.CpuUsagePercentAtCapture
            && expected.CapturePhase == actual.CapturePhase
            && expected.SmartAvailability == actual.SmartAvailability
            && expected.SmartCriticalAssessment == actual.SmartCriticalAssessment
            && expected.ComparisonState == actual.ComparisonState
            && expected.ComparisonDetailCode == actual.ComparisonDetailCode
            && expected.WmiReportedClockMhz == actual.WmiReportedClockMhz
            && expected.CpuOfficialBaseClockMhz == actual.CpuOfficialBaseClockMhz
            && expected.CpuOfficialBoostClockMhz == actual.CpuOfficialBoostClockMhz
            && expected.CpuMaxMemoryGb == actual.CpuMaxMemoryGb
            && expected.PcManufacturerMaxMemoryGb == actual.PcManufacturerMaxMemoryGb
            && expected.BiosReportedMaxMemoryGb == actual.BiosReportedMaxMemoryGb;
    }

    private static bool IdentityEquivalent(SnapshotV2Identity? expected, SnapshotV2Identity? actual)
    {
        if (expected is null && actual is null) return true;
        if (expected is null || actual is null) return false;

        return expected.IdentityVersion == actual.IdentityVersion
            && expected.IdentityHash == actual.IdentityHash
            && expected.IdentityConfidence == actual.IdentityConfidence
            && SequenceEqual(expected.ComponentsAvailable, actual.ComponentsAvailable);
    }

    private static bool CompatibilityEquivalent(SnapshotV2Compatibility? expected, SnapshotV2Compatibility? actual)
    {
        if (expected is null && actual is null) return true;
        if (expected is null || actual is null) return false;

        return expected.LegacyHealthStatus == actual.LegacyHealthStatus
            && expected.LegacyAssessmentAvailable == actual.LegacyAssessmentAvailable
            && expected.LegacyDiagnosticAnyWarn == actual.LegacyDiagnosticAnyWarn;
    }

    /// <summary>
    /// The comparison is ordinal, so it is case-sensitive and culture-independent, and "abc"
    /// against "ABC" is a difference. A null list equals only another null list.
    /// </summary>
    private static bool SequenceEqual(IReadOnlyList<string>? left, IReadOnlyList<string>? right)
    {
        if (left is null && right is null) return true;
        if (left is null || right is null) return false;
        return left.SequenceEqual(right, StringComparer.Ordinal);
    }

    private static bool SequenceEqual(IReadOnlyList<IdentityComponentKind>? left, IReadOnlyList<IdentityComponentKind>? right)
    {
        if (left is null && right is null) return true;
        if (left is null || right is null) return false;
        // Enum lists compare value by value in order, using the default equality.
        return left.SequenceEqual(right);
    }

    /// <summary>
    /// This always returns false after recording the field, so a caller can write return
    /// Mismatch(...) as the whole mismatch branch.
    /// </summary>
    private static bool Mismatch(string field, out string mismatchField)
    {
        mismatchField = field;
        return false;
    }
}
