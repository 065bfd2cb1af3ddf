namespace HG_License_Repair;

/// <summary>
/// Windows activation state read by LicenseRepairEngine.GetCurrentStatus; fields not read stay
/// at their defaults.
/// </summary>
public class LicenseStatus
{
    public string ActivationStatus { get; set; } = "未取得";
    public string Channel          { get; set; } = "未取得";
    public string PartialKey       { get; set; } = "未取得";
    public string Edition          { get; set; } = "未取得";
    public bool   HasOemKey        { get; set; }
    public string OemKeyFull       { get; set; } = "";
    public string OemKeyPartial    { get; set; } = "";

    public bool IsKms => Channel.StartsWith("VOLUME_KMS");
    public bool IsOem => Channel.StartsWith("OEM");

    // A KMS activation is repaired only with the OEM key held in the firmware.
    public bool CanRepair => IsKms && HasOemKey;

    public string StatusDescription =>
        CanRepair ? $"KMS認証（{Channel}）です。BIOSのOEMキーで再認証できます。"
        : IsOem   ? "OEMライセンスで認証されています。修復は不要です。"
        : IsKms   ? "KMS認証ですが、BIOSにOEMキーが見つからないため修復できません。"
        :           "KMS認証ではないため、修復の対象外です。";
}
