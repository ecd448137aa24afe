// Stand-in for the iikoFront plugin API (Resto.Front.Api, not served here): only the types and
// members the plugin calls, written from its calls. The terminal behind them is InMemoryTerminal.
using System;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System.Collections.Generic;

namespace Resto.Front.Api
{
    /// <summary>
    /// The class the terminal creates when it loads a plugin, and disposes when it unloads it.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The terminal's services as the plugin sees them; the host sets them with Initialize.
    /// </summary>
    public static class PluginContext
    {
        private static InMemoryTerminal _terminal;

        public static ILog Log => _terminal;
        public static IOperationService Operations => _terminal;
        public static IServiceProvider Services => _terminal;
        public static INotificationService Notifications => _terminal;
        public static IPluginIntegrationService Integration => _terminal;

        public static void Initialize(InMemoryTerminal terminal) => _terminal = terminal;
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    public interface IEditSession
    {
        void AddPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order);
        void AddOrderExternalData(string key, string value, IOrder order);
    }

    public interface IOperationService
    {
        ITerminal GetHostTerminal();
        IRestaurant GetHostRestaurant();
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IOrder> GetOrders();
        IOrder GetOrderById(Guid orderId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IClient TryGetClientById(Guid clientId);
        IClient TryGetClientByPhone(string phone);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void PrintOrderItems(ICredentials credentials, IOrder order, IReadOnlyList<IOrderCookingItem> items);
        void PrintBillCheque(ICredentials credentials, IOrder order, PrinterSelectionMode printerSelectionMode);
        void AddErrorMessage(string message, string sender);
        void AddNotificationMessage(string message, string sender);
        void AddWarningMessage(string message, string sender);
    }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<IOrder> OrderStorning { get; }
        IObservable<(IOrder order, IViewManager viewManager)> BeforeDeleteOrder { get; }
        IObservable<(IReceiptPrinter printer, IViewManager view)> CafeSessionOpening { get; }
        IObservable<(IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnOrderStorning(this INotificationService notifications, Action<IOrder> handler)
            => notifications.OrderStorning.Subscribe(handler);

        public static IDisposable SubscribeOnBeforeDeleteOrder(this INotificationService notifications, Action<IOrder, IViewManager> handler)
            => notifications.BeforeDeleteOrder.Subscribe(item => handler(item.order, item.viewManager));
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module the terminal checks before it loads the plugin; the stand-in only keeps
    /// the number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public enum PrinterSelectionMode
    {
        SelectPrinter,
        DefaultPrinter
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}
