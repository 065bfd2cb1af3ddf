/*
 * Defines the saved snapshot document and the sections it nests: a hardware assessment, hardware
 * metadata, identity and legacy compatibility data. The properties are init-only, so a document is
 * filled in once through an object initializer. A document must carry schema version 2 and the
 * LiveV2 kind to pass the save check. The two JsonIgnore properties are skipped by
 * System.Text.Json, so they exist only in memory.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PelreNix.Assessment;

public sealed class SnapshotV2Document
{
    /// <summary>
    /// Save validation rejects any document whose SchemaVersion differs from this value.
    /// </summary>
    public const int CurrentSchemaVersion = 2;

    /// <summary>
    /// This has no initializer and so starts at 0, which fails save validation until a builder sets
    /// it to CurrentSchemaVersion.
    /// </summary>
    public int SchemaVersion { get; init; }

    public string Id { get; init; } = "";

    public string Label { get; init; } = "";

    /// <summary>
    /// SavedAt is kept as text, so the comparer matches it by exact string equality and the
    /// validator only requires that it is not blank.
    /// </summary>
    public string SavedAt { get; init; } = "";

    public string AppVersion { get; init; } = "";

    public int AssessmentModelVersion { get; init; }

    public int TextBundleVersion { get; init; }

    /// <summary>
    /// LiveV2 is the only kind that save validation accepts, so the default already satisfies that
    /// check.
    /// </summary>
    public SnapshotAssessmentKind AssessmentKind { get; init; } = SnapshotAssessmentKind.LiveV2;

    /// <summary>
    /// This section starts as a new instance, and the comparer reads its members without a null
    /// check on this basis.
    /// </summary>
    public SnapshotV2HardwareAssessment HardwareAssessment { get; init; } = new();

    /// <summary>
    /// The sections from here on have no initializer and may be null. The comparer treats two nulls
    /// as equal and a null against a value as a difference.
    /// </summary>
    public SnapshotV2HardwareMetadata HardwareMetadata { get; init; }

    public SnapshotV2ComparisonData ComparisonData { get; init; }

    public SnapshotV2Identity Identity { get; init; }

    public SnapshotV2Compatibility Compatibility { get; init; }

    public SnapshotV2StoredComparisonResult StoredComparisonResult { get; init; }

    /// <summary>
    /// Because of JsonIgnore, this flag is neither written to nor read from JSON.
    /// </summary>
    [JsonIgnore]
    public bool StoredComparisonSectionInvalid { get; init; }

    [JsonIgnore]
    public IReadOnlyList<string> StoredComparisonSkippedRowDescriptors { get; init; } = Array.Empty<string>();
}

public sealed class SnapshotV2HardwareAssessment
{
    public HardwareAssessmentStatus PrimaryStatus { get; init; }

    public DateTimeOffset AssessmentEvaluatedAt { get; init; }

    /// <summary>
    /// The three code lists start empty rather than null, and the live-document check fails with
    /// NullCodeArrays if any of them is null.
    /// </summary>
    public IReadOnlyList<string> ConfirmationReasonCodes { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> UnconfirmedItemCodes { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> InformationalItemCodes { get; init; } = Array.Empty<string>();
}

public sealed class SnapshotV2HardwareMetadata
{
    /// <summary>
    /// A null in these nullable readings means no value was recorded, which the comparer keeps
    /// distinct from 0.
    /// </summary>
    public int? CpuTemperatureCelsius { get; init; }

    public CpuTemperatureSourceKind CpuTemperatureSourceKind { get; init; }

    public DateTimeOffset? CpuTemperatureCapturedAt { get; init; }

    public decimal? CpuUsagePercentAtCapture { get; init; }

    public CapturePhaseKind CapturePhase { get; init; }

    public SmartAvailabilityState SmartAvailability { get; init; }

    public SmartCriticalAssessment SmartCriticalAssessment { get; init; }

    public SnapshotComparisonState ComparisonState { get; init; }

    public string? ComparisonDetailCode { get; init; }

    public int? WmiReportedClockMhz { get; init; }

    public int? CpuOfficialBaseClockMhz { get; init; }

    public int? CpuOfficialBoostClockMhz { get; init; }

    public int? CpuMaxMemoryGb { get; init; }

    public int? PcManufacturerMaxMemoryGb { get; init; }

    public int? BiosReportedMaxMemoryGb { get; init; }
}

public sealed class SnapshotV2Identity
{
    public int? IdentityVersion { get; init; }

    public string? IdentityHash { get; init; }

    /// <summary>
    /// With no identity data, confidence starts at None and the component list starts empty.
    /// </summary>
    public IdentityConfidence IdentityConfidence { get; init; } = IdentityConfidence.None;

    public IReadOnlyList<IdentityComponentKind> ComponentsAvailable { get; init; } = Array.Empty<IdentityComponentKind>();
}

public sealed class SnapshotV2Compatibility
{
    public string? LegacyHealthStatus { get; init; }

    public bool LegacyAssessmentAvailable { get; init; }

    public bool? LegacyDiagnosticAnyWarn { get; init; }
}
