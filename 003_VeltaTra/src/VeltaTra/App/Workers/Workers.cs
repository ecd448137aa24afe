/*
 * Builds the four background workers with their intervals and pushes them onto the caller's stack
 * as one CompositeDisposable, so disposing that entry disposes all four.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace VeltaTra.App.Workers
{
    public static class Workers
    {
		public static void Initialize(Stack<IDisposable> subscriptions)
		{
			subscriptions
				.Push(new CompositeDisposable()
				{
					new SendOrdersToBitWorker(
						interval: TimeSpan.FromSeconds(10),
						isRun: true),

					new SendHeartbeatWorker(
						interval: TimeSpan.FromMinutes(1),
						isRun: true),

					new WebServerRestartWorker(
						interval: TimeSpan.FromHours(1),
						isRun: true),

					new LoadClosedOrdersWorker(
						interval: TimeSpan.FromMinutes(120),
						isRun: true)
				});
		}
	}
}
