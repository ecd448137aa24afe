/*
 * On each navigation to the payment screen, this code adds a bonus payment if the order passes
 * CheckWithBonuses and has a customer. It first deletes any bonus-type payments already on the
 * order. It then settles the points amount, capping the stored reserve at the penalty-adjusted
 * figure. Finally it adds one payment of that type for the amount, using the customer's main phone
 * as the credential. Exceptions anywhere in the handler are caught and logged, not rethrown.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using VeltaTra.App.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;

namespace VeltaTra.App.Handlers
{
    /// <summary>
    /// Для подписок связанных с переходом на экран оплаты
    /// </summary>
    public class NavigatingScreenHandler : IDisposable
    {
        private readonly IDisposable _subscriptions;
        internal NavigatingScreenHandler()
        {
            var subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(OnNavigatingToPaymentScreen)
            };

            _subscriptions = subscriptions;
        }

        private void OnNavigatingToPaymentScreen((IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext ctx) arg)
        {
            try
            {
                // Если сумма заказа >= минимальной суммы для применения баллов, то добавляется тип оплаты "iikoCard"
                if (arg.order.CheckWithBonuses())
                {
                    // The bonus payment type is fetched once, and its Id is what every payment
                    // match below compares against.
                    var iikoCard = PluginContext.Operations.GetBonusPaymentType();

                    if (arg.order.GetCustomer() is not null)
                    {
                        // удаление баллов, в случае если они были зарезервированы с других заказов
                        try
                        {
                            // When a bonus payment is already present, only the bonus payments are
                            // deleted; the cashier's other payments stay.
                            if (arg.order.Payments.Any(item => item.Type.Id == iikoCard.Id))
                            {
                                // Deletion goes through PluginContext.Operations, while the
                                // addition below uses the operationService passed with the event.
                                // ToList materializes the matches before the payments are deleted.
                                var editSession = PluginContext.Operations.CreateEditSession();
                                arg.order.Payments.Where(item => item.Type.Id == iikoCard.Id).ToList().ForEach(item => editSession.DeletePaymentItem(item, arg.order));
                                PluginContext.Operations.SubmitChanges(PluginContext.Credentials, editSession);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed deletion is logged at Information level only, and the
                            // method still goes on to compute and add the payment.
                            Log.Information("Попытка удаления бонусов закончилась ошибкой: {ErrorMessage}", e.Message);
                        }
                        var currentSum = 0M;

                        // Рассчитываем сумму с учетом пенальти
                        var pointsReserve = arg.order.GetPointsReserve();
                        // Example: a reserve of 500 with a penalty-adjusted amount of 420 makes
                        // currentSum 420 and rewrites the reserve to 420. An adjusted amount of
                        // 600 leaves currentSum at 500 and the reserve unchanged. A null reserve
                        // gives 0.
                        var summWithPenalty = arg.order.CalcPointsReserve(arg.operationService);
                        if (pointsReserve != null && summWithPenalty < pointsReserve)
                        {
                            currentSum = summWithPenalty;
                            arg.order.SetPointsReserve(summWithPenalty, arg.operationService);
                        }
                        else
                        {
                            currentSum = pointsReserve ?? 0M;
                        }

                        // When the amount is zero or negative (no reserve counts as zero), no payment
                        // is added and nothing is logged.
                        if (currentSum <= 0)
                        {
                            return;
                        }

                        // Credential is null when the customer has no phone marked as main.
                        var status = new Resto.Front.Api.Data.Payments.IikoCard51PaymentItemAdditionalData
                        {
                            Credential = arg.order.GetCustomer().Phones.FirstOrDefault(item => item.IsMain)?.Value,
                            SearchScope = Resto.Front.Api.Data.Payments.IikoCard51SearchScope.SearchEverywhere
                        };

                        // Если в заказе нет оплаты типом iikoCard
                        if (!arg.order.GetCurrentVersion().Payments.Any(item => item.Type.Id == iikoCard.Id))
                        {
                            // The current version of the order is read here, so the check above
                            // and the added payment both see the order after the deletion
                            // submitted earlier.
                            var order = arg.order.GetCurrentVersion();

                            if (currentSum > 0)
                            {
                                var editSession = arg.operationService.CreateEditSession();

                                editSession.AddPaymentItem(currentSum, status, iikoCard, order);
                                arg.operationService.SubmitChanges(PluginContext.Credentials, editSession);
                            }
                            else
                            {
                                Log.Information("Оплата баллами не была добавлена так как расчет суммы баллов составил: {CurrentSum}", currentSum);
                            }
                        }
                        else
                        {
                            // This branch is reached, for example, when the deletion above threw
                            // and left a bonus payment on the order.
                            Log.Information("Оплата баллами не была добавлена, так как в заказе {OrderNum}:{OrderId} уже добавлен этот тип оплаты.", arg.order.Number, arg.order.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from adding or submitting the payment, is logged as
                // an error instead of escaping the notification handler.
                Log.Error(ex, ex.Message);
            }
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the composite ends the payment-screen subscription, so the handler
                // stops reacting to later navigations.
                _subscriptions?.Dispose();
            }
        }

        ~NavigatingScreenHandler()
        {
            Dispose(false);
        }

        #endregion
    }
}
