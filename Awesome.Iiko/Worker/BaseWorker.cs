using System;
using System.Threading;
using Serilog;

namespace Awesome.Iiko.Worker
{
    /// <summary>
    /// Calls Elapsed every interval on a pool thread; the next call is planned only after the
    /// previous one has finished, so two calls never run at once.
    /// </summary>
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly ILogger _logger;
        private readonly object _sync = new object();
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool isRun, ILogger logger)
        {
            _name = name;
            _interval = interval;
            _logger = logger;

            if (isRun)
            {
                _timer = new Timer(OnTimer, null, interval, Timeout.InfiniteTimeSpan);
            }
        }

        public abstract void Elapsed();

        private void OnTimer(object state)
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Worker {WorkerName} failed: {ErrorMessage}", _name, e.Message);
            }

            lock (_sync)
            {
                _timer?.Change(_interval, Timeout.InfiniteTimeSpan);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
