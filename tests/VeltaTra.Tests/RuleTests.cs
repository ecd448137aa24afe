/*
 * Checks single pieces of the plugin outside a full load. It covers the on-disk order cache, query
 * parsing, the config file helper, the orders clients, the REST retry helper, credential
 * decryption and the log sink's level mapping. Some tests start a WebSocketSharp HttpServer on a
 * free loopback port as a one-off server. Tests that need the API context first create an
 * in-memory terminal with empty data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Awesome.Iiko.Cache;
using Awesome.Iiko.EvbeNor.Clients;
using Awesome.Iiko.EvbeNor.Helpers;
using Awesome.Iiko.EvbeNor.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using Plugin.LogEventSinks;
using QuaneFen.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog.Events;
using Serilog.Parsing;
using VeltaTra.App.Extensions;
using VeltaTra.App.Helpers.Config;
using VeltaTra.App.Models;
using VeltaTra.App.WebServer.OldEngine;
using WebSocketSharp.Server;
using Xunit;

namespace VeltaTra.Tests
{
    public class CacheTests
    {
        /// <summary>
        /// A unique folder per test instance, so no test sees another test's entries.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "veltatra-tests", Guid.NewGuid().ToString("N"));

        private ICache<OrderForSendingToEvbeNor> NewCache(TimeSpan cleanInterval) =>
            new CacheBuilder().SetFolderPath(_folder).SetRegionName("Orders").SetCleanInterval(cleanInterval).GetCache<OrderForSendingToEvbeNor>();

        [Fact]
        public void Entries_persist_for_a_new_cache_on_the_same_folder_until_removed()
        {
            // Written through one instance and read through a new one on the same folder, which
            // proves the entry is stored on disk.
            NewCache(TimeSpan.FromDays(2)).Set("a", new OrderForSendingToEvbeNor { GuestPhone = "79001112233", Revision = 3 });

            var cache = NewCache(TimeSpan.FromDays(2));
            Assert.Equal(3, cache.Get("a").Revision);
            cache.Remove("a");

            // Removal must reach the disk as well, so that a fresh instance neither finds the
            // entry nor lists it.
            Assert.Null(NewCache(TimeSpan.FromDays(2)).Get("a"));
            Assert.Empty(NewCache(TimeSpan.FromDays(2)).GetAll());
        }

        [Fact]
        public void Entries_older_than_the_clean_interval_are_dropped()
        {
            // With a 50 ms clean interval, the 200 ms sleep leaves the entry well past its age
            // limit.
            var cache = NewCache(TimeSpan.FromMilliseconds(50));
            cache.Set("a", new OrderForSendingToEvbeNor());
            System.Threading.Thread.Sleep(200);

            Assert.Empty(cache.GetAll());
        }
    }

    public class RequestParamsTests
    {
        [Fact]
        public void Parses_typed_values_keeps_plus_and_gives_defaults()
        {
            var id = Guid.NewGuid();
            // %2B decodes to +, giving a +03:00 offset. In the guest value, the raw + has to stay
            // a plus while %2F turns into a slash.
            var request = RequestParams.Parse($"/orders?orderId={id}&isClosed=1&dateFrom=2026-12-01T10:00:00%2B03:00&guest=ab+c%2Fd=&bad=x");

            Assert.Equal("/orders", request.route);
            Assert.Equal(id, request.GetParam<Guid>("orderId", Guid.Empty));
            Assert.Equal(1, request.GetParam<int>("isClosed", 0));
            Assert.Equal(new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.FromHours(3)), request.GetParam<DateTimeOffset>("dateFrom", DateTimeOffset.MinValue));
            // The plus is kept as a plus, not turned into a space.
            Assert.Equal("ab+c/d=", request.GetParam<string>("guest", null));
            // A value that cannot be parsed as the type gives the default, as does a missing key.
            Assert.Equal(-1, request.GetParam<int>("bad", -1));
            Assert.Null(request.GetParam<string>("key", null));
        }
    }

    public class EvbeNorConfigHelperTests
    {
        public EvbeNorConfigHelperTests()
        {
            // Gives the API a terminal with a configs directory, then resets the plugin module.
            // The registry gets only a token here.
            PluginHost.NewTerminal(new TerminalData());
            PluginContext.ResetModule();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IikoPluginUpdater"))
            {
                key.SetValue("token", "registry-token");
            }
        }

        /// <summary>
        /// The config file sits in the terminal's configs directory, which is unique to each
        /// terminal.
        /// </summary>
        private static string ConfigPath => Path.Combine(Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(), "bit_plugin_config.xml");

        [Fact]
        public void Without_a_file_the_registry_token_and_the_release_server_are_written()
        {
            // With no file present, the token comes from the registry and the file is written with
            // it.
            var config = EvbeNorConfigHelper.Load("prod");

            Assert.Equal("registry-token", config.Token);
            Assert.Equal(EvbeNorConfigHelper.ProdServer, config.Server);
            Assert.Contains("registry-token", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void A_configs_folder_file_keeps_its_token_and_gets_the_release_server()
        {
            // An existing file's token must win over the registry token.
            File.WriteAllText(ConfigPath, new EvbeNorConfig { Token = "file-token", Server = "http://old" }.ToXml());

            // For "Dev", the server differs from ProdServer and overwrites the old server in the
            // file.
            var config = EvbeNorConfigHelper.Load("Dev");

            Assert.Equal("file-token", config.Token);
            Assert.NotEqual(EvbeNorConfigHelper.ProdServer, config.Server);
            Assert.DoesNotContain("http://old", File.ReadAllText(ConfigPath));
        }
    }

    public class OrdersClientTests
    {
        /// <summary>
        /// Both refusal tests expect an error before any request is made, so no server is started
        /// for them.
        /// </summary>
        private readonly OrdersClient _client = new OrdersClient(null, new EvbeNorSettings { BaseUri = new Uri("http://127.0.0.1:9/"), AuthToken = "t" });

        [Fact]
        public void SetBonusLimit_refuses_a_zero_sum_and_an_open_order_before_asking()
        {
            Assert.Equal("Max sum must be greater than zero", _client.SetBonusLimit(Guid.NewGuid(), OrderStatus.Bill, 0m).Errors.Single());
            Assert.Equal("Order status must be 'Closed' or 'Bill'.", _client.SetBonusLimit(Guid.NewGuid(), OrderStatus.New, 10m).Errors.Single());
        }

        [Fact]
        public void SetOrder_keeps_a_success_whose_answer_repeats_a_header()
        {
            var server = new HttpServer(IPAddress.Loopback, PluginHost.FreePort());
            server.OnPost += (sender, e) =>
            {
                // Two cookies make the answer carry the Set-Cookie header twice.
                e.Response.AppendCookie(new WebSocketSharp.Net.Cookie("a", "1"));
                e.Response.AppendCookie(new WebSocketSharp.Net.Cookie("b", "2"));
                e.Response.ContentType = "application/json";
                WebSocketSharp.Ext.WriteContent(e.Response, System.Text.Encoding.UTF8.GetBytes("{\"success\":true}"));
            };
            server.Start();
            try
            {
                var client = new OrdersClient(null, new EvbeNorSettings { BaseUri = new Uri($"http://127.0.0.1:{server.Port}/"), AuthToken = "t" });

                Assert.True(client.SetOrder("{}").IsSuccess);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SetOrders_refuses_more_than_99_orders()
        {
            // 100 orders, one more than the limit in the test name.
            var orders = Enumerable.Range(0, 100).Select(i => new Order { Id = Guid.NewGuid() });

            Assert.Throws<ArgumentException>(() => _client.SetOrders(orders, null));
        }
    }

    public class QuaneFenTests
    {
        private class FlakyServer : HttpServer
        {
            public int Calls;

            public FlakyServer(int port) : base(IPAddress.Loopback, port)
            {
                OnPost += (sender, e) =>
                {
                    Calls++;
                    // The first two calls get 500 with an empty object, and the third gets
                    // success.
                    e.Response.StatusCode = Calls < 3 ? 500 : 200;
                    e.Response.ContentType = "application/json";
                    WebSocketSharp.Ext.WriteContent(e.Response, System.Text.Encoding.UTF8.GetBytes(Calls < 3 ? "{}" : "{\"success\":true}"));
                };
            }
        }

        [Fact]
        public void SafeExecute_retries_until_the_answer_is_a_success()
        {
            var server = new FlakyServer(PluginHost.FreePort());
            server.Start();
            try
            {
                var client = new RestClient($"http://127.0.0.1:{server.Port}/");
                client.UseNewtonsoftJson();
                // sleepSeconds 0 keeps the retries from waiting. With 5 allowed, the call must
                // stop at the first success, which is the third call.
                var response = client.SafeExecute<QuaneFen.Models.ConnectResponse>(new RestRequest("connect", Method.Post), Serilog.Core.Logger.None, retryCount: 5, sleepSeconds: 0);

                Assert.True(response.Data.IsSuccess);
                Assert.Equal(3, server.Calls);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SetOrders_reports_an_unreachable_service_as_an_error()
        {
            var client = new QuaneFen.Clients.OrdersClient(Serilog.Core.Logger.None, new QuaneFen.Models.EvbeNorSettings { BaseUri = new Uri("http://127.0.0.1:9/"), AuthToken = "t" });

            // An unreachable service must come back as errors in the result, not as an exception.
            Assert.NotEmpty(client.SetOrders(new Order[0], null).Errors);
        }
    }

    public class CredentialsTests
    {
        /// <summary>
        /// Two parts split at the colon. The tests pass them to Encrypt in the same order the code
        /// under test uses.
        /// </summary>
        private const string Key = "0123456789abcdef0123456789abcdef:fedcba9876543210";
        private static readonly string Encrypted = Cryptography.Encrypt("{\"login\":\"pos-user\",\"password\":\"secret\"}", Key.Split(':')[0], Key.Split(':')[1]);

        [Fact]
        public void ConnectResponse_opens_credentials_with_its_key_and_gives_null_without_colon()
        {
            Assert.Equal("secret", new ConnectResponse { Key = Key, CredentialsString = Encrypted }.Credentials.Password);
            // Without a colon the key cannot be split, and the result must be null rather than an
            // exception.
            Assert.Null(new ConnectResponse { Key = Key.Replace(":", ""), CredentialsString = Encrypted }.Credentials);
        }

        [Fact]
        public void PosConfig_opens_credentials_with_the_plugin_key_gives_null_without_colon_and_goes_through_json()
        {
            PluginContext.ResetModule();
            var pluginConfig = new PluginConfig { Key = Key };
            // PosConfig resolves the plugin key through the kernel when it is read, so changing
            // pluginConfig.Key later changes the result.
            PluginContext.Kernel.Bind<IPluginConfig>().ToMethod(context => pluginConfig);
            var posConfig = new PosConfig { CredentialsString = Encrypted };

            Assert.Equal("pos-user", posConfig.Login);
            pluginConfig.Key = Key.Replace(":", "");
            Assert.Null(posConfig.Credentials);
            // Port must survive a JSON round trip.
            Assert.Equal(5081, JsonConvert.DeserializeObject<PosConfig>(JsonConvert.SerializeObject(new PosConfig { Port = 5081 })).Port);
        }
    }

    public class IikoSinkTests
    {
        [Fact]
        public void Error_and_fatal_keep_the_error_level_and_exception_information_is_info_the_rest_warn()
        {
            var terminal = PluginHost.NewTerminal(new TerminalData());
            // The sink writes to the terminal created just above.
            var sink = new IikoSink(null);
            foreach (var level in new[] { LogEventLevel.Error, LogEventLevel.Information, LogEventLevel.Fatal, LogEventLevel.Debug })
            {
                sink.Emit(new LogEvent(DateTimeOffset.Now, level, level == LogEventLevel.Error ? new InvalidOperationException("boom") : null,
                    new MessageTemplateParser().Parse(level.ToString()), Enumerable.Empty<LogEventProperty>()));
            }

            // Only the Error event carries an exception, which is written after the message on a
            // new line.
            Assert.Contains(terminal.LogLines, line => line.StartsWith("ERROR Error" + Environment.NewLine + "System.InvalidOperationException: boom"));
            Assert.Contains("INFO Information", terminal.LogLines);
            Assert.Contains("ERROR Fatal", terminal.LogLines);
            // Error and Fatal stay at ERROR, Information is written as INFO, and Debug is raised
            // to WARN.
            Assert.Contains("WARN Debug", terminal.LogLines);
        }
    }
}
