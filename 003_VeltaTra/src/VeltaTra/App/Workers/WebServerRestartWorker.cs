/*
 * Restarts the web server handler once at construction, logging any failure. It restarts again on
 * every tick, where exceptions are not caught here.
 */
using System;
using Awesome.Iiko.Worker;
using Serilog;

namespace VeltaTra.App.Workers
{
    public class WebServerRestartWorker : BaseWorker
    {
        public WebServerRestartWorker(TimeSpan interval, bool isRun = true) :
            base(
                nameof(WebServerRestartWorker),
                interval,
                isRun,
                Log.Logger)
        {
			try
			{

				PluginContext.WebServerHandler.Restart();
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
        }

        public override void Elapsed()
		{
			PluginContext.WebServerHandler.Restart();
		}
    }
}
