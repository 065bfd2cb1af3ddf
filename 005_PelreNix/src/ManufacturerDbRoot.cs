/*
 * JSON shapes read by OfficialSpecLookupService: the maker database (aliases and site search
 * templates, OfficialSpecManufacturerDB.json) and the NVMe/SATA phrase lists
 * (NvmeDetectionPatterns.json).
 */
namespace PelreNix;

public class ManufacturerDbRoot
{
    public List<ManufacturerEntry> Manufacturers { get; set; } = new();
}

public class ManufacturerEntry
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public List<string>? Aliases { get; set; }
    public List<ManufacturerSite>? Sites { get; set; }
}

/// <summary>SiteSearchUrlTemplate holds a {model} placeholder; only Verified sites are searched.</summary>
public class ManufacturerSite
{
    public string Region { get; set; } = "";
    public string OfficialDomain { get; set; } = "";
    public string? SiteSearchUrlTemplate { get; set; }
    public bool Verified { get; set; }
}

public class NvmePatternsRoot
{
    public List<string>? NvmeCapablePatterns { get; set; }
    public List<string>? SataOnlyPatterns { get; set; }
}
