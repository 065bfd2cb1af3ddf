/*
 * Launches the companion drive tool with a JSON handoff built from the SSD diagnosis. Launch first
 * checks that the tool sits next to the running executable. BuildHandoff then turns SystemInfo's
 * display strings into numbers with local parsers, picks and normalizes the interface name, and
 * copies the health texts through. The JSON is written as UTF-8 to a fixed file in the executable
 * folder, and its path is passed after --handoff; any failure shows a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;

namespace PelreNix;

public class HGDVHandoff
{
    /// <summary>
    /// Defaults to drive C, matching Launch's default argument.
    /// </summary>
    public string DriveLetter    { get; set; } = "C";
    public string Model          { get; set; } = "";
    public string Interface      { get; set; } = "";
    public long   TotalBytes     { get; set; }
    public long   FreeBytes      { get; set; }
    public double BenchReadMBs   { get; set; }
    public double BenchWriteMBs  { get; set; }
    public long   SmartPowerHours  { get; set; }
    public long   SmartPowerCycles { get; set; }
    public long   SmartWriteGB   { get; set; }
    public string SmartStatus    { get; set; } = "";
    /// <summary>
    /// Starts at -1, but BuildHandoff always overwrites it with SystemInfo's value.
    /// </summary>
    public int    SmartPercentageUsed { get; set; } = -1;
    public double SmartTbwTb     { get; set; }
    public string SmartTbwSource { get; set; } = "";
    public string SmartWearSummary { get; set; } = "";
    public string SsdHealthHeadline { get; set; } = "";
    public string SsdHealthAdvice   { get; set; } = "";
    public string SmartTotalRead { get; set; } = "";
}

public static class HGDriveValidatorLauncher
{
    const string ValidatorExeName = "HG_Drive_Validator.exe";

    public static void Launch(SystemInfo info, string driveLetter = "C")
    {
        try
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string validatorPath = Path.Combine(exeDir, ValidatorExeName);
            // The tool's presence is checked before anything is written, so a missing tool leaves
            // no handoff file behind.
            if (!File.Exists(validatorPath))
            {
                MessageBox.Show(
                    $"CALRIVAN Drive Validator が見つかりません。\n\n{ValidatorExeName} を同じフォルダに配置してください。\n\n場所：{exeDir}",
                    "CALRIVAN Drive Validator — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The handoff file has a fixed name in the executable folder and is overwritten on
            // each launch.
            string jsonPath    = Path.Combine(exeDir, "hgdv_handoff.json");
            var    handoff     = BuildHandoff(info, driveLetter);
            string json        = JsonSerializer.Serialize(handoff,
                new JsonSerializerOptions { WriteIndented = false });
            File.WriteAllText(jsonPath, json, Encoding.UTF8);

            var psi = new ProcessStartInfo
            {
                FileName        = validatorPath,
                Arguments       = $"--handoff \"{jsonPath}\"",
                UseShellExecute = false,
            };
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"CALRIVAN Drive Validator の起動に失敗しました。\n\n{ex.Message}",
                "エラー — CALRIVAN PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    static HGDVHandoff BuildHandoff(SystemInfo info, string driveLetter)
    {
        // Drops thousands separators and parses the first run of digits and dots, so "1,234.5
        // MB/s" gives 1234.5. No match gives 0.
        double ParseSpeed(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            var cleaned = s.Replace(",", "");
            var m = Regex.Match(cleaned, @"[\d\.]+");
            return m.Success && double.TryParse(m.Value, out double v) ? v : 0;
        }
        // Takes only the first run of digits, so "12,345 時間" gives 12345 and "1.5" gives 1.
        long ParseLong(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            var cleaned = s.Replace(",", "");
            var m = Regex.Match(cleaned, @"[\d]+");
            return m.Success && long.TryParse(m.Value, out long v) ? v : 0;
        }

        // Converts a size with a unit to whole GB using decimal steps of 1000, after upper-casing
        // so lowercase units also match. For example, "1.5 TB" gives 1500 and "750 MB" rounds to
        // 1.
        long ParseGbFromSizeString(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            var t = s.Replace(",", "").ToUpper();
            var m = Regex.Match(t, @"([\d\.]+)\s*(TB|GB|MB|KB)");
            if (!m.Success || !double.TryParse(m.Groups[1].Value, out double v)) return 0;
            double gb = m.Groups[2].Value switch
            {
                "TB" => v * 1000.0,
                "GB" => v,
                "MB" => v / 1000.0,
                "KB" => v / 1_000_000.0,
                _ => 0,
            };
            return (long)Math.Round(gb);
        }

        // Unlike ParseGbFromSizeString, this uses binary multiples and truncates. For example,
        // "476.9 GB" gives 476.9 × 1073741824, or 512067475865 bytes. KB and other units give 0.
        long ParseDiskBytes(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            var t = s.Replace(",", "").ToUpper();
            var m = Regex.Match(t, @"([\d\.]+)\s*(TB|GB|MB)");
            if (!m.Success || !double.TryParse(m.Groups[1].Value, out double v)) return 0;
            return m.Groups[2].Value switch
            {
                "TB" => (long)(v * 1099511627776.0),
                "GB" => (long)(v * 1073741824.0),
                "MB" => (long)(v * 1048576.0),
                _ => 0,
            };
        }

        // A positive numeric written total wins; otherwise the text form is parsed, so 0 means
        // neither source had data.
        long ResolveSmartWriteGb(SystemInfo info)
        {
            if (info.SmartTotalWrittenGB > 0)
                return (long)Math.Round(info.SmartTotalWrittenGB);
            return ParseGbFromSizeString(info.SmartTotalWritten);
        }

        return new HGDVHandoff
        {
            DriveLetter    = driveLetter,
            Model          = info.DiskModel,
            Interface      = NormalizeInterface(
                !string.IsNullOrWhiteSpace(info.SsdBusType) && info.SsdBusType != "未取得"
                ? info.SsdBusType
                : info.DiskInterface),
            TotalBytes     = ParseDiskBytes(info.DiskTotal),
            FreeBytes      = ParseDiskBytes(info.DiskFree),
            BenchReadMBs   = ParseSpeed(info.BenchDiskRead),
            BenchWriteMBs  = ParseSpeed(info.BenchDiskWrite),
            SmartPowerHours  = ParseLong(info.SmartPowerOnHours),
            SmartPowerCycles = ParseLong(info.SmartPowerCycles),
            SmartWriteGB   = ResolveSmartWriteGb(info),
            SmartStatus    = info.SmartStatus,
            SmartPercentageUsed = info.SmartPercentageUsed,
            SmartTbwTb     = info.SmartTbwTb,
            SmartTbwSource = info.SmartTbwSource,
            SmartWearSummary = info.SmartWearSummary,
            SsdHealthHeadline = info.SsdHealthHeadline,
            SsdHealthAdvice = info.SsdHealthAdvice,
            SmartTotalRead = info.SmartTotalRead,
        };
    }

    /// <summary>
    /// Checks run in order, so text containing both NVME and USB maps to NVMe. SATA, IDE and any
    /// other text containing ATA map to SATA, and unmatched text comes back trimmed, so "SCSI"
    /// stays SCSI.
    /// </summary>
    static string NormalizeInterface(string? iface)
    {
        if (string.IsNullOrWhiteSpace(iface))
            return "";
        var u = iface.Trim().ToUpperInvariant();
        if (u.Contains("NVME"))
            return "NVMe";
        if (u.Contains("USB"))
            return "USB";
        if (u.Contains("EMMC") || u.Contains("MMC"))
            return "eMMC";
        if (u.Contains("SATA") || u.Contains("IDE") || u.Contains("ATA"))
            return "SATA";
        return iface.Trim();
    }
}
