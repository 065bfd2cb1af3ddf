/*
 * Estimates maximum memory in GB from a CPU model code using suffix and pattern rules, with 0
 * meaning no estimate.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PelreNix;

/// <summary>
/// オンライン取得に失敗したときのフォールバック。
/// 型番パターンから最大メモリ（GB）を推定する。
/// </summary>
internal static class CpuMaxMemoryInference
{
	private static readonly Dictionary<string, int> Overrides = new(StringComparer.OrdinalIgnoreCase);

	public static int InferGb(string modelCode, string vendor)
	{
		// The override table is checked first, ignoring case. The vendor must be exactly "AMD" or
		// "Intel".
		if (Overrides.TryGetValue(modelCode, out int fixedGb))
			return fixedGb;

		return vendor switch
		{
			"AMD" => InferAmdGb(modelCode),
			"Intel" => InferIntelGb(modelCode),
			_ => 0
		};
	}

	private static int InferIntelGb(string code)
	{
		// The first matching rule wins: "N100" gives 16, "N5105" 8, "13900HX" 128, "12700H" 64.
		string u = code.ToUpperInvariant();

		if (Regex.IsMatch(u, @"^N[1-9]\d{2}$")) return 16;
		if (Regex.IsMatch(u, @"^N[5-6]\d{3}$")) return 8;
		if (Regex.IsMatch(u, @"^J\d{4}")) return 32;
		if (Regex.IsMatch(u, @"^G\d{4}")) return 128;
		if (u.EndsWith("HX", StringComparison.Ordinal) && u.Length >= 5) return 128;
		if ((u.EndsWith('H') || u.EndsWith('P') || u.EndsWith('U')) && u.Length >= 5) return 64;
		if (u.Length == 3 && char.IsDigit(u[0])) return 64;

		return 0;
	}

	private static int InferAmdGb(string code)
	{
		// For example, "7800X3D" gives 128, "5600G" 128, "7840HS" 64 and "5700U" 64.
		string u = code.ToUpperInvariant();

		if (u.EndsWith("X3D", StringComparison.Ordinal)) return 128;
		if (u.EndsWith('G') && u.Length == 5) return 128;
		if (u.EndsWith('X') && u.Length == 5) return 128;
		if (u.EndsWith("HX", StringComparison.Ordinal) || u.EndsWith("HS", StringComparison.Ordinal)) return 64;
		if (u.EndsWith('U') && u.Length == 5) return 64;

		return 0;
	}
}
