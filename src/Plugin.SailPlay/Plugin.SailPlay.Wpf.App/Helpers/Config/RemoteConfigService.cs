/*
 * Downloads one JSON document from PluginConfig's RemoteConfigUrl and merges its Plugin and
 * SailPlay sections into the local config files. A blank URL does nothing, and download or parse
 * errors reach the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;

namespace Plugin.SailPlay.App.Helpers.Config;

public class RemoteConfigService
{
    public void GetAndSaveRemoteConfigs()
    {
        var url = new PluginConfigLoader().Load().RemoteConfigUrl;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        using (var client = new WebClient { Encoding = Encoding.UTF8 })
        {
            var remoteConfigs = JObject.Parse(client.DownloadString(url));
            Save(remoteConfigs["Plugin"], new PluginConfigLoader());
            Save(remoteConfigs["SailPlay"], new SailPlayConfigLoader());
        }
    }

    private static void Save<T>(JToken remoteConfig, ConfigLoader<T> loader)
    {
        if (remoteConfig == null)
        {
            return;
        }

        var config = loader.Load();
        // Only properties present in the remote section are overwritten: {"StoreDepartmentId": 42}
        // keeps the stored ApiUrl.
        JsonConvert.PopulateObject(remoteConfig.ToString(), config);
        loader.Save(config);
    }
}
