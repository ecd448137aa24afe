/*
 * A login and password pair, read from the JSON keys login and password.
 */
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class Credentials
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
