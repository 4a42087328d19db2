using Xunit;

public class BuildTests
{
    [Fact]
    public void EngineStandInLoads()
    {
        Assert.Equal("UnityEngine", typeof(UnityEngine.Object).Assembly.GetName().Name);
    }
}
