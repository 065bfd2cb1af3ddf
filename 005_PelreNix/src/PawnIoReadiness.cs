/*
 * Reads whether the PawnIO driver is installed, and its version, from the PawnIo class, and turns
 * that into one log line.
 */
using System.Management;
using LibreHardwareMonitor.PawnIo;

namespace PelreNix;

/// <summary>AMD/Intel MSR 診断に PawnIO が必要であることを一元的に判定する。</summary>
internal static class PawnIoReadiness
{
    /// <summary>PawnIO ドライバがインストール済みか。</summary>
    public static bool IsInstalled => PawnIo.IsInstalled;

    /// <summary>PawnIO ドライババージョン。未インストール時は null。</summary>
    public static string? InstalledVersion => PawnIo.Version?.ToString();

    /// <summary>
    /// Returns a fixed not-installed text, or the installed version with a v prefix.
    /// </summary>
    public static string DescribeForLog()
    {
        if (!IsInstalled)
            return "PawnIO: 未インストール";
        return $"PawnIO: v{InstalledVersion}";
    }
}
