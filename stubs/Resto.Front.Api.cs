// Stand-in for iikoFront's plug-in API (the host program): the members the plug-in calls, and an in-memory IOperationService.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
    }

    public interface IOperationService
    {
        Terminal GetHostTerminal();
        IReadOnlyList<IOrder> GetOrders();
        IReadOnlyList<PaymentType> GetPaymentTypes();
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddOrderExternalData(IOrder order, string key, string value);
    }

    public class OperationService : IOperationService
    {
        private readonly ConcurrentDictionary<(Guid, string), string> _externalData = new ConcurrentDictionary<(Guid, string), string>();

        public Terminal HostTerminal { get; } = new Terminal { Id = Guid.NewGuid() };
        public List<IOrder> Orders { get; } = new List<IOrder>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();

        public Terminal GetHostTerminal() => HostTerminal;
        public IReadOnlyList<IOrder> GetOrders() => Orders.ToList();
        public IReadOnlyList<PaymentType> GetPaymentTypes() => PaymentTypes.ToList();

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return _externalData.TryGetValue((order.Id, key), out var value) ? value : null;
        }

        public void AddOrderExternalData(IOrder order, string key, string value)
        {
            _externalData[(order.Id, key)] = value;
        }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DateTime? CloseTime { get; }
        Guid LastChangedTerminalId { get; }
        List<OrderItem> Items { get; }
        List<PaymentItem> Payments { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime? CloseTime { get; set; }
        public Guid LastChangedTerminalId { get; set; }
        public List<OrderItem> Items { get; } = new List<OrderItem>();
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
    }

    public class OrderItem
    {
        public decimal ResultSum { get; set; }
        public decimal? VatPercent { get; set; }
    }

    public class PaymentItem
    {
        public PaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class PaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Terminal
    {
        public Guid Id { get; set; }
    }
}
