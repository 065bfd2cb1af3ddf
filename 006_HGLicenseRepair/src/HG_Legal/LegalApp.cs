/*
 * Names each application that can ask for the shared legal dialog.
 */
namespace HG_Legal;

public enum LegalApp { Inspector, CpuValidator, DriveValidator, MemoryValidator, LicenseRepair }
