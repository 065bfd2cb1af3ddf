/*
 * Pulls official CPU figures from downloaded page content: boost and base clock in GHz, default
 * and configurable TDP in watts, launch quarter, and maximum memory in GB. The content may be
 * Intel product JSON, Intel search JSON or vendor HTML. Each public entry point tries the JSON
 * readers first. For non-JSON input, JsonDocument.Parse throws, the reader catches it and returns
 * false, and matching falls through to regexes over the page's visible text. Clock and memory
 * values count only when they pass a plausibility range, which screens out stray numbers that the
 * loose label patterns can catch.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace PelreNix;

/// <summary>
/// 公式 HTML から最大ブースト GHz を抽出する（Intel / AMD 共通）。
/// 「30.8 TDP」等の誤検知を避け、ブースト／ターボ文脈の GHz のみ拾う。
/// </summary>
internal static class CpuBoostSpecParser
{
	/// <summary>
	/// Up to 40 non-digit characters may sit between the label and the number, so flattened table
	/// text such as "Max Turbo Frequency 5.40 GHz" still captures 5.40. The first digit run after
	/// the label is the one taken.
	/// </summary>
	private static readonly Regex IntelTurboLabelRegex = new(
		@"Max(?:imum)?\s*Turbo\s*Frequency[^0-9]{0,40}(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Same shape with a 60-character gap, so "Max Boost Clock Up to 5.7GHz" captures 5.7.
	/// </summary>
	private static readonly Regex AmdBoostLabelRegex = new(
		@"Max(?:imum)?\s*Boost\s*Clock[^0-9]{0,60}(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	private static readonly Regex AmdBaseClockLabelRegex = new(
		@"Base\s*Clock(?:\s*Speed)?[^0-9]{0,60}(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	private static readonly Regex IntelBaseLabelRegex = new(
		@"(?:Processor\s+)?Base\s*Frequency[^0-9]{0,40}(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Accepts a straight or typographic apostrophe and a 2- to 4-digit year, so "Launch Date
	/// Q3'23" gives quarter 3 and year 23.
	/// </summary>
	private static readonly Regex LaunchQuarterRegex = new(
		@"Launch\s*Date\s*Q\s*(\d)\s*[’']?\s*(\d{2,4})",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	private static readonly Regex AmdDefaultTdpRegex = new(
		@"Default\s*TDP\s*(\d{1,3})\s*W",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Captures both ends of a range written with a hyphen or en dash, so "Configurable TDP 15W -
	/// 28W" gives 15 and 28.
	/// </summary>
	private static readonly Regex AmdConfigurableTdpRegex = new(
		@"Configurable\s*TDP\s*(\d{1,3})\s*W\s*[-–]\s*(\d{1,3})\s*W",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Also matches the tail of "Default TDP 65W". It is only consulted while no default has been
	/// set.
	/// </summary>
	private static readonly Regex IntelTdpLabelRegex = new(
		@"\bTDP\s*(\d{1,3})\s*W",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Each TDP-down or TDP-up entry is a separate match, and TryParseTdpFromText collects them
	/// all.
	/// </summary>
	private static readonly Regex IntelConfigurableTdpRegex = new(
		@"Configurable\s*TDP(?:-down|-up)?\s*(\d{1,3})\s*W",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Fallback for prose: "up to N GHz" must follow the word boost or turbo within 80 non-digit
	/// characters.
	/// </summary>
	private static readonly Regex UpToGhzNearBoostRegex = new(
		@"(?:boost|turbo)[^0-9]{0,80}up\s*to[^0-9]{0,20}(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	private static readonly Regex TitleUpToGhzRegex = new(
		@"up\s*to\s*(\d+(?:\.\d+)?)\s*GHz",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>
	/// Order matters: product JSON, then search JSON, then the three HTML patterns in turn. In the
	/// HTML loop, the first pattern that matches with a parsable number decides the result. An
	/// implausible value such as 30.8 therefore returns false without trying the later patterns.
	/// </summary>
	public static bool TryParseMaxBoostGhz(string content, string modelCode, out double ghz)
	{
		ghz = 0;
		if (string.IsNullOrWhiteSpace(content)) return false;

		if (TryParseIntelProductJson(content, out ghz)) return true;
		if (TryParseIntelSearchJson(content, modelCode, out ghz)) return true;

		// An empty text extraction falls back to the raw content, so the patterns still have
		// input.
		string visible = ExtractVisibleText(content);
		if (string.IsNullOrWhiteSpace(visible)) visible = content;

		foreach (Regex regex in new[]
		{
			IntelTurboLabelRegex,
			AmdBoostLabelRegex,
			UpToGhzNearBoostRegex
		})
		{
			var m = regex.Match(visible);
			if (!m.Success) continue;
			if (TryParseGhz(m.Groups[1].Value, out ghz)) return IsPlausibleBoost(ghz);
		}

		return false;
	}

	/// <summary>公式仕様のベースクロック（GHz）。取得できなければ false。</summary>
	public static bool TryParseBaseClockGhz(string content, string modelCode, out double ghz)
	{
		ghz = 0;
		if (string.IsNullOrWhiteSpace(content)) return false;

		// modelCode is not read here. The rest mirrors the boost parser: JSON first, then the AMD
		// label and then the Intel label, and the first parsable match decides.
		if (TryParseIntelProductBaseJson(content, out ghz)) return true;

		string visible = ExtractVisibleText(content);
		if (string.IsNullOrWhiteSpace(visible)) visible = content;

		foreach (Regex regex in new[]
		{
			AmdBaseClockLabelRegex,
			IntelBaseLabelRegex
		})
		{
			var m = regex.Match(visible);
			if (!m.Success) continue;
			if (TryParseGhz(m.Groups[1].Value, out ghz)) return IsPlausibleBase(ghz);
		}

		return false;
	}

	/// <summary>
	/// The first field that exists and parses decides, subject to the base range. Root-level fields
	/// are read first, then the same kind of fields under a nested product object. Any failure,
	/// including non-JSON input, yields false.
	/// </summary>
	internal static bool TryParseIntelProductBaseJson(string json, out double ghz)
	{
		ghz = 0;
		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;

			if (TryReadGhzProperty(root, "BaseFrequencyGHz", out ghz)
			    || TryReadGhzProperty(root, "ProcessorBaseFrequencyGHz", out ghz)
			    || TryReadGhzProperty(root, "baseFrequencyGHz", out ghz))
			{
				return IsPlausibleBase(ghz);
			}

			if (TryReadGhzStringProperty(root, "BaseFrequency", out ghz)
			    || TryReadGhzStringProperty(root, "ProcessorBaseFrequency", out ghz))
			{
				return IsPlausibleBase(ghz);
			}

			if (root.TryGetProperty("product", out var product))
			{
				if (TryReadGhzProperty(product, "BaseFrequencyGHz", out ghz)
				    || TryReadGhzStringProperty(product, "BaseFrequency", out ghz))
				{
					return IsPlausibleBase(ghz);
				}
			}
		}
		catch
		{
			return false;
		}

		return false;
	}

	/// <summary>
	/// Intel ARK の製品 JSON からブーストを抽出。
	/// </summary>
	internal static bool TryParseIntelProductJson(string json, out double ghz)
	{
		ghz = 0;
		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;

			// JsonElement.TryGetProperty is case-sensitive, so both casings are listed.
			if (TryReadGhzProperty(root, "MaxTurboFrequencyGHz", out ghz)
			    || TryReadGhzProperty(root, "maxTurboFrequencyGHz", out ghz))
			{
				return IsPlausibleBoost(ghz);
			}

			if (TryReadGhzStringProperty(root, "MaxTurboFrequency", out ghz)
			    || TryReadGhzStringProperty(root, "maxTurboFrequency", out ghz))
			{
				return IsPlausibleBoost(ghz);
			}

			if (root.TryGetProperty("product", out var product))
			{
				if (TryReadGhzProperty(product, "MaxTurboFrequencyGHz", out ghz)
				    || TryReadGhzStringProperty(product, "MaxTurboFrequency", out ghz))
				{
					return IsPlausibleBoost(ghz);
				}
			}
		}
		catch
		{
			return false;
		}

		return false;
	}

	/// <summary>産業用／UHD 等はタイトルに「Up to X GHz」があるが product JSON に MaxTurbo がない場合の補助。</summary>
	internal static bool TryParseIntelSearchJson(string json, string modelCode, out double ghz)
	{
		ghz = 0;
		try
		{
			// Expects results.productCollection to be an array. A missing level returns false, and
			// a non-array value throws and is caught.
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;
			if (!root.TryGetProperty("results", out var results)) return false;
			if (!results.TryGetProperty("productCollection", out var collection)) return false;

			string? title = null;
			foreach (var item in collection.EnumerateArray())
			{
				if (!item.TryGetProperty("title", out var titleEl)) continue;
				string t = titleEl.GetString() ?? "";
				if (string.IsNullOrWhiteSpace(t)) continue;
				// With a blank model code, the first non-empty title is taken. Otherwise the first
				// title containing the code, ignoring case, is taken, and "... up to 3.40 GHz" in
				// it yields 3.4.
				if (string.IsNullOrWhiteSpace(modelCode)
				    || t.Contains(modelCode, StringComparison.OrdinalIgnoreCase))
				{
					title = t;
					break;
				}
			}

			if (title == null) return false;
			var m = TitleUpToGhzRegex.Match(title);
			if (!m.Success || !TryParseGhz(m.Groups[1].Value, out ghz)) return false;
			return IsPlausibleBoost(ghz);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Scores each entry that has a numeric id and a non-empty title: +100 if the title contains
	/// the model code, +10 for "Processor", +5 for "Intel". Because best starts at -1 and the
	/// comparison is strict, the first such entry is always chosen unless a later one scores
	/// higher, so ties keep the earlier id.
	/// </summary>
	internal static bool TrySelectIntelProductId(string json, string modelCode, out int productId)
	{
		productId = 0;
		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;
			if (!root.TryGetProperty("results", out var results)) return false;
			if (!results.TryGetProperty("productCollection", out var collection)) return false;

			int best = -1;
			foreach (var item in collection.EnumerateArray())
			{
				if (!item.TryGetProperty("id", out var idEl) || idEl.ValueKind != JsonValueKind.Number) continue;
				if (!item.TryGetProperty("title", out var titleEl)) continue;
				string title = titleEl.GetString() ?? "";
				if (string.IsNullOrWhiteSpace(title)) continue;

				int score = 0;
				if (title.Contains(modelCode, StringComparison.OrdinalIgnoreCase)) score += 100;
				if (title.Contains("Processor", StringComparison.OrdinalIgnoreCase)) score += 10;
				if (title.Contains("Intel", StringComparison.OrdinalIgnoreCase)) score += 5;
				if (score > best)
				{
					best = score;
					productId = idEl.GetInt32();
				}
			}

			return productId > 0;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Accepts a JSON number or a string read through TryParseGhz. Any other kind, or a missing
	/// property, gives false.
	/// </summary>
	private static bool TryReadGhzProperty(JsonElement element, string propertyName, out double ghz)
	{
		ghz = 0;
		if (!element.TryGetProperty(propertyName, out var prop)) return false;
		if (prop.ValueKind == JsonValueKind.Number && prop.TryGetDouble(out ghz)) return true;
		if (prop.ValueKind == JsonValueKind.String)
			return TryParseGhz(prop.GetString() ?? "", out ghz);
		return false;
	}

	private static bool TryReadGhzStringProperty(JsonElement element, string propertyName, out double ghz)
	{
		ghz = 0;
		if (!element.TryGetProperty(propertyName, out var prop)) return false;
		if (prop.ValueKind == JsonValueKind.String)
			return TryParseGhz(prop.GetString() ?? "", out ghz);
		return false;
	}

	/// <summary>
	/// The document node's InnerText flattens the markup into its text, so the label patterns can
	/// match across tags. If loading fails, the original string is returned.
	/// </summary>
	private static string ExtractVisibleText(string html)
	{
		try
		{
			var doc = new HtmlDocument();
			doc.LoadHtml(html);
			return doc.DocumentNode.InnerText ?? "";
		}
		catch
		{
			return html;
		}
	}

	/// <summary>
	/// Removes a "GHz" unit in any case, then tries the invariant culture before the current one,
	/// so "4.70 GHz" gives 4.7 on any locale. A comma decimal such as "4,70" can parse only in the
	/// second attempt, and only when the current culture uses a comma.
	/// </summary>
	private static bool TryParseGhz(string raw, out double ghz)
	{
		ghz = 0;
		if (string.IsNullOrWhiteSpace(raw)) return false;
		var trimmed = raw.Trim();
		var cleaned = trimmed.Replace("GHz", "", StringComparison.OrdinalIgnoreCase).Trim();
		return double.TryParse(cleaned, NumberStyles.Float, CultureInfo.InvariantCulture, out ghz)
		       || double.TryParse(cleaned, NumberStyles.Float, CultureInfo.CurrentCulture, out ghz);
	}

	private static bool IsPlausibleBoost(double ghz) => ghz >= 1.0 && ghz <= 7.5;

	/// <summary>
	/// Merges every source instead of stopping at the first. JSON supplies TDP and launch first. A
	/// launch quarter found in the text then replaces the JSON one, and text TDP rules can fill in
	/// or override the watts through ref. The method returns true if any piece was found.
	/// </summary>
	public static bool TryParseOfficialSpec(
		string content,
		out int defaultTdpW,
		out int cTdpMinW,
		out int cTdpMaxW,
		out string? launchDisplay)
	{
		defaultTdpW = 0;
		cTdpMinW = 0;
		cTdpMaxW = 0;
		launchDisplay = null;
		if (string.IsNullOrWhiteSpace(content)) return false;

		bool found = false;

		if (TryParseIntelProductOfficialJson(content, out defaultTdpW, out cTdpMinW, out cTdpMaxW, out launchDisplay))
			found = true;

		string visible = ExtractVisibleText(content);
		if (string.IsNullOrWhiteSpace(visible)) visible = content;

		if (TryParseLaunchDisplay(visible, out var fromHtml))
		{
			launchDisplay = fromHtml;
			found = true;
		}

		if (TryParseTdpFromText(visible, ref defaultTdpW, ref cTdpMinW, ref cTdpMaxW))
			found = true;

		return found;
	}

	/// <summary>
	/// Unwraps an optional product object first. TDP comes from the first positive field among
	/// three names, and launch comes from the first non-blank date field, normalized. The cTDP
	/// outputs stay 0 here.
	/// </summary>
	internal static bool TryParseIntelProductOfficialJson(
		string json,
		out int defaultTdpW,
		out int cTdpMinW,
		out int cTdpMaxW,
		out string? launchDisplay)
	{
		defaultTdpW = 0;
		cTdpMinW = 0;
		cTdpMaxW = 0;
		launchDisplay = null;
		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;
			if (root.TryGetProperty("product", out var product)) root = product;

			if (TryReadIntProperty(root, "MaxTdp", out var tdp)
			    || TryReadIntProperty(root, "maxTdp", out tdp)
			    || TryReadIntProperty(root, "TDP", out tdp))
			{
				defaultTdpW = tdp;
			}

			if (TryReadStringProperty(root, "BornOnDate", out var born)
			    || TryReadStringProperty(root, "LaunchDate", out born)
			    || TryReadStringProperty(root, "bornOnDate", out born))
			{
				launchDisplay = NormalizeLaunchDisplay(born);
			}

			return defaultTdpW > 0 || !string.IsNullOrWhiteSpace(launchDisplay);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Rebuilds the match as "Q3'23" and normalizes it to "Q3 2023". Once matched, the result is
	/// never null.
	/// </summary>
	private static bool TryParseLaunchDisplay(string text, out string? launchDisplay)
	{
		launchDisplay = null;
		var m = LaunchQuarterRegex.Match(text);
		if (!m.Success) return false;
		var q = m.Groups[1].Value;
		var year = m.Groups[2].Value;
		launchDisplay = NormalizeLaunchDisplay($"Q{q}'{year}");
		return launchDisplay != null;
	}

	/// <summary>
	/// Rules run in order. An AMD range sets min and max and fills an empty default with the high
	/// end. An AMD default then replaces any default. The bare TDP label applies only if the
	/// default is still empty. Finally, all configurable matches are sorted, and the smallest and
	/// largest become min and max. For example, "TDP 15 W", "Configurable TDP-up 28 W" and
	/// "Configurable TDP-down 12 W" give default 15, min 12 and max 28.
	/// </summary>
	private static bool TryParseTdpFromText(string text, ref int defaultTdpW, ref int cTdpMinW, ref int cTdpMaxW)
	{
		bool found = false;

		var amdRange = AmdConfigurableTdpRegex.Match(text);
		if (amdRange.Success
		    && int.TryParse(amdRange.Groups[1].Value, out var low)
		    && int.TryParse(amdRange.Groups[2].Value, out var high))
		{
			cTdpMinW = low;
			cTdpMaxW = high;
			if (defaultTdpW <= 0) defaultTdpW = high;
			found = true;
		}

		var amdDefault = AmdDefaultTdpRegex.Match(text);
		if (amdDefault.Success && int.TryParse(amdDefault.Groups[1].Value, out var amdTdp))
		{
			defaultTdpW = amdTdp;
			found = true;
		}

		if (defaultTdpW <= 0)
		{
			var intelTdp = IntelTdpLabelRegex.Match(text);
			if (intelTdp.Success && int.TryParse(intelTdp.Groups[1].Value, out var intelW))
			{
				defaultTdpW = intelW;
				found = true;
			}
		}

		var configMatches = IntelConfigurableTdpRegex.Matches(text);
		if (configMatches.Count > 0 && !amdRange.Success)
		{
			var values = configMatches
				.Select(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
				.OrderBy(v => v)
				.ToList();
			cTdpMinW = values.First();
			cTdpMaxW = values.Last();
			if (defaultTdpW <= 0) defaultTdpW = cTdpMaxW;
			found = true;
		}

		return found;
	}

	/// <summary>
	/// Turns "Q3'23" or "Q3 2023" into "Q3 2023", prefixing "20" to two-digit years. Text without
	/// the pattern comes back trimmed and unchanged, and blank input gives null.
	/// </summary>
	private static string? NormalizeLaunchDisplay(string? raw)
	{
		if (string.IsNullOrWhiteSpace(raw)) return null;
		var t = raw.Trim();
		var m = Regex.Match(t, @"Q\s*(\d)\s*['’]?\s*(\d{2,4})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		if (!m.Success) return t;
		var year = m.Groups[2].Value;
		if (year.Length == 2) year = "20" + year;
		return $"Q{m.Groups[1].Value} {year}";
	}

	/// <summary>
	/// Only positive values count. A string is reduced to its digits before parsing, so "128 GB"
	/// gives 128, and a string with no digits fails.
	/// </summary>
	private static bool TryReadIntProperty(JsonElement element, string propertyName, out int value)
	{
		value = 0;
		if (!element.TryGetProperty(propertyName, out var prop)) return false;
		if (prop.ValueKind == JsonValueKind.Number && prop.TryGetInt32(out value))
			return value > 0;
		if (prop.ValueKind == JsonValueKind.String)
			return int.TryParse(
				new string((prop.GetString() ?? "").Where(char.IsDigit).ToArray()),
				out value)
			       && value > 0;
		return false;
	}

	private static bool TryReadStringProperty(JsonElement element, string propertyName, out string? value)
	{
		value = null;
		if (!element.TryGetProperty(propertyName, out var prop)) return false;
		if (prop.ValueKind != JsonValueKind.String) return false;
		value = prop.GetString();
		return !string.IsNullOrWhiteSpace(value);
	}

	/// <summary>
	/// Allows 40 non-digit characters before a 1–4 digit GB figure, so "Max Memory Size (dependent
	/// on memory type) 128 GB" gives 128.
	/// </summary>
	private static readonly Regex MaxMemoryLabelRegex = new(
		@"Max(?:imum)?\s*Memory(?:\s*Size)?[^0-9]{0,40}(\d{1,4})\s*GB",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>公式仕様の最大メモリ（GB）。取得できなければ false。</summary>
	public static bool TryParseMaxMemoryGb(string content, out int gb)
	{
		gb = 0;
		if (string.IsNullOrWhiteSpace(content)) return false;

		if (TryParseIntelProductMaxMemoryJson(content, out gb))
			return IsPlausibleMaxMemory(gb);

		string visible = ExtractVisibleText(content);
		if (string.IsNullOrWhiteSpace(visible)) visible = content;

		var m = MaxMemoryLabelRegex.Match(visible);
		if (!m.Success || !int.TryParse(m.Groups[1].Value, out gb))
			return false;

		return IsPlausibleMaxMemory(gb);
	}

	/// <summary>
	/// Tries four root-level spellings, then two under product. Values go through
	/// TryReadIntProperty, so a string such as "64 GB" also works.
	/// </summary>
	internal static bool TryParseIntelProductMaxMemoryJson(string json, out int gb)
	{
		gb = 0;
		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;

			if (TryReadIntProperty(root, "MaxMemorySize", out gb)
			    || TryReadIntProperty(root, "maxMemorySize", out gb)
			    || TryReadIntProperty(root, "MaxMemorySizeGB", out gb)
			    || TryReadIntProperty(root, "maxMemorySizeGB", out gb))
			{
				return IsPlausibleMaxMemory(gb);
			}

			if (root.TryGetProperty("product", out var product)
			    && (TryReadIntProperty(product, "MaxMemorySize", out gb)
			        || TryReadIntProperty(product, "maxMemorySize", out gb)))
			{
				return IsPlausibleMaxMemory(gb);
			}
		}
		catch
		{
			return false;
		}

		return false;
	}

	private static bool IsPlausibleMaxMemory(int gb) => gb >= 4 && gb <= 4096;

	/// <summary>
	/// Base is accepted from 0.8 to 6.0 GHz, boost from 1.0 to 7.5 GHz, and memory from 4 to 4096
	/// GB, all inclusive.
	/// </summary>
	private static bool IsPlausibleBase(double ghz) => ghz >= 0.8 && ghz <= 6.0;
}
