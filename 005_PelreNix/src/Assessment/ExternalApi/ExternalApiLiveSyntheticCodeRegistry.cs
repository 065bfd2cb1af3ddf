/*
 * Resolves a live check's category and Japanese display label to a dotted code of the form
 * live.area.item. A single static table holds the pairs, and lookup needs an exact match on both
 * the category and the label. The same label under another category does not resolve, and neither
 * does a label that differs in any character, including full-width versus half-width parentheses.
 * An unknown pair never throws; the miss is reported through the return value.
 */
using System.Collections.Generic;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// Seven of the eight report categories have entries; Smart has none, so any Smart-category lookup
/// returns false.
/// </summary>
internal static class ExternalApiLiveSyntheticCodeRegistry
{
    /// <summary>
    /// The category is compared by value and the label by ordinal, case-sensitive string equality.
    /// Prefixes do not always repeat the category name: BasicPerformance entries use
    /// live.performance and OfficialSpecifications entries use live.official. Because the
    /// initializer assigns through the indexer, a repeated key would replace the earlier entry
    /// instead of throwing.
    /// </summary>
    private static readonly Dictionary<(DiagnosticReportCategory Category, string Label), string> LabelMap = new()
    {
        [(DiagnosticReportCategory.Hardware, "CPU")] = "live.hardware.cpu_name",
        [(DiagnosticReportCategory.Hardware, "コア数")] = "live.hardware.cpu_cores",
        [(DiagnosticReportCategory.Hardware, "メモリ容量")] = "live.hardware.ram_total",
        [(DiagnosticReportCategory.Hardware, "メモリ仕様")] = "live.hardware.ram_spec",
        [(DiagnosticReportCategory.Hardware, "SSDモデル")] = "live.hardware.disk_model",
        [(DiagnosticReportCategory.Hardware, "SSD容量")] = "live.hardware.disk_total",
        [(DiagnosticReportCategory.Hardware, "SSD接続")] = "live.hardware.disk_interface",

        [(DiagnosticReportCategory.Windows, "OS名")] = "live.windows.os_name",
        [(DiagnosticReportCategory.Windows, "OSビルド")] = "live.windows.os_build",
        [(DiagnosticReportCategory.Windows, "BIOSバージョン")] = "live.windows.bios_version",
        [(DiagnosticReportCategory.Windows, "インストール日")] = "live.windows.os_install_date",
        [(DiagnosticReportCategory.Windows, "最終起動")] = "live.windows.last_boot",
        [(DiagnosticReportCategory.Windows, "稼働時間")] = "live.windows.uptime",

        [(DiagnosticReportCategory.License, "ライセンス状態")] = "live.license.status",
        [(DiagnosticReportCategory.License, "ライセンス種別")] = "live.license.type",
        [(DiagnosticReportCategory.License, "ライセンス説明")] = "live.license.description",
        [(DiagnosticReportCategory.License, "チャネル")] = "live.license.channel",

        [(DiagnosticReportCategory.Security, "Defender状態")] = "live.security.defender_status",
        [(DiagnosticReportCategory.Security, "Defenderリアルタイム")] = "live.security.defender_realtime",
        [(DiagnosticReportCategory.Security, "Windowsファイアウォール")] = "live.security.windows_firewall",
        [(DiagnosticReportCategory.Security, "Secure Boot")] = "live.security.secure_boot",
        [(DiagnosticReportCategory.Security, "TPMバージョン")] = "live.security.tpm_version",
        [(DiagnosticReportCategory.Security, "SmartScreen")] = "live.security.smartscreen",

        [(DiagnosticReportCategory.Network, "DNSサーバー")] = "live.network.dns_server",
        [(DiagnosticReportCategory.Network, "DNSモード")] = "live.network.dns_mode",
        [(DiagnosticReportCategory.Network, "プロキシ")] = "live.network.proxy_enabled",
        [(DiagnosticReportCategory.Network, "プロキシアドレス")] = "live.network.proxy_address",
        [(DiagnosticReportCategory.Network, "hostsファイル")] = "live.network.hosts_status",

        [(DiagnosticReportCategory.BasicPerformance, "ディスク読込")] = "live.performance.bench_disk_read",
        [(DiagnosticReportCategory.BasicPerformance, "ディスク書込（キャッシュ）")] = "live.performance.bench_disk_write_cache",
        [(DiagnosticReportCategory.BasicPerformance, "ディスク書込（実効）")] = "live.performance.bench_disk_write_real",
        [(DiagnosticReportCategory.BasicPerformance, "メモリ読込")] = "live.performance.bench_ram_read",
        [(DiagnosticReportCategory.BasicPerformance, "メモリ書込")] = "live.performance.bench_ram_write",

        [(DiagnosticReportCategory.OfficialSpecifications, "公式スペック（ストレージ）")] = "live.official.storage_message",
        [(DiagnosticReportCategory.OfficialSpecifications, "公式スペック（メモリ）")] = "live.official.memory_message"
    };

    /// <summary>
    /// On a miss it returns false and leaves code null despite its non-nullable type, so callers
    /// must check the result first; e.g. (Hardware, "CPU") gives true and "live.hardware.cpu_name",
    /// while (Windows, "CPU") gives false.
    /// </summary>
    public static bool TryResolveSyntheticCode(DiagnosticReportCategory category, string label, out string code)
        => LabelMap.TryGetValue((category, label), out code!);
}
