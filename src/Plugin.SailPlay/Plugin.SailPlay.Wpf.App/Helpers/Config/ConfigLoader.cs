/*
 * Loads and saves a config type as JSON in a file beside the assembly that declares that type. The
 * two subclasses fix the type and the file name.
 */
using Newtonsoft.Json;
using Plugin.SailPlay.App.Models;
using System.IO;

namespace Plugin.SailPlay.App.Helpers.Config;

public abstract class ConfigLoader<T>
{
    private readonly string _path;

    protected ConfigLoader(string fileName)
    {
        _path = Path.Combine(Path.GetDirectoryName(typeof(T).Assembly.Location), fileName);
    }

    public T Load()
    {
        // The file is read anew on each call, so edits show up on the next Load.
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(_path));
    }

    public void Save(T config)
    {
        File.WriteAllText(_path, JsonConvert.SerializeObject(config, Formatting.Indented));
    }
}

public class SailPlayConfigLoader : ConfigLoader<SailPlayConfig>
{
    public SailPlayConfigLoader() : base("SailPlayConfig.json")
    {
    }
}

public class PluginConfigLoader : ConfigLoader<PluginConfig>
{
    public PluginConfigLoader() : base("PluginConfig.json")
    {
    }
}
