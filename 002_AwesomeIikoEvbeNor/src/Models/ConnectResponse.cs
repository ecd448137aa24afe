/*
 * Holds the service's reply to a connect call, including POS credentials sent either in plain form
 * or encrypted.
 */
using System;
using Awesome.Iiko.EvbeNor.Helpers;
using Newtonsoft.Json;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class ConnectResponse : ResponseBase
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("credentials")]
        public string CredentialsString { get; set; }

        [JsonProperty("pos_credentials")]
        public Credentials PosCredentials { get; set; }

        /// <summary>
        /// Key holds a password and an IV joined by a colon: the key "pass:iv" decrypts
        /// CredentialsString with password "pass" and IV "iv". A blank CredentialsString falls back
        /// to PosCredentials. A missing Key, a key with no colon, or a failed decrypt yields null.
        /// </summary>
        [JsonIgnore]
        public Credentials Credentials
        {
            get
            {
                try
                {
                    return string.IsNullOrWhiteSpace(CredentialsString)
                        ? PosCredentials
                        : JsonConvert.DeserializeObject<Credentials>(
                            Cryptography.Decrypt(CredentialsString, Key.Split(':')[0], Key.Split(':')[1]));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        [JsonProperty("wallet_id")]
        public Guid WalletId { get; set; }

        [JsonProperty("deposit_wallet_id")]
        public Guid? DepositWalletId { get; set; }

        [JsonProperty("pos_enabled")]
        public bool PosEnabled { get; set; }

        [JsonProperty("pos_address")]
        public string PosAddress { get; set; }

        [JsonProperty("pos_port")]
        public int PosPort { get; set; }
    }
}
