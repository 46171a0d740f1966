/*
 * Every 10 minutes, asks the shared remote config service to fetch and store the remote configs,
 * logging any exception instead of letting it escape Elapsed.
 */
using Awesome.Worker.Base;
using Serilog;
using System;

namespace Plugin.SailPlay.App.Workers
{
    public class RemoteConfigWorker : BaseWorker
    {
        public RemoteConfigWorker() : base("RemoteConfigWorker", TimeSpan.FromMinutes(10), Log.Logger)
        {
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                PluginContext.RemoteConfigService.GetAndSaveRemoteConfigs();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }
    }
}
