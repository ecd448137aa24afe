using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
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
                // The key and the POS port and login arrive only through the loyalty connect,
                // since the registry holds just the server and the token.
                Assert.Equal(host.Loyalty.Key, PluginContext.PluginConfig.Key);
                Assert.Equal(host.Pos.Port, PluginContext.PosConfig.Port);
                Assert.Equal("pos-user", PluginContext.PosConfig.Login);
                Assert.True(PluginHost.WebServerAnswers());
            }
            finally
            {
                // Disposed in finally so that a failed assertion does not leave the web server
                // running for the next test.
                host.Dispose();
            }

            Assert.Single(host.Loyalty.Disconnects);
            Assert.False(PluginHost.WebServerAnswers());
            // The stop line must be the last one logged, after everything disposal writes.
            Assert.Equal("INFO Plugin stopped.", host.Terminal.LogLines.Last());
        }

        [Fact]
        public void Load_finishes_while_the_loyalty_service_is_unreachable()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IikoPluginUpdater"))
            {
                key.SetValue("server", $"http://127.0.0.1:{PluginHost.FreePort()}/");
                key.SetValue("token", PluginHost.Token);
            }
            var terminal = PluginHost.NewTerminal(global::Terminal.Program.LoadData("terminal.json"));
            // Clears the plugin's static module state left by earlier hosts before the new
            // EntryPoint is built.
            PluginContext.ResetModule();

            // Run on a task so that a load that hangs turns into a timed-out assertion instead of
            // a stuck test run.
            var load = Task.Run(() => new global::Plugin.EntryPoint());

            Assert.True(load.Wait(TimeSpan.FromSeconds(30)));
            load.Result.Dispose();
            Assert.Equal("INFO Plugin stopped.", terminal.LogLines.Last());
        }
    }
}
