/*
 * Static state shared across the plug-in. SailPlayPlugin's constructor sets the settable members,
 * while AppCache exists from type initialization on.
 */
using Ninject;
using Plugin.SailPlay.App.Helpers.Config;
using Resto.Front.Api;

namespace Plugin.SailPlay.App;

public static class PluginContext
{
    public static IOperationService Operations { get; set; }
    public static AppCache AppCache { get; } = new AppCache();
    public static StandardKernel Kernel { get; set; }
    public static RemoteConfigService RemoteConfigService { get; set; }
}
