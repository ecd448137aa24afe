/*
 * Named periodic worker whose Elapsed step does nothing, so its ticks have no effect.
 */
using Awesome.Iiko.Worker;
using Serilog;
using System;

namespace VeltaTra.App.Workers
{
	public class SendHeartbeatWorker : BaseWorker
	{
		public SendHeartbeatWorker(TimeSpan interval, bool isRun = true) :
			base(nameof(SendHeartbeatWorker),
				interval,
				isRun,
				Log.Logger)
		{ }

		public override void Elapsed()
		{
		}
	}

}
