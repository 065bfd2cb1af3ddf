/*
 * Wraps the outcome of reading one saved snapshot as an immutable object. The constructor is
 * private, so results come only from FromV2, FromLegacyV1 or Failure. Each factory checks its
 * inputs and throws for arguments that would break the pairing of status and kind. Success results
 * carry exactly one of the V2 document or the legacy view and a null error code. Failure results
 * carry neither payload and always have a non-null error code.
 */
using PelreNix.Contracts;
using System;

namespace PelreNix.Assessment;

/// <summary>
/// Result of reading one persisted snapshot from disk. Status and kind are mutually
/// consistent: success factories produce <see cref="SnapshotAssessmentKind.LiveV2"/> or
/// <see cref="SnapshotAssessmentKind.LegacyV1"/>, failure results have
/// <see cref="SnapshotAssessmentKind.NotEvaluated"/>.
/// </summary>
public sealed class SnapshotReadResult
{
    /// <summary>
    /// Private so that the factories are the only way to pair a status with an assessment kind and
    /// a payload.
    /// </summary>
    private SnapshotReadResult(
        SnapshotReadStatus status,
        SnapshotAssessmentKind assessmentKind,
        string sourcePath,
        int? schemaVersion,
        SnapshotV2Document? v2Document,
        LegacySnapshotView? legacySnapshot,
        string? errorCode)
    {
        Status = status;
        AssessmentKind = assessmentKind;
        SourcePath = sourcePath;
        SchemaVersion = schemaVersion;
        V2Document = v2Document;
        LegacySnapshot = legacySnapshot;
        ErrorCode = errorCode;
    }

    public SnapshotReadStatus Status { get; }

    /// <summary>
    /// Original schema version when it was known to the caller that built this result.
    /// Null when the schema version was not determined.
    /// </summary>
    public int? SchemaVersion { get; }

    /// <summary>
    /// NotEvaluated for every failure; LiveV2 or LegacyV1 for the matching success.
    /// </summary>
    public SnapshotAssessmentKind AssessmentKind { get; }

    /// <summary>
    /// Live V2 document, populated only when <see cref="Status"/> is
    /// <see cref="SnapshotReadStatus.SuccessV2"/>.
    /// </summary>
    public SnapshotV2Document? V2Document { get; }

    /// <summary>
    /// Read-time legacy view, populated only when status is
    /// <see cref="SnapshotReadStatus.SuccessLegacyV1"/>. This is not a V2 document;
    /// it preserves legacy-only concepts without smuggling them into the live V2 model.
    /// </summary>
    public LegacySnapshotView? LegacySnapshot { get; }

    /// <summary>
    /// Null on success. On failure it is the code the caller passed or, by default, the name of the
    /// status member.
    /// </summary>
    public string? ErrorCode { get; }

    /// <summary>
    /// Path that was read. Kept even on failure so diagnostics and discovery can name
    /// the offending file. Empty string when no path was supplied to a failure result.
    /// </summary>
    public string SourcePath { get; }

    /// <summary>
    /// Convenience predicate. True for <see cref="SnapshotReadStatus.SuccessV2"/> and
    /// <see cref="SnapshotReadStatus.SuccessLegacyV1"/>.
    /// </summary>
    public bool IsSuccess =>
        Status is SnapshotReadStatus.SuccessV2 or SnapshotReadStatus.SuccessLegacyV1;

    /// <summary>
    /// Builds a success result for a live V2 document. Enforces the invariant that
    /// schemaVersion=2, <see cref="SnapshotAssessmentKind.LiveV2"/>, non-null code arrays,
    /// and a hardware-assessment <c>PrimaryStatus</c> that is a live status.
    /// </summary>
    public static SnapshotReadResult FromV2(SnapshotV2Document document, string sourcePath)
    {
        // sourcePath may be empty here, unlike in FromLegacyV1, which rejects empty and whitespace
        // paths.
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(sourcePath);

        // Each violation throws ArgumentException naming document instead of returning a failure
        // result, so a bad document is treated as a caller error.
        if (document.SchemaVersion != SnapshotV2Document.CurrentSchemaVersion)
        {
            throw new ArgumentException(
                "V2 document must have SchemaVersion 2.", nameof(document));
        }

        if (document.AssessmentKind != SnapshotAssessmentKind.LiveV2)
        {
            throw new ArgumentException(
                "V2 document AssessmentKind must be LiveV2.", nameof(document));
        }

        // Null code arrays are refused so that consumers can iterate them without null checks.
        // Empty arrays pass.
        SnapshotV2HardwareAssessment assessment = document.HardwareAssessment;
        if (assessment.ConfirmationReasonCodes is null
            || assessment.UnconfirmedItemCodes is null
            || assessment.InformationalItemCodes is null)
        {
            throw new ArgumentException(
                "V2 document code arrays must not be null.", nameof(document));
        }

        // HardwareAssessmentStatusRules decides which statuses count as live.
        if (!HardwareAssessmentStatusRules.IsLivePrimaryStatus(assessment.PrimaryStatus))
        {
            throw new ArgumentException(
                "V2 document PrimaryStatus must be a live status.", nameof(document));
        }

        // SchemaVersion is fixed at 2, matching the check above.
        return new SnapshotReadResult(
            status: SnapshotReadStatus.SuccessV2,
            assessmentKind: SnapshotAssessmentKind.LiveV2,
            sourcePath: sourcePath,
            schemaVersion: 2,
            v2Document: document,
            legacySnapshot: null,
            errorCode: null);
    }

    /// <summary>
    /// Builds a success result for a read-time legacy view. Enforces the invariant that
    /// the legacy view is explicitly <see cref="SnapshotAssessmentKind.LegacyV1"/>. The
    /// optional <paramref name="originalSchemaVersion"/> preserves what was on disk for
    /// diagnostic purposes.
    /// </summary>
    public static SnapshotReadResult FromLegacyV1(
        LegacySnapshotView legacy,
        string sourcePath,
        int? originalSchemaVersion = null)
    {
        ArgumentNullException.ThrowIfNull(legacy);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);

        // The view must already carry LegacyV1 as its own kind. Without that check, the result's
        // LegacyV1 kind could disagree with the view it holds.
        if (legacy.AssessmentKind != SnapshotAssessmentKind.LegacyV1)
        {
            throw new ArgumentException(
                "Legacy snapshot view must have AssessmentKind LegacyV1.", nameof(legacy));
        }

        // originalSchemaVersion passes through unchecked and may be null, unlike FromV2, which
        // always records 2.
        return new SnapshotReadResult(
            status: SnapshotReadStatus.SuccessLegacyV1,
            assessmentKind: SnapshotAssessmentKind.LegacyV1,
            sourcePath: sourcePath,
            schemaVersion: originalSchemaVersion,
            v2Document: null,
            legacySnapshot: legacy,
            errorCode: null);
    }

    /// <summary>
    /// Builds a failure result. The status must be one of the failure statuses;
    /// passing a success here raises <see cref="ArgumentOutOfRangeException"/> so the
    /// invariants the success factories enforce are not silently bypassed. Schema
    /// version is the version that was on disk when known. The error code defaults to
    /// the status name.
    /// </summary>
    public static SnapshotReadResult Failure(
        SnapshotReadStatus status,
        string sourcePath,
        int? schemaVersion = null,
        string? errorCode = null)
    {
        // SuccessLegacyV0 is refused as well, although no factory in this class produces it.
        if (status is SnapshotReadStatus.SuccessV2
            or SnapshotReadStatus.SuccessLegacyV1
            or SnapshotReadStatus.SuccessLegacyV0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(status),
                status,
                "Failure factory requires a non-success status.");
        }

        // A null sourcePath becomes an empty string. errorCode defaults to status.ToString(), so a
        // status member named X yields the code "X".
        return new SnapshotReadResult(
            status: status,
            assessmentKind: SnapshotAssessmentKind.NotEvaluated,
            sourcePath: sourcePath ?? string.Empty,
            schemaVersion: schemaVersion,
            v2Document: null,
            legacySnapshot: null,
            errorCode: errorCode ?? status.ToString());
    }
}
