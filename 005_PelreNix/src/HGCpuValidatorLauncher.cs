/*
 * Launches the companion CPU tool with a JSON handoff of the CPU diagnosis. Launch parses core,
 * thread and clock strings from SystemInfo and reads a video controller name through WMI. It
 * serializes HGCVHandoffData to a fixed file in the temp folder, then starts the tool found next
 * to the running executable, passing that path after --handoff-cpu. Any failure along the way is
 * reported in a message box rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.Json;
using System.Windows;

namespace PelreNix;

/// <summary>
/// Serialized with the default System.Text.Json options, so the JSON keys are the property names as
/// written, and renaming a property changes its key.
/// </summary>
public class HGCVHandoffData
{
    public string WmiCpuName { get; set; } = "";
    public int WmiCoreCount { get; set; }
    public int WmiLogicalCount { get; set; }
    public uint WmiClockMHz { get; set; }
    public string WmiIGpuName { get; set; } = "";
    public string PcReportedBaseClock { get; set; } = "";
    public string OfficialBoostDisplay { get; set; } = "";
    public string OfficialTdpDisplay { get; set; } = "";
    public string OfficialLaunchDisplay { get; set; } = "";
}

public static class HGCpuValidatorLauncher
{
    public static void Launch(SystemInfo info)
    {
        try
        {
            // A failed parse leaves 0 in cores or logical, and that 0 is sent as is.
            int.TryParse(info.CpuCores, out int cores);
            int.TryParse(info.CpuThreads, out int logical);
            var clockMHz = ParseClockToMHz(info.CpuClock);
            var iGpuName = GetIGpuName();

            var cpuName = string.IsNullOrEmpty(info.CpuName) || info.CpuName == "未取得"
                ? "" : info.CpuName;

            var handoff = new HGCVHandoffData
            {
                WmiCpuName        = cpuName,
                WmiCoreCount      = cores,
                WmiLogicalCount   = logical,
                WmiClockMHz       = clockMHz,
                WmiIGpuName       = iGpuName,
                PcReportedBaseClock  = NormalizeHandoffText(info.CpuClock),
                OfficialBoostDisplay = CpuClockDisplayHelper.FormatOfficialBoostValue(info),
                OfficialTdpDisplay   = CpuOfficialSpecHelper.FormatOfficialTdpValue(info) ?? "未照合",
                OfficialLaunchDisplay = CpuOfficialSpecHelper.FormatOfficialLaunchValue(info) ?? "未照合",
            };

            // The handoff uses a fixed file name in the user's temp folder, so each launch
            // overwrites the previous file.
            var tmpPath = Path.Combine(Path.GetTempPath(), "hg_cpu_handoff.json");
            var json = JsonSerializer.Serialize(handoff);
            File.WriteAllText(tmpPath, json);

            var exeDir = AppDomain.CurrentDomain.BaseDirectory;
            var validatorPath = Path.Combine(exeDir, "HG_CPU_Validator.exe");

            if (!File.Exists(validatorPath))
            {
                MessageBox.Show(
                    "HG_CPU_Validator.exe が見つかりません。\n" +
                    "CPU Validatorのビルド出力一式を、このInspectorの実行フォルダに直接コピーしてください。",
                    "起動エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var psi = new ProcessStartInfo
            {
                FileName = validatorPath,
                Arguments = $"--handoff-cpu \"{tmpPath}\"",
                UseShellExecute = false,
            };
            // The process is started without waiting for it to exit.
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"CALRIVAN CPU Validator の起動に失敗しました。\n{ex.Message}",
                "起動エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private static string NormalizeHandoffText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Trim() == "未取得")
            return "";
        return value.Trim();
    }

    /// <summary>
    /// Strips the unit text and scales GHz to MHz, truncating: "2.40 GHz" gives 2400 and "800 MHz"
    /// gives 800. Empty or unparsable input gives 0, and so do lowercase units, which are not
    /// stripped.
    /// </summary>
    static uint ParseClockToMHz(string clockStr)
    {
        if (string.IsNullOrEmpty(clockStr)) return 0;
        var cleaned = clockStr.Replace("GHz", "").Replace("MHz", "").Trim();
        if (!double.TryParse(cleaned, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double val))
            return 0;
        return clockStr.Contains("GHz") ? (uint)(val * 1000) : (uint)val;
    }

    /// <summary>
    /// Returns the caption of the first video controller whose name contains neither Microsoft
    /// Basic nor Virtual, ignoring case. No match, or any WMI error, gives an empty string.
    /// </summary>
    static string GetIGpuName()
    {
        try
        {
            using var s = new ManagementObjectSearcher("SELECT Caption FROM Win32_VideoController");
            foreach (ManagementObject obj in s.Get())
            {
                var n = obj["Caption"]?.ToString() ?? "";
                if (!n.Contains("Microsoft Basic", StringComparison.OrdinalIgnoreCase) &&
                    !n.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                    return n;
            }
        }
        catch { }
        return "";
    }
}
