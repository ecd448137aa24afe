// Stand-in for the iikoFront terminal behind the plugin API (iikoFront is a host program and is
// not rebuilt): it holds orders, clients, payment types, users, the terminal log and messages,
// applies edit sessions and printing, and raises the notifications the host asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Security.Authentication;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// What a terminal holds when it starts: read by the host from its data file.
    /// </summary>
    public class TerminalData
    {
        public Terminal Terminal { get; set; }
        public Restaurant Restaurant { get; set; }
        public Dictionary<string, string> UserPins { get; set; } = new Dictionary<string, string>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<DeliveryOrder> DeliveryOrders { get; set; } = new List<DeliveryOrder>();
    }

    public class InMemoryTerminal : ILog, IOperationService, INotificationService, IPluginIntegrationService, IServiceProvider
    {
        private readonly object _sync = new object();
        private readonly TerminalData _data;
        private readonly List<Order> _orders;
        private readonly string _folder;
        private readonly HashSet<ICredentials> _issued = new HashSet<ICredentials>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<IOrder> _orderStorning = new Subject<IOrder>();
        private readonly Subject<(IOrder, IViewManager)> _beforeDeleteOrder = new Subject<(IOrder, IViewManager)>();
        private readonly Subject<(IReceiptPrinter, IViewManager)> _cafeSessionOpening = new Subject<(IReceiptPrinter, IViewManager)>();
        private readonly Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> _navigatingToPaymentScreen =
            new Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();

        public InMemoryTerminal(TerminalData data, string folder)
        {
            _data = data;
            _orders = data.Orders.Concat(data.DeliveryOrders).ToList();
            _folder = folder;
            Directory.CreateDirectory(GetConfigsDirectoryPath());
            Directory.CreateDirectory(GetDataStorageDirectoryPath());
        }

        /// <summary>
        /// The terminal log as it was written, one "LEVEL message" line each.
        /// </summary>
        public List<string> LogLines { get; } = new List<string>();

        /// <summary>
        /// Messages shown to the cashier: kind, sender and text.
        /// </summary>
        public List<(string Kind, string Sender, string Message)> Messages { get; } = new List<(string, string, string)>();

        public TextWriter LogWriter { get; set; }

        #region ILog

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            lock (LogLines)
            {
                LogLines.Add(level + " " + message);
                LogWriter?.WriteLine("[terminal log] " + level + " " + message);
            }
        }

        #endregion

        #region IPluginIntegrationService

        public string GetConfigsDirectoryPath() => Path.Combine(_folder, "Configs");
        public string GetDataStorageDirectoryPath() => Path.Combine(_folder, "Data");

        #endregion

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        #region IOperationService

        public ITerminal GetHostTerminal() => _data.Terminal;
        public IRestaurant GetHostRestaurant() => _data.Restaurant;

        public ICredentials AuthenticateByPin(string pin)
        {
            if (pin == null || !_data.UserPins.ContainsKey(pin))
            {
                throw new AuthenticationException("No user has this PIN.");
            }
            var credentials = new UserCredentials { User = _data.UserPins[pin] };
            lock (_sync)
            {
                _issued.Add(credentials);
            }
            return credentials;
        }

        public IReadOnlyList<IOrder> GetOrders()
        {
            lock (_sync)
            {
                return _orders.ToList();
            }
        }

        public IOrder GetOrderById(Guid orderId) => FindOrder(orderId);

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            lock (_sync)
            {
                return FindOrder(order.Id).ExternalData.TryGetValue(key, out var value) ? value : null;
            }
        }

        public IClient TryGetClientById(Guid clientId) => _data.Clients.FirstOrDefault(item => item.Id == clientId);

        public IClient TryGetClientByPhone(string phone) =>
            _data.Clients.FirstOrDefault(item => item.Phones.Any(p => p.Value == phone));

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            Change(credentials, order, item =>
            {
                if (!item.CustomerIds.Contains(client.Id))
                {
                    item.CustomerIds = item.CustomerIds.Append(client.Id).ToList();
                }
            });
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _data.PaymentTypes;

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var session = (EditSession)editSession;
            foreach (var group in session.Changes.GroupBy(item => item.Order.Id))
            {
                Change(credentials, group.First().Order, order => group.ToList().ForEach(item => item.Apply(order)));
            }
        }

        /// <summary>
        /// Nothing goes to a printer: the listed product items are only marked Printed and the
        /// revision raised, whereas the terminal prints them.
        /// </summary>
        public void PrintOrderItems(ICredentials credentials, IOrder order, IReadOnlyList<IOrderCookingItem> items)
        {
            Change(credentials, order, item => item.Items.OfType<OrderProductItem>()
                .Where(product => items.Any(printed => printed.Id == product.Id))
                .ToList()
                .ForEach(product => product.Status = OrderItemStatus.Printed));
        }

        /// <summary>
        /// The printer selection mode is ignored and no bill is printed, unlike the terminal; only
        /// the status moves from New to Bill and the bill time is stamped.
        /// </summary>
        public void PrintBillCheque(ICredentials credentials, IOrder order, PrinterSelectionMode printerSelectionMode)
        {
            Change(credentials, order, item =>
            {
                if (item.Status != OrderStatus.New)
                {
                    throw new InvalidOperationException($"Order {item.Number} is {item.Status}, a bill is printed only for a new order.");
                }
                item.Status = OrderStatus.Bill;
                item.BillTime = DateTime.Now;
            });
        }

        public void AddErrorMessage(string message, string sender) => AddMessage("error", message, sender);
        public void AddNotificationMessage(string message, string sender) => AddMessage("info", message, sender);
        public void AddWarningMessage(string message, string sender) => AddMessage("warning", message, sender);

        /// <summary>
        /// Messages are only recorded and echoed to LogWriter, whereas the terminal shows them to
        /// the cashier.
        /// </summary>
        private void AddMessage(string kind, string message, string sender)
        {
            lock (Messages)
            {
                Messages.Add((kind, sender, message));
            }
            LogWriter?.WriteLine($"[message to cashier] {kind} from {sender}: {message}");
        }

        private Order FindOrder(Guid orderId)
        {
            lock (_sync)
            {
                return _orders.FirstOrDefault(item => item.Id == orderId)
                       ?? throw new EntityNotFoundException($"Order {orderId} not found.");
            }
        }

        /// <summary>
        /// Applies a change made with valid credentials, raises the revision and tells the
        /// subscribers, as the terminal does for every saved change.
        /// </summary>
        private void Change(ICredentials credentials, IOrder order, Action<Order> change)
        {
            Order changed;
            lock (_sync)
            {
                if (credentials == null || !_issued.Contains(credentials))
                {
                    throw new AuthenticationException("The credentials were not issued by this terminal.");
                }
                changed = FindOrder(order.Id);
                change(changed);
                changed.Revision++;
            }
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(changed));
        }

        #endregion

        #region INotificationService and the host's actions

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<IOrder> OrderStorning => _orderStorning;
        public IObservable<(IOrder order, IViewManager viewManager)> BeforeDeleteOrder => _beforeDeleteOrder;
        public IObservable<(IReceiptPrinter printer, IViewManager view)> CafeSessionOpening => _cafeSessionOpening;
        public IObservable<(IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public Order FindOrderByNumber(int number)
        {
            lock (_sync)
            {
                return _orders.FirstOrDefault(item => item.Number == number)
                       ?? throw new EntityNotFoundException($"Order №{number} not found.");
            }
        }

        /// <summary>
        /// The cashier changed the order: a new revision is saved.
        /// </summary>
        public void ChangeOrder(int number)
        {
            var order = FindOrderByNumber(number);
            lock (_sync)
            {
                order.Revision++;
            }
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        public void StornoOrder(int number)
        {
            var order = FindOrderByNumber(number);
            lock (_sync)
            {
                order.Revision++;
            }
            _orderStorning.OnNext(order);
        }

        /// <summary>
        /// Subscribers hear of the order before it is deleted; then it is gone.
        /// </summary>
        public void DeleteOrder(int number)
        {
            var order = FindOrderByNumber(number);
            // The view manager is passed as null, whereas the terminal gives handlers one for
            // dialogs.
            _beforeDeleteOrder.OnNext((order, null));
            lock (_sync)
            {
                _orders.Remove(order);
            }
        }

        /// <summary>
        /// Point of sale, view manager and operation context are null here, while the terminal
        /// supplies them; only the order and this terminal as the operation service are real.
        /// </summary>
        public void NavigateToPaymentScreen(int number) =>
            _navigatingToPaymentScreen.OnNext((FindOrderByNumber(number), null, this, null, null));

        /// <summary>
        /// Printer and view manager are both null, while the terminal passes its own.
        /// </summary>
        public void OpenCafeSession() => _cafeSessionOpening.OnNext((null, null));

        #endregion

        private class UserCredentials : ICredentials
        {
            public string User { get; set; }
        }

        private class EditSession : IEditSession
        {
            public List<(IOrder Order, Action<Order> Apply)> Changes { get; } = new List<(IOrder, Action<Order>)>();

            public void AddPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order) =>
                Changes.Add((order, item => item.Payments = item.Payments.Append(new PaymentItem
                {
                    Id = Guid.NewGuid(),
                    Sum = sum,
                    Type = paymentType,
                    AdditionalData = additionalData
                }).ToList()));

            public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order) =>
                Changes.Add((order, item => item.Payments = item.Payments.Where(p => p.Id != paymentItem.Id).ToList()));

            public void AddOrderExternalData(string key, string value, IOrder order) =>
                Changes.Add((order, item => item.ExternalData[key] = value));
        }
    }
}
