/*
 * Enumerates five application identifiers, numbered 0 to 4 in declaration order.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace HG_Legal;

public enum LegalApp
{
    Inspector,
    CpuValidator,
    DriveValidator,
    MemoryValidator,
    LicenseRepair,
}
