/*
 * Turns raw memory codes into module type and form-factor labels, guesses a type from speed and
 * voltage when needed, and formats speed, voltage, a mismatch note and a bandwidth figure as
 * display strings. A decoded type string feeds DecodeFormFactor, where code 12 counts as onboard
 * only for LPDDR types. The formatting methods use the configured speed whenever it is positive
 * and fall back to the rated speed. No method keeps state, so the calls can come in any order.
 */
using System.Management;

namespace CALRIVAN.MemoryDiagnostics;

internal static class MemoryWmiDecoder
{
    /// <summary>
    /// A smbiosRaw that parses replaces smbiosCode, while null or non-numeric text keeps it. The
    /// legacy table is used only when the SMBIOS code matches no entry, and the two tables map some
    /// numbers differently: 27 is LPDDR in the first and LPDDR2 in the second.
    /// </summary>
    internal static string DecodeMemoryType(string? smbiosRaw, uint smbiosCode, uint legacyCode)
    {
        if (uint.TryParse(smbiosRaw, out var parsed))
        {
            smbiosCode = parsed;
        }

        return smbiosCode switch
        {
            18 => "DDR",
            19 => "DDR2",
            24 => "DDR3",
            26 => "DDR4",
            27 => "LPDDR",
            28 => "LPDDR2",
            29 => "LPDDR3",
            30 => "LPDDR4",
            34 => "DDR5",
            35 => "LPDDR5",
            _ => legacyCode switch
            {
                20 => "DDR",
                21 or 22 => "DDR2",
                24 => "DDR3",
                25 => "LPDDR3",
                26 => "DDR4",
                27 => "LPDDR2",
                28 or 29 or 30 => "LPDDR4",
                34 => "DDR5",
                35 => "LPDDR5",
                _ => "不明",
            },
        };
    }

    internal static string DecodeFormFactor(uint formFactorCode, string memoryType, bool inspectorStyle = false)
    {
        // For code 12, a type not starting with LPDDR gets an uncertain label, and inspectorStyle
        // gives the same text for both branches.
        if (formFactorCode == 12)
        {
            if (!memoryType.StartsWith("LPDDR", StringComparison.OrdinalIgnoreCase))
            {
                return inspectorStyle ? "オンボード（確認中）" : "不明（要確認）";
            }

            return inspectorStyle ? "オンボード（確認中）" : "オンボード（Row of Chips）";
        }

        // Code 13 reads SO-DIMM only when inspectorStyle is false, and unmatched codes fall to the
        // not-obtained label.
        return formFactorCode switch
        {
            8 => "DIMM",
            9 => "RIMM",
            13 => inspectorStyle ? "SRIMM" : "SO-DIMM",
            15 => "SO-DIMM",
            24 => "FB-DIMM",
            _ => "未取得",
        };
    }

    internal static string InferDdrTypeEx(uint speedMhz, bool isRowOfChips, uint voltageMv)
    {
        // Row of chips, or a reported voltage up to 1.10 V (1.05 V from 4800, where DDR5 runs at
        // 1.10 V), means LPDDR. For example, 1100 mV at 3200 gives LPDDR4 and 1100 mV at 5600
        // gives DDR5. Otherwise, 3200 at 1200 mV reaches the 2133 threshold and gives DDR4.
        double v = voltageMv / 1000.0;
        if (isRowOfChips || (v > 0 && v <= (speedMhz >= 4800 ? 1.05 : 1.10)))
        {
            return speedMhz >= 4800 ? "LPDDR5" : "LPDDR4";
        }

        return speedMhz switch
        {
            >= 4800 => "DDR5",
            >= 2133 => "DDR4",
            >= 800 => "DDR3",
            _ => "DDR",
        };
    }
}

/// <summary>
/// 調査用の速度表記の補助（コレクタから切り出した純粋な整形のみ、WMI 呼び出しは行わない）。
/// </summary>
public static class MemorySpeedFormatting
{
    public static string FormatOperationalSpeed(int configuredMts, int ratedMts)
    {
        // Configured 5600 with rated 6400 shows both values, configured 0 with rated 4800 gives
        // "4800 MT/s", and zero for both gives not-obtained.
        var operational = configuredMts > 0 ? configuredMts : ratedMts;
        if (operational <= 0)
        {
            return "未取得";
        }

        if (configuredMts > 0 && ratedMts > 0 && configuredMts != ratedMts)
        {
            return $"動作 {configuredMts} MT/s（ConfiguredClockSpeed）／定格報告 {ratedMts} MT/s（Speed）";
        }

        if (configuredMts > 0)
        {
            return $"{configuredMts} MT/s";
        }

        return $"{ratedMts} MT/s";
    }

    public static string FormatCompactSpeed(int configuredMts, int ratedMts)
    {
        int s = configuredMts > 0 ? configuredMts : ratedMts;
        return s > 0 ? $"{s} MT/s" : "未取得";
    }

    public static string FormatVoltage(double voltageV)
    {
        // The negated test also sends NaN to not-obtained, because NaN > 0 is false.
        if (!(voltageV > 0))
        {
            return "未取得";
        }

        return $"{voltageV:F2} V";
    }

    /// <summary>Speed と ConfiguredClockSpeed が食い違う行がある場合の解釈補助。なければ null。</summary>
    public static string? BuildSpeedInterpretationNote(IReadOnlyList<MemorySlotSnapshot> slots)
    {
        // Rows where either speed is zero or below are ignored, and an empty list yields null.
        bool mismatch = slots.Any(s =>
            s.ConfiguredSpeedMts > 0 && s.RatedSpeedMts > 0 && s.ConfiguredSpeedMts != s.RatedSpeedMts);
        if (!mismatch)
        {
            return null;
        }

        return
            "オンボード LPDDR では、SMBIOS の Speed（定格転送レート）と ConfiguredClockSpeed（動作設定）が別々に報告されることがあります。照合・帯域の参考計算では ConfiguredClockSpeed を優先しています。";
    }

    /// <summary>
    /// データバス幅 ×（転送 MT/s ÷ 1000）で GB/s（1GB=10⁹ B）。DIMM/SO-DIMM 64bit ＝ 動作 MT/s×8÷1000。
    /// </summary>
    public static double TheoryBandwidthGBs(string memType, int operationalMtPerSec)
    {
        // For example, 6400 MT/s gives 6400 × 8 / 1000 = 51.2 GB/s.
        if (operationalMtPerSec <= 0)
        {
            return 0;
        }

        // 64bit バス等価の参考値。
        return operationalMtPerSec * 8.0d / 1000.0d;
    }
}
