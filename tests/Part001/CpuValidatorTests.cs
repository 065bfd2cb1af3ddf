using System.Reflection;
using System.Text.Json;
using HG_CPU_Validator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelreNix.Tests.Part001;

public class CpuValidatorTests
{
    [Fact]
    public async Task Handoff_IsValidated_AndReportedAsHtml()
    {
        string json = "{\"WmiCoreCount\":8,\"WmiLogicalCount\":16,\"WmiClockMHz\":3600,\"WmiCpuName\":\"Test CPU 8-Core\",\"PcReportedBaseClock\":\"3.60 GHz\"}";
        var handoff = JsonSerializer.Deserialize<HG_CPU_Validator.HGCVHandoffData>(json);

        var result = await new CpuValidator().ValidateAsync(handoff);
        string html = CpuReportGenerator.Generate(result);

        Assert.NotEmpty(result.Items);
        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains(result.SummaryTitle, html);
    }

    [Fact]
    public void VendorRules_PassKnownPairs_AndFlagMismatches()
    {
        Assert.True(CpuExpectations.IsVendorFamilyConsistent("AuthenticAMD", 0x19));
        Assert.False(CpuExpectations.IsVendorFamilyConsistent("AuthenticAMD", 6));
        Assert.True(CpuExpectations.IsBrandVendorConsistent("GenuineIntel", "Intel(R) Core(TM) i7-12700K"));
        Assert.False(CpuExpectations.IsBrandVendorConsistent("GenuineIntel", "AMD Ryzen 7 7700X 8-Core Processor"));
    }

    [Fact]
    public void ShippedDatabase_FindsEntry_WithExpectation()
    {
        var validator = new CpuValidator();
        typeof(CpuValidator).GetMethod("LoadDatabase", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(validator, null);
        var raw = new CpuRawData { VendorString = "GenuineIntel", Family = 6, Model = 151 };

        var entry = (CpuDbEntry?)typeof(CpuValidator).GetMethod("LookupDb", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(validator, new object[] { raw });

        Assert.NotNull(entry);
        Assert.True(CpuExpectations.Resolve(entry!, raw.VendorString)?.HasCacheSpec);
    }
}
