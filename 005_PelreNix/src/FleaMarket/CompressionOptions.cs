/*
 * Holds the layout numbers for a listing card (font sizes for five text roles, the gap between
 * cards and the card padding) plus flags that drop optional lines, and maps a fallback tier to one
 * fixed set of them. ForTier returns a table entry for tiers 0 to 8, and any other value,
 * negatives included, gets the smallest set. Moving up a tier never raises a size and never turns
 * an omit flag back off. Advisory notes and the second battery line drop at tier 2, the memory
 * upgrade note at tier 3 and the storage power-cycle note at tier 4. The secondary headline and
 * OS-capacity line are omitted, and the compact footer used, at every tier.
 */
namespace PelreNix.FleaMarket;

/// <summary>
/// フリマ画像の段階的圧縮設定。
/// 短縮表記は行わず、フォントを段階的に縮小するフォールバックで運用する。
/// </summary>
internal readonly record struct CompressionOptions(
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
    /// 段階フォールバックの圧縮レベルを選択する。
    /// Tier 0 = 基本（常時）、Tier 1〜8 = 段階的フォントサイズ縮小（自然なフォールバック）。
    /// </summary>
    public static CompressionOptions ForTier(int tier) => tier switch
    {
        0 => new CompressionOptions(
            CardGap: 20, FontTitle: 40, FontHeadline: 38, FontSection: 26, FontBody: 24, FontNote: 18,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: false, OmitMemoryUpgradeNote: false,
            OmitStorageOsCapacity: true, OmitBatteryLine2: false, OmitStoragePowerCycleNote: false,
            UseCompactFooterOnly: true, CardPaddingVertical: 16, CardPaddingHorizontal: 20),
        1 => new CompressionOptions(
            CardGap: 16, FontTitle: 38, FontHeadline: 36, FontSection: 24, FontBody: 22, FontNote: 17,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: false, OmitMemoryUpgradeNote: false,
            OmitStorageOsCapacity: true, OmitBatteryLine2: false, OmitStoragePowerCycleNote: false,
            UseCompactFooterOnly: true, CardPaddingVertical: 14, CardPaddingHorizontal: 18),
        2 => new CompressionOptions(
            CardGap: 14, FontTitle: 36, FontHeadline: 34, FontSection: 23, FontBody: 21, FontNote: 16,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: false,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: false,
            UseCompactFooterOnly: true, CardPaddingVertical: 14, CardPaddingHorizontal: 18),
        3 => new CompressionOptions(
            CardGap: 12, FontTitle: 34, FontHeadline: 32, FontSection: 22, FontBody: 20, FontNote: 15,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: false,
            UseCompactFooterOnly: true, CardPaddingVertical: 12, CardPaddingHorizontal: 16),
        4 => new CompressionOptions(
            CardGap: 10, FontTitle: 32, FontHeadline: 30, FontSection: 21, FontBody: 19, FontNote: 14,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 12, CardPaddingHorizontal: 16),
        5 => new CompressionOptions(
            CardGap: 8, FontTitle: 30, FontHeadline: 28, FontSection: 20, FontBody: 18, FontNote: 13,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 10, CardPaddingHorizontal: 14),
        6 => new CompressionOptions(
            CardGap: 6, FontTitle: 28, FontHeadline: 26, FontSection: 19, FontBody: 17, FontNote: 12,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 10, CardPaddingHorizontal: 14),
        7 => new CompressionOptions(
            CardGap: 5, FontTitle: 26, FontHeadline: 24, FontSection: 18, FontBody: 16, FontNote: 11,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 8, CardPaddingHorizontal: 12),
        8 => new CompressionOptions(
            CardGap: 4, FontTitle: 24, FontHeadline: 22, FontSection: 17, FontBody: 15, FontNote: 10,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 6, CardPaddingHorizontal: 10),
        _ => new CompressionOptions(
            CardGap: 3, FontTitle: 22, FontHeadline: 20, FontSection: 16, FontBody: 14, FontNote: 9,
            OmitHeadlineSecondary: true, OmitAdvisoryNotes: true, OmitMemoryUpgradeNote: true,
            OmitStorageOsCapacity: true, OmitBatteryLine2: true, OmitStoragePowerCycleNote: true,
            UseCompactFooterOnly: true, CardPaddingVertical: 5, CardPaddingHorizontal: 8)
    };

    /// <summary>
    /// Returns a copy with the card gap, all five font sizes and both paddings multiplied by
    /// factor. Every omit flag and the compact-footer flag carry over unchanged, so resizing never
    /// changes which lines appear. The factor is applied as given with no rounding, so results can
    /// be fractional: ForTier(0).Scale(0.9) gives FontTitle 36, FontBody 21.6, FontNote 16.2,
    /// CardGap 18 and padding 14.4 by 18. Only a higher tier can drop lines; scaling a lower tier
    /// only shrinks it.
    /// </summary>
    public CompressionOptions Scale(double factor) => new CompressionOptions(
        CardGap * factor,
        FontTitle * factor,
        FontHeadline * factor,
        FontSection * factor,
        FontBody * factor,
        FontNote * factor,
        OmitHeadlineSecondary,
        OmitAdvisoryNotes,
        OmitMemoryUpgradeNote,
        OmitStorageOsCapacity,
        OmitBatteryLine2,
        OmitStoragePowerCycleNote,
        UseCompactFooterOnly,
        CardPaddingVertical * factor,
        CardPaddingHorizontal * factor);
}
