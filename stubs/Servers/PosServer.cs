// Stand-in for the POS integration API (not to be had here): the payment limit route the
// Awesome.Iiko.Pos client calls, checking its login and password and answering from the wallet
// balances it holds.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Servers
{
    public class PosServer : JsonHttpServer
    {
        private readonly string _authorization;

        public PosServer(int port, string login, string password) : base(port)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        /// <summary>
        /// Balance of each wallet, by wallet id.
        /// </summary>
        public Dictionary<Guid, decimal> Wallets { get; } = new Dictionary<Guid, decimal>();

        protected override (int Status, object Body) Answer(string method, string path, WebSocketSharp.Net.HttpListenerRequest request, string body)
        {
            if (request.Headers["Authorization"] != _authorization)
            {
                return (401, new { error = "Wrong login or password." });
            }
            if (method != "GET" || !Regex.IsMatch(path, @"^api/v1/orders/[0-9a-fA-F-]{36}/payment_limit$"))
            {
                return (404, new { error = "No such route." });
            }
            if (!Guid.TryParse(request.QueryString["walletId"], out var walletId) || !Wallets.TryGetValue(walletId, out var balance))
            {
                return (404, new { error = "No such wallet." });
            }
            return (200, new { max_sum = balance, min_sum = 0m });
        }
    }
}
