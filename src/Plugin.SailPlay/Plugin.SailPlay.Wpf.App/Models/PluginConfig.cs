/*
 * Settings read from PluginConfig.json: the Yandex Pay fiscalization switch and the remote config
 * URL.
 */
namespace Plugin.SailPlay.App.Models;

public class PluginConfig
{
    public bool FiscalizeYandexPayment { get; set; }
    public string RemoteConfigUrl { get; set; }
}
