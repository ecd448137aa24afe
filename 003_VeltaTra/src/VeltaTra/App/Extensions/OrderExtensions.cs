using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace VeltaTra.App.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>
        /// True if any order item, or any modifier on it, is named "Приятного аппетита"
        /// (case-insensitive).
        /// </summary>
        public static bool CanIgnored(this IOrder order)
        {
            // A null order throws, while a failing item only counts as not matching.
            if (order is null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            return order.Items.Any(item => item.CanIgnored());
        }

        private static bool CanIgnored(this IOrderRootItem orderItem)
        {
            try
            {
                // Items that are not product items fail the cast; the exception is caught and they
                // count as false.
                var product = orderItem as IOrderProductItem;
                return product.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase)
                       || product.AssignedModifiers.Any(item => item.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Неудалось получить информацию о позиции: {@Position}", orderItem);
                return false;
            }
        }
    }
}
