using Awesome.Iiko.EvbeNor.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace Awesome.Iiko.EvbeNor.Clients
{
    /// <summary>
    /// Order operations against the loyalty service. Except for the batch-size ArgumentException,
    /// methods report failures through the Errors of the response rather than by throwing.
    /// </summary>
    public interface IOrdersClient
    {
        /// <summary>
        /// Метод создает или обновляет заказ в системе EvbeNor.
        /// </summary>
        /// <param name="order">Параметры заказа</param>
        /// <returns>Возвращает объект с параметрами http-ответа.</returns>
        SetOrderResponse SetOrder(IOrder order);

        /// <summary>
        /// Метод создает или обновляет заказ в системе EvbeNor.
        /// </summary>
        /// <param name="orderJson">Параметры заказа в json-строке</param>
        /// <returns>Возвращает объект с параметрами http-ответа.</returns>
        SetOrderResponse SetOrder(string orderJson);

        /// <summary>
        /// Метод групповой отправки заказов в систему EvbeNor.
        /// </summary>
        /// <param name="orders">Коллекция отправляемых заказов</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <param name="quietSync">Быстрая обработка. В случае если заказ является закрытым, то timestamp в сервисе достижений будет дополнен до текущего значения.</param>
        /// <param name="trackDiscrepancy">Вычисление и отправка отклонений по заказу.</param>
        void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);

        /// <summary>
        /// Метод разовой отправки коллекции заказов в систему EvbeNor.
        /// </summary>
        /// <param name="orders">Коллекция отправляемых заказов</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <param name="quietSync">Быстрая обработка. В случае если заказ является закрытым, то timestamp в сервисе достижений будет дополнен до текущего значения.</param>
        /// <param name="trackDiscrepancy">Вычисление и отправка отклонений по заказу.</param>
        /// <returns>Объект с параметрами http-ответа.</returns>
        /// <exception cref="ArgumentException">Аргумент принимает количество отправляемых заказов. Ограничено до 99 штук.</exception>
        SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);

        /// <summary>
        /// Назначение заказу гостя для начисления бонусов.
        /// </summary>
        /// <param name="orderId">Уникальный идентификатор уже сохранённого ранее в системе EvbeNor заказа.</param>
        /// <param name="phone">Телефон гостя.</param>
        /// <returns>Объект с параметрами http-ответа.</returns>
        SetGuestResponse SetGuest(Guid orderId, string phone);

        /// <summary>
        /// Установка лимита оплаты бонусами EvbeNor
        /// </summary>
        /// <param name="orderId">Уникальный идентификатор заказа</param>
        /// <param name="orderStatus">Статус заказа. Может быть только 'Closed' или 'Bill'.</param>
        /// <param name="maxSum">Максимальная сумма</param>
        /// <returns>Возвращает результат выполнения</returns>
        SetBonusLimitResponse SetBonusLimit(Guid orderId, OrderStatus orderStatus, decimal maxSum);
    }
}
