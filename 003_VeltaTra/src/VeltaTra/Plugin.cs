using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using VeltaTra.App.Handlers;
using VeltaTra.App.Handlers.IikoNotifications;
using VeltaTra.App.Workers;

namespace VeltaTra
{
	/// <summary>
	/// Запуск и остановка модуля плагина.
	/// </summary>
	public static class Plugin
	{
		/// <summary>
		/// The order notifications handler alive now; the socket commands dispose it and create it
		/// again.
		/// </summary>
		internal static OrderChangedHandler OrderChangedHandler { get; set; }

		public static void Run(Stack<IDisposable> subscriptions, string releaseType, string releaseVersion)
		{
			PluginContext.InitializeContext(releaseVersion, releaseType);

			// The web server restart worker starts the web server.
			Workers.Initialize(subscriptions);

			OrderChangedHandler = new OrderChangedHandler();
			subscriptions.Push(Disposable.Create(() => OrderChangedHandler?.Dispose()));
			subscriptions.Push(new NavigatingScreenHandler());
			subscriptions.Push(new CafeSessionEventsHandler());
			subscriptions.Push(new WebSocketHandler().Start());
		}

		public static void Stop()
		{
			PluginContext.WebServerHandler.Stop();
			PluginContext.AuthClient.Disconnect();
		}
	}
}
