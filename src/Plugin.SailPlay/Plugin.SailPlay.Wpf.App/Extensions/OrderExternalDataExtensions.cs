/*
 * Stores typed values on an order as JSON strings in the host's external data and reads them back
 * by key.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;

namespace Plugin.SailPlay.App.Extensions;

public static class OrderExternalDataExtensions
{
    public static T GetExternalData<T>(this IOrder order, string key)
    {
        var value = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);
        // An absent key yields default(T), such as null or false.
        return value == null ? default : JsonConvert.DeserializeObject<T>(value);
    }

    public static bool TrySetExternalData<T>(this IOrder order, string key, T value)
    {
        // Serialization or host errors are logged and reported as false instead of being thrown.
        try
        {
            PluginContext.Operations.AddOrderExternalData(order, key, JsonConvert.SerializeObject(value));
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Не удалось записать {Key} в заказ {Id}", key, order.Id);
            return false;
        }
    }
}
