// Stand-in for YandexPay.Sdk: finds the host's Yandex Pay payment type.
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace YandexPay.Sdk.Extensions
{
    public static class OperationServiceExtensions
    {
        public static PaymentType GetYandexQuickPayPaymentType(this IOperationService operations)
        {
            return operations.GetPaymentTypes().FirstOrDefault(x => x.Name == "Yandex Pay");
        }
    }
}
