using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaTra.Tests
{
    /// <summary>
    /// Does what the terminal does for the plugin: the in-memory terminal from the host's data
    /// file, the servers' stand-ins on free loopback ports, the registry pointing at them, and
    /// Plugin.EntryPoint.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        public const string Token = "test-token";
        public static readonly Guid WalletId = Guid.NewGuid();
        public static readonly Guid DepositWalletId = Guid.NewGuid();

        public PluginHost()
        {
            Pos = new PosServer(FreePort(), "pos-user", "pos-password");
            // These balances, 420 and 1000, are the limits the job tests expect back.
            Pos.Wallets[WalletId] = 420m;
            Pos.Wallets[DepositWalletId] = 1000m;
            Pos.Start();
            // Gets its own free port and hands out the POS address, port and credentials set
            // below.
            Loyalty = new LoyaltyServer(FreePort(), Token)
            {
                PosAddress = "127.0.0.1",
                PosPort = Pos.Port,
                PosLogin = "pos-user",
                PosPassword = "pos-password",
                WalletId = WalletId,
                DepositWalletId = DepositWalletId
            };
            Loyalty.Start();

            // LoadTests and the config helper tests write the same key, so whichever test runs
            // last decides its values.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IikoPluginUpdater"))
            {
                key.SetValue("server", $"http://127.0.0.1:{Loyalty.Port}/");
                key.SetValue("token", Token);
            }

            // Kept as a property so tests can change the payment types and put them back.
            Data = global::Terminal.Program.LoadData("terminal.json");
            Terminal = NewTerminal(Data);
            // Resets the plugin's static state so that the new EntryPoint does not reuse bindings
            // from a disposed one.
            PluginContext.ResetModule();
            Plugin = new global::Plugin.EntryPoint();
        }

        public LoyaltyServer Loyalty { get; }
        public PosServer Pos { get; }
        public TerminalData Data { get; }
        public InMemoryTerminal Terminal { get; }
        public global::Plugin.EntryPoint Plugin { get; }

        public static InMemoryTerminal NewTerminal(TerminalData data)
        {
            // Each terminal gets its own temp folder, so configs and caches from earlier terminals
            // are not seen.
            var terminal = new InMemoryTerminal(data, Path.Combine(Path.GetTempPath(), "veltatra-tests", Guid.NewGuid().ToString("N")));
            // Sets the API's global context, so the terminal created last is the one the plugin
            // talks to.
            Resto.Front.Api.PluginContext.Initialize(terminal);
            return terminal;
        }

        /// <summary>
        /// A request to the plugin's web server; the status and the JSON body.
        /// </summary>
        public static (HttpStatusCode Status, JToken Body) Get(string pathAndQuery)
        {
            using (var client = new HttpClient())
            {
                // The plugin's web server listens on this fixed loopback port, not on a FreePort
                // one. If nothing answers, .Result throws an AggregateException.
                var response = client.GetAsync("http://127.0.0.1:9002" + pathAndQuery).Result;
                // Every answer body is parsed as JSON, including error answers, so a body that is
                // not JSON fails the test.
                return (response.StatusCode, JToken.Parse(response.Content.ReadAsStringAsync().Result));
            }
        }

        public static bool WebServerAnswers()
        {
            try
            {
                return Get("/v1/ping?token=" + Token).Status == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 25)
        {
            // Polls every 200 ms and fails through the assertion once the deadline has passed with
            // the condition still false.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Timed out waiting.");
                Thread.Sleep(200);
            }
        }

        public bool TerminalLogHas(string text)
        {
            // Locked because the plugin's threads append to the list while the test reads it.
            lock (Terminal.LogLines)
            {
                return Terminal.LogLines.Any(line => line.Contains(text));
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port. The listener is stopped at
            // once so the caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Plugin.Dispose();
            Loyalty.Dispose();
            Pos.Dispose();
        }
    }
}
