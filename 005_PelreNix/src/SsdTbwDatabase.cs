/*
 * JSON-bound types for the TBW database, holding model entries and a capacity-keyed estimate map,
 * plus the result type that a lookup returns.
 */
using System.Text.Json.Serialization;

namespace PelreNix;

internal sealed class SsdTbwDatabase
{
    [JsonPropertyName("entries")]
    public List<SsdTbwDbEntry> Entries { get; set; } = new();

    [JsonPropertyName("estimateByCapacityGb")]
    public Dictionary<string, int> EstimateByCapacityGb { get; set; } = new();
}

internal sealed class SsdTbwDbEntry
{
    [JsonPropertyName("pattern")]
    public string Pattern { get; set; } = "";

    [JsonPropertyName("capacityGb")]
    public int CapacityGb { get; set; }

    [JsonPropertyName("tbwTb")]
    public int TbwTb { get; set; }

    [JsonPropertyName("note")]
    public string? Note { get; set; }
}

public sealed class SsdTbwLookupResult
{
    public double TbwTb { get; init; }
    public string? MatchedNote { get; init; }
    public string Source { get; init; } = "";

    /// <summary>
    /// Only the "推定" source marks an estimate, while SsdHealthHelper treats only "公称" as a nominal
    /// rating.
    /// </summary>
    public bool IsEstimate => Source == "推定";
}
