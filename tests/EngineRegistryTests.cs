using System.Reflection;
using FileServer;
using Xunit;

namespace Tests
{
    public class EngineRegistryTests
    {
        // A site registered as Add leaves it (count 1, one entry): once DisposeAll has emptied
        // the registry, ResolveHost finds no host instead of indexing the empty list.
        [Fact]
        public void DisposeAllLeavesNoHostToResolve()
        {
            EngineRegistry.Hosts().Add(null);
            typeof(EngineRegistry).GetField("engineCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);

            EngineRegistry.DisposeAll();

            Assert.Null(EngineRegistry.ResolveHost(1, null, "/", 80, 0x0100007f));
        }
    }
}
