// Stand-in for Awesome.Worker's BaseWorker: runs Elapsed at once, then each period, on a timer, logs what it throws, and waits out a run on Dispose.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _period;
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan period, ILogger logger)
        {
            _name = name;
            _period = period;
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        protected void Start()
        {
            _timer = new Timer(_ => Run(), null, TimeSpan.Zero, _period);
        }

        private void Run()
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Worker {Name} failed", _name);
            }
        }

        public void Dispose()
        {
            using (var stopped = new ManualResetEvent(false))
            {
                if (_timer.Dispose(stopped))
                {
                    stopped.WaitOne();
                }
            }
        }
    }
}
