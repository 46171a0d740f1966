/*
 * Every 20 seconds, finds closed orders last changed on this terminal that are not yet flagged as
 * fiscalized and that, when the config enables it, carry the Yandex quick-pay payment. For each
 * one it builds an advance fiscalization request from the order's items and sends it to the Atol
 * connector client. An order is flagged in its external data only when the answer is Accepted or
 * Conflict. Each order has its own try block, so one failure does not stop the rest.
 */
using Atol.Connector.App.Endpoints.Fiscalization.Advance.Models;
using Clients.AtolConnector.Clients;
using Clients.AtolConnector.Models;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using YandexPay.Sdk.Extensions;

namespace Plugin.SailPlay.App.Workers
{
    public class FiscalizationWorker : Awesome.Worker.Base.BaseWorker
    {
        /// <summary>
        /// External data key whose true value marks an order as already sent; NotFiscalized reads
        /// it and SetFiscalized writes it.
        /// </summary>
        private const string FiscalizedKey = "Fiscalized?";
        private Guid _yandexPaymentTypeId;
        private Guid _sailPlayDiscountTypeId;

        private readonly IOperationService _operationService;
        private readonly IAtolConnectorClient _atolConnectorClient;
        /// <summary>
        /// Captured once; only orders whose LastChangedTerminalId equals it are processed, so each
        /// terminal sends only its own orders.
        /// </summary>
        private readonly Guid _currentTerminalId;

        public FiscalizationWorker(
            IOperationService operationService,
            IAtolConnectorClient atolConnectorClient) : base("FiscalizationWorker", TimeSpan.FromSeconds(20), Log.Logger)
        {
            _operationService = operationService;
            _atolConnectorClient = atolConnectorClient;

            _currentTerminalId = operationService.GetHostTerminal().Id;
            _yandexPaymentTypeId = operationService.GetYandexQuickPayPaymentType().Id;
            _sailPlayDiscountTypeId = PluginContext.Operations.GetSailPlayDiscountPaymentType().Id;
            // Start is called last, after every field is assigned, because Elapsed reads them.
            Start();
        }
        public override void Elapsed()
        {
            // Both payment type ids are re-read at the start of every tick, so later changes to
            // the payment types are picked up.
            _sailPlayDiscountTypeId = PluginContext.Operations.GetSailPlayDiscountPaymentType().Id;
            _yandexPaymentTypeId = _operationService.GetYandexQuickPayPaymentType().Id;

            var storeDepartmentId = new SailPlayConfigLoader().Load().StoreDepartmentId;

            // This list is the one actually sent; the closedOrders chain below repeats the same
            // four filters stage by stage only to log what each stage keeps.
            var notFiscalisedOrders = new List<IOrder>();
            notFiscalisedOrders.AddRange(_operationService
                                   .GetOrders()
                                   .Where(x => x.Status == OrderStatus.Closed)
                                   .Where(x => x.LastChangedTerminalId.Equals(_currentTerminalId))
                                   .Where(NotFiscalized)
                                   .Where(HaveFiscalizePayments));

            var preferences = new PluginConfigLoader().Load();
            Logger.Information("Включена ли фискализация для YandexPay: {Config}, ID яндекс оплаты: {YaId}", preferences.FiscalizeYandexPayment, _yandexPaymentTypeId);

            var closedOrders = _operationService
                                   .GetOrders()
                                   .Where(x => x.Status == OrderStatus.Closed);
            // Each ToList re-runs the whole chain from GetOrders, including a config load per
            // order in HaveFiscalizePayments, once for every log line.
            Logger.Information("Все закрытые заказы: {Orders}", closedOrders.ToList().Select(x => $"{x.Number}:{x.Id}"));

            closedOrders = closedOrders.Where(x => x.LastChangedTerminalId.Equals(_currentTerminalId));
            Logger.Information("Все закрытые заказы с текущего терминала: {Orders}", closedOrders.ToList().Select(x => $"{x.Number}:{x.Id}"));

            closedOrders = closedOrders.Where(NotFiscalized);
            Logger.Information("Все закрытые заказы с текущего терминала которые не были фискализированы ранее: {Orders}",
                closedOrders.ToList().Select(x => $"{x.Number}:{x.Id}, типы оплат: ${string.Join(", ", x.Payments.Select(p => p.Type.Id))}"));

            closedOrders = closedOrders.Where(HaveFiscalizePayments);
            Logger.Information("Все закрытые заказы с текущего терминала которые не были фискализированы ранее и имеют платеж ЯПей: {Orders}",
                closedOrders.ToList().Select(x => $"{x.Number}:{x.Id}"));

            Logger.Information("На фискализацию будут отправлены заказы: {Orders}", notFiscalisedOrders.Select(x => $"{x.Number}:{x.Id}"));

            foreach (var order in notFiscalisedOrders)
            {
                try
                {
                    var items = order.GetFiscalizationItems();
                    // A null item list skips the order without flagging it, so it is retried on
                    // the next tick.
                    if (items == null)
                    {
                        Logger.Error("Не удалось собрать данные для фискализации по заказу {Id}", order.Id);
                        continue;
                    }

                    var discountPaymentFromCalc = order.Payments.FirstOrDefault(x => x.Type.Id == _sailPlayDiscountTypeId);
                    // When no payment of the discount type remains in the order, every item's
                    // Discount is zeroed before the request is built.
                    if (discountPaymentFromCalc == null)
                    {
                        Logger.Information("Из заказа была вручную удалена скидка из калка, скидки не будут учавствовать в рассчете фискализации");
                        items.ForEach(x => x.Discount = 0);
                    }

                    Logger.Information("Сбор данных фискализации для заказа {Num}:{Id} начат", order.Number, order.Id);
                    // ExternalId comes from the order id, so resending the same order produces the
                    // same value, e.g. ORDER-<order guid>.
                    var fiscalization = new FiscaliztionAdvance
                    {
                        Source = "iiko_plugin",
                        ExternalId = $"ORDER-{order.Id}",
                        Order = new FiscalizationOrder(),
                        Customer = new FiscalizationCustomer()
                    };

                    fiscalization.Order.Number = order.Number.ToString();
                    // CloseTime.Value throws for an order without a close time; the catch logs it
                    // and the order stays unflagged.
                    fiscalization.Order.Date = DateTime.SpecifyKind(order.CloseTime.Value, DateTimeKind.Local);
                    fiscalization.Amount = items.Sum(x => x.Amount);
                    fiscalization.Customer.Email = order.GetGuestEmail(PluginContext.AppCache);
                    fiscalization.StoreDepartmentId = storeDepartmentId.ToString();
                    fiscalization.VatGroups = CalculateVatGroups(items);

                    Logger.Information("Сбор данных фискализации для заказа {Num}:{Id} завершен, начинается отправка", order.Number, order.Id);
                    var response = _atolConnectorClient.CreateFiscalization(fiscalization);
                    // A null response or any status other than Accepted or Conflict leaves the
                    // flag unset, so the order is sent again 20 seconds later.
                    if (response?.StatusCode == HttpStatusCode.Accepted || response?.StatusCode == HttpStatusCode.Conflict)
                    {
                        SetFiscalized(order);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Не удалось отправить заказ на фискализацию");
                }
            }
        }
        /// <summary>
        /// Groups items by VatPercent, in first-seen order, summing Amount per group. It then
        /// derives each group's VAT from the VAT-inclusive amount as Amount × p / (p + 100),
        /// rounded to 2 places away from zero.
        /// </summary>
        private List<VatGroup> CalculateVatGroups(List<FiscalizationItem> fiscalizationItems)
        {
            var retVal = new List<VatGroup>();
            foreach (var fiscalizationItem in fiscalizationItems)
            {
                var existingItem = retVal.FirstOrDefault(x => x.VatPercent == fiscalizationItem.VatPercent);
                if (existingItem != null)
                {
                    existingItem.Amount += fiscalizationItem.Amount;
                }
                else
                {
                    retVal.Add(new VatGroup
                    {
                        VatPercent = (int?)fiscalizationItem.VatPercent,
                        Amount = fiscalizationItem.Amount
                    });
                }
            }

            retVal.ForEach(x =>
            {
                if (x.VatPercent != null)
                {
                    // Example: Amount 100 at 10 % gives 1000 / 110 = 9.0909, rounded to 9.09;
                    // Amount 120 at 20 % gives 20.00. Groups with a null rate keep VatSum unset.
                    x.VatSum = Math.Round((x.Amount * (decimal)x.VatPercent) / ((decimal)x.VatPercent + 100), 2,
                MidpointRounding.AwayFromZero);
                }
            });

            return retVal;
        }

        private bool NotFiscalized(IOrder order)
        {
            return !order.GetExternalData<bool>(FiscalizedKey);
        }

        private void SetFiscalized(IOrder order)
        {
            // The return value of TrySetExternalData is not checked, so this code does not know
            // whether the flag was stored.
            order.TrySetExternalData(FiscalizedKey, true);
        }

        /// <summary>
        /// Reloads the plugin config for each order. It returns false for every order when Yandex
        /// payment fiscalization is off, so nothing is sent in that case.
        /// </summary>
        private bool HaveFiscalizePayments(IOrder order)
        {
            // Если надо фискализилась яндекс оплата 
            var canFiscalizeYandexPayment = new PluginConfigLoader().Load().FiscalizeYandexPayment;
            var retVal = false;
            if (canFiscalizeYandexPayment)
            {
                retVal = order.Payments.Any(x => x.Type.Id == _yandexPaymentTypeId);
            }

            return retVal;
        }
    }
}
