/*
 * Row shown by the spec comparison window (sale-time value vs. diagnosed value) and the input
 * values it keeps in AppSettings between runs.
 */
using System.Text.Json.Serialization;

namespace PelreNix;

public class SpecCompareItem
{
    public string Label { get; set; } = "";
    public string InputValue { get; set; } = "";
    public string ActualValue { get; set; } = "";
    public string Judgment { get; set; } = "";
    public string Note { get; set; } = "";
}

public class SpecCompareInput
{
    [JsonPropertyName("cpu")] public string Cpu { get; set; } = "";
    [JsonPropertyName("maker")] public string Maker { get; set; } = "";
    [JsonPropertyName("model")] public string Model { get; set; } = "";
    [JsonPropertyName("ram")] public string Ram { get; set; } = "";
    [JsonPropertyName("ramSpec")] public string RamSpec { get; set; } = "";
    [JsonPropertyName("ssd")] public string Ssd { get; set; } = "";
    [JsonPropertyName("os")] public string Os { get; set; } = "";
}
