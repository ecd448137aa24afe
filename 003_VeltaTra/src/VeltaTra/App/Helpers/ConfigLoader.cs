/*
 * Builds the plugin's configuration objects from values read through PluginContext.Registry, using
 * fixed defaults where a value is absent or malformed. Each loader is independent and returns a
 * new object, so the registry is read again on every call. EvbeNorConfigLoad picks the server URL.
 * PluginConfigLoad and WebServerConfigLoad parse boolean flags that fall back to false on bad
 * text. PosConfigLoad returns an empty PosConfig without reading anything.
 */
using VeltaTra.App.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace VeltaTra.App.Helpers
{
    public static class ConfigLoader
    {
        private const string DevServer = "https://api.dev.evbenor.ru";
        private const string ReleaseType = "dev";

        /// <summary>
        /// The server is the production host unless releaseType matches "dev", ignoring case; the
        /// registry value "server", when present, replaces it with its port kept.
        /// </summary>
        public static IEvbeNorConfig EvbeNorConfigLoad(string releaseType)
        {
            var server = "https://api.evbenor.ru";
            var token = PluginContext.Registry.ReadRegistryValue("token", string.Empty);

            // releaseType must not be null, since Equals is called on it.
            if (releaseType.Equals(ReleaseType, StringComparison.OrdinalIgnoreCase))
            {
                server = DevServer;
            }
            var configuredServer = PluginContext.Registry.ReadRegistryValue("server", string.Empty);
            var uri = new Uri(server);
            server = string.IsNullOrWhiteSpace(configuredServer)
                ? new UriBuilder(uri.Scheme, uri.Host).Uri.AbsoluteUri
                : new Uri(configuredServer).AbsoluteUri;
            return new EvbeNorConfig
            {
                Server = server,
                Token = token
            };
        }

        public static IPluginConfig PluginConfigLoad()
        {
            bool isSuccess;
            try
            {
                // bool.Parse accepts "True" or "False" in any case. Other text throws
                // FormatException, and the flag stays false.
                isSuccess = bool.Parse(PluginContext.Registry.ReadRegistryValue("isSuccess", false.ToString()));
            }
            catch (FormatException)
            {
                isSuccess = false;
            }

            return new PluginConfig
            {
                IsSuccess = isSuccess
            };
        }

        public static IWebServerConfig WebServerConfigLoad()
        {
            var port = 9002;
            var isDemo = false;
            try
            {
                isDemo = bool.Parse(PluginContext.Registry.ReadRegistryValue("demo", isDemo.ToString()));
            }
            catch (FormatException) { }
            var demoIp = PluginContext.Registry.ReadRegistryValue("demo_ip", string.Empty);
            // Keeps only the IPv4 addresses of this machine's DNS host entry, as strings;
            // WebServer logs them as listening URLs.
            var ips = Dns.GetHostEntry(Dns.GetHostName())
                        .AddressList.Where(i => i.AddressFamily == AddressFamily.InterNetwork).Select(item => item.ToString()).ToArray();
            return new WebServerConfig
            {
                Port = port,
                IsDemo = isDemo,
                DemoIp = demoIp,
                Ips = ips
            };
        }

        public static IPosConfig PosConfigLoad()
        {
            return new PosConfig();
        }
    }
}
