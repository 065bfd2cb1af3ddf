/*
 * Turns a CPU database entry and the CPUID vendor string into expected cache sizes, AVX
 * expectations and an L2 sharing flag, and checks the vendor against the family and the brand
 * text. Resolve picks ResolveAmd or ResolveIntel by exact vendor string. Each resolver tests
 * family, modelMin and name in a fixed order and returns the first match, or default when nothing
 * matches. Both consistency checks return true for unknown vendors, so they can only report false
 * for a known vendor.
 */
using System;
using System.Linq;

namespace HG_CPU_Validator
{
    // vendor / family / modelMin から代表的なキャッシュ仕様を引く静的テーブル。
    // CpuDatabase には L1/L2 が無いため、判定データとしてここに置く。
    internal static class CpuExpectations
    {
        internal static CpuHardwareExpectation? Resolve(CpuDbEntry entry, string vendor)
        {
            // A null entry yields null before the vendor is examined.
            if (entry == null) return null;

            // The comparison is exact and case-sensitive, so any other vendor text, including an
            // empty string, returns null.
            if (vendor == "AuthenticAMD") return ResolveAmd(entry);
            if (vendor == "GenuineIntel") return ResolveIntel(entry);
            return null;
        }

        // CPUID の vendor と family の組み合わせが既知のものか確認する。
        // Intel は Family 6h/Fh、AMD は Family 15h/17h/19h/1Ah。
        internal static bool IsVendorFamilyConsistent(string vendor, int family)
        {
            // Known vendors pass only for the listed families. For example, AuthenticAMD with
            // family 0x19 is true but with family 6 is false. Any other vendor is always true.
            return vendor switch
            {
                "GenuineIntel" => family == 6 || family == 15,
                "AuthenticAMD" => family == 0x15 || family == 0x17 || family == 0x19 || family == 0x1A,
                "" => true, // vendor 欠損は整合判定しない（判定対象外）
                _ => true,
            };
        }

        // ブランド文字列の部分一致（大文字小文字無視）でメーカー整合性を確認
        internal static bool IsBrandVendorConsistent(string vendor, string brand)
        {
            // A null or empty brand counts as consistent, so a failed brand read never produces a
            // mismatch.
            if (string.IsNullOrEmpty(brand)) return true; // 未取得は判定対象外
            // Upper-casing first makes the ordinal Contains below case-insensitive.
            string b = brand.ToUpperInvariant();
            return vendor switch
            {
                "GenuineIntel" => b.Contains("INTEL"),
                "AuthenticAMD" => b.Contains("AMD"),
                _ => true,
            };
        }

        // ---------------------------------------------------------------
        // AMD
        // L1: いずれも L1D 32KB / L1I 32KB
        // L2: Zen 4 / Zen 5 = 1024KB、それ以外 = 512KB
        // 該当しない場合は default を返す。
        // ---------------------------------------------------------------
        private static CpuHardwareExpectation ResolveAmd(CpuDbEntry e)
        {
            // Zen 5（family 1Ah または名前で判定）
            if (e.family == 0x1A || e.name.Contains("Zen 5", StringComparison.Ordinal))
            {
                // This branch runs first and accepts family 0x1A or a name match in any family, so
                // such entries never reach the family-0x19 block, which can also match on modelMin
                // alone.
                return new CpuHardwareExpectation
                {
                    L1DataKB     = 32, L1InstKB = 32,
                    L2KB         = 1024, L3KB = 32768,
                    ExpectAvx2   = true, ExpectAvx512 = true,
                };
            }

            // The name test has no family condition and runs before the family-0x19 block. An
            // entry matching here keeps these values even if its modelMin is in that block's list.
            if (e.name.Contains("Zen 4", StringComparison.Ordinal))
            {
                // One flag drives two values: a mobile name gives 16384 KB L3 and no AVX-512
                // expectation, otherwise 32768 KB with AVX-512 expected.
                bool isMobile = e.name.Contains("Mobile", StringComparison.Ordinal);
                return new CpuHardwareExpectation
                {
                    L1DataKB     = 32, L1InstKB = 32,
                    L2KB         = 1024,
                    L3KB         = isMobile ? 16384 : 32768,
                    ExpectAvx2   = true,
                    ExpectAvx512 = !isMobile,
                };
            }

            // Family 19h の Zen 3。Mobile 名または model 44h/50h は 16MB。
            if (e.family == 0x19 &&
                (e.name.Contains("Zen 3", StringComparison.Ordinal) ||
                 (e.modelMin == 0x21 || e.modelMin == 0x44 || e.modelMin == 0x50)))
            {
                // Because || binds tighter than ?:, the whole OR is the condition. modelMin 0x50
                // gives 16384 KB, while 0x21 enters the block through the model list yet keeps
                // 32768 KB unless the name is mobile.
                int zen3l3 = (e.name.Contains("Mobile", StringComparison.Ordinal)) ||
                             (e.modelMin == 0x44 || e.modelMin == 0x50)
                    ? 16384
                    : 32768;
                return new CpuHardwareExpectation
                {
                    L1DataKB     = 32, L1InstKB = 32,
                    L2KB         = 512, L3KB = zen3l3,
                    ExpectAvx2   = true, ExpectAvx512 = false,
                };
            }

            // Family 17h の Zen 2。Mobile 名または model 60h/68h は 4MB。
            if (e.family == 0x17 &&
                (e.name.Contains("Zen 2", StringComparison.Ordinal) ||
                 (e.modelMin == 0x31 || e.modelMin == 0x60 || e.modelMin == 0x68)))
            {
                // Model 0x31 admits an entry but does not mark it mobile. A non-mobile 0x31 entry
                // gets 32768 KB L3, while 0x60 or 0x68 gets 4096 KB.
                bool zen2Mobile =
                    e.name.Contains("Mobile", StringComparison.Ordinal) ||
                    (e.modelMin == 0x60 || e.modelMin == 0x68);
                return new CpuHardwareExpectation
                {
                    L1DataKB     = 32, L1InstKB = 32,
                    L2KB         = 512,
                    L3KB         = zen2Mobile ? 4096 : 32768,
                    ExpectAvx2   = true,
                    ExpectAvx512 = false,
                };
            }

            // Family 15h / 17h の残り（AVX2 は 17h のみ）
            if (e.family == 0x15 || e.family == 0x17)
            {
                // Catches the remaining family 0x15 and 0x17 entries. AVX2 is expected only for
                // 0x17, so a 0x15 entry has both AVX flags false.
                return new CpuHardwareExpectation
                {
                    L1DataKB     = 32, L1InstKB = 32,
                    L2KB         = 512, L3KB = 4096,
                    ExpectAvx2   = e.family == 0x17, ExpectAvx512 = false,
                };
            }

            // Other AMD families, and family-0x19 entries matching none of the tests above, end
            // here.
            return default;
        }


        // ---------------------------------------------------------------
        // Intel（family 6 のみ）。該当しない model は default を返す。
        // ---------------------------------------------------------------
        private static CpuHardwareExpectation ResolveIntel(CpuDbEntry e)
        {
            // Family 15 is rejected here even though IsVendorFamilyConsistent accepts it for this
            // vendor.
            if (e.family != 0x06) return default;

            // Only the low end of the entry's model range is compared, so modelMax has no effect
            // on the result.
            int model = e.modelMin;

            // Lists are checked top to bottom and the first hit returns. These three models get
            // the same cache figures as the larger list below but never expect AVX-512.
            if (new[] { 0x7E, 0x96, 0x9C }.Contains(model))
            {
                return new CpuHardwareExpectation
                {
                    L1DataKB = 48, L1InstKB = 32,
                    L2KB     = 1280, L3KB   = 12288,
                    ExpectAvx2 = true, ExpectAvx512 = false,
                };
            }

            // L2 をクラスタ単位で共有する世代
            if (e.modelMin == 0xBE)
            {
                // The only branch that sets L2IsClusterShared.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32,
                    L2KB = 2048, L3KB = 6144, L2IsClusterShared = true,
                    ExpectAvx2 = true, ExpectAvx512 = false,
                };
            }
            if (new[] { 0x8C, 0x8D, 0x97, 0x9A, 0xA7, 0xAA, 0xAF, 0xB5, 0xB7, 0xB9, 0xBD, 0xC6 }.Contains(model))
            {
                // AVX-512 depends on a case-sensitive substring test of the entry name, so two
                // entries with the same model can differ in that flag.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 48, L1InstKB = 32,
                    L2KB     = 1280, L3KB   = 12288,
                    ExpectAvx2 = true, ExpectAvx512 = e.name.Contains("Xeon", StringComparison.Ordinal),
                };
            }

            if (new[] { 0x37, 0x4C, 0x5C, 0x7A }.Contains(model))
            {
                // L3 is given as 0 for these models, and AVX2 is expected for all of them except
                // 0x37.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 24, L1InstKB = 32,
                    L2KB     = 1024, L3KB = 0,
                    ExpectAvx2 = model != 0x37, ExpectAvx512 = false,
                };
            }

            if (new[] { 0x4E, 0x5E, 0x66, 0x8E, 0x9E, 0xA5 }.Contains(model))
            {
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32,
                    L2KB     = 256, L3KB = 6144,
                    ExpectAvx2 = true, ExpectAvx512 = false,
                };
            }

            if (model == 0x3C || model == 0x3D || model == 0x45)
            {
                // Same cache figures as the previous block, but 0x3C expects no AVX2 while 0x3D
                // and 0x45 do.
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32,
                    L2KB     = 256, L3KB = 6144,
                    ExpectAvx2 = model != 0x3C, ExpectAvx512 = false,
                };
            }

            if (new[] { 0x2A, 0x3A }.Contains(model))
            {
                return new CpuHardwareExpectation
                {
                    L1DataKB = 32, L1InstKB = 32,
                    L2KB     = 256, L3KB = 6144,
                    ExpectAvx2 = false, ExpectAvx512 = false,
                };
            }
            // Family-6 models found in none of the lists end here.
            return default;
        }
    }
}
