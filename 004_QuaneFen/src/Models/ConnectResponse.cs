/*
 * Holds the connect reply: plugin setup fields on top of the base errors list and success flag.
 * Credentials arrive either in plain form under pos_credentials or encrypted under credentials.
 * The Credentials property chooses between them and is left out of JSON.
 */
using QuaneFen.Helpers;
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class ConnectResponse : ResponseBase
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("credentials")]
        public string CredentialsString { get; set; }

        [JsonProperty("pos_credentials")]
        public Credentials PosCredentials { get; set; }

        [JsonIgnore]
        public Credentials Credentials
        {
            get
            {
                try
                {
                    // A blank encrypted string falls back to PosCredentials. Otherwise Key is
                    // split on ':', the first part used as the AES key and the second as the IV.
                    // If Key is null or has no ':', or decryption or parsing fails, the error is
                    // logged and null is returned.
                    return string.IsNullOrWhiteSpace(CredentialsString)
                        ? PosCredentials
                        : JsonConvert.DeserializeObject<Credentials>(
                            Cryptography.Decrypt(CredentialsString, Key.Split(':')[0], Key.Split(':')[1]));
                }
                catch (System.Exception e)
                {
                    Serilog.Log.Error(e, e.Message);
                    return null;
                }
            }
        }

        [JsonProperty("wallet_id")]
        public System.Guid WalletId { get; set; }

        [JsonProperty("deposit_wallet_id")]
        public System.Guid? DepositWalletId { get; set; }

        [JsonProperty("pos_enabled")]
        public bool PosEnabled { get; set; }

        [JsonProperty("pos_address")]
        public string PosAddress { get; set; }

        [JsonProperty("pos_port")]
        public int PosPort { get; set; }

        [JsonProperty("restaurant_code")]
        public string RestaurantCode { get; set; }

        [JsonProperty("join_us_url")]
        public string JoinUsUrl { get; set; }
    }
}
