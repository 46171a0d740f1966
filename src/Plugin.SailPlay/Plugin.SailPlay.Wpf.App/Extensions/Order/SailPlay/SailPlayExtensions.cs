/*
 * Finds the host's payment type named exactly SailPlay (null if there is none) and the guest email
 * cached for an order's id (null if absent).
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System.Linq;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay;

public static class SailPlayExtensions
{
    public static PaymentType GetSailPlayDiscountPaymentType(this IOperationService operations)
    {
        return operations.GetPaymentTypes().FirstOrDefault(x => x.Name == "SailPlay");
    }

    public static string GetGuestEmail(this IOrder order, AppCache appCache)
    {
        return appCache.GuestEmails.TryGetValue(order.Id, out var email) ? email : null;
    }
}
