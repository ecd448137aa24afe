/*
 * Plain data holder for a guest phone, an optional maximum sum, the order status, a revision and a
 * string payload.
 */
using Resto.Front.Api.Data.Orders;

namespace VeltaTra.App.Models
{
    public class OrderForSendingToEvbeNor
    {
        public string GuestPhone { get; set; }
        public decimal? MaxSum { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public int Revision { get; set; }
        public string OrderJsonData { get; set; }
    }
}
