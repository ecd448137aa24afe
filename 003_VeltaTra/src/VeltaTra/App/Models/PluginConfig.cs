/*
 * Holds the success flag and the Key that PosConfig splits at ':' into an AES password and IV.
 */
using Newtonsoft.Json;

namespace VeltaTra.App.Models
{
    public class PluginConfig : IPluginConfig
    {
        public static PluginConfig Default => new PluginConfig();

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
    }
}
