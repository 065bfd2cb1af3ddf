/*
 * Decides which connection type users see and records where it came from.
 * ApplyUserFacingConnection first saves the WMI value into DiskInterfaceWmiReport, then overwrites
 * DiskInterface with the resolved value and sets a source kind. A report that is already filled is
 * not replaced, so a second call keeps the original WMI text rather than the resolved value.
 * Resolution prefers an NVMe bus type, then NVMe hints in the model name, then any known bus type,
 * then WMI.
 */
using PelreNix.FleaMarket;

namespace PelreNix;

/// <summary>
/// ストレージの接続方式を利用者向けに確定表示する（WMI / Storage Stack の出典を区別して保持）。
/// </summary>
internal static class StorageConnectionDisplayResolver
{
    /// <summary>
    /// Source kind values stored in DiskInterfaceSourceKind.
    /// </summary>
    public const string SourceKindWmi = "wmi";

    public const string SourceKindStorageStack = "storage_stack";

    public const string SourceKindModelInferred = "model_inferred";

    /// <summary>
    /// データ収集後に <see cref="SystemInfo.DiskInterface"/> を確定表示用へ更新する。
    /// WMI 原文は <see cref="SystemInfo.DiskInterfaceWmiReport"/> に保持する。
    /// </summary>
    public static void ApplyUserFacingConnection(SystemInfo info)
    {
        if (info is null)
        {
            return;
        }

        // Only when no WMI report is stored yet is the current DiskInterface, sanitized, saved as
        // the report; after this step DiskInterface no longer holds the raw value.
        if (string.IsNullOrWhiteSpace(info.DiskInterfaceWmiReport)
            || string.Equals(info.DiskInterfaceWmiReport, "未取得", StringComparison.Ordinal))
        {
            var legacyWmi = FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskInterface);
            if (legacyWmi is not null)
            {
                info.DiskInterfaceWmiReport = legacyWmi;
            }
        }

        var userFacing = ResolveUserFacing(info);
        // The source kind is worked out before DiskInterface is overwritten, because
        // ResolveSourceKind can fall back to DiskInterface.
        info.DiskInterfaceSourceKind = ResolveSourceKind(info, userFacing);
        info.DiskInterface = userFacing;
    }

    internal static string ResolveSourceKind(SystemInfo info, string userFacing)
    {
        var wmi = info.DiskInterfaceWmiReport ?? FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskInterface);
        // Agreement with WMI counts as WMI even when the bus type says the same thing.
        if (string.Equals(wmi, userFacing, StringComparison.OrdinalIgnoreCase))
        {
            return SourceKindWmi;
        }

        if (IsNvmeBus(info.SsdBusType) && string.Equals(userFacing, "NVMe", StringComparison.OrdinalIgnoreCase))
        {
            return SourceKindStorageStack;
        }

        if (IsNvmeModel(info.DiskModel) && string.Equals(userFacing, "NVMe", StringComparison.OrdinalIgnoreCase))
        {
            return SourceKindModelInferred;
        }

        var bus = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SsdBusType);
        if (bus is not null && bus is not ("不明" or "未取得")
            && string.Equals(bus, userFacing, StringComparison.OrdinalIgnoreCase))
        {
            return SourceKindStorageStack;
        }

        // A value that matches neither the bus type nor a model hint defaults to WMI.
        return SourceKindWmi;
    }

    public static string ResolveUserFacing(SystemInfo info)
    {
        if (IsNvmeBus(info.SsdBusType))
        {
            return "NVMe";
        }

        if (IsNvmeModel(info.DiskModel))
        {
            return "NVMe";
        }

        var wmi = info.DiskInterfaceWmiReport ?? FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskInterface);
        if (string.Equals(wmi, "SCSI", StringComparison.OrdinalIgnoreCase) && IsNvmeModel(info.DiskModel))
        {
            return "NVMe";
        }

        var bus = FleaMarketDisplayGuard.SanitizeDisplayValue(info.SsdBusType);
        // Any sanitized bus type other than the unknown or not-available markers overrides WMI;
        // for example, SATA wins over a WMI report of IDE.
        if (bus is not null && bus is not ("不明" or "未取得"))
        {
            return bus;
        }

        // Last-resort chain: WMI, then the raw DiskInterface, then the not-available marker.
        return wmi ?? info.DiskInterface ?? "未取得";
    }

    /// <summary>利用者向け値と WMI が異なる場合の Windows 内部補足（任意表示用）。</summary>
    public static string? ResolveWindowsInternalNote(SystemInfo info)
    {
        var wmi = info.DiskInterfaceWmiReport ?? FleaMarketDisplayGuard.SanitizeDisplayValue(info.DiskInterface);
        var user = ResolveUserFacing(info);
        // No note when WMI is missing or already agrees with the user-facing value, ignoring case.
        if (wmi is null || string.Equals(wmi, "未取得", StringComparison.Ordinal)
            || string.Equals(wmi, user, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return $"Windows内部では{wmi}互換経路として報告される場合があります";
    }

    private static bool IsNvmeBus(string? busType) =>
        string.Equals(busType, "NVMe", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A model name counts as NVMe when, after uppercasing, it contains any of four fixed
    /// substrings.
    /// </summary>
    private static bool IsNvmeModel(string? model)
    {
        if (string.IsNullOrWhiteSpace(model))
        {
            return false;
        }

        var upper = model.ToUpperInvariant();
        return upper.Contains("NVME", StringComparison.Ordinal)
               || upper.Contains("MZVL", StringComparison.Ordinal)
               || upper.Contains("MZ-VL", StringComparison.Ordinal)
               || upper.Contains("PM9", StringComparison.Ordinal);
    }
}
