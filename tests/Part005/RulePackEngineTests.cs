/*
 * Loads the rule packs shipped in the Rules folder beside the tests. One test checks a laptop rule
 * against two battery retention values; the other checks that every pack the selection policy
 * enables for all PC types is loaded with rules.
 */
using PelreNix;
using Xunit;

namespace PelreNix.Tests.Part005;

public class RulePackEngineTests
{
    [Fact]
    public void ShippedLaptopPack_FlagsWornBattery_AndSkipsHealthyOne()
    {
        var engine = new RulePackEngine();
        engine.LoadPacks(Path.Combine(AppContext.BaseDirectory, "Rules"));
        Assert.Empty(engine.LoadErrors);

        var worn = new SystemInfo();
        // Retention 55 trips LAP-BATTERY and 95 does not, so the rule's threshold lies between
        // them.
        worn.Battery.RetentionPercent = 55;
        Assert.Contains(engine.Evaluate(worn).Flags, r => r.RuleId == "LAP-BATTERY");

        var healthy = new SystemInfo();
        healthy.Battery.RetentionPercent = 95;
        Assert.DoesNotContain(engine.Evaluate(healthy).Flags, r => r.RuleId == "LAP-BATTERY");
    }

    [Fact]
    public void ShippedPacks_LoadEveryPackTheSelectionPolicyEnables()
    {
        var engine = new RulePackEngine();
        engine.LoadPacks(Path.Combine(AppContext.BaseDirectory, "Rules"));
        Assert.Empty(engine.LoadErrors);

        var profile = new DiagnosticProfile { Mode = DiagnosticMode.Detailed };
        RulePackSelectionPolicy.ApplyEnabledPacks(profile, PcType.MiniPc | PcType.Laptop | PcType.Gaming
            | PcType.Desktop | PcType.Business | PcType.UsedPc);
        // With every PcType flag set in Detailed mode, the policy enables seven packs, and each
        // must exist among the loaded packs by name with at least one rule.
        Assert.Equal(7, profile.EnabledPacks.Count);
        Assert.All(profile.EnabledPacks, name => Assert.Contains(engine.Packs, p => p.Name == name && p.Rules.Count > 0));
    }
}
