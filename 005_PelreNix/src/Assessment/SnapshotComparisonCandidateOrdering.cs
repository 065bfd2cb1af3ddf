/*
 * Filters candidate snapshot paths down to plain .json files, reads each one once through the
 * supplied reader, and returns them newest first. Sort keys come from the document when a v2
 * document is read, and otherwise from the file name. Access-denied and I/O failures are kept as
 * failure results instead of dropping the candidate, so later stages can report why it was
 * unusable.
 */
using System.IO;

namespace PelreNix.Assessment;

/// <summary>
/// 比較対象探索の候補列挙と順序付けを担当する。
/// ファイル名生成、保存先決定を行わない。
/// </summary>
internal static class SnapshotComparisonCandidateOrdering
{
    internal sealed class OrderedCandidate
    {
        /// <summary>呼び出し元が指定した探索対象のパス。</summary>
        public required string SourcePath { get; init; }

        public required string SafeSourceName { get; init; }

        /// <summary>
        /// Raw SavedAt text; it is parsed only when comparing, and an empty string sorts as the
        /// oldest.
        /// </summary>
        public required string SortSavedAt { get; init; }

        public required string SortId { get; init; }

        public SnapshotReadResult? ReadResult { get; init; }
    }

    internal static IReadOnlyList<OrderedCandidate> PrepareOrderedCandidates(
        IEnumerable<string> candidatePaths,
        ISnapshotDocumentReader readService)
    {
        ArgumentNullException.ThrowIfNull(candidatePaths);
        ArgumentNullException.ThrowIfNull(readService);

        var candidates = new List<OrderedCandidate>();

        foreach (var candidatePath in candidatePaths)
        {
            if (!IsEligibleCandidatePath(candidatePath))
            {
                continue;
            }

            var safeSourceName = Path.GetFileName(candidatePath);
            SnapshotReadResult? readResult = null;
            var sortSavedAt = "";
            // The ID taken from the file name is the default sort ID and is replaced only by a
            // non-blank document ID.
            var sortId = ExtractIdFromFileName(safeSourceName);

            try
            {
                readResult = readService.Read(candidatePath);
                if (readResult.V2Document is not null)
                {
                    sortSavedAt = readResult.V2Document.SavedAt ?? "";
                    if (!string.IsNullOrWhiteSpace(readResult.V2Document.Id))
                    {
                        sortId = readResult.V2Document.Id;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access and I/O errors become failure results with fixed detail codes; any other
                // exception from the reader is not caught and ends the whole preparation.
                readResult = SnapshotReadResult.Failure(
                    SnapshotReadStatus.AccessDenied,
                    candidatePath,
                    errorCode: "AccessDenied");
            }
            catch (IOException)
            {
                readResult = SnapshotReadResult.Failure(
                    SnapshotReadStatus.Corrupt,
                    candidatePath,
                    errorCode: "ReadFailure");
            }

            candidates.Add(new OrderedCandidate
            {
                SourcePath = candidatePath,
                SafeSourceName = safeSourceName,
                SortSavedAt = sortSavedAt,
                SortId = sortId,
                ReadResult = readResult,
            });
        }

        // CompareCandidates breaks ties down to the file name, so only entries with identical file
        // names can end up in an unspecified relative order.
        candidates.Sort(CompareCandidates);
        return candidates;
    }

    internal static bool IsEligibleCandidatePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var fileName = Path.GetFileName(path);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        if (fileName.EndsWith(".json.tmp", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Names beginning with a dot are rejected even when they end in .json, for example
        // ".cache.json".
        if (fileName.StartsWith(".", StringComparison.Ordinal))
        {
            return false;
        }

        return true;
    }

    internal static string ExtractIdFromFileName(string fileName)
    {
        return SnapshotIdRules.ExtractIdFromFileName(fileName);
    }

    private static int CompareCandidates(OrderedCandidate left, OrderedCandidate right)
    {
        // A newer SavedAt sorts first; on equal times the larger ID by ordinal comparison comes
        // first, then the larger file name.
        var savedAtComparison = CompareSavedAtDescending(left.SortSavedAt, right.SortSavedAt);
        if (savedAtComparison != 0)
        {
            return savedAtComparison;
        }

        var idComparison = string.Compare(right.SortId, left.SortId, StringComparison.Ordinal);
        if (idComparison != 0)
        {
            return idComparison;
        }
        return string.Compare(right.SafeSourceName, left.SafeSourceName, StringComparison.Ordinal);
    }

    private static int CompareSavedAtDescending(string left, string right)
    {
        var leftValue = ParseSavedAt(left);
        var rightValue = ParseSavedAt(right);
        // The arguments are swapped to make the order descending.
        return rightValue.CompareTo(leftValue);
    }

    private static DateTimeOffset ParseSavedAt(string savedAt)
    {
        // A blank or unparsable SavedAt maps to MinValue, which places such candidates after every
        // one with a valid time.
        if (string.IsNullOrWhiteSpace(savedAt))
        {
            return DateTimeOffset.MinValue;
        }

        // Parsed with the invariant culture, so the result does not depend on the machine's
        // regional settings.
        return DateTimeOffset.TryParse(
            savedAt,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.RoundtripKind,
            out var parsed)
            ? parsed
            : DateTimeOffset.MinValue;
    }
}
