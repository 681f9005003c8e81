using Host;
using NarutoSageMod;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("host")]
public class StartTests
{
    [Fact]
    public void HostLoadsThePluginAndItsAwakeRuns()
    {
        var driver = Driver.Load(typeof(NarutoSagePlugin));
        Assert.Same(driver.plugin, NarutoSagePlugin.instance);
        driver.Step(1f);
    }
}
