/*
 * Settings for the local web server. Default uses port 9002, the same fixed port that
 * ConfigLoader.WebServerConfigLoad assigns.
 */
using Newtonsoft.Json;

namespace VeltaTra.App.Models
{
    public class WebServerConfig : IWebServerConfig
    {
        public static WebServerConfig Default => new WebServerConfig { Port = 9002 };

        [JsonProperty("demo_ip")]
        public string DemoIp { get; set; }
        [JsonProperty("demo")]
        public bool IsDemo { get; set; }
        [JsonProperty("port")]
        public int Port { get; set; }
        /// <summary>
        /// Null in Default; ConfigLoader fills it with local IPv4 address strings.
        /// </summary>
        [JsonProperty("ips")]
        public string[] Ips { get; set; }
    }
}
