/*
 * Looks up a terminal order by id or, failing that, by number, throwing EntityNotFoundException
 * when neither matches.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace Awesome.Iiko.Pos.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Заказ терминала с этим идентификатором, иначе с этим номером.
        /// </summary>
        public static IOrder GetPastOrder(this IOperationService operationService, Guid orderId, int orderNumber)
        {
            // Read once so both searches scan one list; by number, the first order listed with it
            // wins.
            var orders = operationService.GetOrders();
            return orders.FirstOrDefault(item => item.Id == orderId)
                   ?? orders.FirstOrDefault(item => item.Number == orderNumber)
                   ?? throw new EntityNotFoundException($"Order '{orderId}' (№{orderNumber}) not found.");
        }
    }
}
