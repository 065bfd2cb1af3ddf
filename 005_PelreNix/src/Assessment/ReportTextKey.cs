/*
 * Defines the two report languages, their BCP 47 tags, and one flat enum of keys that name
 * localizable report, comparison, assessment and export texts. Keys are grouped by prefix:
 * metadata and section headings, status and category labels, legacy and comparison wording,
 * hardware detail and field labels, assessment item titles and descriptions, warnings, settings
 * and export results. No member has an explicit number, so each key's value is its position in the
 * list.
 */
namespace PelreNix.Assessment;

/// <summary>
/// ReportLanguage has no explicit values, so Japanese is 0 and is also default(ReportLanguage).
/// </summary>
public enum ReportLanguage
{
    Japanese,
    English,
}

/// <summary>
/// Standard BCP 47 language-region tags, one per ReportLanguage member, kept as compile-time
/// constants so they can appear in switch cases and attribute arguments.
/// </summary>
public static class ReportLanguageBcp47
{
    public const string Japanese = "ja-JP";
    public const string English = "en-US";
}

/// <summary>
/// Each key's number follows declaration order starting at 0. Adding keys at the end leaves
/// existing numbers alone, but inserting or removing one earlier shifts every later value, which
/// matters for anything that stores or exchanges keys as integers. The names are unaffected by
/// reordering.
/// </summary>
public enum ReportTextKey
{
    /// <summary>
    /// Keys for the report heading text.
    /// </summary>
    Report_TitleSuffix,
    Report_ProductName,
    /// <summary>
    /// Labels for the metadata block: diagnosis and generation times, source kind, app version and
    /// assessment method.
    /// </summary>
    Metadata_DiagnosedAt,
    Metadata_GeneratedAt,
    Metadata_SourceKind,
    Metadata_AppVersion,
    Metadata_AssessmentMethod,
    /// <summary>
    /// Three section headings, each with a Format_Summary count key listed in the same order:
    /// confirmation, unconfirmed, informational.
    /// </summary>
    Section_ConfirmationItems,
    Section_UnconfirmedItems,
    Section_InformationalItems,
    Format_SummaryConfirmationCount,
    Format_SummaryUnconfirmedCount,
    Format_SummaryInformationalCount,
    /// <summary>
    /// One label key and one explanation key for each of Good, ReviewRecommended and
    /// PartiallyUnverified, the first three HardwareAssessmentStatus names; the two legacy statuses
    /// use the Legacy_Status_ keys further down.
    /// </summary>
    PrimaryStatus_Good,
    PrimaryStatus_ReviewRecommended,
    PrimaryStatus_PartiallyUnverified,
    PrimaryStatus_Explanation_Good,
    PrimaryStatus_Explanation_ReviewRecommended,
    PrimaryStatus_Explanation_PartiallyUnverified,
    /// <summary>
    /// Placeholder texts for values that were not acquired, not measured, absent, unavailable,
    /// unusable, unmeasurable or not saved.
    /// </summary>
    DisplayValue_NotAcquired,
    DisplayValue_NotMeasured,
    DisplayValue_None,
    DisplayValue_Unavailable,
    DisplayValue_NotUsable,
    DisplayValue_MeasurementUnavailable,
    DisplayValue_NoSavedInformation,
    Legacy_Detail_SavedInfoDescription,
    /// <summary>
    /// Evaluation states shown for a category; Good, ReviewRecommended and PartiallyUnverified
    /// recur here with the same names as in the primary status keys.
    /// </summary>
    CategoryEvaluation_Good,
    CategoryEvaluation_ReviewRecommended,
    CategoryEvaluation_PartiallyUnverified,
    CategoryEvaluation_NotEvaluated,
    CategoryEvaluation_Unavailable,
    CategoryEvaluation_Informational,
    /// <summary>
    /// Fallback label and explanation for a category that was not evaluated, followed by the eight
    /// category names.
    /// </summary>
    Category_NotEvaluatedLabel,
    Category_NotEvaluatedExplanation,
    Category_Hardware,
    Category_Windows,
    Category_License,
    Category_Security,
    Category_Network,
    Category_BasicPerformance,
    Category_Smart,
    Category_OfficialSpecifications,
    /// <summary>
    /// Three assessment-method texts, live, historical V2 and legacy, in the same order as the
    /// three ReportProfile members.
    /// </summary>
    MetadataMethod_Live,
    MetadataMethod_HistoricalV2,
    MetadataMethod_Legacy,
    /// <summary>
    /// Source-kind texts cover LiveSession, SnapshotV2 and LegacyV1; ReportSourceKind spells the
    /// last one LegacySnapshotV1, so the two names differ if they are mapped by string.
    /// </summary>
    SourceKind_LiveSession,
    SourceKind_SnapshotV2,
    SourceKind_LegacyV1,
    /// <summary>
    /// Legacy banner texts: the history format and its value, the assessment method, the saved
    /// status with its Format_ variant, and a re-evaluation notice. They are followed by two status
    /// labels that match LegacySnapshotHealthStatus's Good and ReviewRecommended.
    /// </summary>
    Legacy_SectionHeading,
    Legacy_StoredDetailsHeading,
    Legacy_Banner_HistoryFormat,
    Legacy_Banner_HistoryFormatValue,
    Legacy_Banner_AssessmentMethod,
    Legacy_Banner_SavedStatus,
    Format_LegacyBannerSavedStatus,
    Legacy_Banner_ReevaluationNotice,
    Legacy_Status_Good,
    Legacy_Status_ReviewRecommended,
    /// <summary>
    /// Comparison headings come in a Live set and a Historical set, each covering succeeded,
    /// no-previous and failed, the three SnapshotComparisonState outcomes; only the Historical set
    /// adds SucceededStoredInvalid.
    /// </summary>
    Comparison_Live_SucceededHeading,
    Comparison_Live_NoPreviousHeading,
    Comparison_Live_FailedHeading,
    Comparison_Live_FailedExplanation,
    Comparison_Live_NoPreviousExplanation,
    Comparison_Historical_SucceededHeading,
    Comparison_Historical_NoPreviousHeading,
    Comparison_Historical_FailedHeading,
    Comparison_Historical_SucceededStoredInvalid,
    Comparison_Historical_FailedExplanation,
    Comparison_Historical_NoPreviousExplanation,
    /// <summary>
    /// Metadata labels that identify the earlier snapshot a comparison was made against.
    /// </summary>
    Comparison_Metadata_PreviousDiagnosedAt,
    Comparison_Metadata_PreviousSnapshotId,
    Comparison_DriveIdentityChangeNotice,
    /// <summary>
    /// Column labels for previous value, current value and delta, plus a Format_ key for a field's
    /// status text.
    /// </summary>
    Comparison_Field_PreviousValue,
    Comparison_Field_CurrentValue,
    Comparison_Field_Delta,
    Format_ComparisonFieldStatus,
    /// <summary>
    /// Field names, one per SnapshotComparableFieldKind member except NotEvaluated, with identical
    /// suffixes.
    /// </summary>
    Comparison_Field_SystemDriveIdentity,
    Comparison_Field_SmartPowerOnHours,
    Comparison_Field_SmartPowerCycleCount,
    Comparison_Field_SmartUnsafeShutdownCount,
    Comparison_Field_SmartMediaErrorCount,
    Comparison_Field_SmartTotalWrittenBytes,
    Comparison_Field_SmartPercentageUsed,
    /// <summary>
    /// Field outcome texts, one per SnapshotFieldComparisonStatus member except NotEvaluated, with
    /// identical suffixes.
    /// </summary>
    FieldComparison_Unchanged,
    FieldComparison_Increased,
    FieldComparison_Decreased,
    FieldComparison_CurrentValueUnavailable,
    FieldComparison_PreviousValueUnavailable,
    FieldComparison_NotComparable,
    FieldComparison_DriveIdentityChanged,
    FieldComparison_CounterResetOrSourceChanged,
    FieldComparison_InvalidCurrentValue,
    FieldComparison_InvalidPreviousValue,
    /// <summary>
    /// Texts for the Unavailable and Unsupported members of SectionAvailability.
    /// </summary>
    Availability_Unavailable,
    Availability_Unsupported,
    /// <summary>
    /// Hardware detail keys are grouped as Label_, Desc_, Value_ and Measurement_. Not every label
    /// has a matching Desc_ key; PowerCycles and PowerOnHours, for example, have none.
    /// </summary>
    HardwareDetail_Label_SmartReportStatus,
    HardwareDetail_Label_WmiReportedClock,
    HardwareDetail_Label_OfficialBaseClock,
    HardwareDetail_Label_OfficialBoostClock,
    HardwareDetail_Label_CpuTemperature,
    HardwareDetail_Label_SystemTemperatureReference,
    HardwareDetail_Label_SsdTemperature,
    HardwareDetail_Label_TotalWritten,
    HardwareDetail_Label_PowerCycles,
    HardwareDetail_Label_PowerOnHours,
    HardwareDetail_Label_UnsafeShutdowns,
    HardwareDetail_Label_MediaErrors,
    HardwareDetail_Label_PercentageUsed,
    HardwareDetail_Label_CpuSpecMaxMemory,
    HardwareDetail_Label_PcMakerMaxMemory,
    HardwareDetail_Label_BiosMaxMemory,
    HardwareDetail_Desc_WmiClock,
    HardwareDetail_Desc_OfficialBaseClockPending,
    HardwareDetail_Desc_OfficialBoost,
    HardwareDetail_Desc_CpuTemperatureSingle,
    HardwareDetail_Desc_SystemTemperatureReference,
    HardwareDetail_Desc_SsdTemperature,
    HardwareDetail_Desc_TotalWritten,
    HardwareDetail_Desc_SsdHistory,
    HardwareDetail_Desc_UnsafeShutdowns,
    HardwareDetail_Desc_MediaErrors,
    HardwareDetail_Desc_PercentageUsed,
    HardwareDetail_Desc_BiosMaxMemory,
    HardwareDetail_Desc_SmartReportStatus,
    HardwareDetail_Desc_CpuSpecMaxMemoryPending,
    /// <summary>
    /// The two Value_ keys share their subjects with the two Desc_ keys that end in Pending:
    /// official base clock and CPU-spec maximum memory.
    /// </summary>
    HardwareDetail_Value_OfficialBaseClockUnconfirmed,
    HardwareDetail_Value_CpuSpecMaxMemoryUnconfirmed,
    HardwareDetail_Measurement_SingleReading,
    /// <summary>
    /// Labels for SMART values taken from legacy snapshots.
    /// </summary>
    LegacySmart_Label_Temperature,
    LegacySmart_Label_PowerOnHours,
    LegacySmart_Label_PowerCycles,
    LegacySmart_Label_TotalWritten,
    LegacySmart_Label_WearSummary,
    LegacySmart_Label_SsdHealthHeadline,
    LegacySmart_Label_Status,
    /// <summary>
    /// Field labels for current-format system information, grouped as hardware, OS and uptime,
    /// license, security, network, benchmark and official specification entries.
    /// </summary>
    SystemInfoField_CpuName,
    SystemInfoField_CpuCores,
    SystemInfoField_RamTotal,
    SystemInfoField_RamSpec,
    SystemInfoField_DiskModel,
    SystemInfoField_DiskTotal,
    SystemInfoField_DiskInterface,
    SystemInfoField_OsName,
    SystemInfoField_OsBuild,
    SystemInfoField_BiosVersion,
    SystemInfoField_OsInstallDate,
    SystemInfoField_LastBoot,
    SystemInfoField_Uptime,
    SystemInfoField_LicenseStatus,
    SystemInfoField_LicenseType,
    SystemInfoField_LicenseDesc,
    SystemInfoField_LicenseChannel,
    SystemInfoField_DefenderStatus,
    SystemInfoField_DefenderRealtime,
    SystemInfoField_WindowsFirewall,
    SystemInfoField_SecureBoot,
    SystemInfoField_TpmVersion,
    SystemInfoField_SmartScreen,
    SystemInfoField_DnsServer,
    SystemInfoField_DnsMode,
    SystemInfoField_ProxyEnabled,
    SystemInfoField_ProxyAddress,
    SystemInfoField_HostsStatus,
    SystemInfoField_BenchDiskRead,
    SystemInfoField_BenchDiskWriteCache,
    SystemInfoField_BenchDiskWriteReal,
    SystemInfoField_BenchRamRead,
    SystemInfoField_BenchRamWrite,
    SystemInfoField_OfficialSpecStorage,
    SystemInfoField_OfficialSpecMemory,
    /// <summary>
    /// Field labels for legacy V1 data. The set overlaps SystemInfoField_ but also has PC maker and
    /// model, SSD bus type and SMART fields, and lacks the uptime, firewall and SmartScreen fields,
    /// so the two lists do not map one-to-one.
    /// </summary>
    LegacyV1Field_CpuName,
    LegacyV1Field_CpuCores,
    LegacyV1Field_RamTotal,
    LegacyV1Field_RamSpec,
    LegacyV1Field_DiskModel,
    LegacyV1Field_DiskTotal,
    LegacyV1Field_DiskInterface,
    LegacyV1Field_SsdBusType,
    LegacyV1Field_PcMaker,
    LegacyV1Field_PcModel,
    LegacyV1Field_OsName,
    LegacyV1Field_OsBuild,
    LegacyV1Field_BiosVersion,
    LegacyV1Field_LicenseStatus,
    LegacyV1Field_LicenseType,
    LegacyV1Field_SecureBoot,
    LegacyV1Field_TpmVersion,
    LegacyV1Field_DefenderStatus,
    LegacyV1Field_DefenderRealtime,
    LegacyV1Field_ProxyEnabled,
    LegacyV1Field_HostsStatus,
    LegacyV1Field_DnsServer,
    LegacyV1Field_SmartStatus,
    LegacyV1Field_SmartPowerOnHours,
    LegacyV1Field_SmartTotalWritten,
    LegacyV1Field_SmartWearSummary,
    LegacyV1Field_SsdHealthHeadline,
    LegacyV1Field_SmartUnsafeShutdowns,
    LegacyV1Field_SmartMediaErrors,
    LegacyV1Field_BenchDiskRead,
    LegacyV1Field_BenchDiskWriteCache,
    LegacyV1Field_BenchDiskWriteReal,
    LegacyV1Field_BenchRamRead,
    LegacyV1Field_BenchRamWrite,
    LegacyV1Field_SavedInfoNote,
    /// <summary>
    /// Each assessment item has a Title key and a Description key, and the middle of each name
    /// keeps a lower-case underscore identifier exactly as spelled. The key name is therefore
    /// AssessmentItem_ plus the identifier plus _Title or _Description.
    /// </summary>
    AssessmentItem_required_cpu_identity_Title,
    AssessmentItem_required_cpu_identity_Description,
    AssessmentItem_required_memory_total_Title,
    AssessmentItem_required_memory_total_Description,
    AssessmentItem_required_storage_detected_Title,
    AssessmentItem_required_storage_detected_Description,
    AssessmentItem_required_storage_capacity_Title,
    AssessmentItem_required_storage_capacity_Description,
    AssessmentItem_required_smart_availability_Title,
    AssessmentItem_required_smart_availability_Description,
    AssessmentItem_required_smart_critical_Title,
    AssessmentItem_required_smart_critical_Description,
    AssessmentItem_smart_critical_warning_Title,
    AssessmentItem_smart_critical_warning_Description,
    AssessmentItem_smart_temp_warm_Title,
    AssessmentItem_smart_temp_warm_Description,
    AssessmentItem_smart_temp_smart_warn_Title,
    AssessmentItem_smart_temp_smart_warn_Description,
    AssessmentItem_smart_status_warning_Title,
    AssessmentItem_smart_status_warning_Description,
    AssessmentItem_ssd_health_consider_Title,
    AssessmentItem_ssd_health_consider_Description,
    AssessmentItem_ssd_health_watch_Title,
    AssessmentItem_ssd_health_watch_Description,
    AssessmentItem_smart_power_cycles_reference_Title,
    AssessmentItem_smart_power_cycles_reference_Description,
    AssessmentItem_comparison_no_previous_Title,
    AssessmentItem_comparison_no_previous_Description,
    AssessmentItem_comparison_failed_Title,
    AssessmentItem_comparison_failed_Description,
    AssessmentItem_info_max_boost_unverified_Title,
    AssessmentItem_info_max_boost_unverified_Description,
    AssessmentItem_info_cpu_base_clock_unverified_Title,
    AssessmentItem_info_cpu_base_clock_unverified_Description,
    AssessmentItem_info_nominal_tbw_missing_Title,
    AssessmentItem_info_nominal_tbw_missing_Description,
    AssessmentItem_info_pc_maker_max_memory_missing_Title,
    AssessmentItem_info_pc_maker_max_memory_missing_Description,
    AssessmentItem_info_cpu_spec_max_memory_missing_Title,
    AssessmentItem_info_cpu_spec_max_memory_missing_Description,
    AssessmentItem_warn_memory_bandwidth_below_spec_Title,
    AssessmentItem_warn_memory_bandwidth_below_spec_Description,
    AssessmentItem_info_cpu_temperature_missing_Title,
    AssessmentItem_info_cpu_temperature_missing_Description,
    AssessmentItem_info_cpu_usage_missing_Title,
    AssessmentItem_info_cpu_usage_missing_Description,
    AssessmentItem_info_supplement_fetch_failed_Title,
    AssessmentItem_info_supplement_fetch_failed_Description,
    /// <summary>
    /// Four Prefix_ Title and Description pairs, one for each RulePack variant: Mixed, CpuTemp,
    /// DiskTemp and TotalWritten.
    /// </summary>
    AssessmentItem_Prefix_RulePackMixed_Title,
    AssessmentItem_Prefix_RulePackMixed_Description,
    AssessmentItem_Prefix_RulePackCpuTemp_Title,
    AssessmentItem_Prefix_RulePackCpuTemp_Description,
    AssessmentItem_Prefix_RulePackDiskTemp_Title,
    AssessmentItem_Prefix_RulePackDiskTemp_Description,
    AssessmentItem_Prefix_RulePackTotalWritten_Title,
    AssessmentItem_Prefix_RulePackTotalWritten_Description,
    /// <summary>
    /// Fallback title and formatted description for a code that has no item key of its own.
    /// </summary>
    CodeResolver_UnknownTitle,
    Format_CodeResolver_UnknownDescription,
    /// <summary>
    /// Formatted hardware detail source and measurement lines, plus the label for the Informational
    /// classification.
    /// </summary>
    Format_HardwareDetail_Source,
    Format_HardwareDetail_Measurement,
    HardwareDetail_Classification_Informational,
    /// <summary>
    /// CSV row labels for the category evaluation state and for section availability.
    /// </summary>
    Csv_Row_CategoryEvaluationState,
    Csv_Row_SectionAvailability,
    /// <summary>
    /// Warnings about stored comparison data and about previous-snapshot references that could not
    /// be resolved; the row-skipped warning is a Format_ key that takes arguments.
    /// </summary>
    Warning_StoredComparisonSectionInvalid_Message,
    Warning_StoredComparisonComparedAtInvalid_Message,
    Format_Warning_StoredComparisonRowSkipped,
    Warning_PreviousSnapshotReferenceNotFound_Message,
    Common_Unknown,
    /// <summary>
    /// Settings texts: the language setting label and one name for each ReportLanguage member.
    /// </summary>
    Settings_ReportLanguage,
    Settings_Language_Japanese,
    Settings_Language_English,
    /// <summary>
    /// Export result messages, with plain keys for fixed outcomes and Format_ keys for messages
    /// that embed a profile, error detail, code or per-file line.
    /// </summary>
    ExportResult_SavedDiagnostic,
    ExportResult_SavedHistory,
    ExportResult_PartialSuccess,
    ExportResult_SaveFailedAccess,
    ExportResult_HistoryCreateFailed,
    ExportResult_HistorySourceFailed,
    ExportResult_NoDiagnosticResult,
    ExportResult_PdfFontsMissing,
    ExportResult_PdfFontLoadFailed,
    ExportResult_PdfInsufficientData,
    ExportResult_PdfGlyphFailed,
    Format_ExportResult_ProfileUnavailable,
    ExportResult_SaveFailedGeneric,
    ExportResult_SaveFailed,
    ExportResult_SaveFailedFontMissing,
    ExportResult_SaveFailedFontLoad,
    Format_ExportResult_SaveFailedPdfRender,
    ExportResult_SaveFailedAccessDenied,
    ExportResult_SaveFailedInvalidPath,
    ExportResult_SaveFailedFileExists,
    Format_ExportResult_SaveFailedPdfValidation,
    Format_ExportResult_SaveFailedWithCode,
    Format_ExportResult_SuccessFileLine,
    Format_ExportResult_FailedFileLine,
}
