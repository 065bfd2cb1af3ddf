/*
 * Defines snapshot IDs as a timestamp with an optional three-digit suffix and maps between IDs and
 * snapshot file names. Readers use IsValid and ExtractIdFromFileName. Writers call
 * TryAllocateUniqueId, which tries the bare timestamp and then the suffixes 001 through 999. An ID
 * counts as taken when either its .json file or its .json.tmp file exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

/// <summary>
/// Rules for snapshot identifiers and the JSON filename contract. Reader-side rules
/// recover a usable <c>id</c> from snapshot filenames; the allocation rule finds an
/// unused, well-formed ID for a new snapshot.
/// </summary>
internal static class SnapshotIdRules
{
    /// <summary>
    /// Pattern used to validate IDs and recover them from filenames.
    /// Format: <c>yyyyMMdd_HHmmss</c> with an optional <c>_NNN</c> collision suffix.
    /// </summary>
    public const string Pattern = @"^\d{8}_\d{6}(?:_\d{3})?$";

    private static readonly Regex IdRegex = new(Pattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Only the exact lowercase .json extension matches, so .JSON files and .json.tmp files yield
    /// no ID.
    /// </summary>
    private static readonly Regex FileNameRegex = new(
        @"^(?<id>\d{8}_\d{6}(?:_\d{3})?)\.json$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static bool IsValid(string? id)
    {
        // Null and whitespace return false before IsMatch is reached, because IsMatch throws on
        // null.
        return !string.IsNullOrWhiteSpace(id) && IdRegex.IsMatch(id);
    }

    /// <summary>
    /// Extracts the ID from a snapshot file basename (e.g. <c>20251102_140001.json</c> →
    /// <c>20251102_140001</c>). Returns the empty string when the filename does not refer
    /// to a managed snapshot file, so callers can surface a definitive failure instead of
    /// fabricating an ID.
    /// </summary>
    public static string ExtractIdFromFileName(string fileName)
    {
        Match match = FileNameRegex.Match(fileName);
        if (!match.Success)
        {
            return string.Empty;
        }

        return match.Groups["id"].Value;
    }

    /// <summary>
    /// Allocates an unused, well-formed snapshot ID for <paramref name="now"/> by appending
    /// a <c>_NNN</c> collision suffix when the plain timestamp ID is already taken.
    /// </summary>
    /// <remarks>
    /// This helper only checks filesystem presence of the target and temporary files in
    /// the directory. It does NOT reserve the name.
    /// </remarks>
    public static bool TryAllocateUniqueId(string snapshotDirectory, DateTimeOffset now, out string snapshotId)
    {
        snapshotId = "";
        if (string.IsNullOrWhiteSpace(snapshotDirectory))
        {
            return false;
        }

        // Formats the time in the offset carried by now, not in UTC. Precision stops at seconds,
        // so two snapshots in the same second collide and the second one needs a suffix.
        string baseId = now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        if (IsIdAvailable(snapshotDirectory, baseId))
        {
            snapshotId = baseId;
            return true;
        }

        // Suffixes run from _001 to _999 (D3 pads 7 to _007), which allows 1,000 IDs per timestamp
        // second. When all of them are taken, the method returns false with an empty ID.
        for (int suffix = 1; suffix <= 999; suffix++)
        {
            string candidate = baseId + "_" + suffix.ToString("D3", CultureInfo.InvariantCulture);
            if (IsIdAvailable(snapshotDirectory, candidate))
            {
                snapshotId = candidate;
                return true;
            }
        }

        return false;
    }

    private static bool IsIdAvailable(string snapshotDirectory, string id)
    {
        string targetFile = Path.Combine(snapshotDirectory, id + ".json");
        string tempFile = Path.Combine(snapshotDirectory, id + ".json.tmp");
        // An existing .json.tmp file also counts as taken, so the name of a write still in
        // progress is not reused.
        return !File.Exists(targetFile) && !File.Exists(tempFile);
    }
}
