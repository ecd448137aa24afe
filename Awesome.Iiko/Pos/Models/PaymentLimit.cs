using Newtonsoft.Json;

namespace Awesome.Iiko.Pos.Models
{
    /// <summary>
    /// The sums that may be paid from a wallet for an order.
    /// </summary>
    public class PaymentLimit
    {
        [JsonProperty("max_sum")]
        public decimal MaxSum { get; set; }

        [JsonProperty("min_sum")]
        public decimal MinSum { get; set; }
    }
}
