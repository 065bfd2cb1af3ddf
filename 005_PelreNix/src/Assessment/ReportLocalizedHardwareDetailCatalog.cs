/*
 * Resolves the label, value, description and measurement condition of a hardware detail row into
 * the report language at output time. Rows built by DiagnosticReportHardwareDetailTextResolver are
 * found by Code, legacy V1 rows by their "Legacy." field code, and system-information rows by their
 * fixed Japanese label. A row nothing matches keeps its stored text.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Each Resolve method tries its lookups in a fixed order and falls back to the stored text; every
/// table uses ordinal keys, so a label or code must match exactly, case and width included.
/// </summary>
internal static class ReportLocalizedHardwareDetailCatalog
{
    /// <summary>
    /// Sixteen codes map to label keys; a code not listed here falls through to the legacy field
    /// lookup and then to the Japanese label table.
    /// </summary>
    private static readonly Dictionary<string, ReportTextKey> LabelKeysByCode = new(StringComparer.Ordinal)
    {
        [DiagnosticReportHardwareDetailTextResolver.CodeSmartReportStatus] = ReportTextKey.HardwareDetail_Label_SmartReportStatus,
        [DiagnosticReportHardwareDetailTextResolver.CodeWmiReportedClock] = ReportTextKey.HardwareDetail_Label_WmiReportedClock,
        [DiagnosticReportHardwareDetailTextResolver.CodeOfficialBaseClock] = ReportTextKey.HardwareDetail_Label_OfficialBaseClock,
        [DiagnosticReportHardwareDetailTextResolver.CodeOfficialBoostClock] = ReportTextKey.HardwareDetail_Label_OfficialBoostClock,
        [DiagnosticReportHardwareDetailTextResolver.CodeCpuTemperature] = ReportTextKey.HardwareDetail_Label_CpuTemperature,
        [DiagnosticReportHardwareDetailTextResolver.CodeSystemTemperatureReference] = ReportTextKey.HardwareDetail_Label_SystemTemperatureReference,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdTemperature] = ReportTextKey.HardwareDetail_Label_SsdTemperature,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdTotalWritten] = ReportTextKey.HardwareDetail_Label_TotalWritten,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPowerCycles] = ReportTextKey.HardwareDetail_Label_PowerCycles,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPowerOnHours] = ReportTextKey.HardwareDetail_Label_PowerOnHours,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdUnsafeShutdowns] = ReportTextKey.HardwareDetail_Label_UnsafeShutdowns,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdMediaErrors] = ReportTextKey.HardwareDetail_Label_MediaErrors,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPercentageUsed] = ReportTextKey.HardwareDetail_Label_PercentageUsed,
        [DiagnosticReportHardwareDetailTextResolver.CodeCpuSpecMaxMemory] = ReportTextKey.HardwareDetail_Label_CpuSpecMaxMemory,
        [DiagnosticReportHardwareDetailTextResolver.CodePcMakerMaxMemory] = ReportTextKey.HardwareDetail_Label_PcMakerMaxMemory,
        [DiagnosticReportHardwareDetailTextResolver.CodeBiosMaxMemory] = ReportTextKey.HardwareDetail_Label_BiosMaxMemory,
    };

    /// <summary>
    /// Only codes whose rows always carry the same fixed description. The two SSD history rows
    /// share one description, which the row builder attaches to the first row only.
    /// </summary>
    private static readonly Dictionary<string, ReportTextKey> DescriptionKeysByCode = new(StringComparer.Ordinal)
    {
        [DiagnosticReportHardwareDetailTextResolver.CodeSmartReportStatus] = ReportTextKey.HardwareDetail_Desc_SmartReportStatus,
        [DiagnosticReportHardwareDetailTextResolver.CodeWmiReportedClock] = ReportTextKey.HardwareDetail_Desc_WmiClock,
        [DiagnosticReportHardwareDetailTextResolver.CodeOfficialBoostClock] = ReportTextKey.HardwareDetail_Desc_OfficialBoost,
        [DiagnosticReportHardwareDetailTextResolver.CodeCpuTemperature] = ReportTextKey.HardwareDetail_Desc_CpuTemperatureSingle,
        [DiagnosticReportHardwareDetailTextResolver.CodeSystemTemperatureReference] = ReportTextKey.HardwareDetail_Desc_SystemTemperatureReference,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdTemperature] = ReportTextKey.HardwareDetail_Desc_SsdTemperature,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdTotalWritten] = ReportTextKey.HardwareDetail_Desc_TotalWritten,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPowerCycles] = ReportTextKey.HardwareDetail_Desc_SsdHistory,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPowerOnHours] = ReportTextKey.HardwareDetail_Desc_SsdHistory,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdUnsafeShutdowns] = ReportTextKey.HardwareDetail_Desc_UnsafeShutdowns,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdMediaErrors] = ReportTextKey.HardwareDetail_Desc_MediaErrors,
        [DiagnosticReportHardwareDetailTextResolver.CodeSsdPercentageUsed] = ReportTextKey.HardwareDetail_Desc_PercentageUsed,
        [DiagnosticReportHardwareDetailTextResolver.CodeBiosMaxMemory] = ReportTextKey.HardwareDetail_Desc_BiosMaxMemory,
    };

    /// <summary>Labels of DiagnosticReportSystemInfoMapper rows and of the legacy SMART section.</summary>
    private static readonly Dictionary<string, ReportTextKey> LabelKeysByJapaneseLabel = new(StringComparer.Ordinal)
    {
        ["CPU名"] = ReportTextKey.SystemInfoField_CpuName,
        ["コア数"] = ReportTextKey.SystemInfoField_CpuCores,
        ["メモリ容量"] = ReportTextKey.SystemInfoField_RamTotal,
        ["メモリ仕様"] = ReportTextKey.SystemInfoField_RamSpec,
        ["SSDモデル"] = ReportTextKey.SystemInfoField_DiskModel,
        ["SSD容量"] = ReportTextKey.SystemInfoField_DiskTotal,
        ["SSD接続"] = ReportTextKey.SystemInfoField_DiskInterface,
        ["OS名"] = ReportTextKey.SystemInfoField_OsName,
        ["OSビルド"] = ReportTextKey.SystemInfoField_OsBuild,
        ["BIOSバージョン"] = ReportTextKey.SystemInfoField_BiosVersion,
        ["インストール日"] = ReportTextKey.SystemInfoField_OsInstallDate,
        ["最終起動"] = ReportTextKey.SystemInfoField_LastBoot,
        ["稼働時間"] = ReportTextKey.SystemInfoField_Uptime,
        ["ライセンス状態"] = ReportTextKey.SystemInfoField_LicenseStatus,
        ["ライセンス種別"] = ReportTextKey.SystemInfoField_LicenseType,
        ["ライセンス説明"] = ReportTextKey.SystemInfoField_LicenseDesc,
        ["チャネル"] = ReportTextKey.SystemInfoField_LicenseChannel,
        ["Defender状態"] = ReportTextKey.SystemInfoField_DefenderStatus,
        ["Defenderリアルタイム"] = ReportTextKey.SystemInfoField_DefenderRealtime,
        ["Windowsファイアウォール"] = ReportTextKey.SystemInfoField_WindowsFirewall,
        ["Secure Boot"] = ReportTextKey.SystemInfoField_SecureBoot,
        ["TPMバージョン"] = ReportTextKey.SystemInfoField_TpmVersion,
        ["SmartScreen"] = ReportTextKey.SystemInfoField_SmartScreen,
        ["DNSサーバー"] = ReportTextKey.SystemInfoField_DnsServer,
        ["DNSモード"] = ReportTextKey.SystemInfoField_DnsMode,
        ["プロキシ"] = ReportTextKey.SystemInfoField_ProxyEnabled,
        ["プロキシアドレス"] = ReportTextKey.SystemInfoField_ProxyAddress,
        ["hostsファイル"] = ReportTextKey.SystemInfoField_HostsStatus,
        ["ディスク読込"] = ReportTextKey.SystemInfoField_BenchDiskRead,
        ["ディスク書込（キャッシュ）"] = ReportTextKey.SystemInfoField_BenchDiskWriteCache,
        ["ディスク書込（実効）"] = ReportTextKey.SystemInfoField_BenchDiskWriteReal,
        ["メモリ読込"] = ReportTextKey.SystemInfoField_BenchRamRead,
        ["メモリ書込"] = ReportTextKey.SystemInfoField_BenchRamWrite,
        ["公式スペック（ストレージ）"] = ReportTextKey.SystemInfoField_OfficialSpecStorage,
        ["公式スペック（メモリ）"] = ReportTextKey.SystemInfoField_OfficialSpecMemory,
        ["SMART温度"] = ReportTextKey.LegacySmart_Label_Temperature,
        ["SMART通電時間"] = ReportTextKey.LegacySmart_Label_PowerOnHours,
        ["SMART電源投入回数"] = ReportTextKey.LegacySmart_Label_PowerCycles,
        ["SMART総書込量"] = ReportTextKey.LegacySmart_Label_TotalWritten,
        ["SMART劣化参考"] = ReportTextKey.LegacySmart_Label_WearSummary,
        ["SSD健康見出し"] = ReportTextKey.LegacySmart_Label_SsdHealthHeadline,
        ["SMART状態"] = ReportTextKey.LegacySmart_Label_Status,
    };

    /// <summary>Legacy field names whose LegacyV1Field_ key is spelled differently.</summary>
    private static readonly Dictionary<string, string> LegacyFieldKeyNames = new(StringComparer.Ordinal)
    {
        [nameof(Snapshot.PcMakerDisplay)] = "PcMaker",
        [nameof(Snapshot.PcModelDisplay)] = "PcModel",
        [nameof(Snapshot.SmartNvmeUnsafeShutdowns)] = "SmartUnsafeShutdowns",
        [nameof(Snapshot.SmartNvmeMediaErrors)] = "SmartMediaErrors",
    };

    /// <summary>
    /// Reads only the fixed-description table, so it returns false for the official base clock,
    /// CPU-spec memory and PC-maker memory codes, which have no entry there.
    /// </summary>
    public static bool TryGetDescriptionKey(string code, out ReportTextKey key) =>
        DescriptionKeysByCode.TryGetValue(code, out key);

    /// <summary>
    /// Label order: the code table, then the legacy field enum in a legacy profile, then the
    /// Japanese label table, then the stored label as is.
    /// </summary>
    public static string ResolveLabel(IDiagnosticReportTextResolver resolver, DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        // A null code skips this table; a coded row that matches never reaches the Japanese label
        // table, so its stored label text does not affect the result.
        if (item.Code is not null && LabelKeysByCode.TryGetValue(item.Code, out var key))
            return resolver.Get(key);

        // A "Legacy." code is ignored outside a legacy profile, leaving only the Japanese label
        // match for that row.
        if (isLegacyProfile && TryGetLegacyFieldKey(item.Code, out key))
            return resolver.Get(key);

        // Example: a row labelled "OS名" with no matching code resolves through
        // SystemInfoField_OsName; an unlisted label comes back unchanged.
        return LabelKeysByJapaneseLabel.TryGetValue(item.Label, out key) ? resolver.Get(key) : item.Label;
    }

    /// <summary>
    /// A row without a stored description gets none. An unconfirmed official base clock or CPU-spec
    /// memory row has its own pending description; everything else follows
    /// ReportLocalizedDisplayValueCatalog.
    /// </summary>
    public static string ResolveDescription(IDiagnosticReportTextResolver resolver, DiagnosticHardwareDetailItem item, bool isLegacyProfile)
    {
        // Null, empty and whitespace descriptions are returned as they are, so no translated text
        // is added to a row that had none.
        if (string.IsNullOrWhiteSpace(item.Description))
            return item.Description;

        // The base clock is pending when its description is anything other than the confirmed
        // constant, while the CPU-spec memory row is pending when its value is the unconfirmed
        // constant, whatever its description says.
        ReportTextKey? pendingKey = item.Code switch
        {
            DiagnosticReportHardwareDetailTextResolver.CodeOfficialBaseClock
                when item.Description != DiagnosticReportHardwareDetailTextResolver.OfficialBaseClockDescription
                => ReportTextKey.HardwareDetail_Desc_OfficialBaseClockPending,
            DiagnosticReportHardwareDetailTextResolver.CodeCpuSpecMaxMemory
                when item.Value == DiagnosticReportHardwareDetailTextResolver.CpuSpecMaxMemoryUnconfirmed
                => ReportTextKey.HardwareDetail_Desc_CpuSpecMaxMemoryPending,
            _ => null
        };

        // Every other row, coded ones included, is resolved by the display-value catalog, with the
        // profile flag passed on.
        return pendingKey is { } key
            ? resolver.Get(key)
            : ReportLocalizedDisplayValueCatalog.ResolveDescription(resolver, item, isLegacyProfile);
    }

    /// <summary>
    /// Value order: the two unconfirmed constants first, each matched only together with its own
    /// code, then the general display-value catalog.
    /// </summary>
    public static string ResolveValue(IDiagnosticReportTextResolver resolver, DiagnosticHardwareDetailItem item)
    {
        // Example: a CPU-spec memory row whose value is the unconfirmed constant gets the
        // translated unconfirmed value here and the pending description in ResolveDescription; the
        // same text under any other code is not caught and goes to the general catalog.
        if (item.Code == DiagnosticReportHardwareDetailTextResolver.CodeOfficialBaseClock
            && item.Value == DiagnosticReportHardwareDetailTextResolver.OfficialBaseClockUnconfirmed)
            return resolver.Get(ReportTextKey.HardwareDetail_Value_OfficialBaseClockUnconfirmed);

        if (item.Code == DiagnosticReportHardwareDetailTextResolver.CodeCpuSpecMaxMemory
            && item.Value == DiagnosticReportHardwareDetailTextResolver.CpuSpecMaxMemoryUnconfirmed)
            return resolver.Get(ReportTextKey.HardwareDetail_Value_CpuSpecMaxMemoryUnconfirmed);

        // All remaining values are passed to the display-value catalog without their code.
        return ReportLocalizedDisplayValueCatalog.ResolveDisplayValue(resolver, item.Value);
    }

    /// <summary>The temperature rows share one fixed measurement condition; other text is kept.</summary>
    public static string ResolveMeasurementCondition(IDiagnosticReportTextResolver resolver, string? measurementCondition)
    {
        // Both temperature constants resolve to one single-reading text; the comparison is
        // ordinal, and null or any other text is returned unchanged.
        if (string.Equals(measurementCondition, DiagnosticReportHardwareDetailTextResolver.CpuTemperatureMeasurement, StringComparison.Ordinal)
            || string.Equals(measurementCondition, DiagnosticReportHardwareDetailTextResolver.SsdTemperatureMeasurement, StringComparison.Ordinal))
        {
            return resolver.Get(ReportTextKey.HardwareDetail_Measurement_SingleReading);
        }

        return measurementCondition;
    }

    /// <summary>
    /// Turns a "Legacy.&lt;field&gt;" code into a LegacyV1Field_ enum member; returns false for
    /// null, for unprefixed codes and for a field with no such member.
    /// </summary>
    private static bool TryGetLegacyFieldKey(string? code, out ReportTextKey key)
    {
        // The out value must be set on every path; ResolveLabel reads it only after a true result.
        key = ReportTextKey.Report_TitleSuffix;
        // The prefix check is ordinal, so a lower-case "legacy." does not count.
        if (code is null || !code.StartsWith("Legacy.", StringComparison.Ordinal))
            return false;

        // The range drops the seven-character prefix, leaving the field name.
        var field = code["Legacy.".Length..];
        // Example: "Legacy.PcMakerDisplay" strips to "PcMakerDisplay", is renamed to "PcMaker" and
        // parses as LegacyV1Field_PcMaker; an unrenamed field such as "Legacy.OsBuild" is tried as
        // LegacyV1Field_OsBuild. Parsing is case-sensitive, so the suffix must match the member
        // name exactly.
        return Enum.TryParse("LegacyV1Field_" + LegacyFieldKeyNames.GetValueOrDefault(field, field), out key);
    }
}
