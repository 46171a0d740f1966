/*
 * Spreads an order's SailPlay-typed payments over its items in proportion to each item's
 * ResultSum, giving each line its sum, VAT rate and discount share.
 */
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.SailPlay.App.Extensions.Order;

public static class OrderFiscalizationExtensions
{
    public static List<FiscalizationItem> GetFiscalizationItems(this IOrder order)
    {
        if (order.Items.Count == 0)
        {
            return null;
        }

        // Needs a payment type named SailPlay; without one the lookup gives null and this line
        // throws.
        var discountTypeId = PluginContext.Operations.GetSailPlayDiscountPaymentType().Id;
        var discount = order.Payments.Where(x => x.Type.Id == discountTypeId).Sum(x => x.Sum);
        var total = order.Items.Sum(x => x.ResultSum);

        // Example: a discount of 50 over items of 300 and 150 (total 450) gives 33.33 and 16.67.
        // Three items of 100 with a discount of 10 give 3.33 each, and the remainder step raises
        // the last one to 3.34.
        var items = order.Items.Select(x => new FiscalizationItem
        {
            Sum = x.ResultSum,
            VatPercent = x.VatPercent,
            Discount = Math.Round(discount * x.ResultSum / total, 2, MidpointRounding.AwayFromZero)
        }).ToList();

        // Остаток от округления долей уходит в последнюю позицию, чтобы доли сложились в платеж скидки
        items.Last().Discount += discount - items.Sum(x => x.Discount);
        return items;
    }
}
