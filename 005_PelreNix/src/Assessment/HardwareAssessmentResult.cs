/*
 * Holds one assessment outcome: a primary status and three frozen item lists, with counts and
 * display text derived from them. Live results must use a status accepted by
 * HardwareAssessmentStatusRules, while legacy snapshots must use a status the display helper marks
 * as legacy. The private constructor means every instance comes from one of the two factories, and
 * null lists always become empty arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>Snapshot of one-shot assessment for the current readout.</summary>
public sealed class HardwareAssessmentResult
{
    public HardwareAssessmentStatus PrimaryStatus { get; init; }

    public IReadOnlyList<HardwareAssessmentItem> ConfirmationReasons { get; init; }

    public IReadOnlyList<HardwareAssessmentItem> UnconfirmedItems { get; init; }

    public IReadOnlyList<HardwareAssessmentItem> InformationalItems { get; init; }

    /// <summary>
    /// Computed from the list on every read, so it always matches the list's length.
    /// </summary>
    public int ConfirmationReasonCount => ConfirmationReasons.Count;

    public int UnconfirmedItemCount => UnconfirmedItems.Count;

    /// <summary>
    /// Display text is looked up each time from the status and is not stored.
    /// </summary>
    public string PrimaryStatusDisplayText
        => HardwareAssessmentStatusDisplay.ToDisplayText(PrimaryStatus);

    /// <summary>For evaluator / vNext factory only. Throws if <paramref name="primaryStatus"/> is legacy-only.</summary>
    public static HardwareAssessmentResult CreateLive(
        HardwareAssessmentStatus primaryStatus,
        IEnumerable<HardwareAssessmentItem>? confirmationReasons = null,
        IEnumerable<HardwareAssessmentItem>? unconfirmedItems = null,
        IEnumerable<HardwareAssessmentItem>? informationalItems = null)
    {
        // The live-status check runs here and again in the constructor, because validateLiveStatus
        // is true.
        HardwareAssessmentStatusRules.EnsureLivePrimaryStatus(primaryStatus);
        return new HardwareAssessmentResult(primaryStatus, confirmationReasons, unconfirmedItems, informationalItems, validateLiveStatus: true);
    }

    /// <summary>For legacy mapper only (45 exact-copy snapshots). Legacy statuses are display-only vocabulary.</summary>
    public static HardwareAssessmentResult FromLegacySnapshot(
        HardwareAssessmentStatus legacyStatus,
        IEnumerable<HardwareAssessmentItem>? confirmationReasons = null,
        IEnumerable<HardwareAssessmentItem>? unconfirmedItems = null,
        IEnumerable<HardwareAssessmentItem>? informationalItems = null)
    {
        // Any non-legacy status, including live ones, throws ArgumentOutOfRangeException.
        if (!HardwareAssessmentStatusDisplay.IsLegacy(legacyStatus))
            throw new ArgumentOutOfRangeException(nameof(legacyStatus), legacyStatus,
                "Legacy snapshot factory requires LegacyGood or LegacyReviewRecommended.");

        // Passing false skips the live-status check, which a legacy status would otherwise fail.
        return new HardwareAssessmentResult(legacyStatus, confirmationReasons, unconfirmedItems, informationalItems, validateLiveStatus: false);
    }

    private HardwareAssessmentResult(
        HardwareAssessmentStatus primaryStatus,
        IEnumerable<HardwareAssessmentItem>? confirmationReasons,
        IEnumerable<HardwareAssessmentItem>? unconfirmedItems,
        IEnumerable<HardwareAssessmentItem>? informationalItems,
        bool validateLiveStatus)
    {
        if (validateLiveStatus)
            HardwareAssessmentStatusRules.EnsureLivePrimaryStatus(primaryStatus);

        PrimaryStatus = primaryStatus;
        // Each list is copied into an array at construction, so later changes to the caller's
        // sequences do not reach the result.
        ConfirmationReasons = FreezeItems(confirmationReasons);
        UnconfirmedItems = FreezeItems(unconfirmedItems);
        InformationalItems = FreezeItems(informationalItems);
    }

    private static IReadOnlyList<HardwareAssessmentItem> FreezeItems(IEnumerable<HardwareAssessmentItem>? items)
    {
        if (items == null)
            return Array.Empty<HardwareAssessmentItem>();
        return items.ToArray();
    }
}
