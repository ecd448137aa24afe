/*
 * Finds the iiko payment type used for bonus payments by matching each available payment type name
 * against a fixed list of known names, ignoring spaces and letter case. No match logs the
 * available names and returns null. Several matches log them too and return the first one.
 */
using System.Linq;
using VeltaTra.App.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace VeltaTra.App.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>Получает тип бонусной оплаты по номеру заказа.</summary>
        /// <param name="operation">Сервис iiko Front.</param>
        /// <returns>Тип оплаты.</returns>
        public static IPaymentType GetBonusPaymentType(this IOperationService operation)
        {
            // Example: "EvbeNor - Бонусы" becomes "evbenor-бонусы", so a payment type named "EvbeNor
            // -Бонусы" also matches.
            var paymentTypesNames = PaymentTypesNames.Select(item => item.Replace(" ", "").ToLower());
            // paymentTypes is a deferred query, so Any, Count, First and Single each call
            // GetPaymentTypes and filter again.
            var paymentTypes = operation.GetPaymentTypes().Where(item => paymentTypesNames.Contains(item.Name.Replace(" ", "").ToLower()));

            if (!paymentTypes.Any())
            {
                Log.Error("Не удалось найти бонусный тип оплаты. Доступные наименования типов оплат: {@PaymentTypeNames}.", operation.GetPaymentTypes().Select(item => item.Name));
                return null;
            }

            if (paymentTypes.Count() > 1)
            {
                Log.Error("Было найдено больше одного типа оплат с подходящим названием. Доступные наименования типов оплат: {@PaymentTypeNames}.", operation.GetPaymentTypes().Select(item => item.Name));
                return paymentTypes.First();
            }

            // Reached only when exactly one type matched.
            return paymentTypes.Single();
        }

        /// <summary>
        /// Accepted names, normalized the same way as the payment type names before comparing.
        /// </summary>
        private static readonly string[] PaymentTypesNames =
        {
            "Бонусы EvbeNor",
            "EvbeNor - Бонусы",
            "Бонусы SelfCheckIn"
        };
    }
}
