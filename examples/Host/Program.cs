/*
 * Builds an in-memory host with one closed order of 450 paid by Yandex Pay on the host terminal.
 * It starts SailPlayPlugin against that host and waits for the order to get a "Fiscalized?" mark.
 * It then prints each fiscalization the Atol client accepted, followed by the mark.
 */
using Clients.AtolConnector.Clients;
using Plugin.SailPlay.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Threading;

var operations = new OperationService();
var yandexPay = new PaymentType { Id = Guid.NewGuid(), Name = "Yandex Pay" };
operations.PaymentTypes.AddRange(new[] { yandexPay, new PaymentType { Id = Guid.NewGuid(), Name = "SailPlay" } });
var order = new Order { Number = 1, Status = OrderStatus.Closed, CloseTime = DateTime.Now, LastChangedTerminalId = operations.HostTerminal.Id };
order.Items.Add(new OrderItem { ResultSum = 300m, VatPercent = 20 });
order.Items.Add(new OrderItem { ResultSum = 150m, VatPercent = 10 });
order.Payments.Add(new PaymentItem { Type = yandexPay, Sum = 450m });
operations.Orders.Add(order);
// SailPlayPlugin's constructor copies this value into its own PluginContext, so it must be set
// before the plug-in is created.
Resto.Front.Api.PluginContext.Operations = operations;

using (new SailPlayPlugin())
{
    // SpinUntil gives up quietly after ten seconds, so the output may still list nothing accepted
    // and print "no".
    SpinWait.SpinUntil(() => operations.TryGetOrderExternalDataByKey(order, "Fiscalized?") != null, TimeSpan.FromSeconds(10));
    foreach (var sent in ((AtolConnectorClient)Plugin.SailPlay.App.PluginContext.Kernel.Get<IAtolConnectorClient>()).Fiscalizations.Values)
    {
        Console.WriteLine($"Accepted {sent.ExternalId}: amount {sent.Amount}, store department {sent.StoreDepartmentId}, email {sent.Customer.Email ?? "none"}");
        sent.VatGroups.ForEach(x => Console.WriteLine($"  VAT {x.VatPercent}%: amount {x.Amount}, VAT {x.VatSum}"));
    }
}

Console.WriteLine($"Order {order.Number} Fiscalized?: {operations.TryGetOrderExternalDataByKey(order, "Fiscalized?") ?? "no"}");
