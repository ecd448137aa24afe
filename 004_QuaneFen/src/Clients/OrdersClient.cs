/*
 * Sends orders and related data to a remote plugin API through RestClient.Execute, using the
 * Logger and RestClient members of the base class. A single order is serialized with the shared
 * JSON settings and posted on its own. A collection is cut into batches of at most 99, and each
 * batch goes to the bulk endpoint together with the main phone number of each order, which is read
 * from the serialized order or looked up through the operation service. Binding a guest, setting
 * the bonus limit and deleting an order are single calls. Most failures are returned in the
 * result's Errors; SetOrders throws for more than 99 orders or a null sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneFen.Extensions;
using QuaneFen.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;

namespace QuaneFen.Clients
{
    /// <inheritdoc cref="IOrdersClient"/>
    public class OrdersClient : EvbeNorClientBase, IOrdersClient
    {
        private const string ApiOrdersPath = "api/v1/plugins/orders";
        private const string ApiBulkOrdersPath = "api/v2/plugins/bulk_orders";
        private const string ApiGuestPath = "api/v1/plugins/orders/{0}/guest";
        private const string ApiDeleteOrderPath = "api/v1/plugins/orders/{0}/status_delete";

        // Настройки сериализации заказов
        private readonly JsonSerializerSettings _setting;

        /// <summary>
        /// Конструктор для создания экземпляра <see cref="IOrdersClient"/>
        /// </summary>
        /// <param name="logger">Файл логирования</param>
        /// <param name="settings">Настройки Запросов к Бит Тач</param>
        public OrdersClient(ILogger logger, EvbeNorSettings settings) : base(logger, settings)
        {
            // Output is compact and null members are dropped; reference loops are skipped, so an
            // order graph with back-references serializes without throwing. The same settings feed
            // both the single-order body and the phone extraction, so both see the same JSON
            // shape.
            _setting = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
        }

        #region Public Methods

        /// <inheritdoc />
        public SetOrderResponse SetOrder(IOrder order)
        {
            return SetOrder(JsonConvert.SerializeObject(order, _setting));
        }

        /// <summary>
        /// Создаём или обновляем заказ в Бит Тач по OrderJSON заказа
        /// </summary>
        /// <param name="orderJson">JSON текущего заказа</param>
        /// <returns>Ответ от Бит-Тач с указанием Id заказа</returns>
        public SetOrderResponse SetOrder(string orderJson)
        {
            try
            {
                var request = new RestRequest(ApiOrdersPath, Method.Post)
                    .AddStringBody(orderJson, DataFormat.Json);

                var response = RestClient.Execute<SetOrderResponse>(request, Logger);

                // A new response is built so that IsSuccess falls back to false and Errors to an
                // empty read-only list when the body did not deserialize (Data is null); the HTTP
                // status is carried over in either case.
                return new SetOrderResponse
                {
                    IsSuccess = response.Data?.IsSuccess ?? false,
                    StatusCode = response.StatusCode,
                    Errors = response.Data?.Errors ?? new List<string>().AsReadOnly()
                };
            }
            catch (Exception ex)
            {
                // StatusCode keeps its default here because no response was received.
                return new SetOrderResponse
                {
                    IsSuccess = false,
                    Errors = new ReadOnlyCollection<string>(
                        new List<string>
                        {
                            ex.Message
                        })
                };
            }
        }

        /// <inheritdoc />
        public void SetOrderGroups(
            IEnumerable<IOrder> orders,
            IOperationService operationService,
            bool? quietSync = default,
            bool? trackDiscrepancy = default)
        {
            try
            {
                // Integer division by 99 puts indexes 0–98 in group 0, 99–197 in group 1, and so
                // on. For example, 250 orders give batches of 99, 99 and 52, each within the limit
                // that SetOrders enforces.
                orders
                    .Select((value, index) => new { groupeIndex = index / 99, order = value })
                    .GroupBy(x => x.groupeIndex, x => x.order, (k, g) => g.ToArray())
                    .ToList()
                    .ForEach(group =>
                    {
                        // A batch that was not sent is written to the error log.
                        var response = SetOrders(group, operationService, quietSync, trackDiscrepancy);
                        // A failed batch is only logged, and the remaining batches are still sent.
                        if (!response.IsSuccess)
                        {
                            Logger.Error("Пакет из {OrdersCount} заказов не был отправлен: {@Errors}", group.Length, response.Errors);
                        }
                    });
            }
            catch (Exception e)
            {
                // An exception escaping here stops all batches not yet sent; callers get no result
                // and must rely on the log.
                Logger.Error(e, "При групповой отправке заказов произошла ошибка: {ErrorMessage}", e.Message);
            }
        }

        /// <inheritdoc />
        public SetOrdersResponse SetOrders(
            IEnumerable<IOrder> orders,
            IOperationService operationService,
            bool? quietSync = default,
            bool? trackDiscrepancy = default)
        {
            // This check sits outside the try, so its ArgumentException reaches the caller, and so
            // does the ArgumentNullException that Count throws for a null sequence. Exactly 99
            // orders are allowed. Count enumerates the sequence once, and the code below
            // enumerates it again.
            if (orders.Count() > 99)
            {
                throw new ArgumentException("Разовая отправка заказов количеством более 99 штук не доступна.");
            }

            try
            {
                // Each order is serialized again to find its phone. Orders without a phone are
                // left out, so guests can be shorter than orders and is matched to them by
                // orderId, not by position.
                var bulkOrderGuests = orders
                    .Select(order => new { phone = GetPhoneFromOrder(order, operationService), orderId = order.Id })
                    .Where(i => !string.IsNullOrEmpty(i.phone))
                    .ToList();

                // The anonymous object's property names become the JSON keys. The orders here go
                // through the request's JSON serializer, not through _setting.
                var request = new RestRequest(ApiBulkOrdersPath, Method.Post)
                    .AddJsonBody(new { quietSync, trackDiscrepancy, orders, guests = bulkOrderGuests });

                var response = RestClient.Execute<SetOrdersResponse>(request, Logger);

                // When the call fails, Data is null, and the transport error or the HTTP status is
                // returned as the error.
                return response.Data ?? new SetOrdersResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { response.ErrorMessage ?? response.StatusCode.ToString() })
                };
            }
            catch (Exception e)
            {
                // Errors during phone lookup, request building or execution come back as a single
                // message instead of propagating.
                return new SetOrdersResponse {
                    Errors = new ReadOnlyCollection<string>(new List<string> { e.Message })
                };
            }
        }

        /// <inheritdoc />
        public SetGuestResponse SetGuest(Guid orderId, string phone)
        {
            try
            {
                // A null, empty or whitespace-only phone is rejected locally, and no request is
                // sent.
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    var request = new RestRequest(string.Format(ApiGuestPath, orderId), Method.Patch)
                        .AddJsonBody(new {phone});

                    // Data is returned as it is and can be null when the response body did not
                    // deserialize.
                    var data = RestClient.Execute<SetGuestResponse>(request, Logger).Data;

                    return data;
                }

                return new SetGuestResponse
                {
                    Errors = new ReadOnlyCollection<string>(
                        new List<string>
                        {
                            "Phone is null."
                        })
                };
            }
            catch (Exception e)
            {
                return new SetGuestResponse
                {
                    Errors = new ReadOnlyCollection<string>(
                        new List<string>
                        {
                            e.Message
                        })
                };
            }
        }

        /// <inheritdoc />
        public SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum)
        {
            try
            {
                // Zero or a negative sum is rejected without a request; for example, maxSum 0
                // returns the error below.
                if (maxSum > decimal.Zero)
                {
                    var request = new RestRequest("api/v1/plugins/orders/max_sum", Method.Post)
                        .AddJsonBody(new
                        {
                            orderId,
                            maxSum
                        });

                    var data = RestClient.Execute<SetBonusLimitResponse>(request, Logger).Data;

                    return data;
                }

                return new SetBonusLimitResponse
                {
                    Errors = new ReadOnlyCollection<string>(
                        new List<string>
                        {
                            "Max sum must be greater than zero"
                        })
                };
            }
            catch (Exception e)
            {
                return new SetBonusLimitResponse
                {
                    Errors = new ReadOnlyCollection<string>(
                        new List<string>
                        {
                            e.Message
                        })
                };
            }
        }

        /// <inheritdoc />
        public RestResponse DeleteOrder(Guid iikoOrderId)
        {
            try
            {
                // The Guid is formatted into the path in its default hyphenated form.
                var request = new RestRequest(string.Format(ApiDeleteOrderPath, iikoOrderId), Method.Patch);
                var data = RestClient.Execute(request, Logger);

                return data;
            }
            catch (Exception e)
            {
                // Wrapping the exception in a RestResponse lets callers check ErrorException or
                // ErrorMessage instead of catching.
                return new RestResponse
                {
                    ErrorException = e,
                    ErrorMessage = e.Message,
                };
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Вытаскивает телефон из переданного заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Operation с обработчиком заказов</param>
        /// <returns>Телефон</returns>
        private string GetPhoneFromOrder(IOrder order, IOperationService operationService)
        {
            // The order is serialized and parsed back as a JObject, so the phone is read by the
            // property names that the serializer writes.
            return GetPhoneFromOrder(JsonConvert.SerializeObject(order, _setting), operationService);
        }

        /// <summary>
        /// Вытаскивает телефон из переданного JSON заказа
        /// </summary>
        /// <param name="orderJson">Заказ в формате JSON</param>
        /// <param name="operationService">Operation с обработчиком заказов</param>
        /// <returns>Телефон</returns>
        private string GetPhoneFromOrder(string orderJson, IOperationService operationService)
{
            try
            {
                var order = JsonConvert.DeserializeObject<JObject>(orderJson);
                string phone = null;

                // The customer-id branch runs only when the order has no phones at all. If phones
                // exist but none is marked main, the result stays null. When several are marked
                // main, the last one wins because each match overwrites phone. A phone entry
                // without IsMain throws, and the catch turns that into null.
                if (order["Client"]?["Phones"]?.Any() == true)
                {
                    // Только Основной номер
                    order["Client"]?["Phones"]?
                        .Where(i => i["IsMain"].ToObject<bool>())
                        .ToList()
                        .ForEach(i => phone = i["Value"].ToString());
                }
                else if (order["CustomerIds"]?.Any() == true)
                {
                    // Only the first customer id is looked up. A missing client or phone list
                    // gives null through the null-conditional operators, while a client with no
                    // main phone makes First throw, which also ends in null.
                    var clientId = order["CustomerIds"].First().ToObject<Guid>();
                    phone = operationService.TryGetClientById(clientId)?.Phones?.First(e => e.IsMain).Value;
                }

                return phone;
            }
            catch (Exception)
            {
                // Any parse or lookup failure counts as no phone, so SetOrders simply leaves that
                // order out of guests.
                return null;
            }
        }

        #endregion
    }
}
