/*
 * Keeps a WebSocket connection to the server named in EvbeNorConfig.Server and carries out the
 * control commands it receives. Start derives a ws or wss URL with the path "cable", wires the
 * event handlers and calls Connect. Connect sets the token cookie and Origin, connects, and
 * subscribes to PluginMonitorChannel. Incoming text goes through HandlerCommand, which rewrites
 * and deserializes the JSON. Control messages are recognised by their type; everything else is
 * dispatched on context.content.command to handlers for the web server, the order notification
 * handler, configuration and order sync. A close with code 1006 queues a reconnect that runs only
 * while the socket field is still set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using Awesome.Iiko.EvbeNor.Models;
using VeltaTra.App.Extensions;
using VeltaTra.App.Handlers.IikoNotifications;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Serilog;
using WebSocketSharp;

namespace VeltaTra.App.Handlers
{
    /// <summary>
    /// Идентификатор агента
    /// </summary>
    public class WebSocketIdentifierObject
    {
        public string channel;
    }
    
    /// <summary>
    /// Других типов
    /// Типы:
    /// 'welcome'
    /// 'ping'
    /// 'confirm_subscription'
    /// </summary>
    /// <remarks>
    /// Пример:
    /// {
    /// "type": "welcome"
    /// }
    /// </remarks>
    public class WebSocketOtherObject
    {
        public string type;
        public string identifier;
        public int message;
    }
    
    /// <summary>
    /// Содержит служебную информацию
    /// Информация приходит в зависимости от запрашиваемой комманды
    /// </summary>
    public class WebSocketDataObject
    {
        public string info;

        /// <summary>
        /// The fields are nullable so that an absent JSON key stays null. Command_ChangeConfig
        /// applies only the non-null ones, while Command_UpdatePosData copies its fields as they
        /// are, nulls included.
        /// </summary>
        public bool? success;
        
        public int? port;
        
        public bool? demo;
        
        public string demo_ip;
        
        /// <summary>
        /// Read by Command_GetOrders only when from is null.
        /// </summary>
        public DateTimeOffset? dateFrom;
        
        public DateTimeOffset? from;
        
        public DateTimeOffset? to;
        
        public bool? quiet_sync;
        
        public bool? track_discrepancy;
        
        /// <summary>
        /// Подключение к улуге IikoCassaOperationApi
        /// </summary>
        public bool? pos_enabled;
        
        public string pos_login;
        
        public string pos_password;
        
        public string pos_credentials;
        
        public string pos_address;
        
        public int? pos_port;
    }

    /// <summary>
    /// Тело команды с управляющей информацией
    /// </summary>
    public class WebSocketContentObject
    {
        public string command;
        /// <summary>
        /// Null when the message carries no data. A handler that reads a field of it then throws
        /// into HandlerCommand's catch.
        /// </summary>
        public WebSocketDataObject data;
    }

    /// <summary>
    /// Контекст команды
    /// Управляющая команда
    /// </summary>
    public class WebSocketContextObject
    {
        public WebSocketContentObject content;
    }
    
    public class WebSocketCommandObject
    {
        public string command;
        public string type;
        public string identifier;
        /// <summary>
        /// Служебная информация
        /// Содержит информацию о ходе выполнения команды
        /// </summary>
        public string message;
        /// <summary>
        /// Контекст команды
        /// Управляющая команда
        /// </summary>
        public WebSocketContextObject context;
    }
    
    /// <inheritdoc />
    public class WebSocketHandler : IDisposable
    {
        /// <summary>
        /// Экземпляр подключения к EvbeNorApi
        /// </summary>
        private WebSocket _webSocket;

        /// <inheritdoc />
        public WebSocketHandler()
        {
        }

        /// <summary>
        /// Обработчик входящих команд
        /// </summary>
        private void OnMessage (object sender, MessageEventArgs e)
        {
            // Passes the text payload straight on. Parsing and all error handling happen in
            // HandlerCommand.
            HandlerCommand(e.Data);
        }
        
        /// <summary>
        /// Обработчик входящиих сообщений
        /// </summary>
        private void HandlerCommand(string data)
        {
            try
            {
                // Данное изменения формата связано с не совершенством используемого сервиса на backend
                // В первоначальном варианте мы используем formatter: 'json.camelize', который работает в коре
                // ActionCable. В формате 'json.camelize' ключ 'content' называется как 'message'.
                // В следующем обновлении backend нужно перевести на Newtonsoft. Соотвественно в C# проекте 
                // придется все вернуть.
                data = data
                    .Replace("\"message\":{", "\"context\":{")
                    .Replace("\"message\": {", "\"context\": {");

                // The rewrite above is needed because message is a string field here: a JSON
                // object under that key would not deserialize into it, while under "context" it
                // maps to WebSocketContextObject. Only the two exact spellings are rewritten, and
                // every occurrence in the text is replaced, nested ones included.
                var command = JsonConvert.DeserializeObject<WebSocketCommandObject>(data);

                try
                {
                    // Messages typed ping, welcome or confirm_subscription return here before any
                    // command dispatch. A null command, as from a JSON literal null, matches
                    // neither switch and ends in UnknownCommand.
                    switch (command?.type)
                    {
                        case "ping":
                            Command_Ping(this, null);
                            return;
                        case "welcome":
                            Command_Welcome(this, null);
                            return;
                        case "confirm_subscription":
                            Command_ConfirmSubscription(this, null);
                            return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Other command error. Data: " + data);
                }

                // Messages with any other type, or no type, are dispatched on
                // context.content.command. A missing context or an unmatched command goes to
                // UnknownCommand with the rewritten text.
                switch (command?.context?.content?.command)
                {
                    case "restart_web":
                        Command_RestartWebServer(this, command.context.content.data);
                        break;
                    case "start_web":
                        Command_StartWebServer(this, command.context.content.data);
                        break;
                    case "stop_web":
                        Command_StopWebServer(this, command.context.content.data);
                        break;
                    
                    case "restart_notification":
                        Command_RestartNotification(this, command.context.content.data);
                        break;
                    case "start_notification":
                        Command_StartNotification(this, command.context.content.data);
                        break;
                    case "stop_notification":
                        Command_StopNotification(this, command.context.content.data);
                        break;
                    
                    case "change_config":
                        Command_ChangeConfig(this, command.context.content.data);
                        break;
                    case "send_info":
                        Command_SendInfo(this, command.context.content.data);
                        break;
                    case "get_orders":
                        Command_GetOrders(this, command.context.content.data);
                        break;
                    case "update_pos_data":
                        Command_UpdatePosData(this, command.context.content.data);
                        break;
                    default:
                        UnknownCommand(this, data);
                        break;
                }
            }
            catch (Exception e)
            {
                // Deserialization errors and handler exceptions end here. They are only logged
                // with the data, and nothing is sent back to the server.
                Log.Error(e, "Data: " + data);
            }
        }

        /// <summary>
        /// Отправить сообщение
        /// </summary>
        /// <param name="msg"></param>
        public void WebSocketSend(string msg)
        {
            // When Stop or Dispose has cleared the socket, the message is dropped with only a log
            // line. The message text is logged either way.
            if (_webSocket != null)
            {
                Log.Information("WebSocket send message: '{Msg}'", msg);
                _webSocket.Send(msg);
            }
            else
            {
                Log.Information("WebSocket not send message: '{Msg}'", msg);
            }
        }

        /// <summary>
        /// Обработчик закрытия подключения
        /// </summary>
        private void OnClose (object sender, CloseEventArgs e)
        {
            Log.Information("WebSocket close:" 
                            + "\nReason:'{Reason}'"
                            + "\nCode:{Code}", 
                e.Reason, e.Code);

            // Only close code 1006 queues a reconnect. Other codes leave the handler closed until
            // Start is called again.
            if (e.Code == 1006)
            {
                // The reconnect waits on a pool thread, so a failed connect does not hold up its
                // caller, such as the plugin's load; a handler disposed meanwhile stays closed.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                    if (_webSocket != null)
                    {
                        Connect();
                    }
                });
            }
        }

        /// <summary>
        /// Обработчик ошибок подключения
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        { 
            Log.Error(e.Exception, "WebSocket. OnError: {Message}", e.Message);
        }
        
        /// <summary>
        /// Обработчик открытого подключения
        /// </summary>
        private void OnOpen(object sender, EventArgs e)
        {
            Log.Information("WebSocket open connection");
        }
        
        public WebSocketHandler Start()
        {
            // An https server gives wss, and any other scheme gives ws. The path is replaced by
            // "cable", so any path in Server is dropped.
            var server = new Uri(PluginContext.EvbeNorConfig.Server);
            string url = new UriBuilder(server)
            {
                Scheme = server.Scheme == Uri.UriSchemeHttps ? "wss" : "ws",
                Path = "cable"
            }.Uri.AbsoluteUri;
            
            // The handlers are attached only here. Reconnects queued by OnClose call Connect on
            // this same socket object.
            _webSocket = new WebSocket(url);
            _webSocket.OnMessage += OnMessage;
            _webSocket.OnClose += OnClose;
            _webSocket.OnError += OnError;
            _webSocket.OnOpen += OnOpen;
            Connect();
            
            return this;
        }
        
        public void Stop()
        {
            // Clearing the field after Close is what makes a reconnect queued in OnClose skip its
            // Connect.
            _webSocket?.Close();
            _webSocket = null;
        }

        /// <summary>
        /// Подключиться к WebSocket
        /// </summary>
        private void Connect()
        {
            try
            {
                // Each attempt re-applies TLS 1.2 for wss, the token cookie and the Origin. The
                // Origin is the server's scheme, host and port with an empty path.
                if (_webSocket.IsSecure)
                {
                    _webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                }

                _webSocket.SetCookie(new WebSocketSharp.Net.Cookie("token", PluginContext.EvbeNorConfig.Token));
                _webSocket.Origin = new UriBuilder(PluginContext.EvbeNorConfig.Server)
                {
                    Path = ""
                }.Uri.AbsoluteUri;

                // The token is masked as "***" in both this log line and the one after connecting.
                Log.Information("WebSocket try connect:" 
                                + "\nURL:'{Url}'" 
                                + "\nToken:'{Token}'" 
                                + "\nOrigin:'{Origin}'",
                    _webSocket.Url,
                    "***",
                    _webSocket.Origin);
                
                // The subscribe message is sent right after Connect returns. Its identifier is a
                // JSON object carried as a string inside the outer JSON.
                _webSocket.Connect();
                
                // Подписка на канал веб-сокета
                WebSocketSend(new Dictionary<string, string>
                {
                    { "command", "subscribe" },
                    {
                        "identifier",
                        "{\"channel\":\"PluginMonitorChannel\"}"
                    }
                }.ToJson(Formatting.Indented));

                Log.Information("WebSocket connect:"
                                + "\nURL:'{Url}'"
                                + "\nToken:'{Token}'"
                                + "\nOrigin:'{Origin}'",
                    _webSocket.Url,
                    "***",
                    _webSocket.Origin);
            }
            catch (Exception e)
            {
                // Failures are only logged; this method does not retry itself, and any later
                // attempt comes from OnClose.
                Log.Error(e, "WebSocket connect error");
            }
        }

        #region Commands
        
        private void Command_Ping(object sender, WebSocketDataObject data)
        {
            
        }
        
        private void Command_Welcome(object sender, WebSocketDataObject data)
        {
            
        }

        private void Command_ConfirmSubscription(object sender, WebSocketDataObject data)
        {
            Log.Information("WebSocket confirm subscription");
        }

        #region WebServer

        private void Command_RestartWebServer(object sender, WebSocketDataObject data)
        {
            PluginContext.WebServerHandler.Restart();
        }

        private void Command_StartWebServer(object sender, WebSocketDataObject data)
        {
            PluginContext.WebServerHandler.Start();
        }

        private void Command_StopWebServer(object sender, WebSocketDataObject data)
        {
            PluginContext.WebServerHandler.Stop();
        }

        #endregion
        
        #region Notification

        private void Command_RestartNotification(object sender, WebSocketDataObject data)
        {
            // Stop runs first because Start creates a handler only when the field is null. Start
            // alone would keep the old handler.
            Command_StopNotification(sender, data);
            Command_StartNotification(sender, data);
        }

        private void Command_StartNotification(object sender, WebSocketDataObject data)
        {
            // Creates a new OrderChangedHandler only when none is set.
            Plugin.OrderChangedHandler ??= new OrderChangedHandler();
        }

        private void Command_StopNotification(object sender, WebSocketDataObject data)
        {
            Plugin.OrderChangedHandler?.Dispose();
            Plugin.OrderChangedHandler = null;
        }

        #endregion
        
        private void Command_ChangeConfig(object sender, WebSocketDataObject data)
        {
            // Only keys present in the data are applied. The values go into the config objects,
            // and nothing is restarted here.
            if (data.success != null)
            {
                PluginContext.PluginConfig.IsSuccess = data.success.Value;
            }

            if (data.port != null)
            {
                PluginContext.WebServerConfig.Port = data.port.Value;
            }

            if (data.demo != null)
            {
                PluginContext.WebServerConfig.IsDemo = data.demo.Value;
            }

            if (data.demo_ip != null)
            {
                PluginContext.WebServerConfig.DemoIp = data.demo_ip;
            }

            Log.Information("Изменение настроек: {@Data}", new { data.success, data.port, data.demo, data.demo_ip });
        }
        
        private void Command_SendInfo(object sender, WebSocketDataObject data)
        {
            // Passes the server's info text to AddNotificationMessage with "EvbeNor" as the
            // sender.
            PluginContext.Operations.AddNotificationMessage(data.info, "EvbeNor");
        }
        
        private void Command_GetOrders(object sender, WebSocketDataObject data)
        {
            // from takes "from", then "dateFrom", then MinValue, and to defaults to the current
            // time. Example: sending only dateFrom selects orders opened from that moment up to
            // now. Delivery orders are not filtered out here, unlike in the /orders route.
            var from = data.from ?? data.dateFrom ?? DateTimeOffset.MinValue;
            var to = data.to ?? DateTimeOffset.Now;

            var orders = PluginContext.Operations.GetOrders()
                .Where(item => item.OpenTime >= from && item.OpenTime <= to)
                .ToList();

            // quiet_sync and track_discrepancy are passed on as nullable values, null when the
            // server left them out.
            PluginContext.OrdersClient.SetOrderGroups(orders, PluginContext.Operations, data.quiet_sync, data.track_discrepancy);

            Log.Information("Send orders: [ {From}, {To} ]\n  Orders count: {OrdersCount}", from, to, orders.Count);
        }
        
        /// <summary>
        /// Метод позволяет получить от сервера управляющие параметры
        /// </summary>
        private void Command_UpdatePosData(object sender, WebSocketDataObject data)
        {
            // устанавливаем параметры
            PluginContext.PosConfig.CredentialsString = data.pos_credentials;
            // Every POS setting is overwritten, so a key missing from the data sets that setting
            // to null.
            PluginContext.PosConfig.Address = data.pos_address;
            PluginContext.PosConfig.Port = data.pos_port;
            
            PluginContext.PosConfig.IsEnabled = data.pos_enabled;
            PluginContext.PosConfig.Credentials = new Credentials
            {
                Login = data.pos_login,
                Password = data.pos_password
            };

            // The password and credentials string are masked before logging.
            Log.Information("Перезапуск PosApi с новыми параметрами: {@Data}", new
            {
                data.pos_enabled,
                data.pos_login,
                pos_password = "***",
                pos_credentials = "***",
                data.pos_address,
                data.pos_port
            });
        }
        
        private void UnknownCommand(object sender, string data)
        {
            Log.Information("WebSocket unknown command data:'{Data}'", data);
        }
        
        #endregion
        
        public void Dispose()
        {
            // Disposes the socket and clears the field, which also stops a reconnect queued in
            // OnClose from connecting.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)_webSocket)?.Dispose();
                _webSocket = null;
            }
        }

        ~WebSocketHandler()
        {
            // The finalizer path does nothing, because Dispose(false) acts only when disposing is
            // true.
            Dispose(false);
        }
    }

}
