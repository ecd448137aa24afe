/*
 * Keeps a WebSocket client connected to the configured server's cable path, subscribes it to
 * PluginMonitorChannel, and turns incoming JSON commands into order operations whose outcome is
 * sent back on that channel. Start creates the socket and wires its events. Connect sets TLS 1.2,
 * the token and the origin, connects, and sends the subscribe message; OnClose calls Connect again
 * after an abnormal closure. HandlerCommand parses each message in three stages: protocol type,
 * nested POS-data command, then check-in or bonus-spend action. Replies share one shape: command
 * "message", the channel identifier as a JSON string, and a data JSON string with action and
 * transaction_id, plus error_code and error_message on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using Awesome.Iiko.WebSocket;
using Awesome.Iiko.WebSocket.Events;
using Awesome.Iiko.WebSocket.Models;
using VeltaTra.App.Extensions;
using Newtonsoft.Json;

namespace VeltaTra.App.Handlers
{
    public class WebSocketHandlerOld: IDisposable
    {
        #region CommandNames
        /// <summary>
        /// The action names both match incoming commands and fill the action field of replies; the
        /// channel name goes into every reply's identifier.
        /// </summary>
        private const string CheckInActionName = "check_in";
        private const string BonusesSpendActionName = "bonuses_spend";
        private const string messageCommandName = "message";
        private const string PluginMonitorChannelName = "PluginMonitorChannel";
        #endregion

        /// <summary>
        /// Null before Start and after Stop; WebSocketSend checks it and only logs a warning when
        /// there is no socket.
        /// </summary>
        private Awesome.Iiko.WebSocket.WebSocket _webSocket;

        public WebSocketHandlerOld()
        {

        }

        private void OnMessage(object sender, MessageEventArgs e)
        {
            HandlerCommand(e.Data);
        }

        /// <summary>
        /// Each stage runs in its own try, so a missing part of the message falls through to the
        /// next stage instead of ending the handling. A NullReferenceException in the first two
        /// stages is swallowed silently, while other errors are logged.
        /// </summary>
        private void HandlerCommand(string data)
        {
            try
            {
                // Renames a "message" object key to "context", with or without a space after the
                // colon, so that it binds to CommandObject.Context. A "message" key holding a
                // string is left as is, because the match needs the brace.
                data = data.Replace("\"message\":{", "\"context\":{").Replace("\"message\": {", "\"context\": {");
                var cmd = JsonConvert.DeserializeObject<CommandObject>(data);
                try
                {
                    // Protocol messages end the handling: ping and welcome do nothing, and
                    // confirm_subscription is logged.
                    switch (cmd.Type)
                    {
                        case "ping":
                            Command_Ping();
                            return;

                        case "welcome":
                            Command_Welcome();
                            return;

                        case "confirm_subscription":
                            Command_ConfirmSubscription();
                            return;
                    }
                }
                catch (NullReferenceException) { }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Other command error. {@Data}", data);
                }

                try
                {
                    // A message without context or content throws NullReferenceException here,
                    // which sends control on to the third stage.
                    var command = cmd.Context.Content.Command;
                    var dataObject = cmd.Context.Content.Data;

                    switch (command)
                    {
                        case "update_pos_data":
                            Command_UpdatePosData(dataObject);
                            return;
                    }
                }
                catch (NullReferenceException) { }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Other command error. {@Data}", data);
                }

                try
                {
                    var command = cmd.Context.Command;
                    var payload = cmd.Context.Data;

                    // Context.Data is itself a JSON string, so it is deserialized a second time to
                    // get the transaction id and args.
                    var obj = JsonConvert.DeserializeObject<DataObject>(payload);
                    Serilog.Log.Information("Get WS-command {Command} : {@Data}", command, data);
                    switch (command)
                    {
                        case CheckInActionName:
                            Command_CheckIn(obj.TransactionId, obj.Args.OrderIikoId, obj.Args.GuestPhone);
                            return;

                        case BonusesSpendActionName:
                            Command_BonusesSpend(obj.TransactionId, obj.Args.OrderIikoId);
                            return;
                        default:
                            UnknownCommand(payload);
                            return;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions that Command_CheckIn or Command_BonusesSpend rethrow end up here
                    // and are logged with the raw message.
                    Serilog.Log.Error(e, "Other command error. {@Data}", data);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Other command error. {@Data}", data);
            }
        }

        public void WebSocketSend(string msg)
        {
            if (_webSocket != null)
            {
                Serilog.Log.Information("Send WS-message: {Msg}", msg);

                _webSocket.Send(msg);
            }
            else
            {
                Serilog.Log.Warning("WS-message not send: {Msg}", msg);
            }
        }

        private void OnClose(object sender, CloseEventArgs e)
        {
            Serilog.Log.Information("WebSocket close:\nReason:{Reason}\nCode:{Code}", e.Reason, e.Code);
            // 1006 is the WebSocket abnormal-closure code. Only for that code does the handler
            // block the event thread for 10 seconds and then reconnect; other codes leave the
            // socket closed.
            if (e.Code == 1006)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
                Connect();
            }
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            Serilog.Log.Error(e.Exception, "WebSocket. OnError: {Message}", e.Message);
        }

        private void OnOpen(object sender, EventArgs e)
        {
            Serilog.Log.Information("WebSocket open connection");
        }

        public WebSocketHandlerOld Start()
        {
            // The URL is the configured Server with its path replaced by "cable", and it is fixed
            // for the life of this socket.
            _webSocket = new Awesome.Iiko.WebSocket.WebSocket(new UriBuilder(PluginContext.EvbeNorConfig.Server) { Path = $"cable" }.Uri.AbsoluteUri);
            // Handlers are attached before the first Connect so that the events of the first
            // connection are caught.
            _webSocket.OnMessage += OnMessage;
            _webSocket.OnClose += OnClose;
            _webSocket.OnError += OnError;
            _webSocket.OnOpen += OnOpen;
            Connect();

            // Returns itself so that construction and Start can be chained.
            return this;
        }

        public void Stop()
        {
            _webSocket?.Close();
            _webSocket?.Dispose();
            // With the field cleared, later sends only log a warning.
            _webSocket = null;
        }

        private void Connect()
        {
            try
            {
                // TLS, token and origin are set again on every Connect, so a reconnect picks up a
                // changed token or server root.
                _webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                _webSocket.Token = PluginContext.EvbeNorConfig.Token;
                // The origin is the server root with its path cleared.
                _webSocket.Origin = new UriBuilder(PluginContext.EvbeNorConfig.Server) { Path = "" }.Uri.AbsoluteUri;
                Serilog.Log.Information("WebSocket try connect:\nURL:'{Url}'\nOrigin:'{Origin}'", _webSocket.Url, _webSocket.Origin);
                _webSocket.Connect();
                // The subscription is sent right after connecting. Its identifier is a
                // JSON-encoded string, not a nested object.
                WebSocketSend(new Dictionary<string, string>
                {
                    { "command", "subscribe" },
                    { "identifier", "{\"channel\":\"PluginMonitorChannel\"}" }
                }.ToJson(Formatting.Indented));

                Serilog.Log.Information("WebSocket connect:\nURL:'{Url}'\nOrigin:'{Origin}'", _webSocket.Url, _webSocket.Origin);
            }
            catch (Exception e)
            {
                // A failed connect is only logged, and this catch schedules no retry.
                Serilog.Log.Error(e, "WebSocket connect error");
            }
        }

        private void Command_Ping()
        {
        }

        private void Command_Welcome()
        {
        }

        private void Command_ConfirmSubscription()
        {
            Serilog.Log.Information("WebSocket confirm subscription");
        }

        private void Command_UpdatePosData(DataObject data)
        {
            // Overwrites the shared PosConfig values with the ones from the server; the log line
            // masks the password and the credentials string.
            PluginContext.PosConfig.CredentialsString = data.PosCredentials;
            PluginContext.PosConfig.Address = data.PosAddress;
            PluginContext.PosConfig.Port = data.PosPort;
            PluginContext.PosConfig.IsEnabled = data.PosEnabled;
            PluginContext.PosConfig.Credentials = new QuaneFen.Models.Credentials { Login = data.PosLogin, Password = data.PosPassword };

            Serilog.Log.Information("Перезапуск PosApi с новыми параметрами: {@Data}", new { data.PosEnabled, data.PosLogin, PosPassword = "***", PosCredentials = "***", data.PosAddress, data.PosPort });
        }

        private void Command_BonusesSpend(Guid transactionId, Guid orderIikoId)
        {
            try
            {
                // An id that is not found is treated as the parent of split orders. Every order
                // whose parent id matches is marked with bonuses, and one success reply is sent.
                // With no such child, an EntityNotFoundException goes to the catch.
                if (PluginContext.Operations.TryGetOrderById(orderIikoId) == null)
                {
                    // Deferred query, run again by Any, ToList and the Select in the log call.
                    var splitedOrders = PluginContext.Operations.GetOrders().Where(item => item.GetParentId() == orderIikoId);
                    if (splitedOrders.Any())
                    {
                        splitedOrders.ToList().ForEach(item => item.AsWithBonuses());
                        Serilog.Log.Error("Произведено списание баллов через приложение гостя (или чат бот) в сплит заказ.\nId исходного заказа: {ParentOrderId}\nId дочерних заказов: {childOrderIds}", orderIikoId, splitedOrders.Select(item => item.Id).ToArray());
                        var jsonWs = new
                        {
                            command = messageCommandName,
                            identifier = new { channel = PluginMonitorChannelName }.ToJson(Formatting.None),
                            data = new
                            {
                                action = BonusesSpendActionName,
                                message = new
                                {
                                    transaction_id = transactionId
                                }
                            }.ToJson(Formatting.None)
                        }.ToJson(Formatting.None);

                        WebSocketSend(jsonWs);
                    }
                    else
                    {
                        throw new Resto.Front.Api.Exceptions.EntityNotFoundException(orderIikoId, typeof(Resto.Front.Api.Data.Orders.IOrder));
                    }
                }
                else
                {
                    // For a found order, the reply carries only the transaction id, which marks
                    // success.
                    PluginContext.Operations.GetOrderById(orderIikoId).AsWithBonuses();

                    var jsonWs = new
                    {
                        command = messageCommandName,
                        identifier = new { channel = PluginMonitorChannelName }.ToJson(Formatting.None),
                        data = new
                        {
                            action = BonusesSpendActionName,
                            message = new
                            {
                                transaction_id = transactionId
                            }
                        }.ToJson(Formatting.None)
                    }.ToJson(Formatting.None);

                    WebSocketSend(jsonWs);
                }
            }
            catch (Exception oex)
            {
                // Every failure is reported with HResult and message. The exception is then
                // rethrown to HandlerCommand unless it is EntityAlreadyInUseException.
                var jsonWsCheker = new
                {
                    command = messageCommandName,
                    identifier = new { channel = PluginMonitorChannelName }.ToJson(Formatting.None),
                    data = new
                    {
                        action = BonusesSpendActionName,
                        error_code = oex.HResult,
                        error_message = oex.Message,
                        message = new
                        {
                            transaction_id = transactionId
                        }
                    }.ToJson(Formatting.None)
                }.ToJson(Formatting.None);

                WebSocketSend(jsonWsCheker);

                if (!(oex is Resto.Front.Api.Exceptions.EntityAlreadyInUseException))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The success reply is built first, and then the bonus limit and the guest are set through
        /// OrdersClient. A failure in either is logged at information level and does not stop the
        /// other. The reply is sent in every case, with mas_sum and a fixed order_skyway_id of 0.
        /// </summary>
        private void SendCheckinDataToBackend(Guid transactionId, Guid orderIikoId, string guestPhone, decimal masSum)
        {
            var jsonWsCheker = new
            {
                command = messageCommandName,
                identifier = new { channel = PluginMonitorChannelName }.ToJson(Formatting.None),
                data = new
                {
                    action = CheckInActionName,
                    message = new
                    {
                        transaction_id = transactionId,
                        args = new
                        {
                            mas_sum = masSum,
                            order_skyway_id = 0
                        }
                    }
                }.ToJson(Formatting.None)
            }.ToJson(Formatting.None);

            try
            {
                PluginContext.OrdersClient.SetBonusLimit(orderIikoId, masSum);
            }
            catch (Exception oex)
            {
                Serilog.Log.Information(oex,"Отправка бонусных лимитов во время чекина закончилась ошибкой: {ErrorMessage}", oex.Message);
            }

            try
            {
                PluginContext.OrdersClient.SetGuest(orderIikoId, guestPhone);
            }
            catch (Exception oex)
            {
                Serilog.Log.Information(oex, "Отправка информации о госте во время чекина закончилась ошибкой: {ErrorMessage}", oex.Message);
            }

            WebSocketSend(jsonWsCheker);
        }

        private void Command_CheckIn(Guid transactionId, Guid orderIikoId, string guestPhone)
        {
            try
            {
                // DoCheckn yields masSum, which becomes both the bonus limit and mas_sum. If
                // DoCheckn throws, nothing reaches OrdersClient and an error reply goes out
                // instead.
                OrderExtensions.DoCheckn(orderIikoId, guestPhone, out var masSum);

                SendCheckinDataToBackend(transactionId, orderIikoId, guestPhone, masSum);
            }
            catch (Exception eCheker)
            {
                var jsonWsCheker = new
                {
                    command = messageCommandName,
                    identifier = new { channel = PluginMonitorChannelName }.ToJson(Formatting.None),
                    data = new
                    {
                        action = CheckInActionName,
                        error_code = eCheker.HResult,
                        error_message = eCheker.Message,
                        message = new
                        {
                            transaction_id = transactionId
                        }
                    }.ToJson(Formatting.None)
                }.ToJson(Formatting.None);


                WebSocketSend(jsonWsCheker);

                // EntityAlreadyInUseException ends quietly after the reply; any other error is
                // rethrown to HandlerCommand, which logs it.
                if (eCheker is Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
                    return;
                throw;
            }
        }

        private void UnknownCommand(string data)
        {
            Serilog.Log.Information("WebSocket unknown command data:{Data}", data);
        }

        #region Cleanup

        /// <summary>Вызывает неуправляемые ресурсы, которые следует освободить</summary>
        public  void Dispose()
        {
            // Dispose(true) releases the socket, and SuppressFinalize then keeps the finalizer
            // from running.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Вызывает неуправляемые ресурсы, которые следует освободить</summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path touches the socket; from the finalizer, disposing is
            // false and nothing is released.
            if (disposing)
            {
                _webSocket?.Dispose();
            }
        }

        /// <summary>Уничтожает данный экземпляр класса</summary>
        ~WebSocketHandlerOld()
        {
            // Do not re-order Dispose(false) and base.Finalize()
            Dispose(false);
        }

        #endregion
    }

}
