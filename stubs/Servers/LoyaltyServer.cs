// Stand-in for the EvbeNor loyalty service (not to be had here): the REST routes the
// Awesome.Iiko.EvbeNor clients call and the ActionCable "cable" WebSocket of PluginMonitorChannel.
// It checks the plugin's token, keeps what it is sent and answers from what it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Awesome.Iiko.EvbeNor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Servers
{
    public class LoyaltyServer : JsonHttpServer
    {
        private const string Identifier = "{\"channel\":\"PluginMonitorChannel\"}";
        private static readonly Random Random = new Random();

        public LoyaltyServer(int port, string token) : base(port)
        {
            Token = token;
            Key = RandomText(32) + ":" + RandomText(16);
            Server.AddWebSocketService<Cable>("/cable", cable =>
            {
                cable.Owner = this;
                cable.CookiesValidator = (request, response) => request["token"]?.Value == Token;
            });
        }

        public string Token { get; }

        /// <summary>
        /// The plugin key handed out on connect, "32 characters:16 characters".
        /// </summary>
        public string Key { get; }

        public string PosAddress { get; set; }
        public int PosPort { get; set; }
        public string PosLogin { get; set; }
        public string PosPassword { get; set; }
        public Guid WalletId { get; set; }
        public Guid DepositWalletId { get; set; }

        public List<JObject> Connects { get; } = new List<JObject>();
        public List<JObject> Disconnects { get; } = new List<JObject>();
        public Dictionary<Guid, JObject> Orders { get; } = new Dictionary<Guid, JObject>();
        public List<JObject> BulkOrders { get; } = new List<JObject>();
        public Dictionary<Guid, string> Guests { get; } = new Dictionary<Guid, string>();
        public Dictionary<Guid, decimal> BonusLimits { get; } = new Dictionary<Guid, decimal>();
        public List<string> SocketMessages { get; } = new List<string>();

        protected override (int Status, object Body) Answer(string method, string path, WebSocketSharp.Net.HttpListenerRequest request, string body)
        {
            if (request.Headers["Authorization"] != Token)
            {
                return (401, new { success = false, errors = new[] { "Wrong plugin token." } });
            }
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            lock (this)
            {
                switch (method + " " + path)
                {
                    case "POST api/v1/plugins/connect":
                        Connects.Add(json);
                        return (200, new
                        {
                            success = true,
                            key = Key,
                            credentials = Cryptography.Encrypt(JsonConvert.SerializeObject(new { login = PosLogin, password = PosPassword }), Key.Split(':')[0], Key.Split(':')[1]),
                            wallet_id = WalletId,
                            deposit_wallet_id = DepositWalletId,
                            pos_enabled = true,
                            pos_address = PosAddress,
                            pos_port = PosPort
                        });
                    case "POST api/v1/plugins/disconnect":
                        Disconnects.Add(json);
                        return (200, true);
                    case "POST api/v1/plugins/orders":
                        Orders[OrderId(json)] = json;
                        return (200, new { success = true });
                    case "POST api/v2/plugins/bulk_orders":
                        BulkOrders.Add(json);
                        json["orders"].Children<JObject>().ToList().ForEach(order => Orders[OrderId(order)] = order);
                        return (200, new { success = true, total_orders = json["orders"].Count() });
                    case "POST api/v1/plugins/orders/max_sum":
                        return SetForKnownOrder(json["orderId"].ToObject<Guid>(), id => BonusLimits[id] = json["maxSum"].ToObject<decimal>());
                }
                var guest = Regex.Match(path, @"^api/v1/plugins/orders/([0-9a-fA-F-]{36})/guest$");
                if (method == "PATCH" && guest.Success)
                {
                    return SetForKnownOrder(Guid.Parse(guest.Groups[1].Value), id => Guests[id] = json["phone"].ToString());
                }
            }
            return (404, new { success = false, errors = new[] { "No such route." } });
        }

        /// <summary>
        /// A single order comes as the plugin serialized it ("Id"), a bulk one camel-cased ("id").
        /// </summary>
        private static Guid OrderId(JObject order) => order.GetValue("Id", StringComparison.OrdinalIgnoreCase).ToObject<Guid>();

        private (int, object) SetForKnownOrder(Guid orderId, Action<Guid> set)
        {
            if (!Orders.ContainsKey(orderId))
            {
                return (404, new { success = false, errors = new[] { $"Order {orderId} was never sent." } });
            }
            set(orderId);
            return (200, new { success = true });
        }

        /// <summary>
        /// Sends a channel command to the connected plugins: "command" or "command {json data}";
        /// a line that starts with "{" goes as it is.
        /// </summary>
        public void Push(string line)
        {
            line = line.Trim();
            var message = line;
            if (!line.StartsWith("{"))
            {
                var parts = line.Split(new[] { ' ' }, 2);
                message = JsonConvert.SerializeObject(new
                {
                    identifier = Identifier,
                    message = new
                    {
                        content = new
                        {
                            command = parts[0],
                            data = parts.Length > 1 ? JObject.Parse(parts[1]) : new JObject()
                        }
                    }
                });
            }
            Out.WriteLine("LoyaltyServer cable -> " + message);
            Server.WebSocketServices["/cable"].Sessions.Broadcast(message);
        }

        private static string RandomText(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (Random)
            {
                return new string(Enumerable.Range(0, length).Select(i => chars[Random.Next(chars.Length)]).ToArray());
            }
        }

        public class Cable : WebSocketBehavior
        {
            public LoyaltyServer Owner { get; set; }

            protected override void OnOpen() => Send("{\"type\":\"welcome\"}");

            protected override void OnMessage(MessageEventArgs e)
            {
                lock (Owner)
                {
                    Owner.SocketMessages.Add(e.Data);
                }
                Owner.Out.WriteLine("LoyaltyServer cable <- " + e.Data);
                var command = JObject.Parse(e.Data);
                if ((string)command["command"] == "subscribe" && (string)command["identifier"] == Identifier)
                {
                    Send(JsonConvert.SerializeObject(new { identifier = Identifier, type = "confirm_subscription" }));
                }
            }
        }
    }
}
