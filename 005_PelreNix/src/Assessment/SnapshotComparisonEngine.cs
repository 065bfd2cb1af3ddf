/*
 * Compares two saved health snapshots of a system drive field by field and gathers the per-field
 * outcomes into one result. Compare validates each side that is present, then works out whether
 * the drive identity changed. It then records one comparison for the identity and one for each of
 * five counters and the percentage-used value, and collects the kinds that gave a usable
 * comparison into a shared list. A known identity mismatch disables every SMART comparison and
 * makes the result a DriveChanged failure that still carries the per-field records.
 * GetCommonComparableFields answers a narrower question without comparing values: which fields are
 * present on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreNix.Assessment;

public sealed class SnapshotComparisonEngine
{
    /// <summary>
    /// Once validation passes, the comparisons list is filled in a fixed order: identity, power-on
    /// hours, power cycles, unsafe shutdowns, media errors, bytes written, then percentage used.
    /// </summary>
    public SnapshotComparisonResult Compare(CompareRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Previous is validated before Current, so when both are invalid the result reports
        // InvalidPreviousData; a null side skips validation and is later treated as having no
        // values.
        if (request.Previous is not null
            && !SnapshotComparisonDataValidator.TryValidate(request.Previous, out var previousValidationError))
        {
            return SnapshotComparisonResult.Failure(
                SnapshotComparisonStatus.InvalidPreviousData,
                request.PreviousSnapshotId,
                request.PreviousSavedAt,
                Array.Empty<SnapshotFieldComparison>(),
                SnapshotDriveIdentityComparisonStatus.NotEvaluated,
                previousValidationError);
        }

        if (request.Current is not null
            && !SnapshotComparisonDataValidator.TryValidate(request.Current, out var currentValidationError))
        {
            return SnapshotComparisonResult.Failure(
                SnapshotComparisonStatus.InvalidCurrentData,
                request.PreviousSnapshotId,
                request.PreviousSavedAt,
                Array.Empty<SnapshotFieldComparison>(),
                SnapshotDriveIdentityComparisonStatus.NotEvaluated,
                currentValidationError);
        }

        // driveChanged is true only when both identities are known and differ; an identity missing
        // on either side leaves SMART comparison enabled.
        var driveIdentityStatus = CompareDriveIdentity(request.Previous, request.Current, out var driveChanged);

        var comparisons = new List<SnapshotFieldComparison>();
        var comparableFields = new List<SnapshotComparableFieldKind>();

        CompareSystemDriveIdentity(
            request.Previous,
            request.Current,
            driveIdentityStatus,
            comparisons,
            comparableFields);

        // For example, a snapshot with no usable identity can still have its counters compared,
        // because only a known mismatch clears this flag.
        var smartComparable = !driveChanged;

        CompareCounter(
            SnapshotComparableFieldKind.SmartPowerOnHours,
            request.Previous?.SmartPowerOnHours,
            request.Current?.SmartPowerOnHours,
            smartComparable,
            comparisons,
            comparableFields);

        CompareCounter(
            SnapshotComparableFieldKind.SmartPowerCycleCount,
            request.Previous?.SmartPowerCycleCount,
            request.Current?.SmartPowerCycleCount,
            smartComparable,
            comparisons,
            comparableFields);

        CompareCounter(
            SnapshotComparableFieldKind.SmartUnsafeShutdownCount,
            request.Previous?.SmartUnsafeShutdownCount,
            request.Current?.SmartUnsafeShutdownCount,
            smartComparable,
            comparisons,
            comparableFields);

        CompareCounter(
            SnapshotComparableFieldKind.SmartMediaErrorCount,
            request.Previous?.SmartMediaErrorCount,
            request.Current?.SmartMediaErrorCount,
            smartComparable,
            comparisons,
            comparableFields);

        CompareCounter(
            SnapshotComparableFieldKind.SmartTotalWrittenBytes,
            request.Previous?.SmartTotalWrittenBytes,
            request.Current?.SmartTotalWrittenBytes,
            smartComparable,
            comparisons,
            comparableFields);

        ComparePercentageUsed(
            request.Previous?.SmartPercentageUsed,
            request.Current?.SmartPercentageUsed,
            smartComparable,
            comparisons,
            comparableFields);

        // Sorting by enum value gives the same order as GetCommonComparableFields, whatever order
        // the helpers appended in.
        comparableFields.Sort(static (left, right) => left.CompareTo(right));

        // This check runs after every field is recorded so the failure still carries the per-field
        // records showing the mismatch; Failure drops the comparable-field list.
        if (driveChanged)
        {
            return SnapshotComparisonResult.Failure(
                SnapshotComparisonStatus.DriveChanged,
                request.PreviousSnapshotId,
                request.PreviousSavedAt,
                comparisons,
                driveIdentityStatus,
                errorCode: "DriveIdentityChanged");
        }

        // Reached when every field was missing on some side or, for percentage used, only
        // decreased; a counter that went down still counts as comparable.
        if (comparableFields.Count == 0)
        {
            return SnapshotComparisonResult.Failure(
                SnapshotComparisonStatus.NoComparableFields,
                request.PreviousSnapshotId,
                request.PreviousSavedAt,
                comparisons,
                driveIdentityStatus);
        }

        return SnapshotComparisonResult.Success(
            request.PreviousSnapshotId,
            request.PreviousSavedAt,
            comparableFields,
            comparisons,
            driveIdentityStatus);
    }

    /// <summary>
    /// Reports the field kinds present in both snapshots, sorted by enum value, without checking
    /// whether the values match or the drive changed; a null snapshot yields an empty list. For
    /// example, identity and power-on hours on one side and power-on hours and media errors on the
    /// other give only power-on hours.
    /// </summary>
    public static IReadOnlyList<SnapshotComparableFieldKind> GetCommonComparableFields(
        SnapshotV2ComparisonData? previous,
        SnapshotV2ComparisonData? current)
    {
        var previousFields = ExtractAvailableFields(previous);
        var currentFields = ExtractAvailableFields(current);

        return previousFields
            .Intersect(currentFields)
            .OrderBy(static f => f)
            .ToArray();
    }

    /// <summary>
    /// Identity and percentage used count as present only when the shared value rules accept them;
    /// the five counters count whenever they hold a value, zero included.
    /// </summary>
    private static HashSet<SnapshotComparableFieldKind> ExtractAvailableFields(SnapshotV2ComparisonData? data)
    {
        if (data is null)
        {
            return new HashSet<SnapshotComparableFieldKind>();
        }

        var fields = new HashSet<SnapshotComparableFieldKind>();

        if (SnapshotComparisonValueRules.HasSystemDriveIdentity(data.SystemDriveIdentity))
        {
            fields.Add(SnapshotComparableFieldKind.SystemDriveIdentity);
        }

        if (data.SmartPowerOnHours.HasValue)
        {
            fields.Add(SnapshotComparableFieldKind.SmartPowerOnHours);
        }

        if (data.SmartPowerCycleCount.HasValue)
        {
            fields.Add(SnapshotComparableFieldKind.SmartPowerCycleCount);
        }

        if (data.SmartUnsafeShutdownCount.HasValue)
        {
            fields.Add(SnapshotComparableFieldKind.SmartUnsafeShutdownCount);
        }

        if (data.SmartMediaErrorCount.HasValue)
        {
            fields.Add(SnapshotComparableFieldKind.SmartMediaErrorCount);
        }

        if (data.SmartTotalWrittenBytes.HasValue)
        {
            fields.Add(SnapshotComparableFieldKind.SmartTotalWrittenBytes);
        }

        if (SnapshotComparisonValueRules.IsValidPercentageUsed(data.SmartPercentageUsed))
        {
            fields.Add(SnapshotComparableFieldKind.SmartPercentageUsed);
        }

        return fields;
    }

    /// <summary>
    /// Checks run in the order both unknown, previous unknown, current unknown, so a one-sided
    /// identity reports the missing side rather than a change. The ordinal comparison treats values
    /// that differ only in letter case as a change.
    /// </summary>
    private static SnapshotDriveIdentityComparisonStatus CompareDriveIdentity(
        SnapshotV2ComparisonData? previous,
        SnapshotV2ComparisonData? current,
        out bool driveChanged)
    {
        driveChanged = false;

        var previousId = previous?.SystemDriveIdentity;
        var currentId = current?.SystemDriveIdentity;

        var previousKnown = SnapshotComparisonValueRules.HasSystemDriveIdentity(previousId);
        var currentKnown = SnapshotComparisonValueRules.HasSystemDriveIdentity(currentId);

        if (!previousKnown && !currentKnown)
        {
            return SnapshotDriveIdentityComparisonStatus.NotComparable;
        }

        if (!previousKnown)
        {
            return SnapshotDriveIdentityComparisonStatus.PreviousUnavailable;
        }

        if (!currentKnown)
        {
            return SnapshotDriveIdentityComparisonStatus.CurrentUnavailable;
        }

        if (string.Equals(previousId, currentId, StringComparison.Ordinal))
        {
            return SnapshotDriveIdentityComparisonStatus.Unchanged;
        }

        driveChanged = true;
        return SnapshotDriveIdentityComparisonStatus.Changed;
    }

    /// <summary>
    /// Follows CompareDriveIdentity's branch order but maps to field-level statuses. Only an
    /// identity known on both sides and not changed is added as comparable. The raw strings are
    /// stored even when the rules judged them unknown.
    /// </summary>
    private static void CompareSystemDriveIdentity(
        SnapshotV2ComparisonData? previous,
        SnapshotV2ComparisonData? current,
        SnapshotDriveIdentityComparisonStatus driveIdentityStatus,
        List<SnapshotFieldComparison> comparisons,
        List<SnapshotComparableFieldKind> comparableFields)
    {
        var previousId = previous?.SystemDriveIdentity;
        var currentId = current?.SystemDriveIdentity;

        var previousKnown = SnapshotComparisonValueRules.HasSystemDriveIdentity(previousId);
        var currentKnown = SnapshotComparisonValueRules.HasSystemDriveIdentity(currentId);

        SnapshotFieldComparisonStatus status;
        SnapshotComparisonAnomalyReason anomaly = SnapshotComparisonAnomalyReason.None;

        if (!previousKnown && !currentKnown)
        {
            status = SnapshotFieldComparisonStatus.NotComparable;
        }
        else if (!previousKnown)
        {
            status = SnapshotFieldComparisonStatus.PreviousValueUnavailable;
        }
        else if (!currentKnown)
        {
            status = SnapshotFieldComparisonStatus.CurrentValueUnavailable;
        }
        else if (driveIdentityStatus == SnapshotDriveIdentityComparisonStatus.Changed)
        {
            status = SnapshotFieldComparisonStatus.DriveIdentityChanged;
            anomaly = SnapshotComparisonAnomalyReason.DriveIdentityChanged;
        }
        else
        {
            status = SnapshotFieldComparisonStatus.Unchanged;
            comparableFields.Add(SnapshotComparableFieldKind.SystemDriveIdentity);
        }

        comparisons.Add(new SnapshotFieldComparison(
            SnapshotComparableFieldKind.SystemDriveIdentity,
            status,
            previousIdentity: previousId,
            currentIdentity: currentId,
            anomalyReason: anomaly));
    }

    /// <summary>
    /// A decreased counter is still added as comparable, so the result reports it with its
    /// CounterDecreased anomaly; missing and not-comparable states are recorded but not added.
    /// </summary>
    private static void CompareCounter(
        SnapshotComparableFieldKind fieldKind,
        ulong? previous,
        ulong? current,
        bool smartComparable,
        List<SnapshotFieldComparison> comparisons,
        List<SnapshotComparableFieldKind> comparableFields)
    {
        var status = ResolveCounterStatus(previous, current, smartComparable, out var delta, out var anomaly);

        if (status == SnapshotFieldComparisonStatus.Unchanged
            || status == SnapshotFieldComparisonStatus.Increased
            || status == SnapshotFieldComparisonStatus.CounterResetOrSourceChanged)
        {
            comparableFields.Add(fieldKind);
        }

        comparisons.Add(new SnapshotFieldComparison(
            fieldKind,
            status,
            previous,
            current,
            delta,
            null,
            null,
            null,
            null,
            null,
            anomaly));
    }

    /// <summary>
    /// Availability is checked before smartComparable, so after a drive change a counter missing on
    /// one side reports that side rather than NotComparable.
    /// </summary>
    private static SnapshotFieldComparisonStatus ResolveCounterStatus(
        ulong? previous,
        ulong? current,
        bool smartComparable,
        out long? delta,
        out SnapshotComparisonAnomalyReason anomaly)
    {
        delta = null;
        anomaly = SnapshotComparisonAnomalyReason.None;

        if (previous is null && current is null)
        {
            return SnapshotFieldComparisonStatus.NotComparable;
        }

        if (previous is null)
        {
            return SnapshotFieldComparisonStatus.PreviousValueUnavailable;
        }

        if (current is null)
        {
            return SnapshotFieldComparisonStatus.CurrentValueUnavailable;
        }

        if (!smartComparable)
        {
            return SnapshotFieldComparisonStatus.NotComparable;
        }

        if (current.Value > previous.Value)
        {
            // For example, 1200 hours before and 1250 now gives delta 50.
            delta = (long)(current.Value - previous.Value);
            return SnapshotFieldComparisonStatus.Increased;
        }

        if (current.Value == previous.Value)
        {
            delta = 0;
            return SnapshotFieldComparisonStatus.Unchanged;
        }

        // The unsigned subtraction wraps, and in the default unchecked context the cast to long
        // yields the negative difference; for example, previous 10 and current 7 give -3.
        delta = (long)(current.Value - previous.Value);
        anomaly = SnapshotComparisonAnomalyReason.CounterDecreased;
        return SnapshotFieldComparisonStatus.CounterResetOrSourceChanged;
    }

    /// <summary>
    /// Unlike CompareCounter, a decrease here is recorded with the CounterDecreased anomaly but not
    /// added to the comparable fields. Values rejected by IsValidPercentageUsed are handled as
    /// unavailable and stored as null.
    /// </summary>
    private static void ComparePercentageUsed(
        int? previous,
        int? current,
        bool smartComparable,
        List<SnapshotFieldComparison> comparisons,
        List<SnapshotComparableFieldKind> comparableFields)
    {
        var previousValid = SnapshotComparisonValueRules.IsValidPercentageUsed(previous);
        var currentValid = SnapshotComparisonValueRules.IsValidPercentageUsed(current);

        SnapshotFieldComparisonStatus status;
        int? delta = null;
        SnapshotComparisonAnomalyReason anomaly = SnapshotComparisonAnomalyReason.None;

        if (!previousValid && !currentValid)
        {
            status = SnapshotFieldComparisonStatus.NotComparable;
        }
        else if (!previousValid)
        {
            status = SnapshotFieldComparisonStatus.PreviousValueUnavailable;
        }
        else if (!currentValid)
        {
            status = SnapshotFieldComparisonStatus.CurrentValueUnavailable;
        }
        else if (!smartComparable)
        {
            status = SnapshotFieldComparisonStatus.NotComparable;
        }
        else if (current!.Value > previous!.Value)
        {
            delta = current.Value - previous.Value;
            status = SnapshotFieldComparisonStatus.Increased;
            comparableFields.Add(SnapshotComparableFieldKind.SmartPercentageUsed);
        }
        else if (current.Value == previous.Value)
        {
            delta = 0;
            status = SnapshotFieldComparisonStatus.Unchanged;
            comparableFields.Add(SnapshotComparableFieldKind.SmartPercentageUsed);
        }
        else
        {
            delta = current.Value - previous.Value;
            anomaly = SnapshotComparisonAnomalyReason.CounterDecreased;
            status = SnapshotFieldComparisonStatus.CounterResetOrSourceChanged;
        }

        comparisons.Add(new SnapshotFieldComparison(
            SnapshotComparableFieldKind.SmartPercentageUsed,
            status,
            previousPercentage: previousValid ? previous : null,
            currentPercentage: currentValid ? current : null,
            percentageDelta: delta,
            anomalyReason: anomaly));
    }

    /// <summary>
    /// Either snapshot may be null; the id and saved-at strings pass unchanged into the result.
    /// </summary>
    public sealed class CompareRequest
    {
        public SnapshotV2ComparisonData? Previous { get; init; }
        public SnapshotV2ComparisonData? Current { get; init; }
        public string? PreviousSnapshotId { get; init; }
        public string? PreviousSavedAt { get; init; }
    }
}
