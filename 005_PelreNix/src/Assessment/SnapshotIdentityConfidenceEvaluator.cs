/*
 * Rates how far a set of normalised identifiers can be trusted to recognise the same machine, and
 * lists the identifiers present. Evaluate works from the values, and
 * EvaluateConfidenceFromComponents applies the same rule table to a list of component kinds. The
 * chassis serial is recorded as a component but never raises the confidence.
 */
namespace PelreNix.Assessment;

public static class SnapshotIdentityConfidenceEvaluator
{
    /// <summary>
    /// Only Medium and High confidence count as eligible. Low and None do not.
    /// </summary>
    public static bool IsEligibleForAutomaticComparison(IdentityConfidence confidence)
    {
        return confidence is IdentityConfidence.Medium or IdentityConfidence.High;
    }

    /// <summary>
    /// The rules are checked from strongest to weakest, and the first one that fits wins. For
    /// example, a UUID with only a manufacturer gives Medium. Board serial, BIOS serial,
    /// manufacturer and product name without a UUID also give Medium. Manufacturer, product name
    /// and version alone give Low.
    /// </summary>
    public static SnapshotIdentityEvaluationResult Evaluate(SnapshotIdentityNormalizedValues values)
    {
        ArgumentNullException.ThrowIfNull(values);

        IReadOnlyList<IdentityComponentKind> components = BuildComponentList(values);

        if (values.SystemUuid is not null && values.BaseBoardSerial is not null)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.High, components);
        }

        if (values.SystemUuid is not null && values.BiosSerial is not null)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.High, components);
        }

        if (values.SystemUuid is not null)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.Medium, components);
        }

        if (values.BaseBoardSerial is not null
            && values.BiosSerial is not null
            && values.SystemManufacturer is not null
            && values.SystemProductName is not null)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.Medium, components);
        }

        if (values.SystemManufacturer is not null
            && values.SystemProductName is not null
            && values.SystemVersion is not null)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.Low, components);
        }

        // With no values at all, the component list is empty.
        if (!values.HasAnyValue)
        {
            return new SnapshotIdentityEvaluationResult(IdentityConfidence.None, Array.Empty<IdentityComponentKind>());
        }

        // Values present without fitting any rule still give None, but the list keeps them. For
        // example, a chassis serial alone gives None with [ChassisSerial].
        return new SnapshotIdentityEvaluationResult(IdentityConfidence.None, components);
    }

    /// <summary>
    /// Adds components in a fixed order that matches the canonical byte layout. The list has room
    /// for all seven fields.
    /// </summary>
    private static IReadOnlyList<IdentityComponentKind> BuildComponentList(SnapshotIdentityNormalizedValues values)
    {
        List<IdentityComponentKind> components = new(7);

        if (values.SystemUuid is not null)
        {
            components.Add(IdentityComponentKind.SystemUuid);
        }

        if (values.BaseBoardSerial is not null)
        {
            components.Add(IdentityComponentKind.BaseBoardSerial);
        }

        if (values.BiosSerial is not null)
        {
            components.Add(IdentityComponentKind.BiosSerial);
        }

        if (values.SystemManufacturer is not null)
        {
            components.Add(IdentityComponentKind.SystemManufacturer);
        }

        if (values.SystemProductName is not null)
        {
            components.Add(IdentityComponentKind.SystemProductName);
        }

        if (values.SystemVersion is not null)
        {
            components.Add(IdentityComponentKind.SystemVersion);
        }

        if (values.ChassisSerial is not null)
        {
            components.Add(IdentityComponentKind.ChassisSerial);
        }

        return components;
    }

    /// <summary>
    /// Checks the same rules as Evaluate, working from component kinds rather than values.
    /// Duplicates in the input collapse in the set, and an empty list gives None.
    /// </summary>
    public static IdentityConfidence EvaluateConfidenceFromComponents(IReadOnlyList<IdentityComponentKind> components)
    {
        ArgumentNullException.ThrowIfNull(components);

        HashSet<IdentityComponentKind> present = new(components);

        if (present.Contains(IdentityComponentKind.SystemUuid) && present.Contains(IdentityComponentKind.BaseBoardSerial))
        {
            return IdentityConfidence.High;
        }

        if (present.Contains(IdentityComponentKind.SystemUuid) && present.Contains(IdentityComponentKind.BiosSerial))
        {
            return IdentityConfidence.High;
        }

        if (present.Contains(IdentityComponentKind.SystemUuid))
        {
            return IdentityConfidence.Medium;
        }

        if (present.Contains(IdentityComponentKind.BaseBoardSerial)
            && present.Contains(IdentityComponentKind.BiosSerial)
            && present.Contains(IdentityComponentKind.SystemManufacturer)
            && present.Contains(IdentityComponentKind.SystemProductName))
        {
            return IdentityConfidence.Medium;
        }

        if (present.Contains(IdentityComponentKind.SystemManufacturer)
            && present.Contains(IdentityComponentKind.SystemProductName)
            && present.Contains(IdentityComponentKind.SystemVersion))
        {
            return IdentityConfidence.Low;
        }

        return IdentityConfidence.None;
    }
}
