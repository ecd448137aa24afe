using Awesome.Iiko.EvbeNor.Extensions;
using Awesome.Iiko.EvbeNor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Awesome.Iiko.EvbeNor.Clients
{
    public class OrdersClient : EvbeNorClientBase, IOrdersClient
    {
        // Паттерн адреса метода API для работы с заказами.
        private const string ApiOrdersPath = "api/v1/plugins/orders";

        // Паттерн адреса метода API для работы с групповыми запросами на размещение заказов.
        private const string ApiBulkOrdersPath = "api/v2/plugins/bulk_orders";

        // Паттерн адреса метода API для назначения гостя к заказу.
        private const string ApiGuestPath = "api/v1/plugins/orders/{0}/guest";
        public OrdersClient(ILogger logger, EvbeNorSettings settings) : base(logger, settings) { }

        /// <summary>
        /// Метод создает или обновляет заказ в системе EvbeNor.
        /// </summary>
        /// <param name="order">Параметры заказа</param>
        /// <returns>Возвращает объект с параметрами http-ответа.</returns>
        public SetOrderResponse SetOrder(IOrder order) => SetOrder(JsonConvert.SerializeObject(order));

        /// <summary>
        /// Метод создает или обновляет заказ в системе EvbeNor.
        /// </summary>
        /// <param name="orderJson">Параметры заказа в json-строке</param>
        /// <returns>Возвращает объект с параметрами http-ответа.</returns>
        public SetOrderResponse SetOrder(string orderJson)
        {
            try
            {
                // Попытка отправить заказ на сервер EvbeNor.
                var request = new RestRequest(ApiOrdersPath, Method.Post).AddStringBody(orderJson, DataFormat.Json);
                var response = RestClient.Execute<SetOrderResponse>(request, Logger);
                // A fresh object is returned so StatusCode is always filled and Errors is never
                // null, even when the body did not deserialize.
                return new SetOrderResponse
                {
                    IsSuccess = response.Data?.IsSuccess ?? false,
                    StatusCode = response.StatusCode,
                    Errors = response.Data?.Errors ?? new List<string>().AsReadOnly()
                };
            }
            catch (Exception e) // При исключении.
            {
                // Возвращаем ошибку с описанием исключения.
                return new SetOrderResponse
                {
                    IsSuccess = false,
                    Errors = new List<string> { e.Message }.AsReadOnly()
                };
            }
        }

        /// <summary>
        /// Метод групповой отправки заказов в систему EvbeNor.
        /// </summary>
        /// <param name="orders">Коллекция отправляемых заказов</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <param name="quietSync">Быстрая обработка. В случае если заказ является закрытым, то timestamp в сервисе достижений будет дополнен до текущего значения.</param>
        /// <param name="trackDiscrepancy">Вычисление и отправка отклонений по заказу.</param>
        public void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
        {
            try
            {
                // Группируем элементы пакетами по 99 штук.
                var groupes = orders.Select((value, index) => new { index = index / 99, value }).GroupBy(x => x.index, x => x.value, (k, g) => g.ToArray());
                // Отправляем сформированные группы заказов на сервер; неотправленный пакет пишется в журнал ошибок.
                groupes.ToList().ForEach(group =>
                {
                    var response = SetOrders(group, operationService, quietSync, trackDiscrepancy);
                    if (!response.IsSuccess)
                    {
                        Logger.Error("Пакет из {OrdersCount} заказов не был отправлен: {@Errors}", group.Length, response.Errors);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error(e, "При групповой отправке заказов произошла ошибка: {ErrorMessage}", e.Message);
            }
        }

        /// <summary>
        /// Метод разовой отправки коллекции заказов в систему EvbeNor.
        /// </summary>
        /// <param name="orders">Коллекция отправляемых заказов</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <param name="quietSync">Быстрая обработка. В случае если заказ является закрытым, то timestamp в сервисе достижений будет дополнен до текущего значения.</param>
        /// <param name="trackDiscrepancy">Вычисление и отправка отклонений по заказу.</param>
        /// <returns>Объект с параметрами http-ответа.</returns>
        /// <exception cref="ArgumentException">Аргумент принимает количество отправляемых заказов. Ограничено до 99 штук.</exception>
        public SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
        {
            // The limit is 99 orders per call; SetOrderGroups splits larger sequences into batches
            // of this size. Count() enumerates the sequence, and the body enumerates it again, so
            // a lazy sequence is evaluated more than once.
            if (orders.Count() > 99)
            {
                // Thrown before the try block, so unlike other failures this reaches the caller
                // instead of becoming an error response.
                throw new ArgumentException("Разовая отправка заказов количеством более 99 штук не доступна.");
            }

            try
            {
                // Создаём пары заказ-телефон, если номер телефона отсутствует - такие заказы будут отброшены.
                var phonesWithOrderIds = orders.Select(order => new
                {
                    phone = GetPhoneFromOrder(order, operationService),
                    orderId = order.Id
                }).Where(i => !string.IsNullOrEmpty(i.phone)).ToList();

                // Создаём запрос с содержимым в виде пар для тела запроса.
                var request = new RestRequest(ApiBulkOrdersPath, Method.Post).AddJsonBody(new
                {
                    quiet_sync = quietSync,
                    track_discrepancy = trackDiscrepancy,
                    orders,
                    items = phonesWithOrderIds
                }, "application/json");
                // Выполняем запрос.
                var response = RestClient.Execute<SetOrdersResponse>(request, Logger);
                // When the body does not deserialize, the transport error or the HTTP status is
                // returned as the error.
                return response.Data ?? new SetOrdersResponse
                {
                    Errors = new List<string> { response.ErrorMessage ?? response.StatusCode.ToString() }.AsReadOnly()
                };
            }
            catch (Exception e) // При исключении
            {
                // Возвращаем описание ошибки в исключении.
                return new SetOrdersResponse
                {
                    Errors = new List<string> { e.Message }.AsReadOnly()
                };
            }
        }
        /// <summary>
        /// Назначение заказу гостя для начисления бонусов.
        /// </summary>
        /// <param name="orderId">Уникальный идентификатор уже сохранённого ранее в системе EvbeNor заказа.</param>
        /// <param name="phone">Телефон гостя.</param>
        /// <returns>Объект с параметрами http-ответа.</returns>
        public SetGuestResponse SetGuest(Guid orderId, string phone)
        {
            try
            {
                // Blank or whitespace phones are rejected locally without a request.
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    var request = new RestRequest(string.Format(ApiGuestPath, orderId), Method.Patch).AddJsonBody(new { phone }, "application/json");
                    // As in SetOrders, Data may be null on a failed or unparsable response.
                    return RestClient.Execute<SetGuestResponse>(request, Logger).Data;
                }
                return new SetGuestResponse
                {
                    Errors = new List<string> { "Phone is null." }.AsReadOnly()
                };
            }
            catch (Exception e) // При исключении
            {
                // Возвращаем описание ошибки в исключении.
                return new SetGuestResponse
                {
                    Errors = new List<string> { e.Message }.AsReadOnly()
                };
            }
        }

        /// <summary>
        /// Установка лимита оплаты бонусами EvbeNor
        /// </summary>
        /// <param name="orderId">Уникальный идентификатор заказа</param>
        /// <param name="orderStatus">Статус заказа. Может быть только 'Closed' или 'Bill'.</param>
        /// <param name="maxSum">Максимальная сумма</param>
        /// <returns>Возвращает результат выполнения</returns>
        public SetBonusLimitResponse SetBonusLimit(Guid orderId, OrderStatus orderStatus, decimal maxSum)
        {
            try
            {
                // Zero and negative limits are rejected before any request is made.
                if (maxSum <= 0)
                    return new SetBonusLimitResponse
                    {
                        Errors = new List<string> { "Max sum must be greater than zero" }.AsReadOnly()
                    };

                // Only orders in Bill or Closed status may receive a bonus limit.
                if (orderStatus != OrderStatus.Bill && orderStatus != OrderStatus.Closed)
                {
                    return new SetBonusLimitResponse
                    {
                        Errors = new List<string> { "Order status must be 'Closed' or 'Bill'." }.AsReadOnly()
                    };
                }
                // Создаём запрос
                var request = new RestRequest("api/v1/plugins/orders/max_sum", Method.Post).AddJsonBody(new { orderId, maxSum }, "application/json");
                // Выполняем запрос чтобы установить лимит оплаты бонусами
                return RestClient.Execute<SetBonusLimitResponse>(request, Logger).Data;
            }
            catch (Exception e) // При исключении
            {
                // Возвращаем описание ошибки в исключении.
                return new SetBonusLimitResponse
                {
                    Errors = new List<string> { e.Message }.AsReadOnly()
                };
            }
        }

        /// <summary>
        /// Получить телефонный номер, с которым связан заказ.
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <returns>Телефонный номер. null - если номер отсутствует.</returns>
        private string GetPhoneFromOrder(IOrder order, IOperationService operationService) => GetPhoneFromOrder(JsonConvert.SerializeObject(order), operationService);

        /// <summary>
        /// Получить телефонный номер, с которым связан заказ.
        /// </summary>
        /// <param name="orderJson">Заказ в форме JSON-строки.</param>
        /// <param name="operationService">Сервис операций сервера.</param>
        /// <returns>Телефонный номер, связанный с заказом. null - если не удалось получить номер.</returns>
        private string GetPhoneFromOrder(string orderJson, IOperationService operationService)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<JObject>(orderJson);
                string phone = null;
                // Если к заказу привязан гость
                if (data["Client"] is JObject && (data["Client"]["Phones"]?.Any() == true))
                {
                    // Ищем основной номер гостя и возвращаем его.
                    data["Client"]["Phones"].Where(i => i["IsMain"].ToObject<bool>()).ToList()
                        .ForEach(i => phone = i["Value"].ToString());
                }
                // Если к заказу не привязан гость, но есть идентификаторы привязанных клиентов.
                else if ((data["CustomerIds"]?.Any() == true))
                {
                    // Берём идентификатор первого клиента и пытаемся получить его межсменный объект-копию клиента.
                    Guid id = data["CustomerIds"].First.ToObject<Guid>();
                    // Only the first customer id is used; other ids are ignored.
                    var result = operationService.TryGetClientById(id);
                    // Если получилось - извлекаем основной телефонный номер и возвращаем его.
                    phone = result?.Phones?.First(e => e.IsMain).Value;
                }
                return phone;
            }
            catch (Exception)
            {
                // Any parse or lookup failure means "no phone", which makes SetOrders skip the
                // order rather than fail.
                return null;
            }
        }
    }
}
