/*
 * Converts SATA wear attributes 231 and 232, which report remaining life, into a wear-used percent
 * on SystemInfo, and discards wear values that contradict a small written total.
 * SanitizeImplausibleWear reads SmartTotalWrittenGB and SmartTbwTb, so it has an effect only once
 * those fields are filled.
 */
namespace PelreNix;

/// <summary>
/// 摩耗系 SMART 属性のパース。
/// </summary>
internal static class SsdSmartSataWearParser
{
    /// <summary>
    /// 属性 231/232 の残り寿命値を摩耗%へ変換する。正規化値が 1～100 ならそれを、そうでなければ 1～100 の生値を使う。
    /// </summary>
    internal static int? TryParseWearUsedPercent(byte attributeId, byte normalizedCurrent, ulong raw)
    {
        if (attributeId is not (231 or 232))
        {
            return null;
        }

        int? remaining = null;
        // For example, a normalized value of 97 gives 3% used. A normalized value of 0 or above
        // 100 falls back to a raw value between 1 and 100, and if neither fits the result is null.
        if (normalizedCurrent is > 0 and <= 100)
        {
            remaining = normalizedCurrent;
        }
        else if (raw is > 0 and <= 100)
        {
            remaining = (int)raw;
        }

        return remaining is null ? null : 100 - remaining.Value;
    }

    internal static void ApplyWearAttribute(SystemInfo info, byte attributeId, byte normalizedCurrent, ulong raw)
    {
        var wear = TryParseWearUsedPercent(attributeId, normalizedCurrent, raw);
        if (wear is null)
        {
            return;
        }

        info.SmartSataWearLevelingPercent = wear.Value;
    }

    /// <summary>
    /// 書き込み量と矛盾する摩耗値を除去する（例: 書き込み量 0.2GB なのに 100% と表示される誤パース）。
    /// </summary>
    internal static void SanitizeImplausibleWear(SystemInfo info)
    {
        if (info.SmartSataWearLevelingPercent < 70)
        {
            return;
        }

        if (info.SmartTotalWrittenGB <= 0 || info.SmartTotalWrittenGB > 500)
        {
            return;
        }

        // For example, 200 GB against 600 TBW is 0.03%, so a reading of 70% or more becomes 0.
        // Without a TBW, anything under 50 GB written clears the value to -1.
        if (info.SmartTbwTb > 0)
        {
            var pctFromTbw = info.SmartTotalWrittenGB / 1000.0 / info.SmartTbwTb * 100.0;
            if (pctFromTbw < 15)
            {
                info.SmartSataWearLevelingPercent = pctFromTbw < 1
                    ? 0
                    : (int)Math.Round(pctFromTbw);
            }
        }
        else if (info.SmartTotalWrittenGB < 50)
        {
            info.SmartSataWearLevelingPercent = -1;
        }
    }
}
