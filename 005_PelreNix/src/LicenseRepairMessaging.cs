/*
 * Repair and advisory texts about volume licences, built from a SystemInfo (moved out of the
 * licence window so the non-window code that uses it builds on its own).
 */
using PelreNix.Assessment;

namespace PelreNix
{
    /// <summary>
    /// Builds user-facing text about volume licences and repair from a SystemInfo. The availability
    /// decisions are delegated to HGLicenseRepairLauncher.
    /// </summary>
    internal static class LicenseRepairMessaging
    {
        internal static bool IsEnterpriseVolumeLicense(string? licenseType)
        {
            if (string.IsNullOrWhiteSpace(licenseType))
                return false;

            // Case-insensitive substring matching, unlike the exact matches in ApplyInfo. For
            // example, "OEM + MAK", "Volume (MAK)" and "kms" all return true. Null or whitespace
            // returns false.
            return licenseType.Contains("KMS", StringComparison.OrdinalIgnoreCase)
                || licenseType.Contains("Volume", StringComparison.OrdinalIgnoreCase)
                || licenseType.Contains("MAK", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns one of three texts, checked in order: the plain advisory when no launch entry
        /// applies, a repair-possible note that includes the status, or a not-restorable note.
        /// </summary>
        internal static string GetLaunchNote(SystemInfo? info)
        {
            if (info is null)
                return "";

            if (!HGLicenseRepairLauncher.ShouldShowLaunchEntry(info))
                return GetVolumeOnlyAdvisory(info);

            if (HGLicenseRepairLauncher.IsRepairAvailable(info))
            {
                return "企業向けボリュームライセンスが検出されました。CALRIVAN License Repair で\n"
                     + "BIOSに記録されたOEM/Retailライセンスへ戻せる可能性があります（" + info.LicenseRepairStatus + "）。";
            }

            return "企業向けボリュームライセンスが検出されました。\n"
                 + "BIOSにOEM/Retailライセンスが見つからないため、修復ツールでは復元できません。\n"
                 + "購入元の確認または Microsoft からの OEM/Retail ライセンス購入をご検討ください。";
        }

        internal static string GetVolumeOnlyAdvisory(SystemInfo? info)
        {
            if (info is null || !IsEnterpriseVolumeLicense(info.LicenseType))
                return "";

            // Returned for any type that IsEnterpriseVolumeLicense accepts, whether or not repair
            // is possible.
            return "企業向けボリュームライセンスが検出されました。\n個人向けPCでは購入元に正規のOEM/Retailライセンスか確認することをおすすめします。";
        }

        internal static string GetRepairStatusLine(SystemInfo? info)
        {
            // info! only silences the nullable warning. It is reached only after IsRepairAvailable
            // has returned true for this info.
            if (HGLicenseRepairLauncher.IsRepairAvailable(info))
                return "✔ 修復ツールでBIOS記録のOEM/Retailライセンスへ戻せる可能性があります（" + info!.LicenseRepairStatus + "）";

            return "✕ BIOSにOEM/Retailライセンスが見つからないため修復できません。MicrosoftからOEM/Retailライセンスの購入をご検討ください。";
        }
    }
}
