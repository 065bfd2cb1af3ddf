/*
 * Estimates a processor's default TDP, configurable TDP range in watts and launch quarter from its
 * model code and vendor name. Infer first looks the code up in a case-insensitive override table
 * and, failing that, hands it to a vendor-specific chain of suffix, prefix and regex rules. The
 * first matching rule wins, so the order of the checks decides the result. Rules build their
 * answers through a few shared helpers that fix each family's wattage pattern and format the
 * launch text through Launch. Unrecognised vendors, and codes no rule matches, yield a spec with
 * zero wattages and no launch text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// CPU 官方規格的型號級推斷：家族預設 TDP、cTDP 與官方發表時間。
/// 優先順序：型號查表 → 家族/後綴模式。
/// </summary>
internal static class CpuOfficialSpecInference
{
    // ── 主入口 ─────────────────────────────────────────

    public static InferredSpec Infer(string modelCode, string vendor)
    {
        // The table is checked before the vendor, and its comparer ignores case, so "7730u" hits
        // it under any vendor string. There it returns Q1 2023, where the AMD U rule would give Q2
        // 2023. A null modelCode makes TryGetValue throw ArgumentNullException.
        if (Overrides.TryGetValue(modelCode, out var ov))
        {
            return ov;
        }

        // Vendor matching is exact and case-sensitive, so "amd" or "Intel Corporation" fall
        // through to Empty.
        return vendor switch
        {
            "AMD"   => InferAmd(modelCode),
            "Intel" => InferIntel(modelCode),
            _       => Empty,
        };
    }

    // ── AMD 模式推斷（依後綴）────────────────────────────

    private static InferredSpec InferAmd(string code)
    {
        // Upper-casing lets every suffix test below use plain ordinal comparisons.
        var c = code.ToUpperInvariant();

        // Ryzen 3/5/7 U（15W）：5625U/5825U、6800U/6600U、7840U/7640U
        if (c.EndsWith('U') && c.Length == 5 && char.IsDigit(c[0]))
        {
            // gen is the numeric value of the first digit. For "7840U", gen is 7 and c[1] is '8',
            // which is at least '6', so the result is Q2 2023; "7330U" gives Q1 2023. Leading
            // digits 0–4 fall to Q1 2023.
            var gen = c[0] - '0';
            return gen switch
            {
                >= 8 => MobileU(2024, 1),                       // 8645HS/8840U
                7 => c[1] >= '6' ? MobileU(2023, 2) : MobileU(2023, 1), // 7340U Q1 / 7730U 等
                6 => MobileU(2022, 1),
                5 => MobileU(2020, 4),
                _ => MobileU(2023, 1),
            };
        }

        // Ryzen HS（35W）
        if (c.EndsWith("HS", System.StringComparison.Ordinal))
        {
            // The most specific prefixes are tested first: "98" and "99" come before a lone "8".
            // So "8845HS" gets Q1 2024, and any other HS code, such as "7840HS", gets Q2 2023.
            if (c.StartsWith("99", System.StringComparison.Ordinal)
                || c.StartsWith("98", System.StringComparison.Ordinal))
            {
                return MobileHs(2025, 1);
            }

            if (c.StartsWith('8'))
            {
                return MobileHs(2024, 1);                       // 8745HS/8845HS
            }

            return MobileHs(2023, 2);                           // 7735HS/7840HS
        }

        // Ryzen HX（45W/55W）
        if (c.EndsWith("HX", System.StringComparison.Ordinal))
        {
            // Only codes beginning with "99" get a 55 W default; the rest get 45 W. MobileHx caps
            // the range at 55 W for both, so "7945HX" yields 45 W with a 45–55 W range and Q1
            // 2023.
            var baseW = c.StartsWith("99", System.StringComparison.Ordinal) ? 55 : 45;
            if (c.StartsWith("99", System.StringComparison.Ordinal))
            {
                return MobileHx(baseW, 2025, 1);                // 9955HX/9955HX3D
            }
            if (c.StartsWith('8'))
            {
                return MobileHx(baseW, 2024, 1);                // 8945HX
            }
            if (c.StartsWith('7'))
            {
                return MobileHx(baseW, 2023, 1);                // 7945HX
            }
            return MobileHx(baseW, 2021, 1);                    // 5900HX/6900HX 等
        }

        // Ryzen H（45W）：5900H 等
        if (c.EndsWith('H') && c.Length == 5)
        {
            // This runs after the HS and HX checks, so only a plain trailing H reaches it. It also
            // runs before the desktop family checks, so "5800H" gets 45 W with a 45–54 W range
            // instead of matching the "5800" family.
            return Desktop(45, 54, 2021, 1);
        }

        // Ryzen 桌機（65W 代號）
        if (IsZenFamily(c, "9950", "9900", "9800", "9700", "9600"))
        {
            // Families are matched by substring, so suffixed codes such as "7950X3D" or "5600X"
            // count. The newest series is tested first. All get a 65 W default, with a range top
            // of 170 W or 105 W depending on the series.
            return Desktop(65, 170, 2024, 3);                   // 9 系
        }
        if (IsZenFamily(c, "7950", "7900", "7800", "7700", "7600"))
        {
            return Desktop(65, 170, 2022, 3);
        }
        if (IsZenFamily(c, "5950", "5900", "5800", "5700", "5600") || c == "5500")
        {
            return Desktop(65, 105, 2020, 4);
        }

        return Empty;
    }

    /// <summary>
    /// Returns true on the first family found anywhere in the code by ordinal substring search.
    /// With no families given, it returns false.
    /// </summary>
    private static bool IsZenFamily(string code, params string[] families)
    {
        foreach (var family in families)
        {
            if (code.Contains(family, System.StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    // ── Intel 模式推斷（依代號家族）─────────────────────

    private static InferredSpec InferIntel(string code)
    {
        var c = code.ToUpperInvariant();

        // N 系列低功耗（Alder/Raptor 系 N）
        if (Regex.IsMatch(c, @"^N\d{3}[A-Z]?$", RegexOptions.CultureInvariant))
        {
            // Only N100 and N200 get the 6 W, Q1 2023 figures. Any other N code with three
            // digits and an optional letter is fixed at 15 W, Q1 2022.
            var tiny = c is "N100" or "N200";
            return new InferredSpec
            {
                DefaultTdpW = tiny ? 6 : 15,
                CTdpMinW = tiny ? 6 : 15,
                CTdpMaxW = tiny ? 6 : 15,
                LaunchDisplay = Launch(tiny ? 2023 : 2022, 1),
            };
        }

        // Three-digit N codes were already taken by the pattern above, so N followed by four or
        // five digits is handled here. These get a 10 W default with a 10–15 W range.
        if (Regex.IsMatch(c, @"^N\d{4,5}$", RegexOptions.CultureInvariant))
        {
            return new InferredSpec
            {
                DefaultTdpW = 10,
                CTdpMinW = 10,
                CTdpMaxW = 15,
                LaunchDisplay = Launch(2021, 1),
            };
        }

        // Jasper Lake（J 系）10W
        if (c.StartsWith('J'))
        {
            // Any code starting with J, whatever follows, gets a fixed 10 W and Q3 2020.
            return new InferredSpec
            {
                DefaultTdpW = 10,
                CTdpMinW = 10,
                CTdpMaxW = 10,
                LaunchDisplay = Launch(2020, 3),
            };
        }

        // G 開頭型號
        if (c.StartsWith('G'))
        {
            // Any code starting with G gets a 46 W default and a 46–58 W range, before any suffix
            // rule is tried.
            return new InferredSpec
            {
                DefaultTdpW = 46,
                CTdpMinW = 46,
                CTdpMaxW = 58,
                LaunchDisplay = Launch(2021, 1),
            };
        }

        // Core Ultra 2xx（U/H 行動版、K 桌機）
        if (Regex.IsMatch(c, @"^\d{3}U$", RegexOptions.CultureInvariant))
        {
            // The code must be exactly three digits plus the suffix. For example, "155H" gives 35
            // W with a 35–54 W range and Q4 2024.
            return MobileU(2024, 1);
        }
        if (Regex.IsMatch(c, @"^\d{3}H$", RegexOptions.CultureInvariant))
        {
            return MobileHs(2024, 4);
        }
        if (Regex.IsMatch(c, @"^\d{3}K(F)?$", RegexOptions.CultureInvariant))
        {
            return Desktop(125, 253, 2024, 4);
        }

        // 12/13/14 代行動版
        if (c.EndsWith('U') && c.Length == 5 && char.IsDigit(c[0]))
        {
            // When both leading characters are digits, they form the generation: "1335U" gives 13
            // and so Q1 2023. A generation outside 10–13 keeps the 15 W values but leaves
            // LaunchDisplay null.
            var gen = char.IsDigit(c[1]) ? (c[0] - '0') * 10 + (c[1] - '0') : c[0] - '0';
            return gen switch
            {
                13 => new InferredSpec { DefaultTdpW = 15, CTdpMinW = 12, CTdpMaxW = 15, LaunchDisplay = Launch(2023, 1) },
                12 => new InferredSpec { DefaultTdpW = 15, CTdpMinW = 12, CTdpMaxW = 15, LaunchDisplay = Launch(2022, 1) },
                11 => new InferredSpec { DefaultTdpW = 15, CTdpMinW = 12, CTdpMaxW = 15, LaunchDisplay = Launch(2020, 3) },
                10 => new InferredSpec { DefaultTdpW = 15, CTdpMinW = 12, CTdpMaxW = 15, LaunchDisplay = Launch(2019, 3) },
                _ => new InferredSpec { DefaultTdpW = 15, CTdpMinW = 12, CTdpMaxW = 15 },
            };
        }
        if (c.EndsWith('P') && c.Length == 5 && char.IsDigit(c[0]))
        {
            // "1240P" gives generation 12 and so Q1 2022; generation 13 and above gives Q1 2023.
            var gen = char.IsDigit(c[1]) ? (c[0] - '0') * 10 + (c[1] - '0') : c[0] - '0';
            return new InferredSpec
            {
                DefaultTdpW = 28,
                CTdpMinW = 20,
                CTdpMaxW = 28,
                LaunchDisplay = gen >= 13 ? Launch(2023, 1) : Launch(2022, 1),
            };
        }
        if (c.EndsWith('H') && c.Length >= 5 && char.IsDigit(c[0]))
        {
            // The first two characters are parsed as the generation, so both must be digits or
            // int.Parse throws FormatException. "12700H" gives 12 and so Q1 2022. Codes ending in
            // HX end with X and skip this rule.
            var gen = int.Parse(c[..2]);
            return new InferredSpec
            {
                DefaultTdpW = 45,
                CTdpMinW = 35,
                CTdpMaxW = 45,
                LaunchDisplay = gen switch
                {
                    >= 14 => Launch(2024, 1),
                    13 => Launch(2023, 1),
                    _ => Launch(2022, 1),
                },
            };
        }
        if (c.EndsWith("HX", System.StringComparison.Ordinal))
        {
            // MobileHx(55) makes all three wattages 55. Codes starting "149" or "139" get Q1 2024;
            // other HX codes get Q1 2023.
            if (c.StartsWith("149", System.StringComparison.Ordinal)
                || c.StartsWith("139", System.StringComparison.Ordinal))
            {
                return MobileHx(55, 2024, 1);
            }
            return MobileHx(55, 2023, 1);
        }

        // 桌機 K 系列
        if (c.EndsWith("KS", System.StringComparison.Ordinal))
        {
            return Desktop(150, 253, 2024, 1);
        }
        if (c.EndsWith('K') || c.EndsWith("KF", System.StringComparison.Ordinal))
        {
            // The generation is the first two characters of the first digit run: "13600KF" gives
            // 13 and so Q4 2022. Generations of 14 and above map to 2023, and anything below 13
            // maps to 2021. The run needs at least two digits or the slice throws.
            var gen = int.Parse(Regex.Match(c, @"\d+").Value[..2]);
            return Desktop(125, 253, gen switch { >= 14 => 2023, 13 => 2022, _ => 2021 }, 4);
        }
        if (Regex.IsMatch(c, @"^\d+F?$", RegexOptions.CultureInvariant))
        {
            // Uses the same generation mapping for digit-only codes with an optional F. For
            // example, "12400F" gives 12, so 65 W with a 65–154 W range and Q4 2021.
            var gen = int.Parse(Regex.Match(c, @"\d+").Value[..2]);
            return Desktop(65, 154, gen switch { >= 14 => 2023, 13 => 2022, _ => 2021 }, 4);
        }

        // Tiger Lake 低電壓 G7
        if (c.Length is 5 or 6 && char.IsDigit(c[0]))
        {
            // Only five- or six-character codes that begin with a digit and fit no earlier rule reach
            // here. A final G or 7 gives the MobileU figures with Q3 2020.
            var last = c[^1];
            if (last == 'G' || last == '7')
            {
                return MobileU(2020, 3);
            }
        }

        return Empty;
    }

    // ── 家族常數 ───────────────────────────────────────

    private static InferredSpec Empty => new();

    /// <summary>
    /// Empty, just above, builds a fresh instance on every access. MobileU means a 15 W default
    /// with an 8–15 W range.
    /// </summary>
    private static InferredSpec MobileU(int year, int quarter) => new()
    {
        DefaultTdpW = 15, CTdpMinW = 8, CTdpMaxW = 15,
        LaunchDisplay = Launch(year, quarter),
    };

    /// <summary>
    /// A 35 W default that doubles as the range floor, with a 54 W ceiling.
    /// </summary>
    private static InferredSpec MobileHs(int year, int quarter) => new()
    {
        DefaultTdpW = 35, CTdpMinW = 35, CTdpMaxW = 54,
        LaunchDisplay = Launch(year, quarter),
    };

    /// <summary>
    /// The default is also the floor, while the ceiling is fixed at 55 W whatever default is
    /// passed.
    /// </summary>
    private static InferredSpec MobileHx(int defaultW, int year, int quarter) => new()
    {
        DefaultTdpW = defaultW, CTdpMinW = defaultW, CTdpMaxW = 55,
        LaunchDisplay = Launch(year, quarter),
    };

    /// <summary>
    /// The default doubles as the low end of the range, so Desktop(65, 170, …) gives 65 W with a
    /// 65–170 W range.
    /// </summary>
    private static InferredSpec Desktop(int defaultW, int maxW, int year, int quarter) => new()
    {
        DefaultTdpW = defaultW, CTdpMinW = defaultW, CTdpMaxW = maxW,
        LaunchDisplay = Launch(year, quarter),
    };

    /// <summary>
    /// Launch(2023, 2) gives "Q2 2023".
    /// </summary>
    private static string Launch(int year, int quarter) => $"Q{quarter} {year}";

    // ── 型號覆蓋表（最高優先）────────────────────────────

    private static readonly Dictionary<string, InferredSpec> Overrides = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["7730U"] = MobileU(2023, 1),
        ["8640U"] = MobileU(2024, 1),
        ["N100"] = new InferredSpec { DefaultTdpW = 6, CTdpMinW = 6, CTdpMaxW = 6, LaunchDisplay = Launch(2023, 1) },
        ["1360P"] = new InferredSpec { DefaultTdpW = 28, CTdpMinW = 20, CTdpMaxW = 28, LaunchDisplay = Launch(2023, 1) },
    };

    /// <summary>
    /// Values are fixed at construction through init-only properties, and an unset field means no
    /// estimate. Every rule in this class keeps CTdpMinW ≤ DefaultTdpW ≤ CTdpMaxW.
    /// </summary>
    internal sealed class InferredSpec
    {
        public int DefaultTdpW { get; init; }

        public int CTdpMinW { get; init; }

        public int CTdpMaxW { get; init; }

        /// <summary>
        /// Holds the "Q{quarter} {year}" text from Launch, or null when no launch was inferred.
        /// </summary>
        public string LaunchDisplay { get; init; }
    }
}
