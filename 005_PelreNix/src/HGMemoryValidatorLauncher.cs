/*
 * Launches the companion memory tool and lists the memory warnings that HardwareStatusReasonHelper
 * also uses. Launch checks that the tool sits next to the executable and builds the handoff with
 * MemoryValidatorHandoffBuilder. It writes the handoff as UTF-8 JSON to a fixed file in that
 * folder and passes the path after --handoff-mem; failures show a message box. GetLaunchWarnings
 * flags missing spec text and any capacity mismatch between what Windows reports and what the
 * slots declare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using CALRIVAN.MemoryDiagnostics;
using PelreNix.Assessment;
using PelreNix.FleaMarket;

namespace PelreNix;

public static class HGMemoryValidatorLauncher
{
    private const string ValidatorExeName = "HG_Memory_Validator.exe";
    private const string HandoffFileName = "hgmv_handoff.json";

    public static void Launch(SystemInfo info)
    {
        try
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string validatorPath = Path.Combine(exeDir, ValidatorExeName);
            if (!File.Exists(validatorPath))
            {
                MessageBox.Show(
                    $"CALRIVAN Memory Validator が見つかりません。\n\n{ValidatorExeName} を同じフォルダに配置してください。\n\n場所：{exeDir}",
                    "CALRIVAN Memory Validator — CALRIVAN PC Inspector",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string jsonPath = Path.Combine(exeDir, HandoffFileName);
            var handoff = MemoryValidatorHandoffBuilder.Build(info);
            string json = JsonSerializer.Serialize(handoff,
                new JsonSerializerOptions { WriteIndented = false });
            File.WriteAllText(jsonPath, json, Encoding.UTF8);

            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName        = validatorPath,
                Arguments       = $"--handoff-mem \"{jsonPath}\"",
                UseShellExecute = false,
            };
            System.Diagnostics.Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"CALRIVAN Memory Validator の起動に失敗しました。\n\n{ex.Message}",
                "エラー — CALRIVAN PC Inspector",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public static IReadOnlyList<string> GetLaunchWarnings(SystemInfo info)
    {
        var warnings = new List<string>();

        if (IsMissing(info.RamSpec))
            warnings.Add("メモリ規格情報が未取得です。詳細検証で規格照合の精度が下がります");

        if (info.MemorySlots != null && info.MemorySlots.Count > 0)
        {
            long slotSumBytes = SumSlotCapacityBytes(info.MemorySlots);
            var totalGiB = SystemInfoValueParsers.TryParseCapacityGiB(info.RamTotal);
            // The comparison runs only when the slot sum is positive and RamTotal parses; a
            // difference above 5% of the slot sum raises a warning. For example, two 8192 MB slots
            // make 17179869184 bytes. A RamTotal of 15.8 GiB gives about 16965120819 bytes, a
            // 1.25% gap, so no warning, while 8 GiB would be a 50% gap.
            if (slotSumBytes > 0 && totalGiB is { } reportedGiB)
            {
                long windows = (long)(reportedGiB * 1024L * 1024L * 1024L);
                var diff = Math.Abs(windows - slotSumBytes);
                if ((double)diff / slotSumBytes > 0.05)
                    warnings.Add("Windows認識容量とSPD申告容量に乖離があります");
            }
        }

        return warnings;
    }

    /// <summary>
    /// Adds up slot capacities in MB, skipping null, 未取得 and unparsable entries, and returns the
    /// total in bytes; a total of zero or less gives 0.
    /// </summary>
    private static long SumSlotCapacityBytes(IReadOnlyList<MemorySlot> slots)
    {
        long mb = 0;
        foreach (var s in slots)
        {
            if (s.Capacity is null || s.Capacity == "未取得")
                continue;
            if (FleaMarketDisplayGuard.TryParseCapacityMb(s.Capacity, out int v))
                mb += v;
        }

        return mb <= 0 ? 0 : mb * 1024L * 1024L;
    }

    /// <summary>
    /// Blank text and any of these placeholder texts all count as missing.
    /// </summary>
    private static bool IsMissing(string? s)
        => string.IsNullOrWhiteSpace(s) || s == "未取得" || s == "未計測" || s == "計測不可";
}
