namespace HG_License_Repair;

/// <summary>
/// One step of LicenseRepairEngine.ExecuteRepair and its result.
/// </summary>
public class RepairStep
{
    public int    StepNumber    { get; set; }
    public string Title         { get; set; } = "";
    public string Description   { get; set; } = "";
    public string Command       { get; set; } = "";
    public bool   Success       { get; set; }
    public string ResultMessage { get; set; } = "";
}
