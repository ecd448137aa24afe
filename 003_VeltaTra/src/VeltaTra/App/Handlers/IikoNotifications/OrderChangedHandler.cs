/*
 * Keeps a cache of non-deleted orders up to date from iiko Front API notifications. Change, storno
 * and before-delete events go to one handler for delivery orders and another for all other orders.
 * Both handlers find the guest's main phone and pass the order to a shared step. That step skips
 * outdated revisions, asks the POS payment client for a limit when POS is enabled, and stores a
 * JSON snapshot in OrderForSendingCache keyed by order id. All subscriptions live in one
 * CompositeDisposable, which is rebuilt after a stream error and disposed with the handler.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Awesome.Iiko.Pos.Models;
using VeltaTra.App.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Serilog;

namespace VeltaTra.App.Handlers.IikoNotifications
{
    public class OrderChangedHandler : IDisposable
    {
        /// <summary>
        /// Holds the CompositeDisposable built by SetUp. OnError replaces it whenever it
        /// resubscribes.
        /// </summary>
        private IDisposable _subscriptions;

        /// <summary>
        /// Subscribes in the constructor, so notifications are handled as soon as the instance
        /// exists.
        /// </summary>
        internal OrderChangedHandler()
        {
            SetUp();
        }

        private void SetUp()
        {
            var disposables = new CompositeDisposable();

            // Two filtered views of the same OrderChanged stream split orders by whether they are
            // IDeliveryOrder, so each non-deleted change reaches exactly one of the two handlers.
            disposables.Add
                (
                    PluginContext.Notifications.OrderChanged.Select(e => e.Entity)
                        .Where(item => item.Status != OrderStatus.Deleted)
                        .Where(item => !(item is IDeliveryOrder))
                        .Subscribe(OnOrderChanged, OnError)
                );

            disposables.Add
            (
                PluginContext.Notifications.OrderChanged.Select(e => e.Entity)
                    .Where(item => item.Status != OrderStatus.Deleted)
                    .Where(item => item is IDeliveryOrder)
                    .Select(item => item as IDeliveryOrder)
                    .Subscribe(OnDeliveryOrderChanged, OnError)
            );

            // The storno and before-delete callbacks have no status filter. Only the type check
            // chooses which handler runs.
            disposables.Add
            (
                PluginContext.Notifications.SubscribeOnOrderStorning(order =>
                {
                    var deliveryOrder = order as IDeliveryOrder;
                    if (deliveryOrder is not null)
                    {
                       OnDeliveryOrderChanged(deliveryOrder);
                       return;
                    }

                    OnOrderChanged(order);
                })
            );

            disposables.Add
            (
                PluginContext.Notifications.SubscribeOnBeforeDeleteOrder((order, vm) =>
                {
                    var deliveryOrder = order as IDeliveryOrder;

                    if (deliveryOrder is not null)
                    {
                        OnDeliveryOrderChanged(deliveryOrder);
                        return;
                    }

                    OnOrderChanged(order);
                })
            );

            _subscriptions = disposables;
        }

        private void OnDeliveryOrderChanged(IDeliveryOrder order)
        {
            try
            {
                // Delivery orders carry the client object directly. A missing client, phone list
                // or main phone gives an empty string.
                var phone = order.Client?.Phones?.FirstOrDefault(item => item.IsMain)?.Value ?? string.Empty;
                GetPaymentLimitAndAddOrderToCache(order, phone);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
            finally
            {
                // Runs in finally, so every notification is logged even when processing threw.
                Log.Information("DeliveryOrder №{Number} changed" +
                                "\n id:{Id}" +
                                "\n revision:{Revision}" +
                                "\n status:{Status}" +
                                "\n deliveryStatus:{DeliveryStatus}",
                    order.Number, order.Id, order.Revision, order.Status, order.DeliveryStatus);
            }
        }

        private void OnOrderChanged(IOrder order)
        {
            try
            {
                // Regular orders hold only customer ids. The first id, or Guid.Empty when there is
                // none, is looked up with TryGetClientById, and a null client gives an empty
                // phone.
                var clientId = order.CustomerIds?.FirstOrDefault() ?? Guid.Empty;
                var client = PluginContext.Operations.TryGetClientById(clientId);
                var phone = client?.Phones?.FirstOrDefault(item => item.IsMain)?.Value ?? string.Empty;
                GetPaymentLimitAndAddOrderToCache(order, phone);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
            finally
            {
                Log.Information("Order №{Number} changed" +
                                "\n id:{Id}" +
                                "\n revision:{Revision}" +
                                "\n status:{Status}",
                    order.Number, order.Id, order.Revision, order.Status);
            }
        }

        private void GetPaymentLimitAndAddOrderToCache(IOrder order, string phone)
        {
            // Rereads the order from the terminal and drops the notification if the stored
            // revision is newer. For example, stored revision 12 against notified revision 10
            // returns, while equal revisions go on. If the terminal cannot find the order,
            // EntityNotFoundException is swallowed and processing continues.
            try
            {
                var lastOrder = PluginContext.Operations.GetOrderById(order.Id);
                if ((lastOrder?.Revision ?? 0) > order.Revision)
                {
                    return;
                }
            }
            catch (Resto.Front.Api.Exceptions.EntityNotFoundException)
            {
            }

            PaymentLimit paymentLimit = null;
            try
            {
                // A limit is requested only when IsEnabled is exactly true (null counts as off)
                // and the order has left New status. Any failure is logged and leaves the limit
                // null, so the order is still cached with MaxSum null.
                if (PluginContext.PosConfig.IsEnabled == true && order.Status != OrderStatus.New)
                {
                    paymentLimit = PluginContext.PaymentClient.GetPaymentLimit(order.Id, PluginContext.PosConfig.WalletId);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            // Orders with no guests are not cached; only a warning containing the order is logged.
            if (order.Guests.Any())
            {
                // The key is the order id as a string. The entry stores the revision and status
                // next to compact, unindented JSON of the order.
                PluginContext.OrderForSendingCache.Set(order.Id.ToString(), new()
                {
                    GuestPhone = phone,
                    MaxSum = paymentLimit?.MaxSum,
                    Revision = order.Revision,
                    OrderStatus = order.Status,
                    OrderJsonData = order.ToJson(Newtonsoft.Json.Formatting.None)
                });
            }

            else
            {
                Log.Warning("Статистический лог. Заказ создан при не известных условиях: {@Order}", order);
            }
        }

        /// <summary>
        /// An Rx subscription ends after its error callback, so every subscription is disposed and
        /// SetUp runs again to resubscribe all streams. Errors during this rebuild are only logged.
        /// </summary>
        private void OnError(Exception exception)
        {
            try
            {
                Log.Error(exception, exception.Message);
                _subscriptions?.Dispose();
                _subscriptions = null;
                SetUp();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false and returns at once. Subscriptions are released only through
        /// Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _subscriptions?.Dispose();
        }

        ~OrderChangedHandler()
        {
            Dispose(false);
        }
    }
}
