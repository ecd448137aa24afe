using System;
using System.Collections.Generic;
using QuaneFen.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using RestSharp;

namespace QuaneFen.Clients
{
    /// <summary>
    /// Клиент для взаимодействия с Заказами в сервисе Голос Бит Тач
    /// </summary>
    public interface IOrdersClient
    {
        /// <summary>
        /// Создаём или обновляем заказ в Бит Тач по Заказу
        /// </summary>
        /// <param name="order">Текущий заказ</param>
        /// <returns>Ответ от Бит Тач с указанием Id заказа</returns>
        SetOrderResponse SetOrder(IOrder order);

        /// <summary>
        /// Создаём или обновляем заказ в Бит Тач по JSON заказа
        /// </summary>
        /// <param name="orderJson">JSON текущего заказа</param>
        /// <returns>Ответ от Бит-Тач с указанием Id заказа</returns>
        SetOrderResponse SetOrder(string orderJson);

        /// <summary>
        /// Поштучная отправка заказов в сервис Бит Тач
        /// </summary>
        /// <param name="orders">Заказы для синхронизации с Бит Тач</param>
        /// <param name="operationService">IOperationService обработчик заказов</param>
        /// <param name="quietSync">
        /// Не отправлять пуши и смс пользователю. Аналогично
        /// полю "Надо дозвониться" в заказе
        /// </param>
        /// <param name="trackDiscrepancy">
        /// Сообщать в Службу Поддержки о расхождениях с учётной системой.
        /// </param>
        void SetOrderGroups(
            IEnumerable<IOrder> orders,
            IOperationService operationService,
            bool? quietSync = default,
            bool? trackDiscrepancy = default);

        /// <summary>
        /// Пакетная отправка заказов в сервис Бит Тач
        /// </summary>
        /// <param name="orders">Заказы для синхронизации с Бит Тач</param>
        /// <param name="operationService">IOperationService обработчик заказов</param>
        /// <param name="quietSync">
        /// Не отправлять пуши и смс пользователю. Аналогично
        /// полю "Надо дозвониться" в заказе
        /// </param>
        /// <param name="trackDiscrepancy">
        /// Сообщать в Службу Поддержки о расхождениях с учётной системой.
        /// </param>
        /// <returns>
        /// Возвращает список объектов, содержащих пару ошибки, описывающей ошибку создания заказа,
        /// и номер (в массиве orders), указывающий, в каком заказе произошла ошибка.
        /// </returns>
        SetOrdersResponse SetOrders(
            IEnumerable<IOrder> orders,
            IOperationService operationService,
            bool? quietSync = default,
            bool? trackDiscrepancy = default);

        /// <summary>
        /// Привязка заказа к клиенту
        /// </summary>
        /// <param name="orderId">Номер заказа Бит Тач</param>
        /// <param name="phone">
        /// Номер телефона, по которому будет выполнен поиск клиента.
        /// Если пользователя не существует, то он будет создан автоматически.
        /// </param>
        /// <returns>Данные о куке (Id) и серверном времени (сек)</returns>
        SetGuestResponse SetGuest(Guid orderId, string phone);

        /// <summary>
        /// Устанавливает предел бонусов для заказа, недоступных к списанию при оплате
        /// </summary>
        /// <param name="orderId">Номер заказа Bit-Touch</param>
        /// <param name="maxSum">Сумма бонусов, доступная к списанию</param>
        /// <returns>Статус</returns>
        SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum);

        /// <summary>
        /// Удаляет заказ в Бит Тач по OrderId
        /// </summary>
        /// <param name="iikoOrderId">Идентификатор iiko заказа</param>
        /// <returns>Ответ Бит Тач</returns>
        RestResponse DeleteOrder(Guid iikoOrderId);
    }
}
