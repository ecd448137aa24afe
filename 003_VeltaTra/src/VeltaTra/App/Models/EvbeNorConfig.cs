/*
 * Holds the server URL and auth token; Default yields a fresh, empty instance on each access.
 */
using Newtonsoft.Json;

namespace VeltaTra.App.Models
{
    public class EvbeNorConfig : IEvbeNorConfig
    {
        public static EvbeNorConfig Default => new EvbeNorConfig();

        [JsonProperty("plugin_auth_token")]
        public string Token { get; set; }
        [JsonProperty("server")]
        public string Server { get; set; }
    }
}
