/*
 * Asks SailPlay's promocodes/search endpoint about one code, optionally for a phone, and maps the
 * JSON reply to a status. Any exception along the way is logged and becomes Error.
 */
using Newtonsoft.Json.Linq;
using Plugin.SailPlay.App.Helpers.Config;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Plugin.SailPlay.App.Helpers;

public static class PromocodeHelper
{
    public enum PromocodeStatus
    {
        Applied,
        NotFound,
        AlreadyUsed,
        Error
    }

    public static PromocodeStatus CheckPromocode(string promocode, string phone)
    {
        try
        {
            var config = new SailPlayConfigLoader().Load();
            // ApiUrl is joined without a separator, so it must end in a slash, as in .../api/v2/
            // followed by promocodes/search/.
            var url = $"{config.ApiUrl}promocodes/search/?token={Uri.EscapeDataString(config.Token)}" +
                      $"&store_department_id={config.StoreDepartmentId}&number={Uri.EscapeDataString(promocode)}";
            if (!string.IsNullOrEmpty(phone))
            {
                // Plus signs are removed from the phone before sending: +79161234567 is sent as
                // 79161234567.
                url += $"&user_phone={phone.Replace("+", string.Empty)}";
            }

            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var response = JObject.Parse(client.DownloadString(url));
                // Only the first returned promocode counts. A status other than ok or an empty
                // list means NotFound, and an empty or null date_of_use means Applied.
                var found = (string)response["status"] == "ok" ? response["promocodes"]?.FirstOrDefault() : null;
                return found == null ? PromocodeStatus.NotFound
                    : string.IsNullOrEmpty((string)found["date_of_use"]) ? PromocodeStatus.Applied : PromocodeStatus.AlreadyUsed;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Не удалось проверить промокод {Promocode}", promocode);
            return PromocodeStatus.Error;
        }
    }
}
