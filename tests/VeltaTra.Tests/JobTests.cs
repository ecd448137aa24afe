using System;
using System.Linq;
using System.Net;
using Awesome.Iiko.EvbeNor.Helpers;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using VeltaTra.App.Workers;
using Xunit;

namespace VeltaTra.Tests
{
    /// <summary>
    /// The plugin's jobs, on one plugin loaded as the terminal loads it.
    /// </summary>
    public class JobTests : IClassFixture<PluginHost>
    {
        /// <summary>
        /// Id of an order in the terminal data. The bonus-limit tests expect the POS wallet limit
        /// of 420 for it, and the changed-order test expects a guest phone for it.
        /// </summary>
        private static readonly Guid BillOrderId = Guid.Parse("0d4f0000-0000-4000-8000-000000000001");
        /// <summary>
        /// Id of an order in the terminal data that both add_guest and set_order_to_bill work on.
        /// set_order_to_bill leaves it in Bill for the rest of the run.
        /// </summary>
        private static readonly Guid NewOrderId = Guid.Parse("0d4f0000-0000-4000-8000-000000000005");
        /// <summary>
        /// Query fragment added to every request. The route test shows that a wrong token is
        /// answered with Forbidden.
        /// </summary>
        private const string Token = "token=" + PluginHost.Token;
        private readonly PluginHost _host;

        /// <summary>
        /// xUnit passes in the one shared host, built before the first test of the class and
        /// disposed after the last.
        /// </summary>
        public JobTests(PluginHost host) => _host = host;

        [Fact]
        public void Web_orders_filters_and_refuses_bad_values()
        {
            var closed = PluginHost.Get("/orders?isClosed=1&" + Token);
            Assert.Equal(HttpStatusCode.OK, closed.Status);
            // Of the orders in the terminal data, only number 2 passes the closed filter. The
            // cache and bulk tests also treat order 2 as the closed order.
            Assert.Equal(new[] { 2 }, closed.Body["Orders"].Select(order => (int)order["Number"]));

            // An isClosed value the route does not accept must give BadRequest rather than an
            // empty list.
            Assert.Equal(HttpStatusCode.BadRequest, PluginHost.Get("/orders?isClosed=5&" + Token).Status);
        }

        [Fact]
        public void Web_add_guest_opens_an_encrypted_phone_with_the_plugin_key()
        {
            var key = _host.Loyalty.Key.Split(':');
            // Escaped so every character of the encrypted text reaches the server unchanged
            // through the query string.
            var phone = Uri.EscapeDataString(Cryptography.Encrypt("79004445566", key[0], key[1]));

            var answer = PluginHost.Get($"/add_guest?orderId={NewOrderId}&guest={phone}&{Token}");

            Assert.Equal(HttpStatusCode.OK, answer.Status);
            // The plugin must have resolved the decrypted phone to this customer. The bulk test
            // maps the same customer id back to the same phone.
            Assert.Contains(Guid.Parse("0c3f0000-0000-4000-8000-000000000002"), _host.Terminal.GetOrderById(NewOrderId).CustomerIds);
        }

        [Fact]
        public void Web_get_payments_lists_the_terminal_payment_types()
        {
            var answer = PluginHost.Get("/get_payments?" + Token);

            // The same payment type name is looked up by the payment-screen and shift tests below.
            Assert.Contains("Бонусы EvbeNor", answer.Body.Select(type => (string)type["Name"]));
        }

        [Fact]
        public void Web_get_bonus_limits_asks_the_pos_server_for_both_wallets()
        {
            // MaxBonusSum holds one value per wallet.
            var limits = PluginHost.Get($"/get_bonus_limits?orderId={BillOrderId}&{Token}").Body["MaxBonusSum"];

            Assert.Equal(420m, (decimal)limits["MaxWalletPaySum"]);
            Assert.Equal(1000m, (decimal)limits["MaxIikoPaySum"]);
        }

        [Fact]
        public void Web_set_order_to_bill_prints_the_bill_once()
        {
            var answer = PluginHost.Get($"/set_order_to_bill?orderId={NewOrderId}&{Token}");

            Assert.Equal(HttpStatusCode.OK, answer.Status);
            var order = _host.Terminal.GetOrderById(NewOrderId);
            Assert.Equal(OrderStatus.Bill, order.Status);
            // Every cooking item must be Printed, which is what makes the bill printable.
            Assert.All(order.Items.OfType<IOrderCookingItem>(), item => Assert.Equal(OrderItemStatus.Printed, item.Status));
            // The order is now in Bill, so a second request is refused, which keeps the bill from
            // printing twice.
            Assert.Equal(HttpStatusCode.BadRequest, PluginHost.Get($"/set_order_to_bill?orderId={NewOrderId}&{Token}").Status);
        }

        [Fact]
        public void Web_get_old_order_finds_by_number()
        {
            var answer = PluginHost.Get("/v1/get_old_order?orderNum=2&" + Token);

            Assert.Equal(2, (int)answer.Body["content"]["Number"]);
            // An order number that is not found is answered with 500, not 404.
            Assert.Equal(HttpStatusCode.InternalServerError, PluginHost.Get("/v1/get_old_order?orderNum=77&" + Token).Status);
        }

        [Fact]
        public void Web_messages_reach_the_cashier_and_need_text_and_sender()
        {
            Assert.Equal(HttpStatusCode.OK, PluginHost.Get("/v1/send_error?message=e1&sender=s&" + Token).Status);
            Assert.Equal(HttpStatusCode.OK, PluginHost.Get("/v1/send_info?message=i1&sender=s&" + Token).Status);
            Assert.Equal(HttpStatusCode.OK, PluginHost.Get("/v1/send_warn?message=w1&sender=s&" + Token).Status);
            Assert.Equal(HttpStatusCode.BadRequest, PluginHost.Get("/v1/send_info?message=&sender=s&" + Token).Status);
            // Both an empty message and a missing sender make the request invalid.
            Assert.Equal(HttpStatusCode.BadRequest, PluginHost.Get("/v1/send_warn?message=w2&" + Token).Status);

            Assert.Contains(("error", "s", "e1"), _host.Terminal.Messages);
            Assert.Contains(("info", "s", "i1"), _host.Terminal.Messages);
            // Each route records its own level string: send_warn is stored as "warning".
            Assert.Contains(("warning", "s", "w1"), _host.Terminal.Messages);
        }

        [Fact]
        public void Web_refuses_a_wrong_token_and_an_unknown_route()
        {
            Assert.Equal(HttpStatusCode.Forbidden, PluginHost.Get("/v1/ping?token=wrong").Status);
            // Routes the server does not know give NotImplemented.
            Assert.Equal(HttpStatusCode.NotImplemented, PluginHost.Get("/v1/nothing?" + Token).Status);
        }

        [Fact]
        public void Changed_orders_reach_the_loyalty_service_with_guest_and_limit_and_leave_the_cache()
        {
            // The plugin handles changed orders on its own threads, so the checks below poll
            // instead of asserting at once.
            _host.Terminal.ChangeOrder(1);
            _host.Terminal.ChangeOrder(3);
            // The delivery order has no fixed id in this class, so it is found by its number.
            var deliveryOrderId = _host.Terminal.FindOrderByNumber(3).Id;

            PluginHost.WaitFor(() => _host.Loyalty.BonusLimits.ContainsKey(BillOrderId) && _host.Loyalty.Guests.ContainsKey(deliveryOrderId));
            // A successful send removes the order's cache entry, keyed by the order id as a
            // string.
            PluginHost.WaitFor(() => PluginContext.OrderForSendingCache.Get(BillOrderId.ToString()) == null);

            Assert.Equal(420m, _host.Loyalty.BonusLimits[BillOrderId]);
            Assert.Equal("79001112233", _host.Loyalty.Guests[BillOrderId]);
            Assert.Equal("79007778899", _host.Loyalty.Guests[deliveryOrderId]);
        }

        [Fact]
        public void Orders_stay_cached_while_the_loyalty_service_is_down_and_the_unsent_batch_is_logged()
        {
            var closedOrderId = _host.Terminal.FindOrderByNumber(2).Id.ToString();
            _host.Loyalty.Down = true;
            try
            {
                // Order 2 is changed again so that it goes into the sending cache while the
                // service is down.
                _host.Terminal.ChangeOrder(2);
                // Workers built with isRun false do not start on their own. Calling Elapsed runs
                // exactly one tick on this thread.
                new SendOrdersToBitWorker(TimeSpan.FromSeconds(10), isRun: false).Elapsed();
                new LoadClosedOrdersWorker(TimeSpan.FromHours(2), isRun: false).Elapsed();

                // The failed send must leave the order in the cache.
                Assert.NotNull(PluginContext.OrderForSendingCache.Get(closedOrderId));
            }
            finally
            {
                // Restored in finally so that the other tests sharing the host meet a working
                // service.
                _host.Loyalty.Down = false;
            }

            Assert.True(_host.TerminalLogHas("503 Service Unavailable"));
            Assert.True(_host.TerminalLogHas("заказов не был отправлен"));
            // Once the service is back, the entry must leave the cache without this test sending
            // anything itself.
            PluginHost.WaitFor(() => PluginContext.OrderForSendingCache.Get(closedOrderId) == null);
        }

        [Fact]
        public void Closed_orders_of_the_last_day_go_in_bulk()
        {
            // A single manual tick of the closed-orders worker.
            new LoadClosedOrdersWorker(TimeSpan.FromHours(2), isRun: false).Elapsed();

            var bulk = _host.Loyalty.BulkOrders.Last();
            // Only order 2 is closed in the data, so the last bulk holds just that order, with the
            // guest phone of its customer.
            Assert.Equal(new[] { 2 }, bulk["orders"].Select(order => (int)order["number"]));
            Assert.Equal("79004445566", (string)bulk["items"][0]["phone"]);

            // A delivery order without a client takes the phone of its first customer.
            var delivery = new DeliveryOrder { Id = Guid.NewGuid(), Number = 6, Status = OrderStatus.Closed, CustomerIds = new[] { Guid.Parse("0c3f0000-0000-4000-8000-000000000002") } };
            // SetOrderGroups is called directly with a hand-built delivery order. This order has a
            // customer id but no client, so the phone can only come from the customer.
            PluginContext.OrdersClient.SetOrderGroups(new IOrder[] { delivery }, _host.Terminal);
            Assert.Equal("79004445566", (string)_host.Loyalty.BulkOrders.Last()["items"][0]["phone"]);
        }

        [Fact]
        public void Restart_worker_brings_the_web_server_back()
        {
            PluginContext.WebServerHandler.Stop();
            Assert.False(PluginHost.WebServerAnswers());

            // The worker is built with isRun false and only disposed. The assertion requires that
            // this alone starts the server again.
            new WebServerRestartWorker(TimeSpan.FromHours(1), isRun: false).Dispose();

            Assert.True(PluginHost.WebServerAnswers());
        }

        [Fact]
        public void Payment_screen_adds_the_bonus_payment_within_the_pos_limit_and_keeps_the_cashiers_payments()
        {
            var order = _host.Terminal.FindOrderByNumber(4);
            var cash = new PaymentItem { Id = Guid.NewGuid(), Sum = 100m, Type = _host.Data.PaymentTypes.Single(type => type.Name == "Наличные") };
            // The bonus payment of 50 is there to show that the plugin replaces it rather than
            // adding a second one.
            order.Payments = new IPaymentItem[] { cash, new PaymentItem { Id = Guid.NewGuid(), Sum = 50m, Type = _host.Data.PaymentTypes.Single(type => type.Name == "Бонусы EvbeNor") } };

            _host.Terminal.NavigateToPaymentScreen(4);

            // The cashier's cash payment must survive untouched.
            Assert.Contains(cash, order.Payments);
            // Single fails if the old 50 payment is still there next to the new one.
            var payment = Assert.Single(order.Payments, item => item.Type.Name == "Бонусы EvbeNor");
            // 420 is the POS wallet limit, so the bonus payment is set to that limit.
            Assert.Equal(420m, payment.Sum);
            // The reserve is stored as text and parsed with the invariant culture, so that a comma
            // or period culture cannot change 420.
            Assert.Equal(420m, decimal.Parse(order.ExternalData["VeltaTra.PointsReserve"], System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Shift_opening_logs_a_missing_bonus_payment_type()
        {
            var bonusType = _host.Data.PaymentTypes.Single(type => type.Name == "Бонусы EvbeNor");
            // The payment type is removed from the shared data, so it must be put back whatever
            // happens.
            _host.Data.PaymentTypes.Remove(bonusType);
            try
            {
                _host.Terminal.OpenCafeSession();
            }
            finally
            {
                _host.Data.PaymentTypes.Add(bonusType);
            }

            // Opening the shift without the bonus type must be logged as an error, not thrown.
            Assert.True(_host.TerminalLogHas("ERROR Не удалось найти бонусный тип оплаты"));
        }

        [Fact]
        public void Channel_commands_update_pos_data_stop_and_start_web_and_get_orders()
        {
            _host.Loyalty.Push($"update_pos_data {{\"pos_enabled\":true,\"pos_address\":\"127.0.0.1\",\"pos_port\":{_host.Pos.Port},\"pos_login\":\"pos-user\",\"pos_password\":\"pos-password\"}}");
            // The plugin is taken to have applied the command once the encrypted credentials
            // string is cleared.
            PluginHost.WaitFor(() => PluginContext.PosConfig.CredentialsString == null);
            // The password is now given in plain form.
            Assert.Equal("pos-password", PluginContext.PosConfig.Password);

            _host.Loyalty.Push("stop_web");
            // Both web commands are applied asynchronously, so each is polled until the ping
            // agrees.
            PluginHost.WaitFor(() => !PluginHost.WebServerAnswers());
            _host.Loyalty.Push("start_web");
            PluginHost.WaitFor(PluginHost.WebServerAnswers);

            // Counted before the push, so the wait below only ends when a new bulk arrives.
            var sent = _host.Loyalty.BulkOrders.Count;
            // Asks for orders since 25 minutes ago in quiet-sync mode. The "o" format keeps the
            // local offset.
            _host.Loyalty.Push("get_orders {\"from\":\"" + DateTimeOffset.Now.AddMinutes(-25).ToString("o") + "\",\"quiet_sync\":true}");
            PluginHost.WaitFor(() => _host.Loyalty.BulkOrders.Count > sent);
            var bulk = _host.Loyalty.BulkOrders.Last();
            // The quiet_sync flag must be passed through to the bulk.
            Assert.True((bool)bulk["quiet_sync"]);
            // The test requires that order 2 falls outside this window.
            Assert.DoesNotContain(2, bulk["orders"].Select(order => (int)order["number"]));
        }
    }
}
