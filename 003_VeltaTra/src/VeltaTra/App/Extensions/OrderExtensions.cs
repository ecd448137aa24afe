using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace VeltaTra.App.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>
        /// Ключи данных плагина, которые терминал хранит вместе с заказом.
        /// </summary>
        private const string WithBonusesKey = "VeltaTra.WithBonuses";
        private const string PointsReserveKey = "VeltaTra.PointsReserve";

        /// <summary>
        /// Первый клиент заказа, null если его нет.
        /// </summary>
        public static IClient GetCustomer(this IOrder order) =>
            PluginContext.Operations.TryGetClientById(order.CustomerIds?.FirstOrDefault() ?? Guid.Empty);

        /// <summary>
        /// Заказ отмечен плагином как оплачиваемый бонусами.
        /// </summary>
        public static bool CheckWithBonuses(this IOrder order) =>
            bool.TryParse(PluginContext.Operations.TryGetOrderExternalDataByKey(order, WithBonusesKey), out var withBonuses) && withBonuses;

        /// <summary>
        /// Баллы, зарезервированные для заказа; null если резерва нет.
        /// </summary>
        public static decimal? GetPointsReserve(this IOrder order) =>
            decimal.TryParse(PluginContext.Operations.TryGetOrderExternalDataByKey(order, PointsReserveKey), NumberStyles.Number, CultureInfo.InvariantCulture, out var reserve)
                ? reserve
                : (decimal?)null;

        public static void SetPointsReserve(this IOrder order, decimal reserve, IOperationService operationService)
        {
            var editSession = operationService.CreateEditSession();
            editSession.AddOrderExternalData(PointsReserveKey, reserve.ToString(CultureInfo.InvariantCulture), order);
            operationService.SubmitChanges(PluginContext.Credentials, editSession);
        }

        /// <summary>
        /// Сколько можно оплатить баллами сейчас: лимит POS сервера по основному кошельку.
        /// </summary>
        public static decimal CalcPointsReserve(this IOrder order, IOperationService operationService) =>
            PluginContext.PaymentClient.GetPaymentLimit(order.Id, PluginContext.PosConfig.WalletId).MaxSum;

        /// <summary>
        /// Заказ в том виде, в каком его сейчас хранит терминал.
        /// </summary>
        public static IOrder GetCurrentVersion(this IOrder order) => PluginContext.Operations.GetOrderById(order.Id);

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
