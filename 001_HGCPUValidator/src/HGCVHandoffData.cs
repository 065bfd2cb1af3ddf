/*
 * Plain settable container for WMI-reported core and thread counts, clock, CPU name and integrated
 * GPU name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HG_CPU_Validator;

/// <summary>
/// WMI 照合結果のハンドオフデータ。
/// </summary>
public class HGCVHandoffData
{
    public int WmiCoreCount { get; set; }
    public int WmiLogicalCount { get; set; }
    /// <summary>WMI が報告したクロック（MHz）。</summary>
    public uint WmiClockMHz { get; set; }
    public string WmiCpuName { get; set; } = "";
    public string WmiIGpuName { get; set; } = "";
}
