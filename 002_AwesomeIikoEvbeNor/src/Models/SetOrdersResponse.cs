/*
 * Reply type adding the total_orders count read from the JSON body.
 */
using Newtonsoft.Json;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class SetOrdersResponse : ResponseBase
    {
        [JsonProperty("total_orders")]
        public int TotalOrders { get; set; }
    }
}
