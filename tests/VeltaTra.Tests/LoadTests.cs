using System.Linq;
using Xunit;

namespace VeltaTra.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_connects_and_serves_then_unload_disconnects_and_stops()
        {
            var host = new PluginHost();
            try
            {
                Assert.Single(host.Loyalty.Connects);
                Assert.Equal(host.Loyalty.Key, PluginContext.PluginConfig.Key);
                Assert.Equal(host.Pos.Port, PluginContext.PosConfig.Port);
                Assert.Equal("pos-user", PluginContext.PosConfig.Login);
                Assert.True(PluginHost.WebServerAnswers());
            }
            finally
            {
                host.Dispose();
            }

            Assert.Single(host.Loyalty.Disconnects);
            Assert.False(PluginHost.WebServerAnswers());
            Assert.Equal("INFO Plugin stopped.", host.Terminal.LogLines.Last());
        }
    }
}
