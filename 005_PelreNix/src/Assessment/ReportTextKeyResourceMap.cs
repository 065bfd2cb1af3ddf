/*
 * Translates between ReportTextKey enum members and the dotted string keys used in resource files,
 * in both directions. ToResourceKey turns a member into its string through a switch expression. It
 * throws ArgumentOutOfRangeException, the reason System is imported, for any value it does not
 * list. TryToReportTextKey goes the other way through a string switch and reports a miss through
 * its bool result instead of throwing. The two methods share no state and can be called in any
 * order. The two tables list the same 301 pairs in the same order, so a key converted one way
 * converts back to itself.
 */
using System;

namespace PelreNix.Assessment;

/// <summary>
/// Static and internal, so it has no instances and can be reached only from inside this assembly.
/// Neither table is built from the other at run time: each pair is written out twice, once per
/// method. If one table changes and the other does not, the round trip breaks silently, because
/// both versions still compile. A renamed string in ToResourceKey alone makes this lookup return
/// false for the new text and return a member whose forward string no longer matches for the old
/// text.
/// </summary>
internal static class ReportTextKeyResourceMap
{
    /// <summary>
    /// Returns the resource-file key for key through one explicit arm per member; for example,
    /// Metadata_DiagnosedAt gives "Metadata.DiagnosedAt". The strings are not made by swapping
    /// underscores for dots. AssessmentItem_smart_temp_warm_Title maps to
    /// "AssessmentItem.smart_temp_warm.Title" and keeps the inner underscores, while a blanket swap
    /// would give "AssessmentItem.smart.temp.warm.Title". The final discard arm throws
    /// ArgumentOutOfRangeException naming key and carrying its value. A member added to
    /// ReportTextKey without an arm here still compiles but fails the first time it is converted.
    /// The same happens to any integer cast to the enum that no arm lists.
    /// </summary>
    internal static string ToResourceKey(ReportTextKey key) => key switch
    {
        ReportTextKey.Report_TitleSuffix => "Report.TitleSuffix",
        ReportTextKey.Report_ProductName => "Report.ProductName",
        ReportTextKey.Metadata_DiagnosedAt => "Metadata.DiagnosedAt",
        ReportTextKey.Metadata_GeneratedAt => "Metadata.GeneratedAt",
        ReportTextKey.Metadata_SourceKind => "Metadata.SourceKind",
        ReportTextKey.Metadata_AppVersion => "Metadata.AppVersion",
        ReportTextKey.Metadata_AssessmentMethod => "Metadata.AssessmentMethod",
        ReportTextKey.Section_ConfirmationItems => "Section.ConfirmationItems",
        ReportTextKey.Section_UnconfirmedItems => "Section.UnconfirmedItems",
        ReportTextKey.Section_InformationalItems => "Section.InformationalItems",
        ReportTextKey.Format_SummaryConfirmationCount => "Format.SummaryConfirmationCount",
        ReportTextKey.Format_SummaryUnconfirmedCount => "Format.SummaryUnconfirmedCount",
        ReportTextKey.Format_SummaryInformationalCount => "Format.SummaryInformationalCount",
        ReportTextKey.PrimaryStatus_Good => "PrimaryStatus.Good",
        ReportTextKey.PrimaryStatus_ReviewRecommended => "PrimaryStatus.ReviewRecommended",
        ReportTextKey.PrimaryStatus_PartiallyUnverified => "PrimaryStatus.PartiallyUnverified",
        ReportTextKey.PrimaryStatus_Explanation_Good => "PrimaryStatus.Explanation.Good",
        ReportTextKey.PrimaryStatus_Explanation_ReviewRecommended => "PrimaryStatus.Explanation.ReviewRecommended",
        ReportTextKey.PrimaryStatus_Explanation_PartiallyUnverified => "PrimaryStatus.Explanation.PartiallyUnverified",
        ReportTextKey.DisplayValue_NotAcquired => "DisplayValue.NotAcquired",
        ReportTextKey.DisplayValue_NotMeasured => "DisplayValue.NotMeasured",
        ReportTextKey.DisplayValue_None => "DisplayValue.None",
        ReportTextKey.DisplayValue_Unavailable => "DisplayValue.Unavailable",
        ReportTextKey.DisplayValue_NotUsable => "DisplayValue.NotUsable",
        ReportTextKey.DisplayValue_MeasurementUnavailable => "DisplayValue.MeasurementUnavailable",
        ReportTextKey.DisplayValue_NoSavedInformation => "DisplayValue.NoSavedInformation",
        ReportTextKey.Legacy_Detail_SavedInfoDescription => "Legacy.Detail.SavedInfoDescription",
        ReportTextKey.CategoryEvaluation_Good => "CategoryEvaluation.Good",
        ReportTextKey.CategoryEvaluation_ReviewRecommended => "CategoryEvaluation.ReviewRecommended",
        ReportTextKey.CategoryEvaluation_PartiallyUnverified => "CategoryEvaluation.PartiallyUnverified",
        ReportTextKey.CategoryEvaluation_NotEvaluated => "CategoryEvaluation.NotEvaluated",
        ReportTextKey.CategoryEvaluation_Unavailable => "CategoryEvaluation.Unavailable",
        ReportTextKey.CategoryEvaluation_Informational => "CategoryEvaluation.Informational",
        ReportTextKey.Category_NotEvaluatedLabel => "Category.NotEvaluatedLabel",
        ReportTextKey.Category_NotEvaluatedExplanation => "Category.NotEvaluatedExplanation",
        ReportTextKey.Category_Hardware => "Category.Hardware",
        ReportTextKey.Category_Windows => "Category.Windows",
        ReportTextKey.Category_License => "Category.License",
        ReportTextKey.Category_Security => "Category.Security",
        ReportTextKey.Category_Network => "Category.Network",
        ReportTextKey.Category_BasicPerformance => "Category.BasicPerformance",
        ReportTextKey.Category_Smart => "Category.Smart",
        ReportTextKey.Category_OfficialSpecifications => "Category.OfficialSpecifications",
        ReportTextKey.MetadataMethod_Live => "MetadataMethod.Live",
        ReportTextKey.MetadataMethod_HistoricalV2 => "MetadataMethod.HistoricalV2",
        ReportTextKey.MetadataMethod_Legacy => "MetadataMethod.Legacy",
        ReportTextKey.SourceKind_LiveSession => "SourceKind.LiveSession",
        ReportTextKey.SourceKind_SnapshotV2 => "SourceKind.SnapshotV2",
        ReportTextKey.SourceKind_LegacyV1 => "SourceKind.LegacyV1",
        ReportTextKey.Legacy_SectionHeading => "Legacy.SectionHeading",
        ReportTextKey.Legacy_StoredDetailsHeading => "Legacy.StoredDetailsHeading",
        ReportTextKey.Legacy_Banner_HistoryFormat => "Legacy.Banner.HistoryFormat",
        ReportTextKey.Legacy_Banner_HistoryFormatValue => "Legacy.Banner.HistoryFormatValue",
        ReportTextKey.Legacy_Banner_AssessmentMethod => "Legacy.Banner.AssessmentMethod",
        ReportTextKey.Legacy_Banner_SavedStatus => "Legacy.Banner.SavedStatus",
        ReportTextKey.Format_LegacyBannerSavedStatus => "Format.LegacyBannerSavedStatus",
        ReportTextKey.Legacy_Banner_ReevaluationNotice => "Legacy.Banner.ReevaluationNotice",
        ReportTextKey.Legacy_Status_Good => "Legacy.Status.Good",
        ReportTextKey.Legacy_Status_ReviewRecommended => "Legacy.Status.ReviewRecommended",
        ReportTextKey.Comparison_Live_SucceededHeading => "Comparison.Live.SucceededHeading",
        ReportTextKey.Comparison_Live_NoPreviousHeading => "Comparison.Live.NoPreviousHeading",
        ReportTextKey.Comparison_Live_FailedHeading => "Comparison.Live.FailedHeading",
        ReportTextKey.Comparison_Live_FailedExplanation => "Comparison.Live.FailedExplanation",
        ReportTextKey.Comparison_Live_NoPreviousExplanation => "Comparison.Live.NoPreviousExplanation",
        ReportTextKey.Comparison_Historical_SucceededHeading => "Comparison.Historical.SucceededHeading",
        ReportTextKey.Comparison_Historical_NoPreviousHeading => "Comparison.Historical.NoPreviousHeading",
        ReportTextKey.Comparison_Historical_FailedHeading => "Comparison.Historical.FailedHeading",
        ReportTextKey.Comparison_Historical_SucceededStoredInvalid => "Comparison.Historical.SucceededStoredInvalid",
        ReportTextKey.Comparison_Historical_FailedExplanation => "Comparison.Historical.FailedExplanation",
        ReportTextKey.Comparison_Historical_NoPreviousExplanation => "Comparison.Historical.NoPreviousExplanation",
        ReportTextKey.Comparison_Metadata_PreviousDiagnosedAt => "Comparison.Metadata.PreviousDiagnosedAt",
        ReportTextKey.Comparison_Metadata_PreviousSnapshotId => "Comparison.Metadata.PreviousSnapshotId",
        ReportTextKey.Comparison_DriveIdentityChangeNotice => "Comparison.DriveIdentityChangeNotice",
        ReportTextKey.Comparison_Field_PreviousValue => "Comparison.Field.PreviousValue",
        ReportTextKey.Comparison_Field_CurrentValue => "Comparison.Field.CurrentValue",
        ReportTextKey.Comparison_Field_Delta => "Comparison.Field.Delta",
        ReportTextKey.Format_ComparisonFieldStatus => "Format.ComparisonFieldStatus",
        ReportTextKey.Comparison_Field_SystemDriveIdentity => "Comparison.Field.SystemDriveIdentity",
        ReportTextKey.Comparison_Field_SmartPowerOnHours => "Comparison.Field.SmartPowerOnHours",
        ReportTextKey.Comparison_Field_SmartPowerCycleCount => "Comparison.Field.SmartPowerCycleCount",
        ReportTextKey.Comparison_Field_SmartUnsafeShutdownCount => "Comparison.Field.SmartUnsafeShutdownCount",
        ReportTextKey.Comparison_Field_SmartMediaErrorCount => "Comparison.Field.SmartMediaErrorCount",
        ReportTextKey.Comparison_Field_SmartTotalWrittenBytes => "Comparison.Field.SmartTotalWrittenBytes",
        ReportTextKey.Comparison_Field_SmartPercentageUsed => "Comparison.Field.SmartPercentageUsed",
        ReportTextKey.FieldComparison_Unchanged => "FieldComparison.Unchanged",
        ReportTextKey.FieldComparison_Increased => "FieldComparison.Increased",
        ReportTextKey.FieldComparison_Decreased => "FieldComparison.Decreased",
        ReportTextKey.FieldComparison_CurrentValueUnavailable => "FieldComparison.CurrentValueUnavailable",
        ReportTextKey.FieldComparison_PreviousValueUnavailable => "FieldComparison.PreviousValueUnavailable",
        ReportTextKey.FieldComparison_NotComparable => "FieldComparison.NotComparable",
        ReportTextKey.FieldComparison_DriveIdentityChanged => "FieldComparison.DriveIdentityChanged",
        ReportTextKey.FieldComparison_CounterResetOrSourceChanged => "FieldComparison.CounterResetOrSourceChanged",
        ReportTextKey.FieldComparison_InvalidCurrentValue => "FieldComparison.InvalidCurrentValue",
        ReportTextKey.FieldComparison_InvalidPreviousValue => "FieldComparison.InvalidPreviousValue",
        ReportTextKey.Availability_Unavailable => "Availability.Unavailable",
        ReportTextKey.Availability_Unsupported => "Availability.Unsupported",
        ReportTextKey.HardwareDetail_Label_SmartReportStatus => "HardwareDetail.Label.SmartReportStatus",
        ReportTextKey.HardwareDetail_Label_WmiReportedClock => "HardwareDetail.Label.WmiReportedClock",
        ReportTextKey.HardwareDetail_Label_OfficialBaseClock => "HardwareDetail.Label.OfficialBaseClock",
        ReportTextKey.HardwareDetail_Label_OfficialBoostClock => "HardwareDetail.Label.OfficialBoostClock",
        ReportTextKey.HardwareDetail_Label_CpuTemperature => "HardwareDetail.Label.CpuTemperature",
        ReportTextKey.HardwareDetail_Label_SystemTemperatureReference => "HardwareDetail.Label.SystemTemperatureReference",
        ReportTextKey.HardwareDetail_Label_SsdTemperature => "HardwareDetail.Label.SsdTemperature",
        ReportTextKey.HardwareDetail_Label_TotalWritten => "HardwareDetail.Label.TotalWritten",
        ReportTextKey.HardwareDetail_Label_PowerCycles => "HardwareDetail.Label.PowerCycles",
        ReportTextKey.HardwareDetail_Label_PowerOnHours => "HardwareDetail.Label.PowerOnHours",
        ReportTextKey.HardwareDetail_Label_UnsafeShutdowns => "HardwareDetail.Label.UnsafeShutdowns",
        ReportTextKey.HardwareDetail_Label_MediaErrors => "HardwareDetail.Label.MediaErrors",
        ReportTextKey.HardwareDetail_Label_PercentageUsed => "HardwareDetail.Label.PercentageUsed",
        ReportTextKey.HardwareDetail_Label_CpuSpecMaxMemory => "HardwareDetail.Label.CpuSpecMaxMemory",
        ReportTextKey.HardwareDetail_Label_PcMakerMaxMemory => "HardwareDetail.Label.PcMakerMaxMemory",
        ReportTextKey.HardwareDetail_Label_BiosMaxMemory => "HardwareDetail.Label.BiosMaxMemory",
        ReportTextKey.HardwareDetail_Desc_WmiClock => "HardwareDetail.Desc.WmiClock",
        ReportTextKey.HardwareDetail_Desc_OfficialBaseClockPending => "HardwareDetail.Desc.OfficialBaseClockPending",
        ReportTextKey.HardwareDetail_Desc_OfficialBoost => "HardwareDetail.Desc.OfficialBoost",
        ReportTextKey.HardwareDetail_Desc_CpuTemperatureSingle => "HardwareDetail.Desc.CpuTemperatureSingle",
        ReportTextKey.HardwareDetail_Desc_SystemTemperatureReference => "HardwareDetail.Desc.SystemTemperatureReference",
        ReportTextKey.HardwareDetail_Desc_SsdTemperature => "HardwareDetail.Desc.SsdTemperature",
        ReportTextKey.HardwareDetail_Desc_TotalWritten => "HardwareDetail.Desc.TotalWritten",
        ReportTextKey.HardwareDetail_Desc_SsdHistory => "HardwareDetail.Desc.SsdHistory",
        ReportTextKey.HardwareDetail_Desc_UnsafeShutdowns => "HardwareDetail.Desc.UnsafeShutdowns",
        ReportTextKey.HardwareDetail_Desc_MediaErrors => "HardwareDetail.Desc.MediaErrors",
        ReportTextKey.HardwareDetail_Desc_PercentageUsed => "HardwareDetail.Desc.PercentageUsed",
        ReportTextKey.HardwareDetail_Desc_BiosMaxMemory => "HardwareDetail.Desc.BiosMaxMemory",
        ReportTextKey.HardwareDetail_Desc_SmartReportStatus => "HardwareDetail.Desc.SmartReportStatus",
        ReportTextKey.HardwareDetail_Desc_CpuSpecMaxMemoryPending => "HardwareDetail.Desc.CpuSpecMaxMemoryPending",
        ReportTextKey.HardwareDetail_Value_OfficialBaseClockUnconfirmed => "HardwareDetail.Value.OfficialBaseClockUnconfirmed",
        ReportTextKey.HardwareDetail_Value_CpuSpecMaxMemoryUnconfirmed => "HardwareDetail.Value.CpuSpecMaxMemoryUnconfirmed",
        ReportTextKey.HardwareDetail_Measurement_SingleReading => "HardwareDetail.Measurement.SingleReading",
        ReportTextKey.LegacySmart_Label_Temperature => "LegacySmart.Label.Temperature",
        ReportTextKey.LegacySmart_Label_PowerOnHours => "LegacySmart.Label.PowerOnHours",
        ReportTextKey.LegacySmart_Label_PowerCycles => "LegacySmart.Label.PowerCycles",
        ReportTextKey.LegacySmart_Label_TotalWritten => "LegacySmart.Label.TotalWritten",
        ReportTextKey.LegacySmart_Label_WearSummary => "LegacySmart.Label.WearSummary",
        ReportTextKey.LegacySmart_Label_SsdHealthHeadline => "LegacySmart.Label.SsdHealthHeadline",
        ReportTextKey.LegacySmart_Label_Status => "LegacySmart.Label.Status",
        ReportTextKey.SystemInfoField_CpuName => "SystemInfoField.CpuName",
        ReportTextKey.SystemInfoField_CpuCores => "SystemInfoField.CpuCores",
        ReportTextKey.SystemInfoField_RamTotal => "SystemInfoField.RamTotal",
        ReportTextKey.SystemInfoField_RamSpec => "SystemInfoField.RamSpec",
        ReportTextKey.SystemInfoField_DiskModel => "SystemInfoField.DiskModel",
        ReportTextKey.SystemInfoField_DiskTotal => "SystemInfoField.DiskTotal",
        ReportTextKey.SystemInfoField_DiskInterface => "SystemInfoField.DiskInterface",
        ReportTextKey.SystemInfoField_OsName => "SystemInfoField.OsName",
        ReportTextKey.SystemInfoField_OsBuild => "SystemInfoField.OsBuild",
        ReportTextKey.SystemInfoField_BiosVersion => "SystemInfoField.BiosVersion",
        ReportTextKey.SystemInfoField_OsInstallDate => "SystemInfoField.OsInstallDate",
        ReportTextKey.SystemInfoField_LastBoot => "SystemInfoField.LastBoot",
        ReportTextKey.SystemInfoField_Uptime => "SystemInfoField.Uptime",
        ReportTextKey.SystemInfoField_LicenseStatus => "SystemInfoField.LicenseStatus",
        ReportTextKey.SystemInfoField_LicenseType => "SystemInfoField.LicenseType",
        ReportTextKey.SystemInfoField_LicenseDesc => "SystemInfoField.LicenseDesc",
        ReportTextKey.SystemInfoField_LicenseChannel => "SystemInfoField.LicenseChannel",
        ReportTextKey.SystemInfoField_DefenderStatus => "SystemInfoField.DefenderStatus",
        ReportTextKey.SystemInfoField_DefenderRealtime => "SystemInfoField.DefenderRealtime",
        ReportTextKey.SystemInfoField_WindowsFirewall => "SystemInfoField.WindowsFirewall",
        ReportTextKey.SystemInfoField_SecureBoot => "SystemInfoField.SecureBoot",
        ReportTextKey.SystemInfoField_TpmVersion => "SystemInfoField.TpmVersion",
        ReportTextKey.SystemInfoField_SmartScreen => "SystemInfoField.SmartScreen",
        ReportTextKey.SystemInfoField_DnsServer => "SystemInfoField.DnsServer",
        ReportTextKey.SystemInfoField_DnsMode => "SystemInfoField.DnsMode",
        ReportTextKey.SystemInfoField_ProxyEnabled => "SystemInfoField.ProxyEnabled",
        ReportTextKey.SystemInfoField_ProxyAddress => "SystemInfoField.ProxyAddress",
        ReportTextKey.SystemInfoField_HostsStatus => "SystemInfoField.HostsStatus",
        ReportTextKey.SystemInfoField_BenchDiskRead => "SystemInfoField.BenchDiskRead",
        ReportTextKey.SystemInfoField_BenchDiskWriteCache => "SystemInfoField.BenchDiskWriteCache",
        ReportTextKey.SystemInfoField_BenchDiskWriteReal => "SystemInfoField.BenchDiskWriteReal",
        ReportTextKey.SystemInfoField_BenchRamRead => "SystemInfoField.BenchRamRead",
        ReportTextKey.SystemInfoField_BenchRamWrite => "SystemInfoField.BenchRamWrite",
        ReportTextKey.SystemInfoField_OfficialSpecStorage => "SystemInfoField.OfficialSpecStorage",
        ReportTextKey.SystemInfoField_OfficialSpecMemory => "SystemInfoField.OfficialSpecMemory",
        ReportTextKey.LegacyV1Field_CpuName => "LegacyV1Field.CpuName",
        ReportTextKey.LegacyV1Field_CpuCores => "LegacyV1Field.CpuCores",
        ReportTextKey.LegacyV1Field_RamTotal => "LegacyV1Field.RamTotal",
        ReportTextKey.LegacyV1Field_RamSpec => "LegacyV1Field.RamSpec",
        ReportTextKey.LegacyV1Field_DiskModel => "LegacyV1Field.DiskModel",
        ReportTextKey.LegacyV1Field_DiskTotal => "LegacyV1Field.DiskTotal",
        ReportTextKey.LegacyV1Field_DiskInterface => "LegacyV1Field.DiskInterface",
        ReportTextKey.LegacyV1Field_SsdBusType => "LegacyV1Field.SsdBusType",
        ReportTextKey.LegacyV1Field_PcMaker => "LegacyV1Field.PcMaker",
        ReportTextKey.LegacyV1Field_PcModel => "LegacyV1Field.PcModel",
        ReportTextKey.LegacyV1Field_OsName => "LegacyV1Field.OsName",
        ReportTextKey.LegacyV1Field_OsBuild => "LegacyV1Field.OsBuild",
        ReportTextKey.LegacyV1Field_BiosVersion => "LegacyV1Field.BiosVersion",
        ReportTextKey.LegacyV1Field_LicenseStatus => "LegacyV1Field.LicenseStatus",
        ReportTextKey.LegacyV1Field_LicenseType => "LegacyV1Field.LicenseType",
        ReportTextKey.LegacyV1Field_SecureBoot => "LegacyV1Field.SecureBoot",
        ReportTextKey.LegacyV1Field_TpmVersion => "LegacyV1Field.TpmVersion",
        ReportTextKey.LegacyV1Field_DefenderStatus => "LegacyV1Field.DefenderStatus",
        ReportTextKey.LegacyV1Field_DefenderRealtime => "LegacyV1Field.DefenderRealtime",
        ReportTextKey.LegacyV1Field_ProxyEnabled => "LegacyV1Field.ProxyEnabled",
        ReportTextKey.LegacyV1Field_HostsStatus => "LegacyV1Field.HostsStatus",
        ReportTextKey.LegacyV1Field_DnsServer => "LegacyV1Field.DnsServer",
        ReportTextKey.LegacyV1Field_SmartStatus => "LegacyV1Field.SmartStatus",
        ReportTextKey.LegacyV1Field_SmartPowerOnHours => "LegacyV1Field.SmartPowerOnHours",
        ReportTextKey.LegacyV1Field_SmartTotalWritten => "LegacyV1Field.SmartTotalWritten",
        ReportTextKey.LegacyV1Field_SmartWearSummary => "LegacyV1Field.SmartWearSummary",
        ReportTextKey.LegacyV1Field_SsdHealthHeadline => "LegacyV1Field.SsdHealthHeadline",
        ReportTextKey.LegacyV1Field_SmartUnsafeShutdowns => "LegacyV1Field.SmartUnsafeShutdowns",
        ReportTextKey.LegacyV1Field_SmartMediaErrors => "LegacyV1Field.SmartMediaErrors",
        ReportTextKey.LegacyV1Field_BenchDiskRead => "LegacyV1Field.BenchDiskRead",
        ReportTextKey.LegacyV1Field_BenchDiskWriteCache => "LegacyV1Field.BenchDiskWriteCache",
        ReportTextKey.LegacyV1Field_BenchDiskWriteReal => "LegacyV1Field.BenchDiskWriteReal",
        ReportTextKey.LegacyV1Field_BenchRamRead => "LegacyV1Field.BenchRamRead",
        ReportTextKey.LegacyV1Field_BenchRamWrite => "LegacyV1Field.BenchRamWrite",
        ReportTextKey.LegacyV1Field_SavedInfoNote => "LegacyV1Field.SavedInfoNote",
        ReportTextKey.AssessmentItem_required_cpu_identity_Title => "AssessmentItem.required_cpu_identity.Title",
        ReportTextKey.AssessmentItem_required_cpu_identity_Description => "AssessmentItem.required_cpu_identity.Description",
        ReportTextKey.AssessmentItem_required_memory_total_Title => "AssessmentItem.required_memory_total.Title",
        ReportTextKey.AssessmentItem_required_memory_total_Description => "AssessmentItem.required_memory_total.Description",
        ReportTextKey.AssessmentItem_required_storage_detected_Title => "AssessmentItem.required_storage_detected.Title",
        ReportTextKey.AssessmentItem_required_storage_detected_Description => "AssessmentItem.required_storage_detected.Description",
        ReportTextKey.AssessmentItem_required_storage_capacity_Title => "AssessmentItem.required_storage_capacity.Title",
        ReportTextKey.AssessmentItem_required_storage_capacity_Description => "AssessmentItem.required_storage_capacity.Description",
        ReportTextKey.AssessmentItem_required_smart_availability_Title => "AssessmentItem.required_smart_availability.Title",
        ReportTextKey.AssessmentItem_required_smart_availability_Description => "AssessmentItem.required_smart_availability.Description",
        ReportTextKey.AssessmentItem_required_smart_critical_Title => "AssessmentItem.required_smart_critical.Title",
        ReportTextKey.AssessmentItem_required_smart_critical_Description => "AssessmentItem.required_smart_critical.Description",
        ReportTextKey.AssessmentItem_smart_critical_warning_Title => "AssessmentItem.smart_critical_warning.Title",
        ReportTextKey.AssessmentItem_smart_critical_warning_Description => "AssessmentItem.smart_critical_warning.Description",
        ReportTextKey.AssessmentItem_smart_temp_warm_Title => "AssessmentItem.smart_temp_warm.Title",
        ReportTextKey.AssessmentItem_smart_temp_warm_Description => "AssessmentItem.smart_temp_warm.Description",
        ReportTextKey.AssessmentItem_smart_temp_smart_warn_Title => "AssessmentItem.smart_temp_smart_warn.Title",
        ReportTextKey.AssessmentItem_smart_temp_smart_warn_Description => "AssessmentItem.smart_temp_smart_warn.Description",
        ReportTextKey.AssessmentItem_smart_status_warning_Title => "AssessmentItem.smart_status_warning.Title",
        ReportTextKey.AssessmentItem_smart_status_warning_Description => "AssessmentItem.smart_status_warning.Description",
        ReportTextKey.AssessmentItem_ssd_health_consider_Title => "AssessmentItem.ssd_health_consider.Title",
        ReportTextKey.AssessmentItem_ssd_health_consider_Description => "AssessmentItem.ssd_health_consider.Description",
        ReportTextKey.AssessmentItem_ssd_health_watch_Title => "AssessmentItem.ssd_health_watch.Title",
        ReportTextKey.AssessmentItem_ssd_health_watch_Description => "AssessmentItem.ssd_health_watch.Description",
        ReportTextKey.AssessmentItem_smart_power_cycles_reference_Title => "AssessmentItem.smart_power_cycles_reference.Title",
        ReportTextKey.AssessmentItem_smart_power_cycles_reference_Description => "AssessmentItem.smart_power_cycles_reference.Description",
        ReportTextKey.AssessmentItem_comparison_no_previous_Title => "AssessmentItem.comparison_no_previous.Title",
        ReportTextKey.AssessmentItem_comparison_no_previous_Description => "AssessmentItem.comparison_no_previous.Description",
        ReportTextKey.AssessmentItem_comparison_failed_Title => "AssessmentItem.comparison_failed.Title",
        ReportTextKey.AssessmentItem_comparison_failed_Description => "AssessmentItem.comparison_failed.Description",
        ReportTextKey.AssessmentItem_info_max_boost_unverified_Title => "AssessmentItem.info_max_boost_unverified.Title",
        ReportTextKey.AssessmentItem_info_max_boost_unverified_Description => "AssessmentItem.info_max_boost_unverified.Description",
        ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Title => "AssessmentItem.info_cpu_base_clock_unverified.Title",
        ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Description => "AssessmentItem.info_cpu_base_clock_unverified.Description",
        ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Title => "AssessmentItem.info_nominal_tbw_missing.Title",
        ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Description => "AssessmentItem.info_nominal_tbw_missing.Description",
        ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Title => "AssessmentItem.info_pc_maker_max_memory_missing.Title",
        ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Description => "AssessmentItem.info_pc_maker_max_memory_missing.Description",
        ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Title => "AssessmentItem.info_cpu_spec_max_memory_missing.Title",
        ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Description => "AssessmentItem.info_cpu_spec_max_memory_missing.Description",
        ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Title => "AssessmentItem.warn_memory_bandwidth_below_spec.Title",
        ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Description => "AssessmentItem.warn_memory_bandwidth_below_spec.Description",
        ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Title => "AssessmentItem.info_cpu_temperature_missing.Title",
        ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Description => "AssessmentItem.info_cpu_temperature_missing.Description",
        ReportTextKey.AssessmentItem_info_cpu_usage_missing_Title => "AssessmentItem.info_cpu_usage_missing.Title",
        ReportTextKey.AssessmentItem_info_cpu_usage_missing_Description => "AssessmentItem.info_cpu_usage_missing.Description",
        ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Title => "AssessmentItem.info_supplement_fetch_failed.Title",
        ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Description => "AssessmentItem.info_supplement_fetch_failed.Description",
        ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Title => "AssessmentItem.Prefix.RulePackMixed.Title",
        ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Description => "AssessmentItem.Prefix.RulePackMixed.Description",
        ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Title => "AssessmentItem.Prefix.RulePackCpuTemp.Title",
        ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Description => "AssessmentItem.Prefix.RulePackCpuTemp.Description",
        ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Title => "AssessmentItem.Prefix.RulePackDiskTemp.Title",
        ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Description => "AssessmentItem.Prefix.RulePackDiskTemp.Description",
        ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Title => "AssessmentItem.Prefix.RulePackTotalWritten.Title",
        ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Description => "AssessmentItem.Prefix.RulePackTotalWritten.Description",
        ReportTextKey.CodeResolver_UnknownTitle => "CodeResolver.UnknownTitle",
        ReportTextKey.Format_CodeResolver_UnknownDescription => "Format.CodeResolver.UnknownDescription",
        ReportTextKey.Format_HardwareDetail_Source => "Format.HardwareDetail.Source",
        ReportTextKey.Format_HardwareDetail_Measurement => "Format.HardwareDetail.Measurement",
        ReportTextKey.HardwareDetail_Classification_Informational => "HardwareDetail.Classification.Informational",
        ReportTextKey.Csv_Row_CategoryEvaluationState => "Csv.Row.CategoryEvaluationState",
        ReportTextKey.Csv_Row_SectionAvailability => "Csv.Row.SectionAvailability",
        ReportTextKey.Warning_StoredComparisonSectionInvalid_Message => "Warning.StoredComparisonSectionInvalid.Message",
        ReportTextKey.Warning_StoredComparisonComparedAtInvalid_Message => "Warning.StoredComparisonComparedAtInvalid.Message",
        ReportTextKey.Format_Warning_StoredComparisonRowSkipped => "Format.Warning.StoredComparisonRowSkipped",
        ReportTextKey.Warning_PreviousSnapshotReferenceNotFound_Message => "Warning.PreviousSnapshotReferenceNotFound.Message",
        ReportTextKey.Common_Unknown => "Common.Unknown",
        ReportTextKey.Settings_ReportLanguage => "Settings.ReportLanguage",
        ReportTextKey.Settings_Language_Japanese => "Settings.Language.Japanese",
        ReportTextKey.Settings_Language_English => "Settings.Language.English",
        ReportTextKey.ExportResult_SavedDiagnostic => "ExportResult.SavedDiagnostic",
        ReportTextKey.ExportResult_SavedHistory => "ExportResult.SavedHistory",
        ReportTextKey.ExportResult_PartialSuccess => "ExportResult.PartialSuccess",
        ReportTextKey.ExportResult_SaveFailedAccess => "ExportResult.SaveFailedAccess",
        ReportTextKey.ExportResult_HistoryCreateFailed => "ExportResult.HistoryCreateFailed",
        ReportTextKey.ExportResult_HistorySourceFailed => "ExportResult.HistorySourceFailed",
        ReportTextKey.ExportResult_NoDiagnosticResult => "ExportResult.NoDiagnosticResult",
        ReportTextKey.ExportResult_PdfFontsMissing => "ExportResult.PdfFontsMissing",
        ReportTextKey.ExportResult_PdfFontLoadFailed => "ExportResult.PdfFontLoadFailed",
        ReportTextKey.ExportResult_PdfInsufficientData => "ExportResult.PdfInsufficientData",
        ReportTextKey.ExportResult_PdfGlyphFailed => "ExportResult.PdfGlyphFailed",
        ReportTextKey.Format_ExportResult_ProfileUnavailable => "Format.ExportResult.ProfileUnavailable",
        ReportTextKey.ExportResult_SaveFailedGeneric => "ExportResult.SaveFailedGeneric",
        ReportTextKey.ExportResult_SaveFailed => "ExportResult.SaveFailed",
        ReportTextKey.ExportResult_SaveFailedFontMissing => "ExportResult.SaveFailedFontMissing",
        ReportTextKey.ExportResult_SaveFailedFontLoad => "ExportResult.SaveFailedFontLoad",
        ReportTextKey.Format_ExportResult_SaveFailedPdfRender => "Format.ExportResult.SaveFailedPdfRender",
        ReportTextKey.ExportResult_SaveFailedAccessDenied => "ExportResult.SaveFailedAccessDenied",
        ReportTextKey.ExportResult_SaveFailedInvalidPath => "ExportResult.SaveFailedInvalidPath",
        ReportTextKey.ExportResult_SaveFailedFileExists => "ExportResult.SaveFailedFileExists",
        ReportTextKey.Format_ExportResult_SaveFailedPdfValidation => "Format.ExportResult.SaveFailedPdfValidation",
        ReportTextKey.Format_ExportResult_SaveFailedWithCode => "Format.ExportResult.SaveFailedWithCode",
        ReportTextKey.Format_ExportResult_SuccessFileLine => "Format.ExportResult.SuccessFileLine",
        ReportTextKey.Format_ExportResult_FailedFileLine => "Format.ExportResult.FailedFileLine",
        _ => throw new ArgumentOutOfRangeException(nameof(key), key, null)
    };

    /// <summary>
    /// Inverse of ToResourceKey. When resourceKey is exactly one of the strings listed below, it
    /// sets key to the matching member and returns true. Otherwise it sets key to default and
    /// returns false. It never throws, so a caller can test any string without a try/catch. For
    /// every member ToResourceKey handles, passing its string here returns true with that same
    /// member. For every string accepted here, ToResourceKey applied to the result gives back the
    /// identical string.
    /// </summary>
    internal static bool TryToReportTextKey(string resourceKey, out ReportTextKey key)
    {
        // Matching is exact and ordinal, so letter case, spacing and punctuation must all agree.
        // "Report.TitleSuffix" returns true. "report.titlesuffix", "Report.TitleSuffix " with a
        // trailing space, and "Report_TitleSuffix" in the enum's own spelling all fall through to
        // default. A null resourceKey matches no constant case and also reaches default, so null
        // and the empty string both give false rather than an exception. C# rejects duplicate case
        // labels, so each string appears at most once and no string can map to two members.
        switch (resourceKey)
        {
            // The two Report strings open the table. Every case below has the same shape: assign
            // key, then return true straight away. No case runs on into another, and the out
            // parameter is always set before the method returns.
            case "Report.TitleSuffix": key = ReportTextKey.Report_TitleSuffix; return true;
            // Trace for "Report.ProductName": the switch compares the input with the case labels
            // by value. On the hit, it writes Report_ProductName into key and returns true, so no
            // later case plays any part.
            case "Report.ProductName": key = ReportTextKey.Report_ProductName; return true;
            // Five Metadata strings map to members of the same name. They are separate from the
            // three MetadataMethod strings and from "Comparison.Metadata.PreviousDiagnosedAt"
            // further down. Only a match on the whole string selects any of them, so a prefix or
            // suffix test on a caller's side gives different results from this lookup.
            case "Metadata.DiagnosedAt": key = ReportTextKey.Metadata_DiagnosedAt; return true;
            case "Metadata.GeneratedAt": key = ReportTextKey.Metadata_GeneratedAt; return true;
            // "Metadata.SourceKind" is one key whose last segment names the SourceKind family
            // further down, but it resolves only to Metadata_SourceKind. The lookup never splits a
            // string on its dots or follows one segment into another family. For the same reason,
            // "Metadata.AssessmentMethod" and "Legacy.Banner.AssessmentMethod" are two unrelated
            // cases.
            case "Metadata.SourceKind": key = ReportTextKey.Metadata_SourceKind; return true;
            case "Metadata.AppVersion": key = ReportTextKey.Metadata_AppVersion; return true;
            case "Metadata.AssessmentMethod": key = ReportTextKey.Metadata_AssessmentMethod; return true;
            // Three Section strings. Each shares a word with one of the Format.Summary strings
            // that follow; for example, "Section.ConfirmationItems" and
            // "Format.SummaryConfirmationCount" both contain Confirmation. The lookup does not
            // relate the two: each string resolves only to its own member.
            case "Section.ConfirmationItems": key = ReportTextKey.Section_ConfirmationItems; return true;
            case "Section.UnconfirmedItems": key = ReportTextKey.Section_UnconfirmedItems; return true;
            case "Section.InformationalItems": key = ReportTextKey.Section_InformationalItems; return true;
            // In every Format key, the word Format comes first and the family name after it, as in
            // "Format.SummaryConfirmationCount" here or "Format.ExportResult.SuccessFileLine"
            // later. Grouping strings by their first segment therefore puts all Format keys
            // together, apart from the families their later segments name. The enum members follow
            // the same order, starting with Format_.
            case "Format.SummaryConfirmationCount": key = ReportTextKey.Format_SummaryConfirmationCount; return true;
            case "Format.SummaryUnconfirmedCount": key = ReportTextKey.Format_SummaryUnconfirmedCount; return true;
            case "Format.SummaryInformationalCount": key = ReportTextKey.Format_SummaryInformationalCount; return true;
            // Six PrimaryStatus strings: three plain statuses, and three under
            // PrimaryStatus.Explanation with the same suffixes Good, ReviewRecommended and
            // PartiallyUnverified. Only the extra Explanation segment tells them apart.
            // "PrimaryStatus.Good" returns PrimaryStatus_Good, while
            // "PrimaryStatus.Explanation.Good" returns PrimaryStatus_Explanation_Good. If that
            // segment is dropped when a status is added, the explanation string resolves to the
            // label's member.
            case "PrimaryStatus.Good": key = ReportTextKey.PrimaryStatus_Good; return true;
            case "PrimaryStatus.ReviewRecommended": key = ReportTextKey.PrimaryStatus_ReviewRecommended; return true;
            case "PrimaryStatus.PartiallyUnverified": key = ReportTextKey.PrimaryStatus_PartiallyUnverified; return true;
            case "PrimaryStatus.Explanation.Good": key = ReportTextKey.PrimaryStatus_Explanation_Good; return true;
            case "PrimaryStatus.Explanation.ReviewRecommended": key = ReportTextKey.PrimaryStatus_Explanation_ReviewRecommended; return true;
            case "PrimaryStatus.Explanation.PartiallyUnverified": key = ReportTextKey.PrimaryStatus_Explanation_PartiallyUnverified; return true;
            // Seven DisplayValue strings, each with its own member. Several read alike, such as
            // NotAcquired, NotMeasured, Unavailable and MeasurementUnavailable, but none of them
            // is treated as equal to another. "DisplayValue.Unavailable",
            // "CategoryEvaluation.Unavailable" and "Availability.Unavailable" resolve to three
            // different members, because the whole string is compared, family segment included.
            case "DisplayValue.NotAcquired": key = ReportTextKey.DisplayValue_NotAcquired; return true;
            case "DisplayValue.NotMeasured": key = ReportTextKey.DisplayValue_NotMeasured; return true;
            case "DisplayValue.None": key = ReportTextKey.DisplayValue_None; return true;
            // "DisplayValue.None" is an ordinary key whose suffix is the literal word None. It
            // maps to DisplayValue_None like any other case and has no link to the default value
            // written into key when the lookup fails.
            case "DisplayValue.Unavailable": key = ReportTextKey.DisplayValue_Unavailable; return true;
            case "DisplayValue.NotUsable": key = ReportTextKey.DisplayValue_NotUsable; return true;
            case "DisplayValue.MeasurementUnavailable": key = ReportTextKey.DisplayValue_MeasurementUnavailable; return true;
            case "DisplayValue.NoSavedInformation": key = ReportTextKey.DisplayValue_NoSavedInformation; return true;
            // This single Legacy.Detail string sits among the display values in both tables, away
            // from the other Legacy strings below. String cases are matched by value, so where a
            // case sits in the switch has no effect on the result. Moving cases or regrouping them
            // changes nothing a caller sees.
            case "Legacy.Detail.SavedInfoDescription": key = ReportTextKey.Legacy_Detail_SavedInfoDescription; return true;
            // Six CategoryEvaluation strings. Three suffixes, Good, ReviewRecommended and
            // PartiallyUnverified, repeat the PrimaryStatus ones, and NotEvaluated, Unavailable
            // and Informational are added. The family segment decides the member, so
            // "CategoryEvaluation.Good" gives CategoryEvaluation_Good and never
            // PrimaryStatus_Good.
            case "CategoryEvaluation.Good": key = ReportTextKey.CategoryEvaluation_Good; return true;
            case "CategoryEvaluation.ReviewRecommended": key = ReportTextKey.CategoryEvaluation_ReviewRecommended; return true;
            case "CategoryEvaluation.PartiallyUnverified": key = ReportTextKey.CategoryEvaluation_PartiallyUnverified; return true;
            case "CategoryEvaluation.NotEvaluated": key = ReportTextKey.CategoryEvaluation_NotEvaluated; return true;
            case "CategoryEvaluation.Unavailable": key = ReportTextKey.CategoryEvaluation_Unavailable; return true;
            case "CategoryEvaluation.Informational": key = ReportTextKey.CategoryEvaluation_Informational; return true;
            // Ten Category strings: two whose suffixes begin with NotEvaluated, then eight with
            // single-word suffixes from Hardware to OfficialSpecifications.
            // "Category.NotEvaluatedLabel" and "CategoryEvaluation.NotEvaluated" are unrelated
            // cases. The shorter segment Category is not matched as a prefix of
            // CategoryEvaluation, because every comparison covers the full string.
            case "Category.NotEvaluatedLabel": key = ReportTextKey.Category_NotEvaluatedLabel; return true;
            case "Category.NotEvaluatedExplanation": key = ReportTextKey.Category_NotEvaluatedExplanation; return true;
            case "Category.Hardware": key = ReportTextKey.Category_Hardware; return true;
            case "Category.Windows": key = ReportTextKey.Category_Windows; return true;
            case "Category.License": key = ReportTextKey.Category_License; return true;
            case "Category.Security": key = ReportTextKey.Category_Security; return true;
            case "Category.Network": key = ReportTextKey.Category_Network; return true;
            case "Category.BasicPerformance": key = ReportTextKey.Category_BasicPerformance; return true;
            case "Category.Smart": key = ReportTextKey.Category_Smart; return true;
            case "Category.OfficialSpecifications": key = ReportTextKey.Category_OfficialSpecifications; return true;
            // Three MetadataMethod strings, with the suffixes Live, HistoricalV2 and Legacy. The
            // three SourceKind strings that follow use LiveSession, SnapshotV2 and LegacyV1.
            // Because the suffixes differ between the two families, a suffix from one family put
            // under the other, such as "SourceKind.Live" or "MetadataMethod.LegacyV1", matches no
            // case and returns false.
            case "MetadataMethod.Live": key = ReportTextKey.MetadataMethod_Live; return true;
            case "MetadataMethod.HistoricalV2": key = ReportTextKey.MetadataMethod_HistoricalV2; return true;
            case "MetadataMethod.Legacy": key = ReportTextKey.MetadataMethod_Legacy; return true;
            // The V1 and V2 in these suffixes are part of the literal text.
            // "SourceKind.SnapshotV2" resolves, but "SourceKind.Snapshotv2" and
            // "SourceKind.SnapshotV02" do not. No normalisation of digits or letter case happens
            // before the comparison.
            case "SourceKind.LiveSession": key = ReportTextKey.SourceKind_LiveSession; return true;
            case "SourceKind.SnapshotV2": key = ReportTextKey.SourceKind_SnapshotV2; return true;
            case "SourceKind.LegacyV1": key = ReportTextKey.SourceKind_LegacyV1; return true;
            // Ten strings make up the Legacy family: nine start with Legacy and one with Format.
            // "Legacy.Banner.SavedStatus" and "Format.LegacyBannerSavedStatus" are separate
            // entries with separate members. The Format string joins Legacy, Banner and
            // SavedStatus into one segment, so neither string can be built from the other by
            // adding or removing dots.
            case "Legacy.SectionHeading": key = ReportTextKey.Legacy_SectionHeading; return true;
            case "Legacy.StoredDetailsHeading": key = ReportTextKey.Legacy_StoredDetailsHeading; return true;
            case "Legacy.Banner.HistoryFormat": key = ReportTextKey.Legacy_Banner_HistoryFormat; return true;
            case "Legacy.Banner.HistoryFormatValue": key = ReportTextKey.Legacy_Banner_HistoryFormatValue; return true;
            case "Legacy.Banner.AssessmentMethod": key = ReportTextKey.Legacy_Banner_AssessmentMethod; return true;
            case "Legacy.Banner.SavedStatus": key = ReportTextKey.Legacy_Banner_SavedStatus; return true;
            case "Format.LegacyBannerSavedStatus": key = ReportTextKey.Format_LegacyBannerSavedStatus; return true;
            case "Legacy.Banner.ReevaluationNotice": key = ReportTextKey.Legacy_Banner_ReevaluationNotice; return true;
            // Legacy.Status has only Good and ReviewRecommended, while PrimaryStatus and
            // CategoryEvaluation also have PartiallyUnverified.
            // "Legacy.Status.PartiallyUnverified" is not listed and returns false with key set to
            // default.
            case "Legacy.Status.Good": key = ReportTextKey.Legacy_Status_Good; return true;
            case "Legacy.Status.ReviewRecommended": key = ReportTextKey.Legacy_Status_ReviewRecommended; return true;
            // Eleven strings split between Comparison.Live (five) and Comparison.Historical (six).
            // The two sets are not parallel. Historical has SucceededStoredInvalid and Live has no
            // counterpart, so "Comparison.Live.SucceededStoredInvalid" returns false. A string
            // built by swapping Live for Historical, or the reverse, resolves only when the target
            // family lists that exact suffix.
            case "Comparison.Live.SucceededHeading": key = ReportTextKey.Comparison_Live_SucceededHeading; return true;
            case "Comparison.Live.NoPreviousHeading": key = ReportTextKey.Comparison_Live_NoPreviousHeading; return true;
            case "Comparison.Live.FailedHeading": key = ReportTextKey.Comparison_Live_FailedHeading; return true;
            case "Comparison.Live.FailedExplanation": key = ReportTextKey.Comparison_Live_FailedExplanation; return true;
            case "Comparison.Live.NoPreviousExplanation": key = ReportTextKey.Comparison_Live_NoPreviousExplanation; return true;
            case "Comparison.Historical.SucceededHeading": key = ReportTextKey.Comparison_Historical_SucceededHeading; return true;
            case "Comparison.Historical.NoPreviousHeading": key = ReportTextKey.Comparison_Historical_NoPreviousHeading; return true;
            case "Comparison.Historical.FailedHeading": key = ReportTextKey.Comparison_Historical_FailedHeading; return true;
            case "Comparison.Historical.SucceededStoredInvalid": key = ReportTextKey.Comparison_Historical_SucceededStoredInvalid; return true;
            case "Comparison.Historical.FailedExplanation": key = ReportTextKey.Comparison_Historical_FailedExplanation; return true;
            case "Comparison.Historical.NoPreviousExplanation": key = ReportTextKey.Comparison_Historical_NoPreviousExplanation; return true;
            // Fourteen further Comparison strings: two under Comparison.Metadata, one notice
            // directly under Comparison, and three Field entries, PreviousValue, CurrentValue and
            // Delta. Then come the key Format.ComparisonFieldStatus and seven more Field entries.
            // Every one of them resolves only through its full text, so
            // "Comparison.DriveIdentityChangeNotice" and "Comparison.Field.SystemDriveIdentity"
            // have no link here despite the shared words.
            case "Comparison.Metadata.PreviousDiagnosedAt": key = ReportTextKey.Comparison_Metadata_PreviousDiagnosedAt; return true;
            case "Comparison.Metadata.PreviousSnapshotId": key = ReportTextKey.Comparison_Metadata_PreviousSnapshotId; return true;
            case "Comparison.DriveIdentityChangeNotice": key = ReportTextKey.Comparison_DriveIdentityChangeNotice; return true;
            case "Comparison.Field.PreviousValue": key = ReportTextKey.Comparison_Field_PreviousValue; return true;
            case "Comparison.Field.CurrentValue": key = ReportTextKey.Comparison_Field_CurrentValue; return true;
            case "Comparison.Field.Delta": key = ReportTextKey.Comparison_Field_Delta; return true;
            case "Format.ComparisonFieldStatus": key = ReportTextKey.Format_ComparisonFieldStatus; return true;
            case "Comparison.Field.SystemDriveIdentity": key = ReportTextKey.Comparison_Field_SystemDriveIdentity; return true;
            // The same quantity can have up to four unrelated spellings.
            // "Comparison.Field.SmartPowerOnHours", "HardwareDetail.Label.PowerOnHours",
            // "LegacySmart.Label.PowerOnHours" and "LegacyV1Field.SmartPowerOnHours" each resolve
            // to a different member, and an edit to one leaves the other three untouched.
            case "Comparison.Field.SmartPowerOnHours": key = ReportTextKey.Comparison_Field_SmartPowerOnHours; return true;
            case "Comparison.Field.SmartPowerCycleCount": key = ReportTextKey.Comparison_Field_SmartPowerCycleCount; return true;
            case "Comparison.Field.SmartUnsafeShutdownCount": key = ReportTextKey.Comparison_Field_SmartUnsafeShutdownCount; return true;
            case "Comparison.Field.SmartMediaErrorCount": key = ReportTextKey.Comparison_Field_SmartMediaErrorCount; return true;
            case "Comparison.Field.SmartTotalWrittenBytes": key = ReportTextKey.Comparison_Field_SmartTotalWrittenBytes; return true;
            case "Comparison.Field.SmartPercentageUsed": key = ReportTextKey.Comparison_Field_SmartPercentageUsed; return true;
            // Ten FieldComparison strings, each with its own member. The family name reverses the
            // word order of Comparison.Field: "FieldComparison.Unchanged" is listed, while
            // "Comparison.Field.Unchanged" is not and returns false. Unchanged, Increased and
            // Decreased appear nowhere else, so they resolve only under this family.
            case "FieldComparison.Unchanged": key = ReportTextKey.FieldComparison_Unchanged; return true;
            case "FieldComparison.Increased": key = ReportTextKey.FieldComparison_Increased; return true;
            case "FieldComparison.Decreased": key = ReportTextKey.FieldComparison_Decreased; return true;
            case "FieldComparison.CurrentValueUnavailable": key = ReportTextKey.FieldComparison_CurrentValueUnavailable; return true;
            case "FieldComparison.PreviousValueUnavailable": key = ReportTextKey.FieldComparison_PreviousValueUnavailable; return true;
            case "FieldComparison.NotComparable": key = ReportTextKey.FieldComparison_NotComparable; return true;
            case "FieldComparison.DriveIdentityChanged": key = ReportTextKey.FieldComparison_DriveIdentityChanged; return true;
            // CounterResetOrSourceChanged is one suffix, not two keys, so
            // "FieldComparison.CounterReset" on its own returns false. InvalidCurrentValue and
            // CurrentValueUnavailable are likewise two separate strings with two separate members,
            // as are InvalidPreviousValue and PreviousValueUnavailable.
            case "FieldComparison.CounterResetOrSourceChanged": key = ReportTextKey.FieldComparison_CounterResetOrSourceChanged; return true;
            case "FieldComparison.InvalidCurrentValue": key = ReportTextKey.FieldComparison_InvalidCurrentValue; return true;
            case "FieldComparison.InvalidPreviousValue": key = ReportTextKey.FieldComparison_InvalidPreviousValue; return true;
            // Only two Availability strings exist, Unavailable and Unsupported. Any other suffix
            // under Availability returns false and leaves key at the enum's default value, which a
            // caller must not read as a match.
            case "Availability.Unavailable": key = ReportTextKey.Availability_Unavailable; return true;
            case "Availability.Unsupported": key = ReportTextKey.Availability_Unsupported; return true;
            // Thirty-three HardwareDetail strings in four groups: sixteen under Label, fourteen
            // under Desc, two under Value and one under Measurement. Label and Desc are not paired
            // one to one. Label has PowerCycles, PowerOnHours, CpuSpecMaxMemory and
            // PcMakerMaxMemory, among others, with no Desc of the same name. Desc has SsdHistory,
            // OfficialBaseClockPending and CpuSpecMaxMemoryPending, among others, with no Label of
            // that name.
            case "HardwareDetail.Label.SmartReportStatus": key = ReportTextKey.HardwareDetail_Label_SmartReportStatus; return true;
            case "HardwareDetail.Label.WmiReportedClock": key = ReportTextKey.HardwareDetail_Label_WmiReportedClock; return true;
            case "HardwareDetail.Label.OfficialBaseClock": key = ReportTextKey.HardwareDetail_Label_OfficialBaseClock; return true;
            case "HardwareDetail.Label.OfficialBoostClock": key = ReportTextKey.HardwareDetail_Label_OfficialBoostClock; return true;
            case "HardwareDetail.Label.CpuTemperature": key = ReportTextKey.HardwareDetail_Label_CpuTemperature; return true;
            case "HardwareDetail.Label.SystemTemperatureReference": key = ReportTextKey.HardwareDetail_Label_SystemTemperatureReference; return true;
            case "HardwareDetail.Label.SsdTemperature": key = ReportTextKey.HardwareDetail_Label_SsdTemperature; return true;
            case "HardwareDetail.Label.TotalWritten": key = ReportTextKey.HardwareDetail_Label_TotalWritten; return true;
            // Similar quantities are spelled differently in each family:
            // "HardwareDetail.Label.PowerCycles" and "LegacySmart.Label.PowerCycles" end in
            // PowerCycles, while "Comparison.Field.SmartPowerCycleCount" ends in PowerCycleCount.
            // A suffix copied from one family to another is not a valid key unless that exact
            // string appears as a case.
            case "HardwareDetail.Label.PowerCycles": key = ReportTextKey.HardwareDetail_Label_PowerCycles; return true;
            case "HardwareDetail.Label.PowerOnHours": key = ReportTextKey.HardwareDetail_Label_PowerOnHours; return true;
            case "HardwareDetail.Label.UnsafeShutdowns": key = ReportTextKey.HardwareDetail_Label_UnsafeShutdowns; return true;
            case "HardwareDetail.Label.MediaErrors": key = ReportTextKey.HardwareDetail_Label_MediaErrors; return true;
            case "HardwareDetail.Label.PercentageUsed": key = ReportTextKey.HardwareDetail_Label_PercentageUsed; return true;
            case "HardwareDetail.Label.CpuSpecMaxMemory": key = ReportTextKey.HardwareDetail_Label_CpuSpecMaxMemory; return true;
            case "HardwareDetail.Label.PcMakerMaxMemory": key = ReportTextKey.HardwareDetail_Label_PcMakerMaxMemory; return true;
            case "HardwareDetail.Label.BiosMaxMemory": key = ReportTextKey.HardwareDetail_Label_BiosMaxMemory; return true;
            // Desc suffixes do not always repeat the Label suffix.
            // "HardwareDetail.Label.WmiReportedClock" sits beside "HardwareDetail.Desc.WmiClock",
            // and "HardwareDetail.Label.OfficialBoostClock" beside
            // "HardwareDetail.Desc.OfficialBoost". Building a description key from a label key by
            // replacing Label with Desc therefore gives a string that returns false for these two.
            case "HardwareDetail.Desc.WmiClock": key = ReportTextKey.HardwareDetail_Desc_WmiClock; return true;
            case "HardwareDetail.Desc.OfficialBaseClockPending": key = ReportTextKey.HardwareDetail_Desc_OfficialBaseClockPending; return true;
            case "HardwareDetail.Desc.OfficialBoost": key = ReportTextKey.HardwareDetail_Desc_OfficialBoost; return true;
            case "HardwareDetail.Desc.CpuTemperatureSingle": key = ReportTextKey.HardwareDetail_Desc_CpuTemperatureSingle; return true;
            case "HardwareDetail.Desc.SystemTemperatureReference": key = ReportTextKey.HardwareDetail_Desc_SystemTemperatureReference; return true;
            case "HardwareDetail.Desc.SsdTemperature": key = ReportTextKey.HardwareDetail_Desc_SsdTemperature; return true;
            case "HardwareDetail.Desc.TotalWritten": key = ReportTextKey.HardwareDetail_Desc_TotalWritten; return true;
            case "HardwareDetail.Desc.SsdHistory": key = ReportTextKey.HardwareDetail_Desc_SsdHistory; return true;
            case "HardwareDetail.Desc.UnsafeShutdowns": key = ReportTextKey.HardwareDetail_Desc_UnsafeShutdowns; return true;
            case "HardwareDetail.Desc.MediaErrors": key = ReportTextKey.HardwareDetail_Desc_MediaErrors; return true;
            case "HardwareDetail.Desc.PercentageUsed": key = ReportTextKey.HardwareDetail_Desc_PercentageUsed; return true;
            case "HardwareDetail.Desc.BiosMaxMemory": key = ReportTextKey.HardwareDetail_Desc_BiosMaxMemory; return true;
            case "HardwareDetail.Desc.SmartReportStatus": key = ReportTextKey.HardwareDetail_Desc_SmartReportStatus; return true;
            case "HardwareDetail.Desc.CpuSpecMaxMemoryPending": key = ReportTextKey.HardwareDetail_Desc_CpuSpecMaxMemoryPending; return true;
            // The two Value strings end in Unconfirmed, and the one Measurement string ends in
            // SingleReading. The separate "Format.HardwareDetail.Source" and
            // "Format.HardwareDetail.Measurement" further down are not part of this group. They
            // resolve to Format_ members, so "HardwareDetail.Measurement.SingleReading" and
            // "Format.HardwareDetail.Measurement" stay unrelated.
            case "HardwareDetail.Value.OfficialBaseClockUnconfirmed": key = ReportTextKey.HardwareDetail_Value_OfficialBaseClockUnconfirmed; return true;
            case "HardwareDetail.Value.CpuSpecMaxMemoryUnconfirmed": key = ReportTextKey.HardwareDetail_Value_CpuSpecMaxMemoryUnconfirmed; return true;
            case "HardwareDetail.Measurement.SingleReading": key = ReportTextKey.HardwareDetail_Measurement_SingleReading; return true;
            // Seven LegacySmart strings, all under Label. Three suffixes, PowerOnHours,
            // PowerCycles and TotalWritten, also appear under HardwareDetail.Label.
            // "LegacySmart.Label.TotalWritten" and "HardwareDetail.Label.TotalWritten" are still
            // distinct cases with distinct members, kept apart only by the first segment.
            case "LegacySmart.Label.Temperature": key = ReportTextKey.LegacySmart_Label_Temperature; return true;
            case "LegacySmart.Label.PowerOnHours": key = ReportTextKey.LegacySmart_Label_PowerOnHours; return true;
            case "LegacySmart.Label.PowerCycles": key = ReportTextKey.LegacySmart_Label_PowerCycles; return true;
            case "LegacySmart.Label.TotalWritten": key = ReportTextKey.LegacySmart_Label_TotalWritten; return true;
            case "LegacySmart.Label.WearSummary": key = ReportTextKey.LegacySmart_Label_WearSummary; return true;
            case "LegacySmart.Label.SsdHealthHeadline": key = ReportTextKey.LegacySmart_Label_SsdHealthHeadline; return true;
            case "LegacySmart.Label.Status": key = ReportTextKey.LegacySmart_Label_Status; return true;
            // Thirty-five SystemInfoField strings. The LegacyV1Field group after it also has
            // thirty-five, but the two sets of suffixes differ. OsInstallDate, LastBoot, Uptime,
            // LicenseDesc, LicenseChannel, WindowsFirewall, SmartScreen, DnsMode, ProxyAddress and
            // both OfficialSpec entries appear only here. Equal counts therefore do not mean the
            // families line up.
            case "SystemInfoField.CpuName": key = ReportTextKey.SystemInfoField_CpuName; return true;
            case "SystemInfoField.CpuCores": key = ReportTextKey.SystemInfoField_CpuCores; return true;
            case "SystemInfoField.RamTotal": key = ReportTextKey.SystemInfoField_RamTotal; return true;
            case "SystemInfoField.RamSpec": key = ReportTextKey.SystemInfoField_RamSpec; return true;
            case "SystemInfoField.DiskModel": key = ReportTextKey.SystemInfoField_DiskModel; return true;
            case "SystemInfoField.DiskTotal": key = ReportTextKey.SystemInfoField_DiskTotal; return true;
            case "SystemInfoField.DiskInterface": key = ReportTextKey.SystemInfoField_DiskInterface; return true;
            case "SystemInfoField.OsName": key = ReportTextKey.SystemInfoField_OsName; return true;
            case "SystemInfoField.OsBuild": key = ReportTextKey.SystemInfoField_OsBuild; return true;
            case "SystemInfoField.BiosVersion": key = ReportTextKey.SystemInfoField_BiosVersion; return true;
            case "SystemInfoField.OsInstallDate": key = ReportTextKey.SystemInfoField_OsInstallDate; return true;
            case "SystemInfoField.LastBoot": key = ReportTextKey.SystemInfoField_LastBoot; return true;
            case "SystemInfoField.Uptime": key = ReportTextKey.SystemInfoField_Uptime; return true;
            // SystemInfoField has four License suffixes, Status, Type, Desc and Channel, while
            // LegacyV1Field has only Status and Type. "LegacyV1Field.LicenseDesc" returns false.
            // "Category.License" is yet another key, resolving to Category_License whatever any
            // License field resolves to.
            case "SystemInfoField.LicenseStatus": key = ReportTextKey.SystemInfoField_LicenseStatus; return true;
            case "SystemInfoField.LicenseType": key = ReportTextKey.SystemInfoField_LicenseType; return true;
            case "SystemInfoField.LicenseDesc": key = ReportTextKey.SystemInfoField_LicenseDesc; return true;
            case "SystemInfoField.LicenseChannel": key = ReportTextKey.SystemInfoField_LicenseChannel; return true;
            case "SystemInfoField.DefenderStatus": key = ReportTextKey.SystemInfoField_DefenderStatus; return true;
            case "SystemInfoField.DefenderRealtime": key = ReportTextKey.SystemInfoField_DefenderRealtime; return true;
            // DefenderStatus, DefenderRealtime, SecureBoot and TpmVersion exist in both field
            // families, but WindowsFirewall and SmartScreen exist only here. The same split holds
            // in the network group that follows: DnsServer, ProxyEnabled and HostsStatus occur in
            // both families, while DnsMode and ProxyAddress occur only under SystemInfoField.
            case "SystemInfoField.WindowsFirewall": key = ReportTextKey.SystemInfoField_WindowsFirewall; return true;
            case "SystemInfoField.SecureBoot": key = ReportTextKey.SystemInfoField_SecureBoot; return true;
            case "SystemInfoField.TpmVersion": key = ReportTextKey.SystemInfoField_TpmVersion; return true;
            case "SystemInfoField.SmartScreen": key = ReportTextKey.SystemInfoField_SmartScreen; return true;
            case "SystemInfoField.DnsServer": key = ReportTextKey.SystemInfoField_DnsServer; return true;
            case "SystemInfoField.DnsMode": key = ReportTextKey.SystemInfoField_DnsMode; return true;
            case "SystemInfoField.ProxyEnabled": key = ReportTextKey.SystemInfoField_ProxyEnabled; return true;
            case "SystemInfoField.ProxyAddress": key = ReportTextKey.SystemInfoField_ProxyAddress; return true;
            case "SystemInfoField.HostsStatus": key = ReportTextKey.SystemInfoField_HostsStatus; return true;
            // The five Bench suffixes, DiskRead, DiskWriteCache, DiskWriteReal, RamRead and
            // RamWrite, are spelled the same under LegacyV1Field. For these five, turning a
            // SystemInfoField string into a LegacyV1Field one by swapping the first segment still
            // gives a key that resolves. For OsInstallDate the same swap gives
            // "LegacyV1Field.OsInstallDate", which returns false.
            case "SystemInfoField.BenchDiskRead": key = ReportTextKey.SystemInfoField_BenchDiskRead; return true;
            case "SystemInfoField.BenchDiskWriteCache": key = ReportTextKey.SystemInfoField_BenchDiskWriteCache; return true;
            case "SystemInfoField.BenchDiskWriteReal": key = ReportTextKey.SystemInfoField_BenchDiskWriteReal; return true;
            case "SystemInfoField.BenchRamRead": key = ReportTextKey.SystemInfoField_BenchRamRead; return true;
            case "SystemInfoField.BenchRamWrite": key = ReportTextKey.SystemInfoField_BenchRamWrite; return true;
            case "SystemInfoField.OfficialSpecStorage": key = ReportTextKey.SystemInfoField_OfficialSpecStorage; return true;
            case "SystemInfoField.OfficialSpecMemory": key = ReportTextKey.SystemInfoField_OfficialSpecMemory; return true;
            // Thirty-five LegacyV1Field strings. Suffixes found only here include SsdBusType,
            // PcMaker, PcModel, the Smart entries and SavedInfoNote. "LegacyV1Field.PcMaker"
            // resolves, while "SystemInfoField.PcMaker" has no case and returns false.
            case "LegacyV1Field.CpuName": key = ReportTextKey.LegacyV1Field_CpuName; return true;
            case "LegacyV1Field.CpuCores": key = ReportTextKey.LegacyV1Field_CpuCores; return true;
            case "LegacyV1Field.RamTotal": key = ReportTextKey.LegacyV1Field_RamTotal; return true;
            case "LegacyV1Field.RamSpec": key = ReportTextKey.LegacyV1Field_RamSpec; return true;
            case "LegacyV1Field.DiskModel": key = ReportTextKey.LegacyV1Field_DiskModel; return true;
            case "LegacyV1Field.DiskTotal": key = ReportTextKey.LegacyV1Field_DiskTotal; return true;
            case "LegacyV1Field.DiskInterface": key = ReportTextKey.LegacyV1Field_DiskInterface; return true;
            case "LegacyV1Field.SsdBusType": key = ReportTextKey.LegacyV1Field_SsdBusType; return true;
            case "LegacyV1Field.PcMaker": key = ReportTextKey.LegacyV1Field_PcMaker; return true;
            case "LegacyV1Field.PcModel": key = ReportTextKey.LegacyV1Field_PcModel; return true;
            case "LegacyV1Field.OsName": key = ReportTextKey.LegacyV1Field_OsName; return true;
            case "LegacyV1Field.OsBuild": key = ReportTextKey.LegacyV1Field_OsBuild; return true;
            case "LegacyV1Field.BiosVersion": key = ReportTextKey.LegacyV1Field_BiosVersion; return true;
            case "LegacyV1Field.LicenseStatus": key = ReportTextKey.LegacyV1Field_LicenseStatus; return true;
            case "LegacyV1Field.LicenseType": key = ReportTextKey.LegacyV1Field_LicenseType; return true;
            case "LegacyV1Field.SecureBoot": key = ReportTextKey.LegacyV1Field_SecureBoot; return true;
            case "LegacyV1Field.TpmVersion": key = ReportTextKey.LegacyV1Field_TpmVersion; return true;
            case "LegacyV1Field.DefenderStatus": key = ReportTextKey.LegacyV1Field_DefenderStatus; return true;
            case "LegacyV1Field.DefenderRealtime": key = ReportTextKey.LegacyV1Field_DefenderRealtime; return true;
            case "LegacyV1Field.ProxyEnabled": key = ReportTextKey.LegacyV1Field_ProxyEnabled; return true;
            case "LegacyV1Field.HostsStatus": key = ReportTextKey.LegacyV1Field_HostsStatus; return true;
            case "LegacyV1Field.DnsServer": key = ReportTextKey.LegacyV1Field_DnsServer; return true;
            // In this family the SMART-related suffixes carry Smart inside a single segment, as in
            // "LegacyV1Field.SmartPowerOnHours". LegacySmart instead uses a separate Label
            // segment, as in "LegacySmart.Label.PowerOnHours". Both resolve, to different members.
            // SsdHealthHeadline exists in both families, as "LegacyV1Field.SsdHealthHeadline" and
            // "LegacySmart.Label.SsdHealthHeadline".
            case "LegacyV1Field.SmartStatus": key = ReportTextKey.LegacyV1Field_SmartStatus; return true;
            case "LegacyV1Field.SmartPowerOnHours": key = ReportTextKey.LegacyV1Field_SmartPowerOnHours; return true;
            case "LegacyV1Field.SmartTotalWritten": key = ReportTextKey.LegacyV1Field_SmartTotalWritten; return true;
            case "LegacyV1Field.SmartWearSummary": key = ReportTextKey.LegacyV1Field_SmartWearSummary; return true;
            case "LegacyV1Field.SsdHealthHeadline": key = ReportTextKey.LegacyV1Field_SsdHealthHeadline; return true;
            case "LegacyV1Field.SmartUnsafeShutdowns": key = ReportTextKey.LegacyV1Field_SmartUnsafeShutdowns; return true;
            case "LegacyV1Field.SmartMediaErrors": key = ReportTextKey.LegacyV1Field_SmartMediaErrors; return true;
            case "LegacyV1Field.BenchDiskRead": key = ReportTextKey.LegacyV1Field_BenchDiskRead; return true;
            case "LegacyV1Field.BenchDiskWriteCache": key = ReportTextKey.LegacyV1Field_BenchDiskWriteCache; return true;
            case "LegacyV1Field.BenchDiskWriteReal": key = ReportTextKey.LegacyV1Field_BenchDiskWriteReal; return true;
            case "LegacyV1Field.BenchRamRead": key = ReportTextKey.LegacyV1Field_BenchRamRead; return true;
            case "LegacyV1Field.BenchRamWrite": key = ReportTextKey.LegacyV1Field_BenchRamWrite; return true;
            // "LegacyV1Field.SavedInfoNote", "Legacy.Detail.SavedInfoDescription" and
            // "DisplayValue.NoSavedInformation" are three separate keys that share only a theme in
            // their names. Each resolves to its own member, and none is used as a fallback for the
            // others.
            case "LegacyV1Field.SavedInfoNote": key = ReportTextKey.LegacyV1Field_SavedInfoNote; return true;
            // Forty-eight AssessmentItem strings form twenty-four Title and Description pairs; in
            // each pair the two cases sit together, Title first. The middle segment keeps its
            // underscores and lower case. "AssessmentItem.required_cpu_identity.Title" resolves to
            // AssessmentItem_required_cpu_identity_Title. Writing the same id as
            // "AssessmentItem.RequiredCpuIdentity.Title" or
            // "AssessmentItem.required.cpu.identity.Title" returns false.
            case "AssessmentItem.required_cpu_identity.Title": key = ReportTextKey.AssessmentItem_required_cpu_identity_Title; return true;
            case "AssessmentItem.required_cpu_identity.Description": key = ReportTextKey.AssessmentItem_required_cpu_identity_Description; return true;
            case "AssessmentItem.required_memory_total.Title": key = ReportTextKey.AssessmentItem_required_memory_total_Title; return true;
            case "AssessmentItem.required_memory_total.Description": key = ReportTextKey.AssessmentItem_required_memory_total_Description; return true;
            case "AssessmentItem.required_storage_detected.Title": key = ReportTextKey.AssessmentItem_required_storage_detected_Title; return true;
            case "AssessmentItem.required_storage_detected.Description": key = ReportTextKey.AssessmentItem_required_storage_detected_Description; return true;
            case "AssessmentItem.required_storage_capacity.Title": key = ReportTextKey.AssessmentItem_required_storage_capacity_Title; return true;
            case "AssessmentItem.required_storage_capacity.Description": key = ReportTextKey.AssessmentItem_required_storage_capacity_Description; return true;
            case "AssessmentItem.required_smart_availability.Title": key = ReportTextKey.AssessmentItem_required_smart_availability_Title; return true;
            case "AssessmentItem.required_smart_availability.Description": key = ReportTextKey.AssessmentItem_required_smart_availability_Description; return true;
            case "AssessmentItem.required_smart_critical.Title": key = ReportTextKey.AssessmentItem_required_smart_critical_Title; return true;
            case "AssessmentItem.required_smart_critical.Description": key = ReportTextKey.AssessmentItem_required_smart_critical_Description; return true;
            // After the six ids that start with required_, the ids use other lead words: smart_,
            // ssd_, comparison_, info_ and warn_. The lead word is part of the literal id.
            // "AssessmentItem.smart_critical_warning.Title" and
            // "AssessmentItem.required_smart_critical.Title" are therefore two unrelated cases
            // even though both mention smart and critical.
            case "AssessmentItem.smart_critical_warning.Title": key = ReportTextKey.AssessmentItem_smart_critical_warning_Title; return true;
            case "AssessmentItem.smart_critical_warning.Description": key = ReportTextKey.AssessmentItem_smart_critical_warning_Description; return true;
            case "AssessmentItem.smart_temp_warm.Title": key = ReportTextKey.AssessmentItem_smart_temp_warm_Title; return true;
            case "AssessmentItem.smart_temp_warm.Description": key = ReportTextKey.AssessmentItem_smart_temp_warm_Description; return true;
            // The id smart_temp_smart_warn shows why the string cannot be rebuilt from the enum
            // name. Splitting AssessmentItem_smart_temp_smart_warn_Title on underscores gives six
            // parts, with nothing marking where the family ends, where the id ends and where Title
            // begins. Only this explicit case says that the dots go after AssessmentItem and
            // before Title.
            case "AssessmentItem.smart_temp_smart_warn.Title": key = ReportTextKey.AssessmentItem_smart_temp_smart_warn_Title; return true;
            case "AssessmentItem.smart_temp_smart_warn.Description": key = ReportTextKey.AssessmentItem_smart_temp_smart_warn_Description; return true;
            case "AssessmentItem.smart_status_warning.Title": key = ReportTextKey.AssessmentItem_smart_status_warning_Title; return true;
            case "AssessmentItem.smart_status_warning.Description": key = ReportTextKey.AssessmentItem_smart_status_warning_Description; return true;
            case "AssessmentItem.ssd_health_consider.Title": key = ReportTextKey.AssessmentItem_ssd_health_consider_Title; return true;
            case "AssessmentItem.ssd_health_consider.Description": key = ReportTextKey.AssessmentItem_ssd_health_consider_Description; return true;
            case "AssessmentItem.ssd_health_watch.Title": key = ReportTextKey.AssessmentItem_ssd_health_watch_Title; return true;
            case "AssessmentItem.ssd_health_watch.Description": key = ReportTextKey.AssessmentItem_ssd_health_watch_Description; return true;
            case "AssessmentItem.smart_power_cycles_reference.Title": key = ReportTextKey.AssessmentItem_smart_power_cycles_reference_Title; return true;
            case "AssessmentItem.smart_power_cycles_reference.Description": key = ReportTextKey.AssessmentItem_smart_power_cycles_reference_Description; return true;
            // The ids comparison_no_previous and comparison_failed are separate from the
            // Comparison.Live and Comparison.Historical headings above.
            // "AssessmentItem.comparison_failed.Title" and "Comparison.Live.FailedHeading" resolve
            // to different members and change independently.
            case "AssessmentItem.comparison_no_previous.Title": key = ReportTextKey.AssessmentItem_comparison_no_previous_Title; return true;
            case "AssessmentItem.comparison_no_previous.Description": key = ReportTextKey.AssessmentItem_comparison_no_previous_Description; return true;
            case "AssessmentItem.comparison_failed.Title": key = ReportTextKey.AssessmentItem_comparison_failed_Title; return true;
            case "AssessmentItem.comparison_failed.Description": key = ReportTextKey.AssessmentItem_comparison_failed_Description; return true;
            // Eight ids here start with info_, and one, warn_memory_bandwidth_below_spec, starts
            // with warn_. Each id is matched as literal text. A new item therefore needs one Title
            // case and one Description case, with the id spelled exactly as in ToResourceKey; if
            // one of the two is missing or misspelt, only half the pair resolves.
            case "AssessmentItem.info_max_boost_unverified.Title": key = ReportTextKey.AssessmentItem_info_max_boost_unverified_Title; return true;
            case "AssessmentItem.info_max_boost_unverified.Description": key = ReportTextKey.AssessmentItem_info_max_boost_unverified_Description; return true;
            case "AssessmentItem.info_cpu_base_clock_unverified.Title": key = ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Title; return true;
            case "AssessmentItem.info_cpu_base_clock_unverified.Description": key = ReportTextKey.AssessmentItem_info_cpu_base_clock_unverified_Description; return true;
            case "AssessmentItem.info_nominal_tbw_missing.Title": key = ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Title; return true;
            case "AssessmentItem.info_nominal_tbw_missing.Description": key = ReportTextKey.AssessmentItem_info_nominal_tbw_missing_Description; return true;
            case "AssessmentItem.info_pc_maker_max_memory_missing.Title": key = ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Title; return true;
            case "AssessmentItem.info_pc_maker_max_memory_missing.Description": key = ReportTextKey.AssessmentItem_info_pc_maker_max_memory_missing_Description; return true;
            case "AssessmentItem.info_cpu_spec_max_memory_missing.Title": key = ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Title; return true;
            case "AssessmentItem.info_cpu_spec_max_memory_missing.Description": key = ReportTextKey.AssessmentItem_info_cpu_spec_max_memory_missing_Description; return true;
            case "AssessmentItem.warn_memory_bandwidth_below_spec.Title": key = ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Title; return true;
            case "AssessmentItem.warn_memory_bandwidth_below_spec.Description": key = ReportTextKey.AssessmentItem_warn_memory_bandwidth_below_spec_Description; return true;
            case "AssessmentItem.info_cpu_temperature_missing.Title": key = ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Title; return true;
            case "AssessmentItem.info_cpu_temperature_missing.Description": key = ReportTextKey.AssessmentItem_info_cpu_temperature_missing_Description; return true;
            case "AssessmentItem.info_cpu_usage_missing.Title": key = ReportTextKey.AssessmentItem_info_cpu_usage_missing_Title; return true;
            case "AssessmentItem.info_cpu_usage_missing.Description": key = ReportTextKey.AssessmentItem_info_cpu_usage_missing_Description; return true;
            case "AssessmentItem.info_supplement_fetch_failed.Title": key = ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Title; return true;
            case "AssessmentItem.info_supplement_fetch_failed.Description": key = ReportTextKey.AssessmentItem_info_supplement_fetch_failed_Description; return true;
            // Eight strings under AssessmentItem.Prefix form four Title and Description pairs:
            // RulePackMixed, RulePackCpuTemp, RulePackDiskTemp and RulePackTotalWritten. Unlike
            // the ids above, these use PascalCase and an extra Prefix segment, so
            // "AssessmentItem.RulePackMixed.Title" without Prefix matches nothing.
            case "AssessmentItem.Prefix.RulePackMixed.Title": key = ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Title; return true;
            case "AssessmentItem.Prefix.RulePackMixed.Description": key = ReportTextKey.AssessmentItem_Prefix_RulePackMixed_Description; return true;
            case "AssessmentItem.Prefix.RulePackCpuTemp.Title": key = ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Title; return true;
            case "AssessmentItem.Prefix.RulePackCpuTemp.Description": key = ReportTextKey.AssessmentItem_Prefix_RulePackCpuTemp_Description; return true;
            case "AssessmentItem.Prefix.RulePackDiskTemp.Title": key = ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Title; return true;
            case "AssessmentItem.Prefix.RulePackDiskTemp.Description": key = ReportTextKey.AssessmentItem_Prefix_RulePackDiskTemp_Description; return true;
            case "AssessmentItem.Prefix.RulePackTotalWritten.Title": key = ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Title; return true;
            case "AssessmentItem.Prefix.RulePackTotalWritten.Description": key = ReportTextKey.AssessmentItem_Prefix_RulePackTotalWritten_Description; return true;
            // "CodeResolver.UnknownTitle" and "Format.CodeResolver.UnknownDescription" belong
            // together by name but have different first segments, with the description under
            // Format. The other five strings here are the two Format.HardwareDetail entries, one
            // classification entry and two Csv.Row entries.
            case "CodeResolver.UnknownTitle": key = ReportTextKey.CodeResolver_UnknownTitle; return true;
            case "Format.CodeResolver.UnknownDescription": key = ReportTextKey.Format_CodeResolver_UnknownDescription; return true;
            case "Format.HardwareDetail.Source": key = ReportTextKey.Format_HardwareDetail_Source; return true;
            case "Format.HardwareDetail.Measurement": key = ReportTextKey.Format_HardwareDetail_Measurement; return true;
            // "HardwareDetail.Classification.Informational", "CategoryEvaluation.Informational"
            // and "Section.InformationalItems" are three strings built around the same word. Each
            // resolves to its own member, and none is derived from another.
            case "HardwareDetail.Classification.Informational": key = ReportTextKey.HardwareDetail_Classification_Informational; return true;
            case "Csv.Row.CategoryEvaluationState": key = ReportTextKey.Csv_Row_CategoryEvaluationState; return true;
            case "Csv.Row.SectionAvailability": key = ReportTextKey.Csv_Row_SectionAvailability; return true;
            // Four warning strings. Three are under Warning and end in .Message, while the
            // row-skip entry is "Format.Warning.StoredComparisonRowSkipped" with no Message
            // suffix. "Warning.StoredComparisonRowSkipped.Message" is not listed and returns
            // false.
            case "Warning.StoredComparisonSectionInvalid.Message": key = ReportTextKey.Warning_StoredComparisonSectionInvalid_Message; return true;
            case "Warning.StoredComparisonComparedAtInvalid.Message": key = ReportTextKey.Warning_StoredComparisonComparedAtInvalid_Message; return true;
            case "Format.Warning.StoredComparisonRowSkipped": key = ReportTextKey.Format_Warning_StoredComparisonRowSkipped; return true;
            case "Warning.PreviousSnapshotReferenceNotFound.Message": key = ReportTextKey.Warning_PreviousSnapshotReferenceNotFound_Message; return true;
            // Common.Unknown stands alone in its family. Of the three Settings strings,
            // ReportLanguage sits directly under Settings, while the two language names sit one
            // level deeper under Settings.Language, so "Settings.Japanese" returns false.
            case "Common.Unknown": key = ReportTextKey.Common_Unknown; return true;
            case "Settings.ReportLanguage": key = ReportTextKey.Settings_ReportLanguage; return true;
            case "Settings.Language.Japanese": key = ReportTextKey.Settings_Language_Japanese; return true;
            case "Settings.Language.English": key = ReportTextKey.Settings_Language_English; return true;
            // Twenty-four export strings: eighteen under ExportResult and six under
            // Format.ExportResult. Close names stay distinct, such as
            // "ExportResult.SaveFailedAccess" and "ExportResult.SaveFailedAccessDenied", or
            // "ExportResult.SaveFailed" and "ExportResult.SaveFailedGeneric". Only a full match
            // selects one, so a shorter name is never taken for the longer one it begins.
            case "ExportResult.SavedDiagnostic": key = ReportTextKey.ExportResult_SavedDiagnostic; return true;
            case "ExportResult.SavedHistory": key = ReportTextKey.ExportResult_SavedHistory; return true;
            case "ExportResult.PartialSuccess": key = ReportTextKey.ExportResult_PartialSuccess; return true;
            case "ExportResult.SaveFailedAccess": key = ReportTextKey.ExportResult_SaveFailedAccess; return true;
            case "ExportResult.HistoryCreateFailed": key = ReportTextKey.ExportResult_HistoryCreateFailed; return true;
            case "ExportResult.HistorySourceFailed": key = ReportTextKey.ExportResult_HistorySourceFailed; return true;
            case "ExportResult.NoDiagnosticResult": key = ReportTextKey.ExportResult_NoDiagnosticResult; return true;
            // PdfFontsMissing and PdfFontLoadFailed here differ from SaveFailedFontMissing and
            // SaveFailedFontLoad further down: four strings and four members. The first uses the
            // plural Fonts and the third the singular Font, and each must be copied exactly as
            // written.
            case "ExportResult.PdfFontsMissing": key = ReportTextKey.ExportResult_PdfFontsMissing; return true;
            case "ExportResult.PdfFontLoadFailed": key = ReportTextKey.ExportResult_PdfFontLoadFailed; return true;
            case "ExportResult.PdfInsufficientData": key = ReportTextKey.ExportResult_PdfInsufficientData; return true;
            case "ExportResult.PdfGlyphFailed": key = ReportTextKey.ExportResult_PdfGlyphFailed; return true;
            // "Format.ExportResult.ProfileUnavailable" is the first of six Format.ExportResult
            // strings mixed in among the plain ExportResult ones. A caller that picks keys by the
            // start "ExportResult." would miss all six, because their first segment is Format.
            case "Format.ExportResult.ProfileUnavailable": key = ReportTextKey.Format_ExportResult_ProfileUnavailable; return true;
            case "ExportResult.SaveFailedGeneric": key = ReportTextKey.ExportResult_SaveFailedGeneric; return true;
            case "ExportResult.SaveFailed": key = ReportTextKey.ExportResult_SaveFailed; return true;
            case "ExportResult.SaveFailedFontMissing": key = ReportTextKey.ExportResult_SaveFailedFontMissing; return true;
            case "ExportResult.SaveFailedFontLoad": key = ReportTextKey.ExportResult_SaveFailedFontLoad; return true;
            case "Format.ExportResult.SaveFailedPdfRender": key = ReportTextKey.Format_ExportResult_SaveFailedPdfRender; return true;
            case "ExportResult.SaveFailedAccessDenied": key = ReportTextKey.ExportResult_SaveFailedAccessDenied; return true;
            case "ExportResult.SaveFailedInvalidPath": key = ReportTextKey.ExportResult_SaveFailedInvalidPath; return true;
            case "ExportResult.SaveFailedFileExists": key = ReportTextKey.ExportResult_SaveFailedFileExists; return true;
            case "Format.ExportResult.SaveFailedPdfValidation": key = ReportTextKey.Format_ExportResult_SaveFailedPdfValidation; return true;
            case "Format.ExportResult.SaveFailedWithCode": key = ReportTextKey.Format_ExportResult_SaveFailedWithCode; return true;
            // New pairs go in two places. ToResourceKey needs an arm before its discard arm,
            // because C# rejects an arm that follows a discard in a switch expression. Here the
            // case can go anywhere in the switch, because default is taken only when no case
            // matches, wherever default appears.
            case "Format.ExportResult.SuccessFileLine": key = ReportTextKey.Format_ExportResult_SuccessFileLine; return true;
            case "Format.ExportResult.FailedFileLine": key = ReportTextKey.Format_ExportResult_FailedFileLine; return true;
            // A false result is the only way this method reports a miss. There is no exception and
            // no partial match, so a misspelt key gives false exactly as an unknown one does.
            default:
                // default(ReportTextKey) is the enum's zero value, which may coincide with a
                // member that has the underlying value 0. Key must therefore not be used after a
                // false result. C# requires every path to assign the out parameter, and this is
                // the path where no member applies.
                key = default;
                return false;
        }
    }
}
