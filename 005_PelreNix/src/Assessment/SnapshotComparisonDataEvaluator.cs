/*
 * Decides which comparison fields a saved v2 snapshot actually carries and checks those values
 * before they are used. Evaluate requires SavedAt, then lists each SMART counter that is present,
 * a non-blank system-drive identity and an in-range percentage-used value. It returns them in enum
 * order, with a fixed missing-reason code when none apply. HasRequiredComparisonData unpacks that
 * result into out parameters. SnapshotComparisonDataValidator checks the same data for blank
 * identities and out-of-range percentages, and SnapshotComparisonValueRules holds the two presence
 * rules that both classes share.
 */
namespace PelreNix.Assessment;

/// <summary>
/// 保存済み比較対象フィールドの有無を判定する。
/// </summary>
public static class SnapshotComparisonDataEvaluator
{
    public static Evaluation Evaluate(SnapshotV2Document document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // Without SavedAt the snapshot is rejected with reason "SavedAt" before any comparison
        // data is examined, even when every field is present.
        if (string.IsNullOrWhiteSpace(document.SavedAt))
        {
            return new Evaluation(Array.Empty<SnapshotComparableFieldKind>(), "SavedAt");
        }

        var fields = new List<SnapshotComparableFieldKind>();
        var data = document.ComparisonData;
        if (data is null)
        {
            // Missing comparison data gives an empty list and "NoComparableFields", the same code
            // as data that has no usable field.
            return new Evaluation(fields, "NoComparableFields");
        }

        if (HasSystemDriveIdentity(data))
        {
            fields.Add(SnapshotComparableFieldKind.SystemDriveIdentity);
        }

        // A counter counts as present whenever it has a value, including zero.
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

        // Percentage used is included only when it lies from 0 to 255; a value of 300 is treated
        // as absent here and not as an error.
        if (HasSmartPercentageUsed(data))
        {
            fields.Add(SnapshotComparableFieldKind.SmartPercentageUsed);
        }

        // Sorting by enum value gives a fixed field order that does not depend on the order of the
        // checks above.
        fields.Sort((left, right) => left.CompareTo(right));

        // MissingReason is null exactly when at least one field was found.
        return new Evaluation(
            fields,
            fields.Count == 0 ? "NoComparableFields" : null);
    }

    /// <param name="missingReason">失格理由の固定識別子（仕様上の理由分類）。</param>
    public static bool HasRequiredComparisonData(
        SnapshotV2Document document,
        out IReadOnlyList<SnapshotComparableFieldKind> availableFields,
        out string? missingReason)
    {
        var evaluation = Evaluate(document);
        availableFields = evaluation.AvailableFields;
        missingReason = evaluation.MissingReason;
        // True when at least one field is available, in which case missingReason is null.
        return evaluation.HasComparableData;
    }

    private static bool HasSystemDriveIdentity(SnapshotV2ComparisonData data)
    {
        return SnapshotComparisonValueRules.HasSystemDriveIdentity(data.SystemDriveIdentity);
    }

    private static bool HasSmartPercentageUsed(SnapshotV2ComparisonData data)
    {
        return SnapshotComparisonValueRules.IsValidPercentageUsed(data.SmartPercentageUsed);
    }

    public sealed class Evaluation
    {
        internal Evaluation(
            IReadOnlyList<SnapshotComparableFieldKind> availableFields,
            string? missingReason)
        {
            AvailableFields = availableFields;
            MissingReason = missingReason;
        }

        public IReadOnlyList<SnapshotComparableFieldKind> AvailableFields { get; }

        public string? MissingReason { get; }
        public bool HasComparableData => AvailableFields.Count > 0;
    }
}

/// <summary>
/// SnapshotV2ComparisonData の値が比較対象データとして利用できるかを判定する。
/// </summary>
internal static class SnapshotComparisonDataValidator
{
    public static bool TryValidate(SnapshotV2ComparisonData? data, out string errorCode)
    {
        errorCode = "";

        if (data is null)
        {
            // 比較データがない場合は「未取得」として扱い、この段階では失格にしない
            return true;
        }

        // The checks run in a fixed order and stop at the first failure, so errorCode names only
        // the first problem found.
        if (!TryValidateOptionalIdentity(data.SystemDriveIdentity, out errorCode))
        {
            return false;
        }

        if (!TryValidateOptionalCounter(data.SmartPowerOnHours, out errorCode, nameof(data.SmartPowerOnHours)))
        {
            return false;
        }

        if (!TryValidateOptionalCounter(data.SmartPowerCycleCount, out errorCode, nameof(data.SmartPowerCycleCount)))
        {
            return false;
        }

        if (!TryValidateOptionalCounter(data.SmartUnsafeShutdownCount, out errorCode, nameof(data.SmartUnsafeShutdownCount)))
        {
            return false;
        }

        if (!TryValidateOptionalCounter(data.SmartMediaErrorCount, out errorCode, nameof(data.SmartMediaErrorCount)))
        {
            return false;
        }

        if (!TryValidateOptionalCounter(data.SmartTotalWrittenBytes, out errorCode, nameof(data.SmartTotalWrittenBytes)))
        {
            return false;
        }

        // Unlike Evaluate, an out-of-range percentage here is a validation failure with its own
        // code, while a null value passes.
        if (data.SmartPercentageUsed is < 0 or > SnapshotComparisonValueRules.MaxPercentageUsed)
        {
            errorCode = "InvalidSmartPercentageUsed";
            return false;
        }

        return true;
    }

    public static bool HasAnyComparableField(SnapshotV2ComparisonData? data)
    {
        if (data is null)
        {
            return false;
        }

        // Applies the same presence rules as Evaluate, but ignores SavedAt and stops at the first
        // field found.
        return SnapshotComparisonValueRules.HasSystemDriveIdentity(data.SystemDriveIdentity)
            || data.SmartPowerOnHours.HasValue
            || data.SmartPowerCycleCount.HasValue
            || data.SmartUnsafeShutdownCount.HasValue
            || data.SmartMediaErrorCount.HasValue
            || data.SmartTotalWrittenBytes.HasValue
            || SnapshotComparisonValueRules.IsValidPercentageUsed(data.SmartPercentageUsed);
    }

    private static bool TryValidateOptionalIdentity(string? identity, out string errorCode)
    {
        errorCode = "";

        // A null identity means it was not recorded and passes; only an empty or whitespace
        // identity fails with BlankSystemDriveIdentity.
        if (identity is null)
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(identity))
        {
            errorCode = "BlankSystemDriveIdentity";
            return false;
        }

        return true;
    }

    private static bool TryValidateOptionalCounter(ulong? value, out string errorCode, string fieldName)
    {
        errorCode = "";

        return true;
    }
}

/// <summary>
/// 比較値として使用できる値・識別情報の共通規則。
/// </summary>
internal static class SnapshotComparisonValueRules
{
    /// <summary>
    /// Shared upper bound for percentage used; the validator's range check uses it too.
    /// </summary>
    public const int MaxPercentageUsed = 255;

    public static bool IsValidPercentageUsed(int? value) =>
        value is >= 0 and <= MaxPercentageUsed;

    /// <summary>
    /// Whitespace-only identities count as absent, which matches the validator's rejection of blank
    /// ones.
    /// </summary>
    public static bool HasSystemDriveIdentity(string? identity) =>
        !string.IsNullOrWhiteSpace(identity);
}
