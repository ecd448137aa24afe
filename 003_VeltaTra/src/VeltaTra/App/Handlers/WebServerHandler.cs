/*
 * Runs an HTTP server on port 9002 of all IPv4 interfaces. It answers requests with order, guest,
 * payment-type and bonus-limit data taken through PluginContext.Operations, or forwards error,
 * info and warning messages to that same API. Start creates the server and hooks OnRoute, which
 * compares the token parameter with the configured token and then dispatches on the route path to
 * one handler per route. Each handler reads query parameters through GetParam with defaults,
 * rejects bad values with a bad-request reply, calls the operations API and answers with JSON.
 * Exceptions are logged and returned through Send_InternalServerError with their message.
 * SetOrderToBill_route and Route_GetBonusLimits both build their bonus data with GetPaymentLimit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using VeltaTra.App.WebServer.OldEngine;
using Awesome.Iiko.Pos.Extensions;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace VeltaTra.App.Handlers
{
    /// <inheritdoc />
    public class WebServerHandler : IWebServerHandler
    {
        /// <summary>
        /// Holds the running server, and null means stopped. Start creates it only when it is null,
        /// and Stop sets it back to null. So calling Start twice leaves one server, and Start after
        /// Stop builds a fresh instance.
        /// </summary>
        private VeltaTra.App.WebServer.OldEngine.WebServer WebServer { get; set; }
        
        /// <inheritdoc />
        public WebServerHandler()
        {
            
        }
        
        /// <inheritdoc />
        public void Restart()
        {
            // Blocks the calling thread for five seconds between Stop and Start. Start then builds
            // a new server because Stop cleared the property.
            Stop();
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
            Start();
        }
        
        /// <inheritdoc />
        public void Start()
        {
            // запуск веб сервера если он остановлен
            if (WebServer == null)
            {
                WebServer = new VeltaTra.App.WebServer.OldEngine.WebServer();
                WebServer.OnRoute += OnRoute;
                // Listens on every IPv4 interface at the literal port 9002. OnRoute is attached
                // before Start, so any request received after Start already finds it subscribed.
                WebServer.Start(IPAddress.Parse("0.0.0.0"), 9002, 5);
            }
        }
        
        /// <inheritdoc />
        public void Stop()
        {
            // The null-conditional call makes Stop do nothing on an already stopped handler except
            // clear the property.
            WebServer?.Stop();
            WebServer = null;
        }
        
        /// <inheritdoc />
        private void OnRoute(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Every route runs inside this try. That includes handlers that read and check
            // parameters outside their own try, so any exception escaping a handler is logged and
            // answered with its message.
            try
            {
                // проверяем идентификатор аккаунта
                var accessToken = args.requestParams.GetParam("token", "None");
                // A request without a token parameter reads it as the literal "None". Any mismatch
                // with the configured token is answered as forbidden before a route is chosen.
                if (PluginContext.EvbeNorConfig.Token != accessToken)
                {
                    webServer.Send_Forbidden(clientSocket, "Access 'token' is not correct or empty.");
                    return;
                }

                // Paths are matched as exact, case-sensitive strings. The unversioned routes and
                // the /v1 routes share this one switch and the token check above it.
                switch (args.requestParams.route)
                {
                    case "/orders":
                        GetOrders_route(webServer, clientSocket, args);
                        break;
                    case "/add_guest":
                        AddGuest_route(webServer, clientSocket, args);
                        break;
                    case "/get_payments":
                        GetPaymentTypes_route(webServer, clientSocket);
                        break;
                    case "/get_bonus_limits":
                        Route_GetBonusLimits(webServer, clientSocket, args);
                        break;
                    case "/set_order_to_bill":
                        SetOrderToBill_route(webServer, clientSocket, args);
                        break;
                    
                    case "/v1/get_old_order":
                        GetOldOrder_route(webServer, clientSocket, args);
                        break;
                    case "/v1/ping":
                        Ping_route(webServer, clientSocket);
                        break;
                    case "/v1/send_error":
                        SendError_route(webServer, clientSocket, args);
                        break;
                    case "/v1/send_info":
                        SendInfo_route(webServer, clientSocket, args);
                        break;
                    case "/v1/send_warn":
                        SendWarn_route(webServer, clientSocket, args);
                        break;
                    
                    default:
                        // An unmatched path is logged as a warning and answered through
                        // Send_NotImplemented, naming the path.
                        Log.Warning("Route '" + args.requestParams.route + "' is not implemented.");
                        webServer.Send_NotImplemented(clientSocket, "Route '" + args.requestParams.route + "' is not implemented.");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }
        
        /// <summary>
        /// Метод, обрабатывающий запрос на получение данных по заказу
        /// </summary>
        private void GetOrders_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Each default means "no filter". Guid.Empty matches any order, MinValue and MaxValue
            // leave the open-time range unbounded, and -1 for isClosed or isBill turns that check
            // off. isClosed defaults to 0, so a request with no parameters returns only orders
            // without a CloseTime.
            var order_id = args.requestParams.GetParam<Guid>("orderId", Guid.Empty);
            var date_from = args.requestParams.GetParam<DateTimeOffset>("dateFrom", DateTimeOffset.MinValue);
            var date_to = args.requestParams.GetParam<DateTimeOffset>("dateTo", DateTimeOffset.MaxValue);
            var is_closed = args.requestParams.GetParam<int>("isClosed", 0);
            var is_bill = args.requestParams.GetParam<int>("isBill", -1);

            // Only -1, 0 and 1 are accepted. Any other integer, such as 2, is rejected before any
            // orders are read.
            if (!new [] { -1, 0, 1 }.Any(i => i == is_closed))
            {
                webServer.Send_BadRequest(clientSocket, "Value 'is_closed' is not correct[0,1].");
                return;
            }

            if (!new [] { -1, 0, 1 }.Any(i => i == is_bill))
            {
                webServer.Send_BadRequest(clientSocket, "Value 'is_bill' is not correct[0,1].");
                return;
            }

            // With both defaults this compares MinValue to MaxValue and passes, so only explicitly
            // reversed bounds are rejected.
            if (date_from > date_to)
            {
                webServer.Send_BadRequest(clientSocket, "The 'date_from' cannot exceed the 'date_to'.");
                return;
            }

            // This inner catch covers reading, filtering and serializing orders. The parameter
            // checks above run outside it and fall back to OnRoute's catch.
            try
            {
                // получение заказов
                var result = PluginContext.Operations.GetOrders()
                    .Where(order => order as IDeliveryOrder == null) // удалить доставки
                    .Where(i => order_id == Guid.Empty || i.Id == order_id)
                    .Where(i => date_from == DateTimeOffset.MinValue || i.OpenTime >= date_from)
                    .Where(i => date_to == DateTimeOffset.MaxValue || i.OpenTime <= date_to)
                    .Where(i =>
                    {
                        // Three-way filter: 1 keeps orders that have a CloseTime, 0 keeps orders
                        // without one, and -1 keeps all of them.
                        if (is_closed != -1)
                        {
                            if (is_closed == 1) return i.CloseTime != null;
                            if (is_closed == 0) return i.CloseTime == null;
                        }

                        return true;
                    })
                    .Where(i =>
                    {
                        // Same three-way rule on BillTime. Example: isClosed=1&isBill=0 keeps
                        // closed orders that never got a BillTime. Delivery orders were already
                        // removed at the start of the chain.
                        if (is_bill != -1)
                        {
                            if (is_bill == 1) return i.BillTime != null;
                            if (is_bill == 0) return i.BillTime == null;
                        }

                        return true;
                    })
                    .ToList();

                // Total is the count rendered as a string, and Orders serializes the full order
                // objects with Newtonsoft. The reply is indented JSON encoded as UTF-8.
                webServer.SendOkResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                {
                    StatusCode = "200",
                    Total = result.Count.ToString(),
                    Orders = result
                }, Formatting.Indented)), "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }
        
        /// <summary>
        /// Метод, обрабатывающий запрос на получение данных по заказу из архива
        /// </summary>
        private void GetOldOrder_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Both identifiers go to GetPastOrder exactly as read, with Guid.Empty and -1 when
            // absent. Nothing is validated here, so how a missing value is handled rests with
            // GetPastOrder.
            var orderId = args.requestParams.GetParam<Guid>("orderId", Guid.Empty);
            var orderNumber = args.requestParams.GetParam<int>("orderNum", -1);

            try
            {
                var oldOrder = PluginContext.Operations.GetPastOrder(orderId, orderNumber);

                // The result is passed to Send_Ok as an object rather than as pre-serialized UTF-8
                // bytes like the other order routes.
                webServer.Send_Ok(clientSocket, oldOrder, "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Добавить гостя в заказ
        /// </summary>
        /// <response code="200">Гость успешно добавлен в заказ</response>
        /// <response code="500">Гость не был добавлен</response>
        private void AddGuest_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.requestParams.GetParam<Guid>("orderId", Guid.Empty);
                var guestPhone = args.requestParams.GetParam<string>("guest", String.Empty);
                // A key parameter in the request overrides the plugin's configured key. Below, the
                // key is split on ':' and its two parts are passed to the decryption.
                var key = args.requestParams.GetParam<string>("key", null) ?? PluginContext.PluginConfig.Key;

                // The order id is checked before the guest value, so a request missing both
                // reports only the order id.
                if (orderId == Guid.Empty)
                {
                    webServer.Send_BadRequest(clientSocket, "Value 'orderId' is not correct or empty.");
                    return;
                }

                if (guestPhone == String.Empty)
                {
                    webServer.Send_BadRequest(clientSocket, "Value 'guest' is not correct or empty.");
                    return;
                }

                // The pattern is unanchored, so any value containing eight or more consecutive
                // digits is used as a plain phone number. Anything else is decrypted with the two
                // parts of key. A key with no ':' makes the [1] index throw, which the outer catch
                // reports.
                if (!Regex.IsMatch(guestPhone, @"(\d){8,}"))
                {
                    guestPhone = Awesome.Iiko.EvbeNor.Helpers.Cryptography.Decrypt(
                        guestPhone, 
                        key.Split(':')[0],
                        key.Split(':')[1]);
                }
                
                // Получить администраторский доступ
                var adminCredential = PluginContext.Credentials;

                // Single throws when no order returned by GetOrders has this id, or when more than
                // one does. The catch turns that into an internal-error reply rather than a
                // not-found reply.
                var order = PluginContext.Operations.GetOrders().Single(x => x.Id == orderId);

                // Проверить наличие номера учетной записи клиента
                var client = PluginContext.Operations.TryGetClientByPhone(guestPhone);
                // A phone with no matching client stops here with a bad request, before the order
                // is changed.
                if (client == null)
                {
                    webServer.Send_BadRequest(clientSocket, "Номер телефона гостя не найден в системе.");
                    return;
                }

                // Добавить в заказ учетную запись клиента
                PluginContext.Operations.AddClientToOrder(adminCredential, order, client);

                // Waits one second after AddClientToOrder and then reads the order again. The
                // response is built from that later read rather than from the object fetched
                // before the change.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                order = PluginContext.Operations.GetOrders().Single(x => x.Id == orderId);
                
                // AddedGuest is true on every path that reaches this point, since each failure
                // returns or throws earlier.
                webServer.SendOkResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                {
                    StatusCode = "200",
                    OrderId = orderId,
                    Order = order,
                    AddedGuest = true
                }, Formatting.Indented)), "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Получить способы оплаты
        /// </summary>
        private void GetPaymentTypes_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket)
        {
            try
            {
                // Serializes whatever GetPaymentTypes returns directly, without the StatusCode
                // wrapper the other routes add.
                webServer.SendOkResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(
                        PluginContext.Operations.GetPaymentTypes(), Formatting.Indented)),
                    "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Метод отправляет в POS integrationApi REST запрос для получение максимального и минимальной суммы
        /// кешбека в рублях, которую можно воспользоватья из списка Бонусных программ
        /// </summary>
        private void Route_GetBonusLimits(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                // orderId defaults to Guid.Empty, and Single throws unless some order has that id.
                // A missing id therefore normally ends in the catch below.
                var orderId = args.requestParams.GetParam<Guid>("orderId", Guid.Empty);
                var order = PluginContext.Operations.GetOrders().Single(x => x.Id == orderId);
                // GetPaymentLimit catches its own failures and writes them into its result. Limit
                // errors therefore still produce a normal reply with per-wallet codes rather than
                // an error response.
                var limitObject = GetPaymentLimit(order);

                // Serialized without indentation, unlike the /orders and /add_guest replies.
                var jsonResult = JsonConvert.SerializeObject(new
                {
                    StatusCode = "200",
                    OrderId = orderId.ToString(),
                    Order = order,
                    MaxBonusSum = limitObject,
                    LimitSended = true
                });

                webServer.SendOkResponse(clientSocket, Encoding.UTF8.GetBytes(jsonResult),
                    "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Перевести заказ в состояние 'выставлен счет'
        /// </summary>
        private void SetOrderToBill_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Read outside the try, so a throw here is caught by OnRoute.
            Guid orderId = args.requestParams.GetParam<Guid>("orderId", Guid.Empty);
            string pin = args.requestParams.GetParam<string>("pin", String.Empty);

            try
            {
                // Получить администраторский доступ
                Resto.Front.Api.Data.Security.ICredentials adminCredential = PluginContext.Credentials;

                // A non-blank pin replaces the plugin credentials with those from
                // AuthenticateByPin, and printing below runs with them. A blank or missing pin
                // keeps PluginContext.Credentials.
                if (!String.IsNullOrWhiteSpace(pin))
                {
                    adminCredential = PluginContext.Operations.AuthenticateByPin(pin);
                }

                // SingleOrDefault gives null for an unknown id, which is answered with not found
                // below. Duplicate ids still throw into the catch.
                var order = PluginContext.Operations.GetOrders().SingleOrDefault(x => x.Id == orderId);

                if (order != null)
                {
                    // В случае, если заказ уже находится в статусе пречек - вывести сообщение в журнал
                    if (order.Status == OrderStatus.Bill)
                    {
                        // Refuses to bill twice: an order already in Bill gets a bad request, and
                        // nothing is printed.
                        webServer.Send_BadRequest(clientSocket, String.Format("Order '{0}' status is already bill.", orderId));
                        return;
                    }
                    
                    // Подготовить список позиций для печати
                    var orderItemsToPrint = order.Items.OfType<IOrderCookingItem>()
                        .Where(i => i.Status == OrderItemStatus.Added).ToList();

                    // Для кухонных позиций, которые никогда не печатались, сделать печать
                    if (orderItemsToPrint.Any())
                    {
                        // Напечатать позиции заказа в станциях
                        PluginContext.Operations.PrintOrderItems(adminCredential, order, orderItemsToPrint);
                    }

                    // Напечатать 'промежуточный' чек
                    PluginContext.Operations.PrintBillCheque(adminCredential, order, PrinterSelectionMode.SelectPrinter);

                    // Обновить информация о заказе
                    order = PluginContext.Operations.GetOrders().Single(x => x.Id == orderId);

                    // Получить максимальные бонусные лимиты
                    var limitObject = GetPaymentLimit(order);

                    // Before the bill cheque, only cooking items still in Added status were
                    // printed, and the order was read again after printing. That fresh read
                    // matters because GetPaymentLimit queries limits only for Bill or Closed
                    // orders, and the object checked above was not in Bill.
                    webServer.SendOkResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                    {
                        StatusCode = "200",
                        OrderId = orderId,
                        Order = order,
                        MaxBonusSum = limitObject,
                        LimitSended = true
                    })), "application/json; charset=utf-8");
                }
                else
                {
                    // An unknown id reaches here without printing anything.
                    webServer.Send_NotFound(clientSocket, String.Format("Order '{0}' not found.", orderId));
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }
        
        /// <summary>
        /// Метод возращает объект с данными о лимитах в рублях для кешбека
        /// </summary>
        private object GetPaymentLimit(IOrder order)
        {
            // Each of the eight values is assigned on every path: order not billed, each limit
            // found or missing, or an exception. So the returned object is always complete.
            int maxIikoPayCode, maxWalletPayCode;
            string maxIikoPayMessage, maxWalletPayMessage;
            decimal maxIikoPaySum, minIikoPaySum, maxWalletPaySum, minWalletPaySum;

            try
            {
                // Orders that are neither Closed nor Bill get zero sums and code 505 for both
                // wallets, without contacting PaymentClient.
                if (order.Status != OrderStatus.Closed && order.Status != OrderStatus.Bill)
                {
                    minWalletPaySum = minIikoPaySum = 
                        maxWalletPaySum = maxIikoPaySum = 0;

                    maxWalletPayCode = maxIikoPayCode = 505;

                    maxIikoPayMessage = maxWalletPayMessage = 
                        "Невозможно получить бонусные лимиты так как заказ не 'Пречек'";
                }
                else
                {
                    // A one-second pause precedes the two limit queries. The wallet limit uses
                    // PosConfig.WalletId, and the other uses DepositWalletId, or Guid.Empty when
                    // that is null.
                    System.Threading.Thread.Sleep(1000);
                    var walletPayLimit = PluginContext.PaymentClient.GetPaymentLimit(order.Id, PluginContext.PosConfig.WalletId);
                    var iikoPayLimit = PluginContext.PaymentClient.GetPaymentLimit(order.Id, PluginContext.PosConfig.DepositWalletId ?? Guid.Empty);

                    // Each wallet is judged on its own, and a null result gives zero sums and code
                    // 404 for that wallet only. Example: the wallet query returns MaxSum 300 and
                    // MinSum 50 while the deposit query returns null. The result then has
                    // MaxWalletPayCode 200 with 300/50, and MaxIikoPayCode 404 with 0/0.
                    if (iikoPayLimit != null)
                    {
                        maxIikoPaySum = iikoPayLimit.MaxSum;
                        minIikoPaySum = iikoPayLimit.MinSum;
                        
                        maxIikoPayCode = 200;
                        maxIikoPayMessage = "Бонусные лимиты получены успешно";
                    }
                    else
                    {
                        minIikoPaySum = maxIikoPaySum = 0;
                        maxIikoPayCode = 404;
                        maxIikoPayMessage = "Невозможно получить бонусные лимиты так как POS cервер не отвечает";
                    }

                    if (walletPayLimit != null)
                    {
                        maxWalletPaySum = walletPayLimit.MaxSum;
                        minWalletPaySum = walletPayLimit.MinSum;

                        maxWalletPayCode = 200;
                        maxWalletPayMessage = "Бонусные лимиты получены успешно";
                    }
                    else
                    {
                        minWalletPaySum = maxWalletPaySum = 0;
                        maxWalletPayCode = 404;
                        maxWalletPayMessage = "Невозможно получить бонусные лимиты так как POS cервер не отвечает";
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception overwrites both wallets with zero sums, code 400 and the exception
                // message. This holds even if the exception was thrown after one wallet had
                // already been filled in.
                Log.Error(e, e.Message);

                maxIikoPaySum = maxWalletPaySum = minIikoPaySum = minWalletPaySum = 0;

                maxIikoPayCode = maxWalletPayCode = 400;

                maxIikoPayMessage = maxWalletPayMessage = e.Message;
                
            }

            return new
            {
                MaxWalletPayCode = maxWalletPayCode,
                MaxIikoPayCode = maxIikoPayCode,
                MaxWalletPayMessage = maxWalletPayMessage,
                MaxIikoPayMessage = maxIikoPayMessage,
                MaxWalletPaySum = maxWalletPaySum,
                MaxIikoPaySum = maxIikoPaySum,
                MinWalletPaySum = minWalletPaySum,
                MinIikoPaySum = minIikoPaySum,
            };
        }

        private void Ping_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket)
        {
            try
            {
                // Health check. It is answered only after the token check and makes no operations
                // call.
                webServer.Send_Ok(clientSocket, new
                {
                    Result = "WORKING"
                }, "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void SendError_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // message is checked before sender, so a request missing both reports only the
            // message. Values that are blank or whitespace count as missing.
            string message = args.requestParams.GetParam<string>("message", String.Empty);
            string sender = args.requestParams.GetParam<string>("sender", String.Empty);
            
            if (String.IsNullOrWhiteSpace(message))
            {
                webServer.Send_BadRequest(clientSocket, "Message param is empty.");
                return;
            }

            if (String.IsNullOrWhiteSpace(sender))
            {
                webServer.Send_BadRequest(clientSocket, "Sender param is empty.");
                return;
            }
            
            try
            {
                // The pair is echoed back only after AddErrorMessage returns. If that call throws,
                // the catch sends the error instead.
                PluginContext.Operations.AddErrorMessage(message, sender);
                webServer.Send_Ok(clientSocket, new
                {
                    Sender = sender,
                    Message = message
                }, "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void SendInfo_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Same validation order as SendError_route. The pair goes to AddNotificationMessage
            // and is echoed back on success.
            string message = args.requestParams.GetParam<string>("message", String.Empty);
            string sender = args.requestParams.GetParam<string>("sender", String.Empty);

            if (String.IsNullOrWhiteSpace(message))
            {
                webServer.Send_BadRequest(clientSocket, "Message param is empty.");
                return;
            }

            if (String.IsNullOrWhiteSpace(sender))
            {
                webServer.Send_BadRequest(clientSocket, "Sender param is empty.");
                return;
            }

            try
            {
                PluginContext.Operations.AddNotificationMessage(message, sender);
                webServer.Send_Ok(clientSocket, new
                {
                    Sender = sender,
                    Message = message
                }, "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void SendWarn_route(VeltaTra.App.WebServer.OldEngine.WebServer webServer, Socket clientSocket, RouteEventArgs args)
        {
            // Same validation order as SendError_route. The pair goes to AddWarningMessage and is
            // echoed back on success.
            string message = args.requestParams.GetParam<string>("message", String.Empty);
            string sender = args.requestParams.GetParam<string>("sender", String.Empty);

            if (String.IsNullOrWhiteSpace(message))
            {
                webServer.Send_BadRequest(clientSocket, "Message param is empty.");
                return;
            }

            if (String.IsNullOrWhiteSpace(sender))
            {
                webServer.Send_BadRequest(clientSocket, "Sender param is empty.");
                return;
            }
            
            try
            {
                PluginContext.Operations.AddWarningMessage(message, sender);
                webServer.Send_Ok(clientSocket, new
                {
                    Sender = sender,
                    Message = message
                }, "application/json; charset=utf-8");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }
    }
}
