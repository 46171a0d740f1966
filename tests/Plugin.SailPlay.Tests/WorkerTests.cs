/*
 * Tests the plug-in's workers against the in-memory host and the Atol stub. The class is itself
 * the Serilog sink and queues each event, so tests can wait for and inspect log output. Parallel
 * runs are off because the tests share static PluginContext, Log.Logger and the config files
 * beside the assembly.
 */
using Clients.AtolConnector.Clients;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Workers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.SailPlay.App.Tests;

public class WorkerTests : ConcurrentQueue<LogEvent>, ILogEventSink
{
    private readonly OperationService _operations = new OperationService();

    [Fact]
    public void FiscalizationWorkerSendsClosedYandexPayOrdersOnce()
    {
        var yandexPay = new PaymentType { Id = Guid.NewGuid(), Name = "Yandex Pay" };
        var sailPlay = new PaymentType { Id = Guid.NewGuid(), Name = "SailPlay" };
        _operations.PaymentTypes.AddRange(new[] { yandexPay, sailPlay });
        var terminalId = _operations.HostTerminal.Id;
        // Each order has 300 at 20% plus 150 at 10% and is paid 450. Only the two closed on the
        // host terminal with Yandex Pay should be sent; the others differ by terminal, status or
        // payment type.
        var paid = AddOrder(OrderStatus.Closed, terminalId, yandexPay);
        var discounted = AddOrder(OrderStatus.Closed, terminalId, yandexPay);
        // This extra SailPlay payment of 50 acts as the discount, so the expected Amount is 450 −
        // 50 = 400.
        discounted.Payments.Add(new PaymentItem { Type = sailPlay, Sum = 50m });
        AddOrder(OrderStatus.Closed, Guid.NewGuid(), yandexPay);
        AddOrder(OrderStatus.Bill, terminalId, yandexPay);
        AddOrder(OrderStatus.Closed, terminalId, new PaymentType { Id = Guid.NewGuid(), Name = "Cash" });
        PluginContext.AppCache.GuestEmails[paid.Id] = "guest@example.com";
        new SailPlayConfigLoader().Save(new SailPlayConfig { StoreDepartmentId = 42 });
        new PluginConfigLoader().Save(new PluginConfig { FiscalizeYandexPayment = true });
        // This must be set before SailPlayPlugin is built, because its constructor copies it.
        Resto.Front.Api.PluginContext.Operations = _operations;

        AtolConnectorClient atol;
        using (new SailPlayPlugin())
        {
            atol = (AtolConnectorClient)PluginContext.Kernel.Get<IAtolConnectorClient>();
            Assert.True(SpinWait.SpinUntil(() => atol.Fiscalizations.Count >= 2, TimeSpan.FromSeconds(10)));
        }

        // The count is checked again after disposal, so a third fiscalization sent late would fail
        // the test.
        Assert.Equal(2, atol.Fiscalizations.Count);
        var sent = atol.Fiscalizations[$"ORDER-{paid.Id}"];
        Assert.Equal(("iiko_plugin", "1", paid.CloseTime.Value), (sent.Source, sent.Order.Number, sent.Order.Date));
        Assert.Equal((450m, "42", "guest@example.com"), (sent.Amount, sent.StoreDepartmentId, sent.Customer.Email));
        // VAT is taken out of gross sums: 300 × 20/120 = 50, and 150 × 10/110 = 13.636…, rounded
        // to 13.64.
        Assert.Equal(new (int?, decimal, decimal)[] { (20, 300m, 50m), (10, 150m, 13.64m) }, sent.VatGroups.Select(x => (x.VatPercent, x.Amount, x.VatSum)));
        sent = atol.Fiscalizations[$"ORDER-{discounted.Id}"];
        Assert.Equal((400m, null), (sent.Amount, sent.Customer.Email));

        var later = AddOrder(OrderStatus.Closed, terminalId, yandexPay);
        new PluginConfigLoader().Save(new PluginConfig { FiscalizeYandexPayment = false });
        // With the switch off, nothing is sent. With it on, only the new order is sent, although
        // each run uses a fresh Atol client, so earlier orders must be recognised from state
        // outside the client.
        Assert.Empty(RunFiscalizationWorker());
        new PluginConfigLoader().Save(new PluginConfig { FiscalizeYandexPayment = true });
        Assert.Equal(new[] { $"ORDER-{later.Id}" }, RunFiscalizationWorker());
    }

    public WorkerTests()
    {
        // xUnit builds a new instance per test, so each test gets an empty queue and a logger that
        // writes only to it.
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();
    }

    void ILogEventSink.Emit(LogEvent logEvent)
    {
        Enqueue(logEvent);
    }

    [Fact]
    public void InternetConnectionCheckWorkerPingsHosts()
    {
        using (var worker = new InternetConnectionCheckWorker())
        {
            Assert.True(worker.IsHostAvailable("localhost"));
            // The .invalid top-level name is reserved and never resolves.
            Assert.False(worker.IsHostAvailable("no-such-host.invalid"));
        }
    }

    [Fact]
    public void CheckDepartmentAttributeWorkerLogsUnsetDepartment()
    {
        new SailPlayConfigLoader().Save(new SailPlayConfig { StoreDepartmentId = 0 });
        using (var worker = new CheckDepartmentAttributeWorker())
        {
            // The error must appear long before the ten-minute period ends, so the run made at
            // start is what logs it.
            Assert.True(SpinWait.SpinUntil(() => this.Any(x => x.Level == LogEventLevel.Error), TimeSpan.FromSeconds(5)));
            new SailPlayConfigLoader().Save(new SailPlayConfig { StoreDepartmentId = 42 });
            Clear();
            // Elapsed is called directly after clearing the queue, so an empty queue shows that a
            // positive id logs nothing.
            worker.Elapsed();
            Assert.Empty(this);
        }
    }

    [Fact]
    public void RemoteConfigWorkerSavesRemoteConfigs()
    {
        var remote = Path.GetTempFileName();
        new SailPlayConfigLoader().Save(new SailPlayConfig { ApiUrl = "http://localhost/", StoreDepartmentId = 7 });
        // A file URI that does not exist makes the download fail; the test expects an error to be
        // logged and both configs to stay unchanged.
        new PluginConfigLoader().Save(new PluginConfig { FiscalizeYandexPayment = true, RemoteConfigUrl = new Uri(remote + ".missing").AbsoluteUri });
        PluginContext.RemoteConfigService = new RemoteConfigService();

        using (var worker = new RemoteConfigWorker())
        {
            Assert.True(SpinWait.SpinUntil(() => this.Any(x => x.Level == LogEventLevel.Error), TimeSpan.FromSeconds(5)));
            Assert.Equal(7, new SailPlayConfigLoader().Load().StoreDepartmentId);
            Assert.True(new PluginConfigLoader().Load().FiscalizeYandexPayment);

            // The remote sections are partial: after merging, StoreDepartmentId becomes 42 and the
            // switch becomes false, while ApiUrl and RemoteConfigUrl keep their local values.
            File.WriteAllText(remote, "{\"Plugin\": {\"FiscalizeYandexPayment\": false}, \"SailPlay\": {\"StoreDepartmentId\": 42}}");
            new PluginConfigLoader().Save(new PluginConfig { FiscalizeYandexPayment = true, RemoteConfigUrl = new Uri(remote).AbsoluteUri });
            worker.Elapsed();
        }

        Assert.Equal((42, "http://localhost/"), (new SailPlayConfigLoader().Load().StoreDepartmentId, new SailPlayConfigLoader().Load().ApiUrl));
        Assert.False(new PluginConfigLoader().Load().FiscalizeYandexPayment);
    }

    private string[] RunFiscalizationWorker()
    {
        var atol = new AtolConnectorClient();
        using (var worker = new FiscalizationWorker(_operations, atol))
        {
            worker.Elapsed();
        }

        return atol.Fiscalizations.Keys.ToArray();
    }

    private Order AddOrder(OrderStatus status, Guid terminalId, PaymentType paymentType)
    {
        // Number follows the list position, so the first order added is number 1, which the sent
        // Order.Number is expected to carry as "1".
        var order = new Order { Number = _operations.Orders.Count + 1, Status = status, CloseTime = DateTime.Now, LastChangedTerminalId = terminalId };
        order.Items.Add(new OrderItem { ResultSum = 300m, VatPercent = 20 });
        order.Items.Add(new OrderItem { ResultSum = 150m, VatPercent = 10 });
        order.Payments.Add(new PaymentItem { Type = paymentType, Sum = 450m });
        _operations.Orders.Add(order);
        return order;
    }
}
