/*
 * Runs a listener that checks a shared token on every request and dispatches by route path to
 * delegates supplied by the owner. Start creates a WebServerEngine, subscribes OnRoute and starts
 * listening; Stop tears it down, and Restart does both with a pause between. OnRoute rejects
 * requests whose token differs from the configured one, then calls a route method that reads the
 * order id and invokes the matching Action with the client socket, so the delegate itself writes
 * the reply. Each route method catches its own exceptions, logs them unless the order was already
 * in use, and answers with an internal-server-error reply.
 */
using VeltaTra.App.WebServer.Base;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VeltaTra.App.Handlers
{
    public class WebServer
    {
        /// <summary>
        /// Null until Start and again after Stop; Start uses null as the sign that no engine is
        /// running.
        /// </summary>
        public WebServerEngine WebServerEngine { get; set; }

        /// <summary>
        /// Assigned by the owner before requests arrive, and each delegate must write the response
        /// to the socket itself. If one is left unset, its route's Invoke throws, and the route's
        /// catch answers with an internal server error. AddGuestAction receives the order id, the
        /// guest string and the plugin key.
        /// </summary>
        public Action<Socket, Guid, string, string> AddGuestAction { get; set; }
        public Action<Socket, Guid> OrderPaymentLimitAction { get; set; }
        public Action<Socket, Guid> SetOrderToBillAction { get; set; }
        public Action<Socket, Guid> GetBonusLimitsAction { get; set; }
        public Action<Socket, Guid> BonusesSpendAction { get; set; }
        public Action<Socket, Guid> OrderToBillAction { get; set; }
        public Action<Socket, Guid> GetOrdersAction { get; set; }
        public Action<Socket> GetPaymentTypesAction { get; set; }

        #region Public Methods

        /// <summary>
        /// Because Stop nulls the engine, the following Start always builds a fresh one after the
        /// 5-second wait on the calling thread.
        /// </summary>
        public void Restart()
        {
            Stop();
            Thread.Sleep(TimeSpan.FromSeconds(5));
            Start();
        }

        public void Start()
        {
            // A second Start while an engine exists does nothing, so the port is bound only once.
            if (WebServerEngine == null)
            {
                WebServerEngine = new WebServerEngine();
                WebServerEngine.OnRoute += OnRoute;
                // Listens on all IPv4 interfaces on the fixed port 9002.
                WebServerEngine.Start(IPAddress.Parse("0.0.0.0"), 9002, 5);
            }
        }

        public void Stop()
        {
            // Clearing the field lets the next Start create a new engine.
            WebServerEngine?.Stop();
            WebServerEngine = null;
        }

        #endregion

        #region Private Methods

        void OnRoute(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            const string Forbidden = "Access 'token' is not correct or empty.";

            try
            {
                // A missing token becomes "None", and the comparison below is exact and
                // case-sensitive.
                var token = args.RequestParams.GetParam("token", "None");
                if (PluginContext.EvbeNorConfig.Token != token)
                {
                    webServer.Send_Forbidden(clientSocket, Forbidden);
                    return;
                }

                // The two /v1 routes read the order id from "order_id", and the others read
                // "orderId". An unknown route is logged as a warning and answered as not
                // implemented.
                switch (args.RequestParams.Route)
                {
                    case "/v1/order/to_bill":       //Метод служит для печати пречека по номеру заказа из iiko. Требует указания параметра "token" и "order_id"
                        OrderToBill_route(webServer, clientSocket, args);
                        break;
                    case "/v1/order/payment_limit":
                        OrderPaymentLimit_route(webServer, clientSocket, args);
                        break;
                    case "/bonuses_spend":
                        BonusesSpend_route(webServer, clientSocket, args);
                        break;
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
                        GetBonusLimits_route(webServer, clientSocket, args);
                        break;
                    case "/set_order_to_bill":
                        SetOrderToBill_route(webServer, clientSocket, args);
                        break;
                    default:
                        Serilog.Log.Warning("Route {Route} is not implemented.", args.RequestParams.Route);
                        webServer.Send_NotImplemented(clientSocket, $"Route '{args.RequestParams.Route}' is not implemented.");
                        break;
                }
            }
            catch (Exception e)
            {
                // Only failures in the token check or the dispatch itself land here, because each
                // route method catches its own errors.
                Serilog.Log.Error(e, e.Message);
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// A missing order_id becomes Guid.Empty and is still passed on. A failure is answered with
        /// a TemplateResponce holding the exception type name and message, the same shape that
        /// OrderPaymentLimit and BonusesSpend use.
        /// </summary>
        private void OrderToBill_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("order_id", Guid.Empty);
                OrderToBillAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                // EntityAlreadyInUseException is still answered but not logged; every other
                // exception is logged first.
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "OrderToBill", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, new TemplateResponce { Status = RestSharp.ResponseStatus.Error, Error = e.GetType().Name, ErrorMessage = e.Message });
            }
        }

        private void OrderPaymentLimit_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("order_id", Guid.Empty);
                OrderPaymentLimitAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "OrderPaymentLimit", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, new TemplateResponce { Status = RestSharp.ResponseStatus.Error, Error = e.GetType().Name, ErrorMessage = e.Message });
            }
        }

        private void BonusesSpend_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("orderId", Guid.Empty);
                BonusesSpendAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "BonusesSpend", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, new TemplateResponce
                {
                    Status = RestSharp.ResponseStatus.Error,
                    Error = e.GetType().Name,
                    ErrorMessage = e.Message
                });
            }
        }

        /// <summary>
        /// From this route on, failures are answered with the plain exception message instead of a
        /// TemplateResponce.
        /// </summary>
        private void GetOrders_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("orderId", Guid.Empty);
                GetOrdersAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "GetOrders", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void AddGuest_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("orderId", Guid.Empty);
                // A missing guest parameter becomes an empty string.
                var guest = args.RequestParams.GetParam("guest", string.Empty);
                // The key given with the request, else the configured plugin key.
                var pluginKey = args.RequestParams.GetParam("key", default(string)) ?? PluginContext.PluginConfig.Key;
                AddGuestAction.Invoke(clientSocket, orderId, guest, pluginKey);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "AddGuest", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Needs no parameter besides the token, so the delegate receives only the socket.
        /// </summary>
        private void GetPaymentTypes_route(WebServerEngine webServer, Socket clientSocket)
        {
            try
            {
                GetPaymentTypesAction.Invoke(clientSocket);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "GetPaymentTypes", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void GetBonusLimits_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("orderId", Guid.Empty);
                GetBonusLimitsAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "GetBonusLimits", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        private void SetOrderToBill_route(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args)
        {
            try
            {
                var orderId = args.RequestParams.GetParam("orderId", Guid.Empty);
                SetOrderToBillAction.Invoke(clientSocket, orderId);
            }
            catch (Exception e)
            {
                if (!(e is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    Serilog.Log.Error(e, "При обработке {RouteName} запроса произошла ошибка: {ErrorMessage}", "SetOrderToBill", e.Message);
                }
                webServer.Send_InternalServerError(clientSocket, e.Message);
            }
        }

        #endregion
    }
}
