/*
 * Login and password pair that ConnectResponse returns as its credentials.
 */
using Newtonsoft.Json;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class Credentials
    {
        [JsonProperty("login")] public string Login { get; set; }

        [JsonProperty("password")] public string Password { get; set; }
    }
}
