/*
 * On each tick, posts every cached pending order's JSON through the orders client. On a 2xx reply
 * it also sends the guest phone and an optional bonus limit, then removes the cache entry. An
 * exception on one entry is logged, that entry stays cached for the next tick, and the loop moves
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.Worker;
using VeltaTra.App.Models;
using Serilog;

namespace VeltaTra.App.Workers
{
	public class SendOrdersToBitWorker :BaseWorker
	{
		public SendOrdersToBitWorker(TimeSpan interval, bool isRun = true) :
			base(
				nameof(SendOrdersToBitWorker),
				interval,
				isRun,
				Log.Logger)
		{ }

		public override void Elapsed()
		{
			var orders = PluginContext.OrderForSendingCache.GetAll();

			if (orders != null && orders.Any())
			{
				orders.ToList().ForEach(item =>
				{
					try
					{
						var guid = Guid.Parse(item.Key);

						// Only a 2xx status code counts as success.
						var isSuccess = (int)PluginContext.OrdersClient.SetOrder(item.Value.OrderJsonData).StatusCode is >= 200 and < 300;

						if (isSuccess)
						{
							try
							{
								PluginContext.OrdersClient.SetGuest(guid, item.Value.GuestPhone);
							}
							catch (Exception e)
							{
								Log.Error(e, e.Message);
							}

							if (item.Value?.MaxSum != null)
							{
								PluginContext.OrdersClient.SetBonusLimit(guid, item.Value.OrderStatus, item.Value.MaxSum.Value);
							}

							// A newer revision written while sending is kept for resending: if
							// revision 3 was sent and the cache now holds 4, then 4 <= 3 is false
							// and nothing is removed.
							if ((PluginContext.OrderForSendingCache.Get(item.Key)?.Revision ?? int.MinValue) <=
								(item.Value?.Revision ?? 0))
							{
								PluginContext.OrderForSendingCache.Remove(item.Key);
							}
						}
					}
					catch (Exception e)
					{
						Log.Error(e, e.Message);
					}
				});
			}
		}
	}
}
