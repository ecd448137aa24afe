/*
 * Maps POS settings to JSON. Credentials are stored encrypted in CredentialsString and are
 * decrypted again on every read of Credentials.
 */
using Awesome.Iiko.EvbeNor.Models;
using Awesome.Iiko.EvbeNor.Helpers;
using Newtonsoft.Json;
using Serilog;
using System;

namespace VeltaTra.App.Models
{
    public class PosConfig : IPosConfig
    {
        private Credentials _credentials;

        public static PosConfig Default => new PosConfig();

        [JsonProperty("wallet_id")]
        public Guid WalletId { get; set; }
        [JsonProperty("deposit_wallet_id")]
        public Guid? DepositWalletId { get; set; }
        [JsonProperty("credentials")]
        public string CredentialsString { get; set; }
        [JsonIgnore]
        public Credentials Credentials
        {
            get
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(CredentialsString))
                    {
                        // The part of PluginConfig.Key before the first ':' is the password, and
                        // the part after it, up to any next ':', is the IV. A Key without ':'
                        // throws here and ends up in the catch.
                        var decryptedCredentialsString = Cryptography.Decrypt(CredentialsString, PluginContext.PluginConfig.Key.Split(':')[0], PluginContext.PluginConfig.Key.Split(':')[1]);
                        return JsonConvert.DeserializeObject<Credentials>(decryptedCredentialsString);
                    }
                    else
                        return _credentials;
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    // Any failure, such as bad Base64, wrong key sizes or invalid JSON, is logged
                    // and yields null, so Login and Password become null too.
                    return null;
                }
            }
            set
            {
                _credentials = value;
            }
        }
        [JsonProperty("pos_enabled")]
        public bool? IsEnabled { get; set; }
        [JsonProperty("pos_address")]
        public string Address { get; set; }
        [JsonProperty("pos_port")]
        public int? Port { get; set; }


        [JsonIgnore]
        public string Login => Credentials?.Login;
        [JsonIgnore]
        public string Password => Credentials?.Password;
    }
}
