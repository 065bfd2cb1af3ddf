/*
 * Holds the wording and thresholds for SSD and CPU temperature readouts: SSD readings map to three
 * short levels, and the guide strings state the normal band.
 */
namespace PelreNix;

internal static class HardwareSensorDisplayPolicy
{
    /// <summary>SSD 動作目安の下限。</summary>
    public const int SsdGuideMinCelsius = 30;

    public static string FormatSsdOperatingGuide()
        => $"通常動作目安: {SsdGuideMinCelsius}〜55度";

    public static string FormatSsdLightLoadGuide()
        => $"軽負荷時の一般的な目安: {SsdGuideMinCelsius}〜55度";

    /// <summary>近接カード向け短文（通常範囲 / 軽負荷目安超え / 診断中高温）。</summary>
    public static string FormatSsdTemperatureLevel(string? temperature)
    {
        // Missing or unparsable readings give an empty string rather than a level.
        if (string.IsNullOrWhiteSpace(temperature) || temperature == "未取得")
            return string.Empty;
        if (!SsdTemperatureReader.TryParseCelsius(temperature, out var c))
            return string.Empty;
        // Up to 55 is normal, above 55 up to 60 exceeds the light-load guide, and above 60 is
        // high; for example, 58 gives 軽負荷目安超え. The 55 here matches the literal in both guide
        // strings, so they must change together.
        if (c <= 55)
            return "通常範囲";
        if (c <= 60)
            return "軽負荷目安超え";
        return "診断中高温";
    }

    public static string FormatNvmePowerCycleSuspicionNote()
        => "※ NVMeの電源投入回数はPCの起動回数と一致しないことがあります（参考値）";

    public static bool IsCpuReferenceOnly(SystemInfo info)
        => info.CpuTemperatureIsReferenceOnly
           || CpuTemperatureReader.IsReferenceOnlySource(info.CpuTemperatureSource);

    public static bool ShouldPromotePawnIoForCpu(SystemInfo info)
        => CpuTemperatureReader.ShouldShowPawnIoInstallGuide
           && (info.CpuTemperature == "未取得" || IsCpuReferenceOnly(info));
}
