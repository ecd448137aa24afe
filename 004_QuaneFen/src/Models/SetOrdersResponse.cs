/*
 * Adds the total_orders count to the inherited errors list and success flag.
 */
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class SetOrdersResponse : ResponseBase
    {
        [JsonProperty("total_orders")]
        public int TotalOrders { get; set; }
    }
}
