/*
 * Holds one immutable bundle of evaluator input: required-item states, rule-pack entries,
 * validator warnings, SSD signals, comparison state and supplementary signals. Instances come only
 * from Create, because the constructor is private. Create replaces nulls with empty defaults, runs
 * the SMART consistency rules on the required items, and copies each sequence into an array, so
 * later changes to the caller's collections do not reach the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

/// <summary>
/// Immutable evaluator input. Callers build snapshots after validators / supplementary fetch complete.
/// </summary>
public sealed class HardwareAssessmentInput
{
    public DiagnosticRequiredItemsState RequiredItems { get; }
    public IReadOnlyList<RulePackAssessmentEntry> RulePackEntries { get; }
    public IReadOnlyList<string> DriveValidatorWarnings { get; }
    public IReadOnlyList<string> MemoryValidatorWarnings { get; }
    public SsdHardwareSignals SsdSignals { get; }
    public SnapshotComparisonState ComparisonState { get; }
    public HardwareSupplementSignals Supplements { get; }

    /// <summary>
    /// Assigns values without checks; normalization happens in Create, the only caller.
    /// </summary>
    private HardwareAssessmentInput(
        DiagnosticRequiredItemsState requiredItems,
        IReadOnlyList<RulePackAssessmentEntry> rulePackEntries,
        IReadOnlyList<string> driveValidatorWarnings,
        IReadOnlyList<string> memoryValidatorWarnings,
        SsdHardwareSignals ssdSignals,
        SnapshotComparisonState comparisonState,
        HardwareSupplementSignals supplements)
    {
        RequiredItems = requiredItems;
        RulePackEntries = rulePackEntries;
        DriveValidatorWarnings = driveValidatorWarnings;
        MemoryValidatorWarnings = memoryValidatorWarnings;
        SsdSignals = ssdSignals;
        ComparisonState = comparisonState;
        Supplements = supplements;
    }

    /// <summary>Named factory. Null collections become empty; null required items become default (NotEvaluated).</summary>
    public static HardwareAssessmentInput Create(
        DiagnosticRequiredItemsState? requiredItems = null,
        IEnumerable<RulePackAssessmentEntry>? rulePackEntries = null,
        IEnumerable<string>? driveValidatorWarnings = null,
        IEnumerable<string>? memoryValidatorWarnings = null,
        SsdHardwareSignals? ssdSignals = null,
        SnapshotComparisonState comparisonState = SnapshotComparisonState.NoPreviousSnapshot,
        HardwareSupplementSignals? supplements = null)
    {
        // A missing state becomes a fresh default instance, so the evaluator never sees a null
        // RequiredItems.
        var required = requiredItems ?? new DiagnosticRequiredItemsState();
        // Runs on both caller-supplied and default states before they are stored, so a stored
        // state has always been through these rules.
        DiagnosticSmartStateRules.EnsureConsistent(required);

        return new HardwareAssessmentInput(
            required,
            Freeze(rulePackEntries),
            FreezeStrings(driveValidatorWarnings),
            FreezeStrings(memoryValidatorWarnings),
            ssdSignals ?? SsdHardwareSignals.Empty,
            comparisonState,
            supplements ?? HardwareSupplementSignals.Empty);
    }

    private static IReadOnlyList<RulePackAssessmentEntry> Freeze(IEnumerable<RulePackAssessmentEntry>? items)
    {
        if (items == null)
            return Array.Empty<RulePackAssessmentEntry>();
        // Enumerates a lazy sequence exactly once, at creation, and keeps a snapshot array. A
        // sequence that throws while being enumerated makes Create throw.
        return items.ToArray();
    }

    private static IReadOnlyList<string> FreezeStrings(IEnumerable<string>? items)
    {
        if (items == null)
            return Array.Empty<string>();
        // Warning strings are copied as given, with no trimming, filtering or de-duplication.
        return items.ToArray();
    }
}
