/*
 * Declares the LegalApp enum, whose five members identify calling applications.
 */
namespace HG_Legal
{
    // アプリ ID (どのアプリから開かれたかを判別する値)
    public enum LegalApp
    {
        Inspector,
        CpuValidator,
        DriveValidator,
        MemoryValidator,
        LicenseRepair,
    }
}
