/*
 * Exercises the CPU validator end to end and its vendor rules. A launcher call writes a JSON
 * handoff to the temp folder, and the test reads it back, validates it and renders it to HTML. The
 * other tests call the expectation rules directly, and reach the validator's private database load
 * and lookup through reflection. Test parallelization is off for the whole assembly: tests in it
 * share fixed file names in the temp and base folders and a process-wide environment variable,
 * which parallel runs would contend for.
 */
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
        // PelreNix's launcher writes the handoff (then finds no tool beside the tests); it is read as 001's start reads it.
        PelreNix.HGCpuValidatorLauncher.Launch(new PelreNix.SystemInfo { CpuName = "Test CPU 8-Core", CpuCores = "8", CpuThreads = "16", CpuClock = "3.19 GHz",
            CpuOfficialBoostClockMhz = 4600, CpuOfficialDefaultTdpW = 65, CpuOfficialLaunchDisplay = "2017年Q4" });
        // Deserializing into the tool's own handoff type checks that the property names the
        // launcher writes are the ones the tool reads.
        var handoff = JsonSerializer.Deserialize<HG_CPU_Validator.HGCVHandoffData>(File.ReadAllText(Path.Combine(Path.GetTempPath(), "hg_cpu_handoff.json")));
        // The tuple pins the name, the core count 8, the thread count 16 and the reported base
        // clock as they crossed from the launcher's string fields.
        Assert.Equal(("Test CPU 8-Core", 8, 16, "3.19 GHz"), (handoff!.WmiCpuName, handoff.WmiCoreCount, handoff.WmiLogicalCount, handoff.PcReportedBaseClock));

        var result = await new CpuValidator().ValidateAsync(handoff);
        string html = CpuReportGenerator.Generate(result, handoff);

        Assert.NotEmpty(result.Items);
        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains(result.SummaryTitle, html);
        // The 4600 MHz boost must render as 4.60 GHz with the reference label, the 65 W TDP as
        // 65W, and the launch display unchanged, so the report carries the official values from
        // the launch info.
        Assert.All(new[] { "3.19 GHz", "4.60 GHz（参考・公称）", "65W", "2017年Q4" }, v => Assert.Contains(v, html));
    }

    [Fact]
    public void VendorRules_PassKnownPairs_AndFlagMismatches()
    {
        // Family 0x19 is accepted for this vendor string and family 6 is not; the brand check
        // rejects a brand string of the other vendor.
        Assert.True(CpuExpectations.IsVendorFamilyConsistent("AuthenticAMD", 0x19));
        Assert.False(CpuExpectations.IsVendorFamilyConsistent("AuthenticAMD", 6));
        Assert.True(CpuExpectations.IsBrandVendorConsistent("GenuineIntel", "Intel(R) Core(TM) i7-12700K"));
        Assert.False(CpuExpectations.IsBrandVendorConsistent("GenuineIntel", "AMD Ryzen 7 7700X 8-Core Processor"));
    }

    [Fact]
    public void Zen5Entry_ExpectsAvx512()
    {
        var zen5 = new CpuDbEntry { family = 0x1A, name = "Granite Ridge (Ryzen 9000, Zen 5)" };

        // Assert.True on a bool? fails on null, so a null Resolve result fails here as well as a
        // false expectation.
        Assert.True(CpuExpectations.Resolve(zen5, "AuthenticAMD")?.ExpectAvx512);
    }

    [Fact]
    public void ShippedDatabase_FindsEntry_WithExpectation()
    {
        var validator = new CpuValidator();
        // LoadDatabase must run before LookupDb. Both are private, so a rename makes GetMethod
        // return null and the null-forgiving call throws a NullReferenceException.
        typeof(CpuValidator).GetMethod("LoadDatabase", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(validator, null);
        var raw = new CpuRawData { VendorString = "GenuineIntel", Family = 6, Model = 151 };

        var entry = (CpuDbEntry?)typeof(CpuValidator).GetMethod("LookupDb", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(validator, new object[] { raw });

        Assert.NotNull(entry);
        // The entry found for family 6, model 151 must resolve to expectations that include a
        // cache spec.
        Assert.True(CpuExpectations.Resolve(entry!, raw.VendorString)?.HasCacheSpec);
    }
}
