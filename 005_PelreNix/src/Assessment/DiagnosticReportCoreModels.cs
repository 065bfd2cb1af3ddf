/*
 * Declares the enumerations for assessment results: item categories and severities, temperature
 * and evidence sources, category evaluation states, capture phases and the outcomes of building a
 * report model. Members without explicit values number from zero in declared order. The first
 * member is therefore each enum's default.
 */
using System;

namespace PelreNix.Assessment
{
    public enum AssessmentItemCategory
    {
        Cpu,
        Memory,
        Storage,
        Smart,
        Comparison,
        Specification,
        Validator,
        RulePack,
        Temperature,
        License
    }

    public enum AssessmentItemSeverity
    {
        /// <summary>
        /// Low = 0, Medium = 1 and High = 2, so comparing values numerically follows this order;
        /// inserting a member in the middle shifts the later numbers.
        /// </summary>
        Low,
        Medium,
        High
    }

    public enum CpuTemperatureSourceKind
    {
        /// <summary>
        /// NotEvaluated is 0 and so is the default value, which stays separate from Unavailable at
        /// the end of the list.
        /// </summary>
        NotEvaluated,
        LibreHardwareMonitorCpuSensor,
        LibreHardwareMonitorMotherboardSensor,
        AcpiThermalZone,
        WmiTemperatureProbe,
        Unavailable
    }

    public enum DiagnosticEvidenceKind
    {
        Required,
        RulePack,
        Smart,
        Spec,
        Comparison,
        Validator,
        Temperature,
        Other
    }

    public enum CategoryEvaluationState
    {
        EvaluatedGood,
        ReviewRecommended,
        PartiallyUnverified,
        NotEvaluated,
        Unavailable,
        Informational
    }

    public enum CapturePhaseKind
    {
        NotEvaluated,
        HardwareInformationCollection,
        IdleOrUnknown,
        SsdBenchmark,
        MemoryBenchmark,
        CpuBenchmark,
        Unknown
    }

    public enum DiagnosticReportModelCreationStatus
    {
        /// <summary>
        /// Success is 0, so an uninitialized status field reads as Success rather than as any
        /// failure.
        /// </summary>
        Success,
        MissingLiveSessionResult,
        InvalidInput,
        UnsupportedSource,
        UnsupportedSnapshot,
        InvalidPrimaryStatus,
        MissingHardwareAssessment,
        MissingMetadata,
        InvalidLegacyHealthStatus,
        MissingStoredFields
    }
}
