/*
 * Periodic worker that sends the orders closed in the last day to the orders client as one group,
 * then logs the time window and the count.
 */
using Awesome.Iiko.Worker;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Linq;

namespace VeltaTra.App.Workers
{
	public class LoadClosedOrdersWorker : BaseWorker
	{
		public LoadClosedOrdersWorker(TimeSpan interval, bool isRun = true) :
			base(
				nameof(LoadClosedOrdersWorker),
				interval,
				isRun,
				Log.Logger)
		{ }

		public override void Elapsed()
		{
			var endTime = DateTime.Now;
			// The window is tested against OpenTime, so an order opened 25 hours ago and closed an
			// hour ago is skipped.
			var startTime = endTime.AddDays(-1);

			var orders = PluginContext
				.Operations
				.GetOrders()
				.Where(item => item.Status == OrderStatus.Closed)
				.Where(x => x.OpenTime >= startTime && x.OpenTime <= endTime);

			PluginContext.OrdersClient.SetOrderGroups(orders, PluginContext.Operations, quietSync: false, trackDiscrepancy: false);

			// Count() enumerates the filtered query again rather than a stored list.
			Log.Information("Send orders: [ {From}, {To} ]\n  Orders count: {OrdersCount}",
				startTime, endTime, orders.Count());
		}
	}
}
