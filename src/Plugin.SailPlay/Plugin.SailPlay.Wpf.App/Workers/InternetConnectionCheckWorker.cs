/*
 * Every 10 minutes, pings two fixed hosts. A failed check appends the current time to a list, and
 * the next successful check logs every stored time as a warning and clears the list. Outages are
 * therefore reported only after the connection returns.
 */
using Awesome.Worker.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Serilog;

namespace Plugin.SailPlay.App.Workers
{
    public class InternetConnectionCheckWorker : BaseWorker
    {
        private readonly List<DateTime> _timeOfLostPings;

        public InternetConnectionCheckWorker() : base("InternetConnectionCheckWorker", TimeSpan.FromMinutes(10), Log.Logger)
        {
            _timeOfLostPings = new List<DateTime>();
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                if (IsInternetAvailable())
                {
                    _timeOfLostPings.ForEach(item => Log.Warning("The Internet was not available at the time of the check: {TimeOfLostPing}", item));
                    _timeOfLostPings.Clear();
                }
                else
                {
                    _timeOfLostPings.Add(DateTime.Now);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        internal bool IsInternetAvailable()
        {
            var hostNames = new[] { "www.google.com", "www.sailplay.com" };

            // Any stops at the first true over the lazy Select, so the second host is pinged only
            // when the first one fails.
            return hostNames
                .Select(IsHostAvailable)
                .Any(item => item);
        }

        internal bool IsHostAvailable(string hostName)
        {
            try
            {
                using (var pinger = new Ping())
                {
                    var reply = pinger.Send(hostName);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
