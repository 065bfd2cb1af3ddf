/*
 * Decides when the licence-repair entry is offered and starts the repair tool with the diagnosed
 * status, OEM key and OS name as three separate arguments. A null SystemInfo makes each method
 * return false, an empty note, or nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace PelreNix;

public static class HGLicenseRepairLauncher
{
    private const string RepairExeName = "HG_License_Repair.exe";

    public static bool ShouldShowLaunchEntry(SystemInfo? info)
    {
        if (info is null)
            return false;
        // The entry is offered only when the licence type starts with OEM +, ignoring case; a null
        // type counts as empty.
        return (info.LicenseType ?? "").StartsWith("OEM +", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsRepairAvailable(SystemInfo? info)
    {
        if (info is null)
            return false;
        // Only these two exact status strings count as repairable.
        return info.LicenseRepairStatus == "修復可能"
               || info.LicenseRepairStatus == "修復可能（デジタルライセンス）";
    }

    public static string GetLaunchNote(SystemInfo? info)
    {
        if (info is null)
            return "";
        // When the entry is not offered, the volume-only advisory text is returned instead of the
        // launch note.
        if (!ShouldShowLaunchEntry(info))
            return LicenseRepairMessaging.GetVolumeOnlyAdvisory(info);
        return LicenseRepairMessaging.GetLaunchNote(info);
    }

    public static void Launch(SystemInfo? info)
    {
        if (info is null)
            return;

        try
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string repairPath = Path.Combine(exeDir, RepairExeName);
            if (!File.Exists(repairPath))
            {
                MessageBox.Show(
                    $"修復ツール（{RepairExeName}）が見つかりません。\n\n" +
                    $"CALRIVAN PC Inspector と同じフォルダに配置してください。\n\n" +
                    $"場所：{exeDir}",
                    "CALRIVAN License Repair — CALRIVAN PC Inspector",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            string product = info.OsName ?? "";

            var psi = new ProcessStartInfo
            {
                FileName = repairPath,
                UseShellExecute = false
            };
            // ArgumentList quotes each value separately, so spaces in the OS name stay within one
            // argument. Nulls become empty strings, so all three positions are always passed in
            // this order.
            psi.ArgumentList.Add(info.LicenseRepairStatus ?? "");
            psi.ArgumentList.Add(info.LicenseOemKey ?? "");
            psi.ArgumentList.Add(product);
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"修復ツールの起動に失敗しました。\n\n{ex.Message}",
                "エラー — CALRIVAN PC Inspector",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }
}
