/*
 * Gives a second, larger-type table of the same layout fields for split output. Its ForTier
 * returns the ordinary CompressionOptions type, so the results work with Scale and with any code
 * that takes that type. Sizes start well above the main table, with body text 36 at tier 0 against
 * 24 there. Note text stays as large as body text at every tier.
 */
namespace PelreNix.FleaMarket;

/// <summary>
/// split 用の緩い圧縮設定。
/// 文字は常時可読を維持しつつ、情報密度を制御するための同じレコード構造体。
/// ForTier で 0〜4 のみ定義。
/// </summary>
internal readonly record struct SplitCompressionOptions(
    double CardGap,
    double FontTitle,
    double FontHeadline,
    double FontSection,
    double FontBody,
    double FontNote,
    bool OmitHeadlineSecondary,
    bool OmitAdvisoryNotes,
    bool OmitMemoryUpgradeNote,
    bool OmitStorageOsCapacity,
    bool OmitBatteryLine2,
    bool OmitStoragePowerCycleNote,
    bool UseCompactFooterOnly,
    double CardPaddingVertical,
    double CardPaddingHorizontal)
{
    /// <summary>
    /// Each tier lowers body and note text by 4 and the card gap by 4: tier 0 gives 36/36 with gap
    /// 32, and tier 3 gives 24/24 with gap 20. Advisory notes and the second battery line drop at
    /// tier 2. The memory upgrade and storage power-cycle notes drop together at tier 3, so the
    /// power-cycle note goes one step sooner than in the main table.
    /// </summary>
    public static CompressionOptions ForTier(int tier)
    {
        // Tier 4 and every value outside 0 to 3, negatives included, fall to the last arm. It
        // keeps the tier-3 flags and only shrinks sizes, ending at body 20 and gap 16.
        return tier switch
        {
            0 => new CompressionOptions(
                CardGap: 32, FontTitle: 52, FontHeadline: 52, FontSection: 40, FontBody: 36, FontNote: 36,
                OmitHeadlineSecondary: true, OmitAdvisoryNotes: false, OmitMemoryUpgradeNote: false,
                OmitStorageOsCapacity: true, OmitBatteryLine2: false, OmitStoragePowerCycleNote: false,
                UseCompactFooterOnly: true, CardPaddingVertical: 22, CardPaddingHorizontal: 26),
            1 => new CompressionOptions(
                CardGap: 28, FontTitle: 48, FontHeadline: 48, FontSection: 36, FontBody: 32, FontNote: 32,
                OmitHeadlineSecondary: true, OmitAdvisoryNotes: false, OmitMemoryUpgradeNote: false,
                OmitStorageOsCapacity: true, OmitBatteryLine2: false, OmitStoragePowerCycleNote: false,
                UseCompactFooterOnly: true, CardPaddingVertical: 20, CardPaddingHorizontal: 24),
            2 => new CompressionOptions(
                CardGap: 24, FontTitle: 44, FontHeadline: 44, FontSection: 32, FontBody: 28, FontNote: 28,
                OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: false,
                OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: false,
                UseCompactFooterOnly: true, CardPaddingVertical: 18, CardPaddingHorizontal: 22),
            3 => new CompressionOptions(
                CardGap: 20, FontTitle: 40, FontHeadline: 40, FontSection: 28, FontBody: 24, FontNote: 24,
                OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
                OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
                UseCompactFooterOnly: true, CardPaddingVertical: 16, CardPaddingHorizontal: 20),
            _ => new CompressionOptions(
                CardGap: 16, FontTitle: 36, FontHeadline: 36, FontSection: 24, FontBody: 20, FontNote: 20,
                OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
                OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
                UseCompactFooterOnly: true, CardPaddingVertical: 14, CardPaddingHorizontal: 18)
        };
    }
}
