/*
 * Chooses which earlier saved snapshot the current one should be compared with. Select checks the
 * current identity in three stages, keeps only the eligible candidate paths, orders them through
 * SnapshotComparisonCandidateOrdering, and runs EvaluateCandidate on each ordered candidate,
 * building one evaluation per candidate. The first candidate that ends as ValidCandidate and
 * carries a V2 document is chosen. Every candidate is still evaluated, so the result always lists
 * them all. When nothing is chosen, the collected rejection reasons decide the failure status in a
 * fixed order of precedence. The reader and the comparison-data validator come from the
 * constructor and are shared by every call.
 */
using System.IO;
using PelreNix.Contracts;

namespace PelreNix.Assessment;

public sealed class SnapshotComparisonSelector
{
    private readonly ISnapshotDocumentReader _readService;
    private readonly ISnapshotComparisonDataValidator _comparisonDataValidator;

    /// <summary>
    /// Uses the default reader and validator; code in the same assembly can pass its own through
    /// the internal constructor.
    /// </summary>
    public SnapshotComparisonSelector()
        : this(new SnapshotReadService(), new DefaultSnapshotComparisonDataValidator())
    {
    }

    internal SnapshotComparisonSelector(
        ISnapshotDocumentReader readService,
        ISnapshotComparisonDataValidator comparisonDataValidator)
    {
        _readService = readService;
        _comparisonDataValidator = comparisonDataValidator;
    }

    public SnapshotComparisonSelectionResult Select(SnapshotComparisonRequest request)
    {
        // A null request throws, unlike a request with a null identity, which becomes a failure
        // result below.
        ArgumentNullException.ThrowIfNull(request);

        // The identity checks run from the basic one to the strictest, so the status names the
        // first stage that failed. These early failures carry no evaluations because no candidate
        // has been looked at yet.
        if (request.CurrentIdentity is null)
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.CurrentIdentityUnavailable,
                Array.Empty<SnapshotCandidateEvaluation>(),
                "NullIdentity");
        }

        if (!SnapshotIdentityValidator.TryValidate(request.CurrentIdentity, out string? invalidReason))
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.CurrentIdentityInvalid,
                Array.Empty<SnapshotCandidateEvaluation>(),
                invalidReason);
        }

        // An identity can pass TryValidate and still fail here. The validator's reason becomes the
        // failure detail.
        if (!SnapshotIdentityValidator.TryValidateForAutomaticComparison(request.CurrentIdentity, out string? ineligibleReason))
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.CurrentIdentityNotEligible,
                Array.Empty<SnapshotCandidateEvaluation>(),
                ineligibleReason);
        }

        // Paths dropped by this filter are never read and never show up in the evaluation list.
        List<string> candidatePaths = request.CandidatePaths
            .Where(SnapshotComparisonCandidateOrdering.IsEligibleCandidatePath)
            .ToList();

        if (candidatePaths.Count == 0)
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.NoCandidateFiles,
                Array.Empty<SnapshotCandidateEvaluation>(),
                null);
        }

        // PrepareOrderedCandidates may return fewer entries than the paths it was given. An empty
        // result is reported the same way as having no paths at all.
        IReadOnlyList<SnapshotComparisonCandidateOrdering.OrderedCandidate> orderedCandidates =
            SnapshotComparisonCandidateOrdering.PrepareOrderedCandidates(candidatePaths, _readService);

        if (orderedCandidates.Count == 0)
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.NoCandidateFiles,
                Array.Empty<SnapshotCandidateEvaluation>(),
                null);
        }

        List<SnapshotCandidateEvaluation> evaluations = new();
        SnapshotV2Document? selectedDocument = null;
        string? selectedPath = null;
        IReadOnlyList<SnapshotComparableFieldKind> selectedFields = Array.Empty<SnapshotComparableFieldKind>();
        // These flags are gathered across all candidates and used only after the loop, to pick the
        // failure status.
        bool anyIdentityMatch = false;
        bool anyAccessDenied = false;

        foreach (SnapshotComparisonCandidateOrdering.OrderedCandidate candidate in orderedCandidates)
        {
            // reachedIdentityMatch becomes true once the identity matched. It stays true even when
            // the candidate is then rejected for missing comparison data.
            SnapshotCandidateEvaluation evaluation = EvaluateCandidate(request, candidate, out bool reachedIdentityMatch, out SnapshotV2Document? candidateDocument);
            evaluations.Add(evaluation);

            if (reachedIdentityMatch)
            {
                anyIdentityMatch = true;
            }

            if (evaluation.RejectionReason == SnapshotCandidateRejectionReason.AccessDenied)
            {
                anyAccessDenied = true;
            }

            // The selectedDocument null check keeps the first valid candidate in order. Later
            // valid candidates are still evaluated and listed but never replace it. The document
            // is the one the evaluation used: the preloaded read result, or the file read then.
            if (selectedDocument is null
                && evaluation.RejectionReason == SnapshotCandidateRejectionReason.ValidCandidate
                && candidateDocument is not null)
            {
                selectedDocument = candidateDocument;
                selectedPath = candidate.SourcePath;
                selectedFields = evaluation.AvailableComparableFields;
            }
        }

        if (selectedDocument is not null && selectedPath is not null)
        {
            return SnapshotComparisonSelectionResult.Success(selectedDocument, selectedPath, evaluations, selectedFields);
        }

        // Access denial wins only when every evaluation is either a denial or the current snapshot
        // itself. For example, [NotCurrentSnapshot, AccessDenied] gives AccessDenied, while
        // [AccessDenied, Corrupt] falls through to the later checks.
        if (anyAccessDenied
            && evaluations.All(e => e.RejectionReason is SnapshotCandidateRejectionReason.NotCurrentSnapshot
                or SnapshotCandidateRejectionReason.AccessDenied))
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.AccessDenied,
                evaluations,
                null);
        }

        // A matched identity with no winner means every matching candidate failed the
        // comparison-data check. That outranks any identity mismatch on other files.
        if (anyIdentityMatch)
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.MatchingCandidatesInvalid,
                evaluations,
                null);
        }

        if (HasIdentityMismatchOnly(evaluations))
        {
            return SnapshotComparisonSelectionResult.Failure(
                SnapshotComparisonSelectionStatus.NoMatchingIdentity,
                evaluations,
                null);
        }

        // This fallback covers the remaining cases, such as read failures, legacy V1 files, schema
        // problems or missing identities with no identity mismatch among them.
        return SnapshotComparisonSelectionResult.Failure(
            SnapshotComparisonSelectionStatus.NoEligibleV2Candidates,
            evaluations,
            null);
    }

    /// <summary>
    /// Returns true when at least one candidate failed on identity and none matched it. The current
    /// snapshot is skipped. Other reasons, such as Corrupt, neither stop the scan nor count as a
    /// mismatch. For example, [IdentityMismatch, Corrupt] gives true, and [Corrupt] alone gives
    /// false.
    /// </summary>
    private static bool HasIdentityMismatchOnly(IReadOnlyList<SnapshotCandidateEvaluation> evaluations)
    {
        bool foundMismatch = false;

        foreach (SnapshotCandidateEvaluation evaluation in evaluations)
        {
            SnapshotCandidateRejectionReason reason = evaluation.RejectionReason;
            if (reason == SnapshotCandidateRejectionReason.NotCurrentSnapshot)
            {
                continue;
            }

            if (reason is SnapshotCandidateRejectionReason.ValidCandidate
                or SnapshotCandidateRejectionReason.MissingComparisonData)
            {
                return false;
            }

            if (reason is SnapshotCandidateRejectionReason.IdentityVersionMismatch
                or SnapshotCandidateRejectionReason.DifferentIdentity
                or SnapshotCandidateRejectionReason.IdentityConfidenceTooLow)
            {
                foundMismatch = true;
            }
        }

        return foundMismatch;
    }

    /// <summary>
    /// Turns one candidate into an evaluation by running fixed checks in order, and the first
    /// failing check gives the rejection reason. The self check comes first, so the current
    /// snapshot is never read or matched against itself. Read failures follow, then identity
    /// presence, identity match and finally comparison data. readDocument hands out the document
    /// that was read, so the caller does not read the file again.
    /// </summary>
    private SnapshotCandidateEvaluation EvaluateCandidate(
        SnapshotComparisonRequest request,
        SnapshotComparisonCandidateOrdering.OrderedCandidate candidate,
        out bool reachedIdentityMatch,
        out SnapshotV2Document? readDocument)
    {
        reachedIdentityMatch = false;
        readDocument = null;

        if (IsCurrentSnapshot(request, candidate))
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.NotCurrentSnapshot, null, false, null);
        }

        // Uses the read result prepared during ordering when there is one, and otherwise reads the
        // file now.
        SnapshotReadResult readResult = candidate.ReadResult ?? _readService.Read(candidate.SourcePath);
        readDocument = readResult.V2Document;

        if (readResult.Status == SnapshotReadStatus.NotFound)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.ReadNotFound, readResult.ErrorCode, false, null);
        }

        if (readResult.Status == SnapshotReadStatus.AccessDenied)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.AccessDenied, readResult.ErrorCode, false, null);
        }

        if (readResult.Status == SnapshotReadStatus.SuccessLegacyV1)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.LegacyV1, null, false, null);
        }

        if (readResult.Status == SnapshotReadStatus.UnsupportedSchema)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.UnsupportedSchema, readResult.ErrorCode, false, null);
        }

        if (readResult.Status == SnapshotReadStatus.InvalidSchemaVersion)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.InvalidSchemaVersion, readResult.ErrorCode, false, null);
        }

        // Corrupt and InvalidPrimaryStatus both become the same Corrupt rejection. The read error
        // code is kept as the detail.
        if (readResult.Status is SnapshotReadStatus.Corrupt or SnapshotReadStatus.InvalidPrimaryStatus)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.Corrupt, readResult.ErrorCode, false, null);
        }

        if (readResult.Status == SnapshotReadStatus.InvalidDocument)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.InvalidDocument, readResult.ErrorCode, false, null);
        }

        // This catch-all handles any other status, and also a SuccessV2 read that returned no
        // document.
        if (readResult.Status != SnapshotReadStatus.SuccessV2 || readResult.V2Document is null)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.UnknownReadFailure, readResult.ErrorCode, false, null);
        }

        SnapshotV2Document document = readResult.V2Document;
        if (document.Identity is null)
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.MissingIdentity, null, false, null);
        }

        // The validator supplies both the rejection reason and its detail, so this method does not
        // decide which identity-related reason applies.
        if (!SnapshotIdentityValidator.IdentityMatchesForComparison(
                request.CurrentIdentity,
                document.Identity,
                out SnapshotCandidateRejectionReason mismatchReason,
                out string? mismatchDetail))
        {
            return new SnapshotCandidateEvaluation(candidate.SafeSourceName, mismatchReason, mismatchDetail, false, null);
        }

        reachedIdentityMatch = true;

        // The available fields are recorded even when required data is missing, so the evaluation
        // shows what the document does contain.
        if (!_comparisonDataValidator.HasRequiredComparisonData(
                document,
                out IReadOnlyList<SnapshotComparableFieldKind> availableFields,
                out string? missingDetail))
        {
            return new SnapshotCandidateEvaluation(
                candidate.SafeSourceName, SnapshotCandidateRejectionReason.MissingComparisonData, missingDetail, true, availableFields);
        }

        return new SnapshotCandidateEvaluation(
            candidate.SafeSourceName, SnapshotCandidateRejectionReason.ValidCandidate, null, false, availableFields);
    }

    /// <summary>
    /// Treats a candidate as the current snapshot if any of three tests holds: the full paths are
    /// equal ignoring case, the ID taken from the file name matches, or the preloaded document's ID
    /// matches. Path.GetFullPath resolves relative paths against the process's current directory.
    /// The document test works only when ordering already read the file. Both ID comparisons are
    /// ordinal and case-sensitive.
    /// </summary>
    private static bool IsCurrentSnapshot(
        SnapshotComparisonRequest request,
        SnapshotComparisonCandidateOrdering.OrderedCandidate candidate)
    {
        if (!string.IsNullOrWhiteSpace(request.CurrentSourcePath)
            && string.Equals(
                Path.GetFullPath(request.CurrentSourcePath),
                Path.GetFullPath(candidate.SourcePath),
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string? candidateId = SnapshotComparisonCandidateOrdering.ExtractIdFromFileName(candidate.SafeSourceName);
        if (!string.IsNullOrEmpty(candidateId)
            && string.Equals(candidateId, request.CurrentSnapshotId, StringComparison.Ordinal))
        {
            return true;
        }

        SnapshotV2Document? document = candidate.ReadResult?.V2Document;
        return document is not null && string.Equals(document.Id, request.CurrentSnapshotId, StringComparison.Ordinal);
    }
}
