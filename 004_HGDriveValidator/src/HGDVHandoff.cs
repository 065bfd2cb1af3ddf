// The handoff data PelreNix writes for this tool (moved out of MainWindow so it builds on its own).
namespace HG_Drive_Validator
{
    /// <summary>
    /// Shape of the JSON handoff file produced by the inspection tool. Property names must match
    /// that JSON. Zero numbers and empty strings mean the value was not provided. If the field is
    /// absent, DriveLetter defaults to "C".
    /// </summary>
    public class HGDVHandoff
    {
        public long TotalBytes { get; set; }
        public long FreeBytes { get; set; }
        public double BenchReadMBs { get; set; }
        public double BenchWriteMBs { get; set; }
        public long SmartPowerHours { get; set; }
        public long SmartPowerCycles { get; set; }
        public long SmartWriteGB { get; set; }
        public string DriveLetter { get; set; } = "C";
        public string Model { get; set; } = "";
        public string Interface { get; set; } = "";
        public string SmartStatus { get; set; } = "";
    }
}
