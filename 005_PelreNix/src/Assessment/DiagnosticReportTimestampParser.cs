/*
 * Parses report timestamps and accepts only text with an explicit Z marker or numeric offset, so a
 * value without an offset is rejected instead of being read as local time.
 */
using System.Globalization;

namespace PelreNix.Assessment;

internal static class DiagnosticReportTimestampParser
{
    public static bool TryParseRequiredOffset(string? value, out DateTimeOffset parsed)
    {
        parsed = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (!HasRequiredOffset(value))
        {
            return false;
        }

        return DateTimeOffset.TryParse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out parsed);
    }

    internal static bool HasRequiredOffset(string value)
    {
        var textValue = value.Trim();
        if (textValue.EndsWith('Z') || textValue.EndsWith('z'))
        {
            return true;
        }

        // When there is a time part, only a '+' or '-' after the T (or space) counts, so hyphens in the date
        // are not taken as an offset. A value ending T10:00:00+09:00 passes; one ending T10:00:00
        // fails.
        var timeStart = textValue.IndexOf('T');
        if (timeStart < 0)
        {
            timeStart = textValue.IndexOf(' ');
        }

        if (timeStart < 0)
        {
            return false;
        }

        for (var i = timeStart + 1; i < textValue.Length; i++)
        {
            var character = textValue[i];
            if (character is '+' or '-')
            {
                return true;
            }
        }

        return false;
    }
}
