// This project's stand-in for LibreHardwareMonitorLib, which is not served here: PawnIO driver
// detection. The driver is a Windows kernel driver that this build cannot load, so it is reported
// as not installed.
using System;

namespace LibreHardwareMonitor.PawnIo;

public static class PawnIo
{
    public static bool IsInstalled => false;

    public static Version? Version => null;
}
