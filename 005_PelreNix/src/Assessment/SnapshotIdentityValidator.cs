/*
 * Checks stored machine identity blocks in three layers. TryValidate accepts a null identity;
 * otherwise it checks version, hash shape, confidence and the component list, then recomputes
 * confidence from the components and requires it to equal the stored value.
 * TryValidateForAutomaticComparison also rejects a null identity and confidence that is not
 * eligible. IdentityMatchesForComparison runs that stricter check on the candidate, then compares
 * version, hash, component order and confidence with the current identity, reporting a rejection
 * reason and an optional detail string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PelreNix.Assessment;

/// <summary>
/// Semantic validation for persisted V2 identity payloads (version, confidence, hash shape).
/// These rules enforce what the runtime can produce — not merely what was written to disk.
/// </summary>
internal static class SnapshotIdentityValidator
{
    /// <summary>
    /// Requires exactly 64 lowercase hex characters, the hex length of a 32-byte value such as
    /// SHA-256 output. Uppercase hex fails.
    /// </summary>
    internal static readonly Regex IdentityHashPattern = new(
        "^[0-9a-f]{64}$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Validates the identity block for contract correctness (version, confidence shape, hash).
    /// Null identity is valid (terminal or legacy-read paths); confidence mismatch, empty
    /// components, or non-64-hex hashes are rejected.
    /// </summary>
    public static bool TryValidate(SnapshotV2Identity? identity, out string errorCode)
    {
        // The error code stays empty on success. Each rejection sets one code and returns at the
        // first failed rule, so the order of the checks decides which code is reported.
        errorCode = "";

        if (identity is null)
        {
            return true;
        }

        // Relies on the enum's declared order: values from None up to, but not including, Low
        // are rejected here before the hash is examined.
        if (identity.IdentityConfidence is >= IdentityConfidence.None and < IdentityConfidence.Low)
        {
            errorCode = "InvalidIdentityConfidence";
            return false;
        }

        if (identity.IdentityVersion is not > 0)
        {
            errorCode = "InvalidIdentityVersion";
            return false;
        }

        // IsNullOrEmpty runs first because Regex.IsMatch throws on null.
        if (string.IsNullOrEmpty(identity.IdentityHash) ||
            !IdentityHashPattern.IsMatch(identity.IdentityHash))
        {
            errorCode = "InvalidIdentityHash";
            return false;
        }

        // Rejects any remaining value that is not one of the three accepted levels.
        if (identity.IdentityConfidence is not (IdentityConfidence.Low
            or IdentityConfidence.Medium
            or IdentityConfidence.High))
        {
            errorCode = "InvalidIdentityConfidence";
            return false;
        }

        if (identity.ComponentsAvailable is null)
        {
            errorCode = "NullIdentityComponents";
            return false;
        }

        // Unknown and duplicate members are checked before ordering, so [2, 2] reports
        // DuplicateIdentityComponents rather than UnsortedIdentityComponents.
        if (!HasUniqueComponents(identity.ComponentsAvailable, out errorCode))
        {
            return false;
        }

        // Numeric enum values must rise strictly: [1, 3] passes and [3, 1] fails.
        if (!IsSortedDeterministically(identity.ComponentsAvailable))
        {
            errorCode = "UnsortedIdentityComponents";
            return false;
        }

        // An empty list passes the uniqueness and order checks, so it has to be rejected
        // explicitly here.
        if (identity.ComponentsAvailable.Count == 0)
        {
            errorCode = "EmptyIdentityComponents";
            return false;
        }

        IdentityConfidence derived =
            SnapshotIdentityConfidenceEvaluator.EvaluateConfidenceFromComponents(identity.ComponentsAvailable);

        if (derived == IdentityConfidence.None)
        {
            errorCode = "IdentityComponentsInsufficient";
            return false;
        }

        // The stored confidence must equal what the components imply, so a raised confidence level
        // with the same components is rejected.
        if (derived != identity.IdentityConfidence)
        {
            errorCode = "IdentityConfidenceMismatch";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Validates an identity for automatic comparison eligibility. More strict than
    /// <see cref="TryValidate"/>: requires a non-null identity whose confidence is
    /// eligible for automatic comparison.
    /// </summary>
    public static bool TryValidateForAutomaticComparison(SnapshotV2Identity? identity, out string errorCode)
    {
        errorCode = "";

        if (identity is null)
        {
            errorCode = "NullIdentity";
            return false;
        }

        if (!TryValidate(identity, out errorCode))
        {
            return false;
        }

        if (!SnapshotIdentityConfidenceEvaluator.IsEligibleForAutomaticComparison(identity.IdentityConfidence))
        {
            errorCode = "IdentityNotEligible";
            return false;
        }

        return true;
    }

    internal static bool IdentityMatchesForComparison(
        SnapshotV2Identity current,
        SnapshotV2Identity candidate,
        out SnapshotCandidateRejectionReason mismatchReason,
        out string? detailCode)
    {
        mismatchReason = SnapshotCandidateRejectionReason.ValidCandidate;
        detailCode = null;

        // Only the candidate is validated here; current is compared as it was passed in.
        if (!TryValidateForAutomaticComparison(candidate, out string? candidateValidationError))
        {
            // Every code except IdentityNotEligible maps to InvalidIdentity, including
            // InvalidIdentityVersion and InvalidIdentityHash through the default arm. detailCode
            // keeps the specific code.
            mismatchReason = candidateValidationError switch
            {
                "IdentityNotEligible" => SnapshotCandidateRejectionReason.IdentityConfidenceTooLow,
                "NullIdentity" or "InvalidIdentityConfidence" or "EmptyIdentityComponents"
                    or "IdentityComponentsInsufficient" or "IdentityConfidenceMismatch"
                    or "UnsortedIdentityComponents" or "NullIdentityComponents"
                    or "DuplicateIdentityComponents" or "UnknownIdentityComponent"
                    => SnapshotCandidateRejectionReason.InvalidIdentity,
                _ => SnapshotCandidateRejectionReason.InvalidIdentity
            };
            detailCode = candidateValidationError;
            return false;
        }

        if (current.IdentityVersion != candidate.IdentityVersion)
        {
            mismatchReason = SnapshotCandidateRejectionReason.IdentityVersionMismatch;
            return false;
        }

        // The ordinal comparison fits the lowercase-only hash format that the regex enforces.
        if (!string.Equals(current.IdentityHash, candidate.IdentityHash, StringComparison.Ordinal))
        {
            mismatchReason = SnapshotCandidateRejectionReason.DifferentIdentity;
            return false;
        }

        if (!ComponentsSequenceEqual(current.ComponentsAvailable, candidate.ComponentsAvailable))
        {
            mismatchReason = SnapshotCandidateRejectionReason.IdentityComponentsMismatch;
            return false;
        }

        // Hash and components already match at this point, so differing confidence is reported as
        // InvalidIdentity with its own detail code rather than as DifferentIdentity.
        if (current.IdentityConfidence != candidate.IdentityConfidence)
        {
            mismatchReason = SnapshotCandidateRejectionReason.InvalidIdentity;
            detailCode = "CandidateConfidenceMismatch";
            return false;
        }

        return true;
    }

    /// <summary>
    /// The comparison is order-sensitive, so [1, 3] and [3, 1] count as different.
    /// </summary>
    private static bool ComponentsSequenceEqual(
        IReadOnlyList<IdentityComponentKind> left,
        IReadOnlyList<IdentityComponentKind> right)
    {
        if (left.Count != right.Count)
        {
            return false;
        }

        for (int i = 0; i < left.Count; i++)
        {
            if (left[i] != right[i])
            {
                return false;
            }
        }

        return true;
    }

    private static bool HasUniqueComponents(
        IReadOnlyList<IdentityComponentKind> components,
        out string errorCode)
    {
        errorCode = "";
        HashSet<IdentityComponentKind> seen = [];

        foreach (IdentityComponentKind component in components)
        {
            // Enum.IsDefined rejects numbers that are not declared members, which an enum-typed
            // list can still hold after a cast.
            if (!Enum.IsDefined(typeof(IdentityComponentKind), component))
            {
                errorCode = "UnknownIdentityComponent";
                return false;
            }

            if (!seen.Add(component))
            {
                errorCode = "DuplicateIdentityComponents";
                return false;
            }
        }

        return true;
    }

    private static bool IsSortedDeterministically(IReadOnlyList<IdentityComponentKind> components)
    {
        for (int i = 1; i < components.Count; i++)
        {
            if ((int)components[i - 1] >= (int)components[i])
            {
                return false;
            }
        }

        return true;
    }
}
