/*
 * Every ten minutes, re-reads SailPlayConfig.json and logs an error when StoreDepartmentId is zero
 * or negative. The constructor starts the worker.
 */
using Awesome.Worker.Base;
using Plugin.SailPlay.App.Helpers.Config;
using Serilog;
using System;

namespace Plugin.SailPlay.App.Workers
{
    public class CheckDepartmentAttributeWorker : BaseWorker
    {
        public CheckDepartmentAttributeWorker() : base("CheckDepartmentAttributeWorker", TimeSpan.FromMinutes(10), Log.Logger)
        {
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                var storeDepartmentId = new SailPlayConfigLoader().Load().StoreDepartmentId;
                if (storeDepartmentId <= 0)
                {
                    Log.Error("The SailPlay store department is not set: StoreDepartmentId is {StoreDepartmentId}", storeDepartmentId);
                }
            }
            catch (Exception e)
            {
                // A missing or unreadable config file is logged here instead of being rethrown.
                Log.Error(e, e.Message);
            }
        }
    }
}
