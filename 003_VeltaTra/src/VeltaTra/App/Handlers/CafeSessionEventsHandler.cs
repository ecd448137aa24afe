/*
 * Subscribes to the cafe session opening notification when constructed and calls RunAnalysis on
 * every opening, ignoring the printer and view manager passed with the event. Dispose releases the
 * subscription. The finalizer path passes false, so it releases nothing.
 */
using System;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using static VeltaTra.App.Helpers.NecessaryComponentsAnalysisHelpers;

namespace VeltaTra.App.Handlers
{
    /// <summary>
    /// Для подписок связанных с открытием кассовой смены
    /// </summary>
    public class CafeSessionEventsHandler : IDisposable
    {
        private readonly IDisposable _subscriptions;
        internal CafeSessionEventsHandler()
        {
            var subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.CafeSessionOpening.Subscribe(OnCafeSessionOpening)
            };

            _subscriptions = subscriptions;
        }

        /// <summary>
        /// RunAnalysis comes from the statically imported NecessaryComponentsAnalysisHelpers and
        /// takes no event data.
        /// </summary>
        private void OnCafeSessionOpening((IReceiptPrinter printer, IViewManager view) obj) => RunAnalysis();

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
                _subscriptions?.Dispose();
            }
        }

        ~CafeSessionEventsHandler()
        {
            Dispose(false);
        }

        #endregion
    }
}
