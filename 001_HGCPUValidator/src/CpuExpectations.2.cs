/*
 * Maps a CPU database entry and a vendor string to expected cache sizes in KB and whether AVX2 and
 * AVX-512 should be present. Resolve picks a per-vendor resolver. Each resolver tests its branches
 * from top to bottom and returns the first match, so the order of the branches decides which
 * expectation wins. The two Is...Consistent helpers are separate loose checks that only judge the
 * two vendor strings they know.
 */
using System;

namespace HG_CPU_Validator;

/// <summary>
/// キャッシュ／命令セットの期待値を「ベンダー＋Family＋Model 範囲＋製品名」から解決する。
/// エントリもベンダーも無い場合は null を返す。
/// </summary>
internal static class CpuExpectations
{
    internal static CpuHardwareExpectation? Resolve(CpuDbEntry entry, string vendor)
    {
        // A null entry returns null before the vendor is looked at, so callers get null both for a
        // missing entry and for an unknown vendor.
        if (entry == null) return null;

        // The vendor match is exact and case-sensitive. Any other value, including null, falls to
        // the discard arm and gives null.
        return vendor switch
        {
            "AuthenticAMD"  => ResolveAmd(entry),
            "GenuineIntel"  => ResolveIntel(entry),
            _ => null
        };
    }

    /// <summary>
    /// ベンダー文字列と Family の組が実在する組み合わせか。
    /// Intel は Family 6 / 15、AMD は Family 21 / 23 / 25 / 26 のみを整合とする。
    /// </summary>
    internal static bool IsVendorFamilyConsistent(string vendor, int family)
    {
        // Unknown vendors pass, so only the two known vendors can be flagged. For example,
        // "GenuineIntel" with family 23 gives false, and "AuthenticAMD" with family 25 gives true.
        return vendor switch
        {
            "GenuineIntel" => family is 6 or 15,
            "AuthenticAMD" => family is 21 or 23 or 25 or 26,
            _ => true, // 未知ベンダーは判定しない
        };
    }

    /// <summary>
    /// ブランド文字列がベンダーと整合するかの緩い判定。
    /// ブランド文字列が空の場合は判定しない。
    /// </summary>
    internal static bool IsBrandVendorConsistent(string vendor, string brand)
    {
        if (string.IsNullOrEmpty(brand)) return true;
        // The brand is upper-cased with the invariant culture so a plain substring test works. A
        // brand containing "Intel(R)" matches "INTEL" under the "GenuineIntel" vendor.
        var b = brand.ToUpperInvariant();
        return vendor switch
        {
            "GenuineIntel" => b.Contains("INTEL"),
            "AuthenticAMD" => b.Contains("AMD"),
            _ => true,
        };
    }

    // ------------------------------------------------ AMD
    private static CpuHardwareExpectation ResolveAmd(CpuDbEntry e)
    {
        // ---- Zen 5（Fam 26） ----
        if (e.family == 26 || e.name.Contains("Zen 5", StringComparison.Ordinal))
        {
            // This branch is checked first, so an entry with family 26, or any family whose name
            // contains "Zen 5", gets these values before the later family-specific branches run.
            return new CpuHardwareExpectation
            {
                L1DataKB = 32, L1InstKB = 32, L2KB = 1024, L3KB = 32 * 1024,
                ExpectAvx2 = true, ExpectAvx512 = true,
            };
        }

        // ---- Zen 4（モバイルは L3=16MB） ----
        if (e.name.Contains("Zen 4", StringComparison.Ordinal))
        {
            // This branch matches on the name alone with an ordinal, case-sensitive test, so any
            // family qualifies. A "Mobile" name gives a 16 MB L3 and no AVX-512 expectation.
            var mobile = e.name.Contains("Mobile", StringComparison.Ordinal);
            return new CpuHardwareExpectation
            {
                L1DataKB = 32, L1InstKB = 32, L2KB = 1024,
                L3KB = mobile ? 16 * 1024 : 32 * 1024,
                ExpectAvx2 = true, ExpectAvx512 = !mobile, // モバイル Zen 4 は AVX-512 非搭載
            };
        }

        // ---- Zen 3（Fam 25、Model 0x21 / 0x44 / 0x50） ----
        if (e.family == 25 &&
            (e.name.Contains("Zen 3", StringComparison.Ordinal) || e.modelMin is 0x21 or 0x44 or 0x50))
        {
            // モバイルと Model 0x44 / 0x50 は L3=16MB
            var smallL3 = e.name.Contains("Mobile", StringComparison.Ordinal) || e.modelMin is 0x44 or 0x50;
            // For example, family 25 with modelMin 0x50 sets smallL3, giving L3KB = 16 * 1024 =
            // 16384. Family 25 with modelMin 0x21 and no "Mobile" in the name gives 32768.
            return new CpuHardwareExpectation
            {
                L1DataKB = 32, L1InstKB = 32, L2KB = 512,
                L3KB = smallL3 ? 16 * 1024 : 32 * 1024,
                ExpectAvx2 = true, ExpectAvx512 = false,
            };
        }

        // ---- Zen 2（Fam 23、Model 0x31 / 0x60 / 0x68） ----
        if (e.family == 23 &&
            (e.name.Contains("Zen 2", StringComparison.Ordinal) || e.modelMin is 0x31 or 0x60 or 0x68))
        {
            // モバイルと Model 0x60 / 0x68 は L3=4MB
            var smallL3 = e.name.Contains("Mobile", StringComparison.Ordinal) || e.modelMin is 0x60 or 0x68;
            // For example, family 23 with modelMin 0x68 gives L3KB 4096. A "Zen 2" name without
            // "Mobile" and with a model not in the list gives 32768.
            return new CpuHardwareExpectation
            {
                L1DataKB = 32, L1InstKB = 32, L2KB = 512,
                L3KB = smallL3 ? 4 * 1024 : 32 * 1024,
                ExpectAvx2 = true,
                ExpectAvx512 = false,
            };
        }

        // ---- その他の Fam 21 / 23 ----
        if (e.family is 21 or 23)
        {
            // This is the fallback for family 21 and 23 entries that no earlier branch took. For
            // example, family 23 with modelMin 0x71 and no "Zen 2" in the name lands here with
            // AVX2 expected, while family 21 expects no AVX2.
            return new CpuHardwareExpectation
            {
                L1DataKB = 32, L1InstKB = 32, L2KB = 512, L3KB = 4 * 1024,
                // AVX2 を期待するのは Fam 23 のみ
                ExpectAvx2 = e.family == 23,
                ExpectAvx512 = false,
            };
        }

        // Any other family returns the type's default value rather than an expectation.
        return default;
    }

    // ------------------------------------------------ Intel
    private static CpuHardwareExpectation ResolveIntel(CpuDbEntry e)
    {
        // Family 15 passes IsVendorFamilyConsistent but still gets the default here, because only
        // family 6 has table entries.
        if (e.family != 6) return default;

        // Matching uses modelMin only. The entry's modelMax is never consulted, so a range entry
        // resolves by its lowest model.
        switch (e.modelMin)
        {
            // ---- L3=12MB、AVX-512 無し ----
            case 0x7E or 0x96 or 0x9C:
                return new CpuHardwareExpectation
                {
                    L1DataKB = 48, L1InstKB = 32, L2KB = 1280, L3KB = 12 * 1024,
                    ExpectAvx2 = true, ExpectAvx512 = false,
                };

            // ---- L3=12MB、AVX-512 は Xeon のみ ----
            case 0x8C or 0x8D or 0x97 or 0x9A or 0xA7 or 0xAA or 0xAF or 0xB5 or 0xB7 or 0xB9 or 0xBD or 0xBE or 0xC6:
                // AVX-512 is expected only when the name contains "Xeon", using an ordinal,
                // case-sensitive test. Every other model in this list expects AVX2 alone.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 48, L1InstKB = 32, L2KB = 1280, L3KB = 12 * 1024,
                    ExpectAvx2 = true, ExpectAvx512 = e.name.Contains("Xeon", StringComparison.Ordinal),
                };

            // ---- L3 無し。Model 0x37 は AVX2 非搭載 ----
            case 0x37 or 0x4C or 0x5C or 0x7A:
                // L3KB is 0 for these models, which means no L3 is expected.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 24, L1InstKB = 32, L2KB = 1024, L3KB = 0,
                    ExpectAvx2 = e.modelMin != 0x37,
                    ExpectAvx512 = false,
                };

            // ---- L3=6MB、AVX2 のみ ----
            case 0x4E or 0x5E or 0x66 or 0x8E or 0x9E or 0xA5:
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32, L2KB = 256, L3KB = 6 * 1024,
                    ExpectAvx2 = true, ExpectAvx512 = false,
                };

            // ---- L3=6MB。Model 0x3C は AVX2 を期待しない ----
            case 0x3C or 0x3D or 0x45:
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32, L2KB = 256, L3KB = 6 * 1024,
                    ExpectAvx2 = e.modelMin != 0x3C,
                    ExpectAvx512 = false,
                };

            // ---- AVX2 も無い Sandy/Ivy Bridge（Model 0x2A / 0x3A） ----
            case 0x2A or 0x3A:
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32, L2KB = 256, L3KB = 6 * 1024,
                    ExpectAvx2 = false, ExpectAvx512 = false,
                };
        }

        // Family 6 models not listed in any case fall through to the default value.
        return default;
    }
}
