/*
 * Turns licence data from a system snapshot and an optional rule-pack evaluation into extra
 * License items for the assessment card. The items are split into ones that need confirmation and
 * informational ones. Sources are tried in a fixed order, and the first that applies ends the
 * search: a rule-pack License flag, then an enterprise volume licence, then any other unusual
 * licence type that is not activated. ShouldShowCardWarn reduces all of this to whether any
 * confirmation item exists.
 */
namespace PelreNix.Assessment;

/// <summary>
/// Bridges license snapshot fields into the unified assessment policy (supplemental UI items).
/// </summary>
internal static class LicenseAssessmentPresenter
{
    /// <summary>
    /// Informational items, such as the note for an activated volume licence, never raise the
    /// warning.
    /// </summary>
    internal static bool ShouldShowCardWarn(SystemInfo info, RulePackEvaluation? eval)
    {
        var (confirmations, _) = CollectSupplementalItems(info, eval);
        return confirmations.Count > 0;
    }

    /// <summary>
    /// Enterprise volume license guidance.
    /// </summary>
    internal const string EnterpriseVolumeCode = "license.enterprise_volume";

    /// <summary>
    /// Non-enterprise license types that still need manual verification.
    /// </summary>
    internal const string NonStandardUnverifiedCode = "license.nonstandard_unverified";

    /// <summary>
    /// Builds fresh lists on each call, and a null info throws before any work is done.
    /// </summary>
    internal static (IReadOnlyList<HardwareAssessmentItem> Confirmations, IReadOnlyList<HardwareAssessmentItem> Informational)
        CollectSupplementalItems(SystemInfo info, RulePackEvaluation? eval)
    {
        ArgumentNullException.ThrowIfNull(info);

        var confirmations = new List<HardwareAssessmentItem>();
        var informational = new List<HardwareAssessmentItem>();

        // A rule-pack flag wins outright: once one is found, no enterprise or licence-type items
        // are added even if they would apply.
        if (TryAddRulePackLicenseConfirmation(eval, confirmations))
        {
            return (confirmations, informational);
        }

        // This branch returns even when no note is produced, so a volume licence never reaches the
        // licence-type check below.
        if (LicenseRepairMessaging.IsEnterpriseVolumeLicense(info.LicenseType))
        {
            // The note depends on whether the repair launcher entry should be offered, and a blank
            // note adds no item at all.
            var enterpriseNote = HGLicenseRepairLauncher.ShouldShowLaunchEntry(info)
                ? LicenseRepairMessaging.GetLaunchNote(info)
                : LicenseRepairMessaging.GetVolumeOnlyAdvisory(info);

            if (!string.IsNullOrWhiteSpace(enterpriseNote))
            {
                var item = new HardwareAssessmentItem
                {
                    Code = EnterpriseVolumeCode,
                    Category = AssessmentItemCategory.License,
                    Title = "企業向けライセンス",
                    Description = enterpriseNote.Trim(),
                    DisplayOrder = 45
                };

                // Activated volume licences are only informational; otherwise the same content
                // becomes a Medium-severity confirmation.
                if (IsLicenseAuthenticated(info))
                {
                    informational.Add(item);
                }
                else
                {
                    // VOLUME without activation needs manual action — same display as RulePack flag (review color)
                    confirmations.Add(new HardwareAssessmentItem
                    {
                        Code = item.Code,
                        Category = item.Category,
                        Title = item.Title,
                        Description = item.Description,
                        DisplayOrder = item.DisplayOrder,
                        Severity = AssessmentItemSeverity.Medium
                    });
                }
            }

            return (confirmations, informational);
        }

        // Type "OEM" or "Retail" adds nothing, while any other non-blank type not equal to "未取得"
        // adds a confirmation unless the status is exactly "認証済み".
        if (IsNonStandardRetailLicense(info.LicenseType) && !IsLicenseAuthenticated(info))
        {
            confirmations.Add(new HardwareAssessmentItem
            {
                Code = NonStandardUnverifiedCode,
                Category = AssessmentItemCategory.License,
                Title = "ライセンス種別",
                Description = $"ライセンス種別が {info.LicenseType} です。Windows の認証状態を確認してください。",
                DisplayOrder = 45,
                Severity = AssessmentItemSeverity.Medium
            });
        }

        return (confirmations, informational);
    }

    /// <summary>
    /// Adds at most one item. It comes from the first result whose category is License in any
    /// letter case and whose first flag action carries a non-blank message, and results without
    /// such a message are skipped.
    /// </summary>
    private static bool TryAddRulePackLicenseConfirmation(
        RulePackEvaluation? eval,
        List<HardwareAssessmentItem> confirmations)
    {
        if (eval == null)
        {
            return false;
        }

        foreach (var r in eval.Results)
        {
            if (!r.Category.Equals("License", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var msg = r.Actions.FirstOrDefault(a => a.Type == "flag")?.Message;
            if (string.IsNullOrWhiteSpace(msg))
            {
                continue;
            }

            // DisplayOrder 40 places this item ahead of the other licence items, which use 45,
            // once sorted by ToUiModels.
            confirmations.Add(new HardwareAssessmentItem
            {
                Code = $"license.rulepack.{r.RuleId}",
                Category = AssessmentItemCategory.License,
                Title = "ライセンス",
                Description = RulePackDisplayMessageNormalizer.Normalize(msg),
                DisplayOrder = 40,
                Severity = AssessmentItemSeverity.Medium
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Comparisons are exact and case-sensitive, so "oem" in other casing counts as non-standard.
    /// </summary>
    private static bool IsNonStandardRetailLicense(string licenseType)
    {
        if (string.IsNullOrWhiteSpace(licenseType))
        {
            return false;
        }

        return licenseType != "OEM"
               && licenseType != "Retail"
               && licenseType != "未取得";
    }

    /// <summary>
    /// Only an exact ordinal match counts; any other status text, including null, is treated as not
    /// activated.
    /// </summary>
    private static bool IsLicenseAuthenticated(SystemInfo info)
    {
        return string.Equals(info.LicenseStatus, "認証済み", StringComparison.Ordinal);
    }
}
