// Stand-in for the iikoFront plugin API's data types (Resto.Front.Api, not served here): orders,
// clients, payments, the terminal and the restaurant, as plain data the in-memory terminal holds.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum OrderItemStatus
    {
        Added,
        Printed
    }

    public interface IOrder : IEntity
    {
        int Number { get; }
        int Revision { get; }
        OrderStatus Status { get; }
        DateTime OpenTime { get; }
        DateTime? BillTime { get; }
        DateTime? CloseTime { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IOrderGuest> Guests { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IClient Client { get; }
        string DeliveryStatus { get; }
    }

    public interface IOrderGuest : IEntity
    {
        string Name { get; }
    }

    public interface IOrderRootItem : IEntity
    {
    }

    public interface IOrderCookingItem : IOrderRootItem
    {
        OrderItemStatus Status { get; }
    }

    public interface IProduct
    {
        string Name { get; }
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public int Revision { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public IReadOnlyList<IOrderGuest> Guests { get; set; } = new List<IOrderGuest>();
        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();
        /// <summary>
        /// Plugins' own data kept by the terminal with the order.
        /// </summary>
        public Dictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public IClient Client { get; set; }
        public string DeliveryStatus { get; set; }
    }

    public class OrderGuest : IOrderGuest
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public string Name { get; set; }
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public IProduct Product { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; }
        public OrderItemStatus Status { get; set; }
        public IProduct Product { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }

    public interface IClient : IEntity
    {
        string Name { get; }
        IReadOnlyList<IPhone> Phones { get; }
    }

    public class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IReadOnlyList<IPhone> Phones { get; set; } = new List<IPhone>();
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType : IEntity
    {
        string Name { get; }
    }

    public interface IPaymentItem : IEntity
    {
        decimal Sum { get; }
        IPaymentType Type { get; }
        PaymentItemAdditionalData AdditionalData { get; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
        public PaymentItemAdditionalData AdditionalData { get; set; }
    }

    public abstract class PaymentItemAdditionalData
    {
    }

    public enum IikoCard51SearchScope
    {
        SearchEverywhere
    }

    public class IikoCard51PaymentItemAdditionalData : PaymentItemAdditionalData
    {
        public string Credential { get; set; }
        public IikoCard51SearchScope SearchScope { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal : IEntity
    {
        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }
        string CompanyName { get; }
        string DepartmentCode { get; }
    }

    public interface IPointOfSale
    {
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentCode { get; set; }
    }
}
