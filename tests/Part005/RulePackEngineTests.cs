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
        worn.Battery.RetentionPercent = 55;
        Assert.Contains(engine.Evaluate(worn).Flags, r => r.RuleId == "LAP-BATTERY");

        var healthy = new SystemInfo();
        healthy.Battery.RetentionPercent = 95;
        Assert.DoesNotContain(engine.Evaluate(healthy).Flags, r => r.RuleId == "LAP-BATTERY");
    }
}
