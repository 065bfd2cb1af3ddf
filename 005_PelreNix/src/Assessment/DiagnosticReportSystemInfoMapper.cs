/*
 * Turns a collected SystemInfo plus the session's hardware assessment into the report's eight
 * category sections: hardware, Windows, licence, security, network, basic performance, SMART and
 * official specifications. MapSections first runs the storage and memory enrichers on the
 * SystemInfo. Each builder then reads fields from it and adds a detail item only when the value is
 * not reported unavailable. Every section pairs its items with an evaluation state and an
 * availability from CategoryEvaluationStateResolver. Only the hardware evaluation comes from the
 * assessment result rather than from the SystemInfo, and hardware items also carry a CPU, memory
 * or storage subgroup tag.
 */
namespace PelreNix.Assessment;

internal static class DiagnosticReportSystemInfoMapper
{
    public static DiagnosticHardwareSections MapSections(SystemInfo info, HardwareAssessmentResult assessmentResult)
    {
        ArgumentNullException.ThrowIfNull(info);
        ArgumentNullException.ThrowIfNull(assessmentResult);

        // The enrichers run before any builder or resolver reads info, so whatever they contribute
        // is visible to every section built in the return expression below.
        StorageSpecEnricher.Enrich(info);
        MemorySpecEnricher.Enrich(info);

        // The argument order of DiagnosticHardwareSections fixes which section lands in which
        // slot. SMART and official specifications always get NotEvaluated as their evaluation, and
        // only their availability varies.
        return new DiagnosticHardwareSections(
            BuildHardwareSection(info, assessmentResult),
            BuildSection(
                DiagnosticReportCategory.Windows,
                CategoryEvaluationStateResolver.ResolveWindows(info),
                CategoryEvaluationStateResolver.ResolveWindowsAvailability(info),
                BuildWindowsItems(info)),
            BuildSection(
                DiagnosticReportCategory.License,
                CategoryEvaluationStateResolver.ResolveLicense(info),
                CategoryEvaluationStateResolver.ResolveLicenseAvailability(info),
                BuildLicenseItems(info)),
            BuildSection(
                DiagnosticReportCategory.Security,
                CategoryEvaluationStateResolver.ResolveSecurity(info),
                CategoryEvaluationStateResolver.ResolveSecurityAvailability(info),
                BuildSecurityItems(info)),
            BuildSection(
                DiagnosticReportCategory.Network,
                CategoryEvaluationStateResolver.ResolveNetwork(info),
                CategoryEvaluationStateResolver.ResolveNetworkAvailability(info),
                BuildNetworkItems(info)),
            BuildSection(
                DiagnosticReportCategory.BasicPerformance,
                CategoryEvaluationStateResolver.ResolveBasicPerformance(info),
                CategoryEvaluationStateResolver.ResolveBasicPerformanceAvailability(info),
                BuildBenchmarkItems(info)),
            BuildSection(
                DiagnosticReportCategory.Smart,
                CategoryEvaluationState.NotEvaluated,
                CategoryEvaluationStateResolver.ResolveSmartAvailability(info),
                BuildSmartItems(info)),
            BuildSection(
                DiagnosticReportCategory.OfficialSpecifications,
                CategoryEvaluationState.NotEvaluated,
                CategoryEvaluationStateResolver.ResolveOfficialSpecificationsAvailability(info),
                BuildOfficialSpecItems(info)));
    }

    /// <summary>
    /// Hardware takes its evaluation from the assessment's PrimaryStatus, while its availability
    /// and items still come from info.
    /// </summary>
    private static DiagnosticCategorySection BuildHardwareSection(
        SystemInfo info,
        HardwareAssessmentResult assessmentResult)
    {
        return new DiagnosticCategorySection(
            DiagnosticReportCategory.Hardware,
            CategoryEvaluationStateResolver.ResolveHardwareAvailability(info),
            CategoryEvaluationStateResolver.ResolveHardware(assessmentResult.PrimaryStatus),
            BuildHardwareItems(info));
    }

    /// <summary>
    /// Takes evaluation before availability but passes them to DiagnosticCategorySection as
    /// availability then evaluation. BuildHardwareSection calls that constructor directly in the
    /// constructor's own order, so keep both in step when either signature changes.
    /// </summary>
    private static DiagnosticCategorySection BuildSection(
        DiagnosticReportCategory category,
        CategoryEvaluationState evaluationState,
        SectionAvailability availability,
        IReadOnlyList<DiagnosticHardwareDetailItem> items)
    {
        return new DiagnosticCategorySection(category, availability, evaluationState, items);
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildHardwareItems(SystemInfo info)
    {
        const string cpu = "CPU";
        const string memory = "メモリ";
        const string storage = "ストレージ（SSD）";

        // Items are appended in display order, CPU then memory then storage, and nothing in this
        // method reorders them, so each subgroup's rows stay contiguous.
        var items = new List<DiagnosticHardwareDetailItem>();
        AddTaggedIfAvailable(items, cpu, "CPU名", info.CpuName);
        AddTaggedIfAvailable(items, cpu, "コア数", info.CpuCores);
        AddTaggedRange(items, cpu, DiagnosticReportHardwareDetailTextResolver.MapClockItems(info));
        AddTaggedRange(items, cpu, DiagnosticReportHardwareDetailTextResolver.MapOfficialSpecItems(info));

        // This mapper may return null; only a non-null item is tagged and added. The SMART report
        // status, SSD temperature and total-written items below follow the same pattern.
        var cpuTemperature = DiagnosticReportHardwareDetailTextResolver.MapCpuTemperatureItem(info);
        if (cpuTemperature is not null)
        {
            items.Add(cpuTemperature.WithSubgroup(cpu));
        }

        AddTaggedRange(items, memory, DiagnosticReportHardwareDetailTextResolver.MapMemoryLimitItems(info));
        AddTaggedIfAvailable(items, memory, "メモリ容量", info.RamTotal);
        AddTaggedIfAvailable(items, memory, "メモリ仕様", info.RamSpec);
        AddTaggedIfAvailable(items, memory, "メモリチャネル", info.RamChannel);

        // The layout summary is added only when MemoryLayoutHelper says the onboard summary
        // applies. It is built directly with the memory subgroup rather than through
        // AddTaggedIfAvailable, so IsUnavailable does not filter it.
        if (MemoryLayoutHelper.ShouldUseOnboardMemorySummary(info))
        {
            items.Add(new DiagnosticHardwareDetailItem(
                "メモリ構成",
                MemoryLayoutHelper.BuildOnboardChannelSplitSummary(info),
                SubgroupText: memory));
        }

        var smartReport = DiagnosticReportHardwareDetailTextResolver.MapSmartReportStatusItem(info);
        if (smartReport is not null)
        {
            items.Add(smartReport.WithSubgroup(storage));
        }

        AddTaggedIfAvailable(items, storage, "SSDモデル", info.DiskModel);
        AddTaggedIfAvailable(items, storage, "SSD容量", info.DiskTotal);
        // The connection row carries a description from StorageConnectionDisplayResolver as well,
        // but the whole row, description included, is dropped when the interface value itself is
        // unavailable.
        AddTaggedIfAvailable(
            items,
            storage,
            "SSD接続",
            info.DiskInterface,
            StorageConnectionDisplayResolver.ResolveWindowsInternalNote(info));
        // Unlike its neighbours, the nominal TBW item is added with no null check, so this mapper
        // must return an item on every path or WithSubgroup throws.
        items.Add(DiagnosticReportHardwareDetailTextResolver.MapNominalTbwItem(info).WithSubgroup(storage));

        var storageTemperature = DiagnosticReportHardwareDetailTextResolver.MapSsdTemperatureItem(info);
        if (storageTemperature is not null)
        {
            items.Add(storageTemperature.WithSubgroup(storage));
        }

        var totalWritten = DiagnosticReportHardwareDetailTextResolver.MapTotalWrittenItem(info);
        if (totalWritten is not null)
        {
            items.Add(totalWritten.WithSubgroup(storage));
        }

        AddTaggedRange(items, storage, DiagnosticReportHardwareDetailTextResolver.MapSsdHistoryItems(info));
        AddTaggedRange(items, storage, DiagnosticReportHardwareDetailTextResolver.MapSsdNvmeReferenceItems(info));
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildWindowsItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        AddIfAvailable(items, "OS名", info.OsName);
        AddIfAvailable(items, "OSビルド", info.OsBuild);
        AddIfAvailable(items, "BIOSバージョン", info.BiosVersion);
        AddIfAvailable(items, "インストール日", info.OsInstallDate);
        AddIfAvailable(items, "最終起動", info.LastBoot);
        AddIfAvailable(items, "稼働時間", info.Uptime);
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildLicenseItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        AddIfAvailable(items, "ライセンス状態", info.LicenseStatus);
        AddIfAvailable(items, "ライセンス種別", info.LicenseType);
        AddIfAvailable(items, "ライセンス説明", info.LicenseDesc);
        AddIfAvailable(items, "チャネル", info.LicenseChannel);
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildSecurityItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        AddIfAvailable(items, "Defender状態", info.DefenderStatus);
        AddIfAvailable(items, "Defenderリアルタイム", info.DefenderRealtime);
        AddIfAvailable(items, "Windowsファイアウォール", info.WindowsFirewall);
        AddIfAvailable(items, "Secure Boot", info.SecureBoot);
        AddIfAvailable(items, "TPMバージョン", info.TpmVersion);
        AddIfAvailable(items, "SmartScreen", info.SmartScreen);
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildNetworkItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        AddIfAvailable(items, "DNSサーバー", info.DnsServer);
        AddIfAvailable(items, "DNSモード", info.DnsMode);
        AddIfAvailable(items, "プロキシ", info.ProxyEnabled);
        AddIfAvailable(items, "プロキシアドレス", info.ProxyAddress);
        AddIfAvailable(items, "hostsファイル", info.HostsStatus);
        return items;
    }

    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildBenchmarkItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        AddIfAvailable(items, "ディスク読込", info.BenchDiskRead);
        AddIfAvailable(items, "ディスク書込（キャッシュ）", info.BenchDiskWriteCache);
        AddIfAvailable(items, "ディスク書込（実効）", info.BenchDiskWriteReal);
        AddIfAvailable(items, "メモリ読込", info.BenchRamRead);
        AddIfAvailable(items, "メモリ書込", info.BenchRamWrite);
        return items;
    }

    /// <summary>
    /// The SMART section always gets an empty item list here.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildSmartItems(SystemInfo info)
    {
        return [];
    }

    /// <summary>
    /// The storage message is skipped when it is blank or when the helper reports it as a
    /// duplicate. The memory message is skipped when it is blank, when it is a white-label
    /// manufacturer miss, or when PcMakerMemoryAlreadyInHardwareLimits holds. Either item, both or
    /// neither can appear.
    /// </summary>
    private static IReadOnlyList<DiagnosticHardwareDetailItem> BuildOfficialSpecItems(SystemInfo info)
    {
        var items = new List<DiagnosticHardwareDetailItem>();
        if (!string.IsNullOrWhiteSpace(info.OfficialSpecMessage)
            && !OfficialSpecReportMessageHelper.IsDuplicateOfficialSpecStorageMessage(info))
        {
            items.Add(new DiagnosticHardwareDetailItem(
                "公式スペック（ストレージ）",
                info.OfficialSpecMessage));
        }

        if (!string.IsNullOrWhiteSpace(info.MemoryOfficialMessage)
            && !OfficialSpecReportMessageHelper.IsWhiteLabelManufacturerMiss(info.MemoryOfficialMessage)
            && !PcMakerMemoryAlreadyInHardwareLimits(info))
        {
            items.Add(new DiagnosticHardwareDetailItem(
                "公式スペック（メモリ）",
                info.MemoryOfficialMessage));
        }

        return items;
    }

    /// <summary>
    /// Untagged rows for the non-hardware sections. A value that IsUnavailable flags is dropped
    /// entirely rather than shown blank. The positional arguments put the description fifth and
    /// leave the last one, the subgroup, null.
    /// </summary>
    private static void AddIfAvailable(
        List<DiagnosticHardwareDetailItem> items,
        string label,
        string value,
        string? description = null)
    {
        if (CategoryEvaluationStateResolver.IsUnavailable(value))
        {
            return;
        }

        items.Add(new DiagnosticHardwareDetailItem(label, value, null, null, description, false, null, null, null));
    }

    /// <summary>
    /// Same filter as AddIfAvailable, but the ninth constructor argument carries the subgroup so
    /// hardware rows can be grouped.
    /// </summary>
    private static void AddTaggedIfAvailable(
        List<DiagnosticHardwareDetailItem> items,
        string subgroup,
        string label,
        string value,
        string? description = null)
    {
        if (CategoryEvaluationStateResolver.IsUnavailable(value))
        {
            return;
        }

        items.Add(new DiagnosticHardwareDetailItem(
            label,
            value,
            null,
            null,
            description,
            false,
            null,
            null,
            subgroup));
    }

    /// <summary>
    /// Retags every item from a mapper with the given subgroup through WithSubgroup; an empty
    /// source adds nothing.
    /// </summary>
    private static void AddTaggedRange(
        List<DiagnosticHardwareDetailItem> items,
        string subgroup,
        IEnumerable<DiagnosticHardwareDetailItem> source)
    {
        foreach (var item in source)
        {
            items.Add(item.WithSubgroup(subgroup));
        }
    }

    /// <summary>
    /// True only when the official memory spec check ran and either an official memory message
    /// exists or the maximum capacity is neither the literal "unknown" (in any letter case) nor a
    /// value IsUnavailable rejects. For example, a check that ran with no message and a capacity of
    /// "UNKNOWN" gives false.
    /// </summary>
    private static bool PcMakerMemoryAlreadyInHardwareLimits(SystemInfo info)
    {
        return info.MemoryOfficialSpecChecked
            && (!string.IsNullOrWhiteSpace(info.MemoryOfficialMessage)
                || (!string.Equals(info.MemoryOfficialMaxCapacityGb, "unknown", StringComparison.OrdinalIgnoreCase)
                    && !CategoryEvaluationStateResolver.IsUnavailable(info.MemoryOfficialMaxCapacityGb)));
    }
}
