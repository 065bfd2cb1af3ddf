/*
 * Cleans raw identifiers so that the same machine produces the same strings across reads, and
 * turns placeholder values into null. Every value goes through PrepareRaw, which does Unicode
 * compatibility folding, removes control characters, collapses whitespace and upper-cases the
 * text. The UUID is then parsed and rewritten in a standard form. Other strings are checked
 * against known placeholders and against single repeated characters.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

public static class SnapshotIdentityNormalizer
{
    /// <summary>
    /// The lookup ignores case. It runs after PrepareRaw has collapsed whitespace and upper-cased
    /// the value.
    /// </summary>
    private static readonly HashSet<string> GenericValues = new(StringComparer.OrdinalIgnoreCase)
    {
        "TO BE FILLED BY O.E.M.",
        "TO BE FILLED BY OEM",
        "DEFAULT STRING",
        "SYSTEM PRODUCT NAME",
        "SYSTEM SERIAL NUMBER",
        "BASE BOARD SERIAL NUMBER",
        "NOT SPECIFIED",
        "NOT APPLICABLE",
        "UNKNOWN",
        "NONE",
        "N/A",
        "NA",
        "0",
        "00000000",
        "FFFFFFFF"
    };

    private static readonly Regex WhitespaceCollapse = new(@"\s+", RegexOptions.CultureInvariant);

    public static SnapshotIdentityNormalizedValues Normalize(SnapshotIdentityInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        return new SnapshotIdentityNormalizedValues
        {
            SystemUuid = NormalizeUuid(input.SystemUuid),
            BaseBoardSerial = NormalizeString(input.BaseBoardSerial),
            BiosSerial = NormalizeString(input.BiosSerial),
            SystemManufacturer = NormalizeString(input.SystemManufacturer),
            SystemProductName = NormalizeString(input.SystemProductName),
            SystemVersion = NormalizeString(input.SystemVersion),
            ChassisSerial = NormalizeString(input.ChassisSerial)
        };
    }

    /// <summary>
    /// The UUID does not go through the placeholder list. It must parse as a GUID and must not be
    /// all zero bytes or all 0xFF bytes. It is written out in hyphenated "D" form in upper case, so
    /// " 123e4567-e89b-12d3-a456-426614174000 " becomes "123E4567-E89B-12D3-A456-426614174000".
    /// </summary>
    internal static string? NormalizeUuid(string? raw)
    {
        string? prepared = PrepareRaw(raw);
        if (prepared is null)
        {
            return null;
        }

        if (!Guid.TryParse(prepared, out Guid uuid))
        {
            return null;
        }

        if (uuid == Guid.Empty)
        {
            return null;
        }

        if (uuid.ToByteArray().All(b => b == 0xFF))
        {
            return null;
        }

        return uuid.ToString("D").ToUpperInvariant();
    }

    internal static string? NormalizeString(string? raw)
    {
        string? prepared = PrepareRaw(raw);
        if (prepared is null)
        {
            return null;
        }

        if (IsGenericValue(prepared))
        {
            return null;
        }

        if (IsRepeatingPatternOnly(prepared))
        {
            return null;
        }

        return prepared;
    }

    internal static bool IsGenericValue(string value)
    {
        return GenericValues.Contains(value);
    }

    /// <summary>
    /// Values shorter than four characters are never treated as repeats. So "AAA" is kept, while
    /// "AAAA" or "0000000000" becomes null.
    /// </summary>
    internal static bool IsRepeatingPatternOnly(string value)
    {
        if (value.Length < 4)
        {
            return false;
        }

        char first = value[0];
        return value.All(c => c == first);
    }

    /// <summary>
    /// Control characters are removed before whitespace is collapsed, so a tab disappears instead
    /// of turning into a space. For example, "  Abc\tDef  " becomes "ABCDEF", while "a   b" becomes
    /// "A B". Folding to FormKC turns compatibility forms, such as full-width letters, into their
    /// ordinary forms. Each step can empty the string, and an empty result gives null.
    /// </summary>
    private static string? PrepareRaw(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        string normalized = raw.Normalize(NormalizationForm.FormKC).Trim();
        if (normalized.Length == 0)
        {
            return null;
        }

        StringBuilder builder = new(normalized.Length);
        foreach (char ch in normalized)
        {
            if (!char.IsControl(ch))
            {
                builder.Append(ch);
            }
        }

        string withoutControls = builder.ToString().Trim();
        if (withoutControls.Length == 0)
        {
            return null;
        }

        string collapsed = WhitespaceCollapse.Replace(withoutControls, " ").Trim();
        if (collapsed.Length == 0)
        {
            return null;
        }

        return collapsed.ToUpperInvariant();
    }
}
