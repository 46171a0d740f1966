/*
 * Plug-in entry point. The constructor starts file logging beside the assembly and fills
 * PluginContext with the host's operations, a kernel bound to one AtolConnectorClient, and a
 * RemoteConfigService. It then hands a shared stack of disposables to the workers' initializer.
 */
using Clients.AtolConnector.Clients;
using Ninject;
using Plugin.SailPlay.App.Helpers.Config;
using Resto.Front.Api;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.SailPlay.App;

public class SailPlayPlugin : IFrontPlugin
{
    private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

    public SailPlayPlugin()
    {
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Path.GetDirectoryName(typeof(SailPlayPlugin).Assembly.Location), "Plugin.SailPlay.log"))
            .CreateLogger();

        PluginContext.Operations = Resto.Front.Api.PluginContext.Operations;
        PluginContext.Kernel = new StandardKernel();
        PluginContext.Kernel.Bind<IAtolConnectorClient>().ToConstant(new AtolConnectorClient());
        PluginContext.RemoteConfigService = new RemoteConfigService();

        Workers.Workers.Initialize(_subscriptions);
    }

    public void Dispose()
    {
        // Entries are disposed last-pushed first, and the log is flushed only afterwards, so their
        // final messages still reach the file.
        while (_subscriptions.Count > 0)
        {
            _subscriptions.Pop().Dispose();
        }

        Log.CloseAndFlush();
    }
}
