/*
 * Holds the fixed table of value codes that may appear in external output, each marked as included
 * with a maximum length or as excluded. The table is built once, when the type is initialised, and
 * is never changed afterwards. Export code asks RequireInclude for each code before using it. That
 * call fails when the code is unknown or excluded, while IsExcluded answers only for codes that
 * are registered as excluded.
 */
using System.Collections.Generic;

namespace PelreNix.Assessment.ExternalApi;

/// <summary>
/// External API value-code policy table.
/// </summary>
public static class ExternalApiValueCodePolicy
{
    /// <summary>
    /// Built once by BuildPolicies during static initialisation and only read afterwards.
    /// AllPolicies exposes this same map through a read-only view.
    /// </summary>
    private static readonly Dictionary<string, ExternalApiValuePolicyEntry> Policies = BuildPolicies();

    /// <summary>Full registered policy table.</summary>
    public static IReadOnlyDictionary<string, ExternalApiValuePolicyEntry> AllPolicies => Policies;

    /// <summary>Returns whether the code is registered in the policy table.</summary>
    public static bool TryGetPolicy(string code, out ExternalApiValuePolicyEntry entry)
        => Policies.TryGetValue(code, out entry!);

    /// <summary>Throws when code is not registered as include before export assembly.</summary>
    public static ExternalApiValuePolicyEntry RequireInclude(string code)
    {
        // An unregistered code and an excluded code both throw here. IsExcluded, by contrast,
        // returns false for an unregistered code, so the two checks do not mirror each other.
        if (!TryGetPolicy(code, out var entry) || entry.Handling != ExternalApiValueHandling.Include)
            throw new ExternalApiPrivacyException("ExternalApiPrivacyViolation");
        return entry;
    }

    /// <summary>Returns whether the legacy key must be excluded from external API output.</summary>
    public static bool IsExcluded(string code)
        => TryGetPolicy(code, out var entry) && entry.Handling == ExternalApiValueHandling.Exclude;

    /// <summary>
    /// Fills the map through two local helpers that write by indexer. Registering a code twice does
    /// not throw; the later call replaces the earlier entry.
    /// </summary>
    private static Dictionary<string, ExternalApiValuePolicyEntry> BuildPolicies()
    {
        // The Ordinal comparer makes lookups case-sensitive, so "legacy.cpuname" does not match
        // "Legacy.CpuName".
        var map = new Dictionary<string, ExternalApiValuePolicyEntry>(StringComparer.Ordinal);

        // Length limits that are not given default to 512. The limit is only stored in the entry;
        // nothing in this table enforces it.
        void Include(string code, int maxLength = 512)
            => map[code] = new ExternalApiValuePolicyEntry(ExternalApiValueHandling.Include, maxLength);

        // Excluded entries carry a maximum length of 0 because no value for them may ever be
        // written.
        void Exclude(string code)
            => map[code] = new ExternalApiValuePolicyEntry(ExternalApiValueHandling.Exclude, 0);

        // Dot-separated codes grouped by area (hardware, smart, live, snapshot). Each entry sets
        // its own length cap, for example 16 for temperatures and 256 for model names.
        Include("hardware.clock.wmi_reported", 64);
        Include("hardware.clock.official_base", 128);
        Include("hardware.clock.official_boost", 64);
        Include("hardware.cpu.temperature", 16);
        Include("hardware.cpu.system_temperature_reference", 16);
        Include("hardware.ssd.temperature", 16);
        Include("hardware.ssd.total_written", 32);
        Include("hardware.ssd.power_cycles", 32);
        Include("hardware.ssd.power_on_hours", 32);
        Include("hardware.ssd.unsafe_shutdowns", 32);
        Include("hardware.ssd.media_errors", 32);
        Include("hardware.ssd.percentage_used", 16);
        Include("hardware.memory.cpu_spec_max", 128);
        Include("hardware.memory.pc_maker_official_max", 32);
        Include("hardware.memory.bios_reported_max", 32);
        Include("smart.report.status", 64);
        Include("live.hardware.cpu_name", 256);
        Include("live.hardware.cpu_cores", 16);
        Include("live.hardware.ram_total", 32);
        Include("live.hardware.ram_spec", 128);
        Include("live.hardware.disk_model", 256);
        Include("live.hardware.disk_total", 32);
        Include("live.hardware.disk_interface", 64);
        Include("live.windows.os_name", 128);
        Include("live.windows.os_build", 64);
        Include("live.windows.bios_version", 128);
        Include("live.windows.os_install_date", 64);
        Include("live.windows.last_boot", 64);
        Include("live.windows.uptime", 64);
        Include("live.license.status", 64);
        Include("live.license.type", 64);
        Include("live.license.description", 256);
        Include("live.license.channel", 64);
        Include("live.security.defender_status", 64);
        Include("live.security.defender_realtime", 64);
        Include("live.security.windows_firewall", 64);
        Include("live.security.secure_boot", 64);
        Include("live.security.tpm_version", 64);
        Include("live.security.smartscreen", 64);
        Include("live.network.dns_server", 256);
        Include("live.network.dns_mode", 64);
        Include("live.network.proxy_enabled", 32);
        // This is the only Exclude call in the table, so IsExcluded returns true for this code
        // alone, and RequireInclude throws for it.
        Exclude("live.network.proxy_address");
        Include("live.network.hosts_status", 64);
        Include("live.performance.bench_disk_read", 64);
        Include("live.performance.bench_disk_write_cache", 64);
        Include("live.performance.bench_disk_write_real", 64);
        Include("live.performance.bench_ram_read", 64);
        Include("live.performance.bench_ram_write", 64);
        Include("live.official.storage_message", 512);
        Include("live.official.memory_message", 512);
        Include("snapshot.comparison.power_on_hours", 32);
        Include("snapshot.comparison.power_cycles", 32);
        Include("snapshot.comparison.unsafe_shutdowns", 32);
        Include("snapshot.comparison.media_errors", 32);
        Include("snapshot.comparison.total_written", 32);
        Include("snapshot.comparison.percentage_used", 16);

        // Keys for legacy stored details use a separate PascalCase "Legacy." namespace and must be
        // matched exactly, because the comparer is ordinal.
        Include("Legacy.CpuName", 256);
        Include("Legacy.CpuCores", 16);
        Include("Legacy.RamTotal", 32);
        Include("Legacy.RamSpec", 128);
        Include("Legacy.DiskModel", 256);
        Include("Legacy.DiskTotal", 32);
        Include("Legacy.DiskInterface", 64);
        Include("Legacy.SsdBusType", 64);
        Include("Legacy.PcMakerDisplay", 128);
        Include("Legacy.PcModelDisplay", 256);
        Include("Legacy.OsName", 128);
        Include("Legacy.OsBuild", 64);
        Include("Legacy.BiosVersion", 128);
        Include("Legacy.LicenseStatus", 64);
        Include("Legacy.LicenseType", 64);
        Include("Legacy.SecureBoot", 64);
        Include("Legacy.TpmVersion", 64);
        Include("Legacy.DefenderStatus", 64);
        Include("Legacy.DefenderRealtime", 64);
        Include("Legacy.ProxyEnabled", 32);
        Include("Legacy.HostsStatus", 64);
        Include("Legacy.DnsServer", 256);
        Include("Legacy.SmartStatus", 64);
        Include("Legacy.SmartPowerOnHours", 32);
        Include("Legacy.SmartTotalWritten", 32);
        Include("Legacy.SmartWearSummary", 128);
        Include("Legacy.SsdHealthHeadline", 128);
        Include("Legacy.SmartNvmeUnsafeShutdowns", 32);
        Include("Legacy.SmartNvmeMediaErrors", 32);
        Include("Legacy.BenchDiskRead", 64);
        Include("Legacy.BenchDiskWriteCache", 64);
        Include("Legacy.BenchDiskWriteReal", 64);
        Include("Legacy.BenchRamRead", 64);
        Include("Legacy.BenchRamWrite", 64);

        return map;
    }
}
