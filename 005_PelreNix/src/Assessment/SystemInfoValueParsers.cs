/*
 * Turns raw hardware text and SMART counters into numbers, and normalizes written-data amounts to
 * bytes for diagnosis and display. The parsers return null for the NotAcquired marker, blank text
 * or anything they cannot read, instead of throwing. The converter interprets NVMe data units and
 * SATA raw values with guards against ulong overflow. ApplyTotalWrittenFromBytes writes the byte
 * count and matching GB text back into SystemInfo, which TryGetSmartTotalWrittenBytes later reads,
 * treating zero as absent.
 */
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

/// <summary>診断で参照するディスク Written S.M.A.R.T. の生値・表示単位テキストを読み取る。</summary>
internal static class SystemInfoValueParsers
{
    private static readonly Regex CapacityGiBPattern = new(
        @"(\d+(?:\.\d+)?)\s*(?:GiB|GB|GIB|Gb|gb)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>「256 GB」「238.5GiB」形式から GiB 相当を数値化する（未取得は null）。</summary>
    public static double? TryParseCapacityGiB(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw.Trim() == "未取得")
        {
            return null;
        }

        // Takes the first number followed by a GB-style unit without converting between units, so
        // "256 GB" and "238.5GiB" give 256 and 238.5; zero gives null.
        var match = CapacityGiBPattern.Match(raw.Trim());
        if (!match.Success)
        {
            return null;
        }

        if (!double.TryParse(
                match.Groups[1].Value,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var value)
            || value <= 0)
        {
            return null;
        }

        return value;
    }

    /// <summary>SMART 生値の数字列を ulong に解釈する（未取得・テキストは null）。</summary>
    public static ulong? TryParseSmartCounter(string? raw)
    {
        if (!SystemInfoFieldRules.IsAcquiredString(raw))
        {
            return null;
        }

        var trimmed = raw!.Trim();
        if (trimmed.Equals("取得不可", StringComparison.Ordinal))
        {
            return null;
        }

        // Every non-digit is removed before parsing, so "1,234,567" becomes 1234567; a digit
        // string too long for ulong fails TryParse and yields null.
        var digits = Regex.Replace(trimmed, @"[^\d]", "");
        if (string.IsNullOrEmpty(digits))
        {
            return null;
        }

        return ulong.TryParse(digits, System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var counter)
            ? counter
            : null;
    }

    /// <summary>旧 GB 値を Bytes に変換する（互換経路）。公開契約は <see cref="TryGetSmartTotalWrittenBytes"/> を使う。</summary>
    [Obsolete("Use TryGetSmartTotalWrittenBytes with SmartTotalWrittenBytesRaw for comparison.")]
    public static ulong? TryConvertWrittenGbToBytes(double writtenGb)
    {
        if (writtenGb <= 0)
        {
            return null;
        }

        // Treats the value as binary gigabytes (1024^3 bytes), so 1.5 gives 1,610,612,736 bytes.
        var bytes = checked((decimal)writtenGb * 1024m * 1024m * 1024m);
        if (bytes < 0 || bytes > ulong.MaxValue)
        {
            return null;
        }

        return (ulong)bytes;
    }

    /// <summary>診断・spec v2 用: 保存済み SMART Total Written Bytes 表現（公開契約）。</summary>
    public static ulong? TryGetSmartTotalWrittenBytes(SystemInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        // Zero is treated as not stored.
        if (info.SmartTotalWrittenBytesRaw == 0)
        {
            return null;
        }

        return info.SmartTotalWrittenBytesRaw;
    }
}

/// <summary>SMART Written 値を単位込みで解釈し、Bytes へ正規化する（診断・表示用）。</summary>
internal static class SmartWrittenBytesConverter
{
    public const ulong NvmeBytesPerDataUnit = 512_000UL;

    public static bool TryNvmeDataUnitsWrittenToBytes(ulong unitsWritten, out ulong bytes)
    {
        bytes = 0;
        if (unitsWritten == 0)
        {
            return false;
        }

        // About 3.6 × 10^13 units; anything larger would overflow ulong when multiplied by
        // 512,000.
        const ulong maxSafeUnits = ulong.MaxValue / NvmeBytesPerDataUnit;
        if (unitsWritten > maxSafeUnits)
        {
            return false;
        }

        // For example, 1,000 units give 512,000,000 bytes.
        bytes = unitsWritten * NvmeBytesPerDataUnit;
        return true;
    }

    /// <summary>SATA SMART 生値を書込み量（Bytes）へ変換する（512-byte 単位で 1 GiB 未満なら 32 MiB 単位とみなす）。</summary>
    public static bool TrySataSmartRawToWrittenBytes(ulong raw, out ulong bytes)
    {
        bytes = 0;
        if (raw == 0)
        {
            return false;
        }

        // Double arithmetic is used only to choose the unit; the byte count itself is multiplied
        // in ulong after the overflow guard.
        var as512Gb = raw * 512d / 1024d / 1024d / 1024d;
        // Raw values of 2,097,152 or more are read as 512-byte sectors: exactly 2,097,152 gives
        // 1,073,741,824 bytes (1 GiB).
        if (as512Gb >= 1d)
        {
            const ulong max512 = ulong.MaxValue / 512UL;
            if (raw > max512)
            {
                return false;
            }

            bytes = raw * 512UL;
            return true;
        }

        // Below that, raw values from 32 upward count as 32 MiB units (33,554,432 bytes each), so
        // 100 gives 3,355,443,200 bytes.
        var asMibGb = raw * 32d / 1024d;
        if (asMibGb >= 1d)
        {
            const ulong maxMib = ulong.MaxValue / 33_554_432UL;
            if (raw > maxMib)
            {
                return false;
            }

            bytes = raw * 33_554_432UL;
            return true;
        }

        // Values under 32 fall back to 512-byte sectors, so 10 gives 5,120 bytes.
        const ulong max512Fallback = ulong.MaxValue / 512UL;
        if (raw > max512Fallback)
        {
            return false;
        }

        bytes = raw * 512UL;
        return true;
    }

    /// <summary>Bytes を基準に表示用フィールドを再構築する（内部移行・互換経路。公開契約の読取りは <see cref="SystemInfoValueParsers.TryGetSmartTotalWrittenBytes"/> を使う）。</summary>
    public static void ApplyTotalWrittenFromBytes(SystemInfo info, ulong bytesRaw)
    {
        ArgumentNullException.ThrowIfNull(info);

        if (bytesRaw == 0)
        {
            return;
        }

        // Uses decimal gigabytes (10^9 bytes), and values at or below 0.1 GB or at or above
        // 2,000,000 GB leave info unchanged; 1,500,000,000,000 bytes store 1500 and the text "1.5
        // TB".
        var decimalGb = bytesRaw / 1_000_000_000d;
        if (decimalGb <= 0.1 || decimalGb >= 2_000_000d)
        {
            return;
        }

        info.SmartTotalWrittenBytesRaw = bytesRaw;
        info.SmartTotalWrittenGB = decimalGb;
        info.SmartTotalWritten = FormatDecimalGbVolume(decimalGb);
    }

    public static string FormatDecimalGbVolume(double decimalGb)
    {
        if (decimalGb <= 0)
        {
            return SystemInfoFieldRules.NotAcquired;
        }

        // Formats with the current culture, so separators follow the machine's settings; under
        // en-US settings, 512.4 gives "512 GB" and 1500 gives "1.5 TB".
        if (decimalGb >= 1000)
        {
            return $"{decimalGb / 1000d:F1} TB";
        }

        return $"{decimalGb:N0} GB";
    }

    public static double BytesToTerabytes(ulong bytesRaw) => bytesRaw / 1_000_000_000_000d;

}
