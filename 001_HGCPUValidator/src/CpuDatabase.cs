/*
 * Holds per-vendor lists of CPU generation entries, each identified by family and a model range,
 * plus iGPU keyword and device-ID lookup maps.
 */
using System.Collections.Generic;

namespace HG_CPU_Validator
{
    // CPU データベースの 1 エントリ（family と model 範囲で世代を表す）。
    internal class CpuDbEntry
    {
        public int    family    { get; set; }
        /// <summary>
        /// CpuExpectations compares modelMin alone, so modelMax does not affect expectation lookup.
        /// </summary>
        public int    modelMin  { get; set; }
        public int    modelMax  { get; set; }
        public string name      { get; set; } = "";
        public int    pcieGen   { get; set; }
        public string igpuArch  { get; set; } = "";
    }

    internal class CpuDatabase
    {
        public List<CpuDbEntry> intel { get; set; } = new();
        public List<CpuDbEntry> amd   { get; set; } = new();
        public Dictionary<string, List<string>> igpuKeywords { get; set; } = new();
        public Dictionary<string, string> igpuDeviceIds { get; set; } = new();
    }
}
