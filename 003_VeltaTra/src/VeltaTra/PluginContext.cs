/*
 * Static service locator over a Ninject kernel: each property resolves its service on every
 * access, so singleton bindings return one shared instance while the others are built anew.
 * InitializeContext must run before most properties are used. It binds the config loaders, the
 * orders, auth and payment clients, the pending-order cache and the web server handler. The auth
 * step connects at once and copies the reply into the plugin and POS configs, which the payment
 * client binding reads later.
 */
using System;
using System.Linq;
using Awesome.Iiko.EvbeNor.Clients;
using Awesome.Iiko.Cache;
using Awesome.Iiko.Pos.Clients;
using VeltaTra.App.DependencyInjection.Controllers;
using VeltaTra.App.DependencyInjection.Modules;
using VeltaTra.App.Handlers;
using VeltaTra.App.Helpers;
using VeltaTra.App.Models;
using VeltaTra.App.Registry;
using Ninject;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using ILog = Resto.Front.Api.ILog;

namespace VeltaTra
{
	public static class PluginContext
	{
		private static readonly NinjectController Controller = new NinjectController(new PluginContextModule());

		public static IKernel Kernel => Controller.Kernel;

		public static ILog IikoLogger => Get<ILog>();

		public static ICredentials Credentials => Get<ICredentials>();

		public static IServiceProvider Services => Get<IServiceProvider>();

		public static ILicensingService Licensing => Get<ILicensingService>();

		public static IOperationService Operations => Get<IOperationService>();

		public static INotificationService Notifications => Get<INotificationService>();

		public static IPluginIntegrationService Integration => Get<IPluginIntegrationService>();

		public static IEvbeNorConfig EvbeNorConfig => Get<IEvbeNorConfig>();

		public static IPluginConfig PluginConfig => Get<IPluginConfig>();

		public static IWebServerConfig WebServerConfig => Get<IWebServerConfig>();

		public static IPosConfig PosConfig => Get<IPosConfig>();

		public static IRegistry Registry => Get<IRegistry>();

		public static IPaymentClient PaymentClient => Get<IPaymentClient>();

		public static IAuthClient AuthClient => Get<IAuthClient>();

		public static IOrdersClient OrdersClient => Get<IOrdersClient>();

		public static IWebServerHandler WebServerHandler => Get<IWebServerHandler>();

		public static ICache<OrderForSendingToEvbeNor> OrderForSendingCache => Get<ICache<OrderForSendingToEvbeNor>>();

		public static T Get<T>() => Kernel.Get<T>();

		public static void ResetModule() => Controller.ResetModule();

		public static void SetModule(Ninject.Modules.NinjectModule module) => Controller.SetModule(module);


		public static void InitializeContext(string pluginVersion, string releaseType)
		{
			// Each loader runs on first resolution, not here. The singleton scope keeps that one
			// object, so the values InitializeAuthClient writes into PluginConfig and PosConfig
			// persist.
			Kernel.Bind<IEvbeNorConfig>().ToMethod((context) => ConfigLoader.EvbeNorConfigLoad(releaseType)).InSingletonScope();
			Kernel.Bind<IWebServerConfig>().ToMethod((context) => ConfigLoader.WebServerConfigLoad()).InSingletonScope();
			Kernel.Bind<IPosConfig>().ToMethod((context) => ConfigLoader.PosConfigLoad()).InSingletonScope();
			Kernel.Bind<IPluginConfig>().ToMethod((context) => ConfigLoader.PluginConfigLoad()).InSingletonScope();

			// Runs after the config bindings, because the auth step resolves WebServerConfig and
			// EvbeNorConfig and writes PluginConfig and PosConfig. The payment client binding
			// below depends on those PosConfig values.
			InitializeOrdersClient();

			InitializeAuthClient(pluginVersion);

			// Has no singleton scope, so each PaymentClient access builds a new client from the
			// PosConfig values current at that moment.
			Kernel.Bind<IPaymentClient>().ToMethod(context => new Awesome.Iiko.Pos.IikoPosClientBuilder()
				.SetLogger(Serilog.Log.Logger)
				.SetAuthenticateData(
					new Awesome.Iiko.Pos.Models.IikoPosAuthenticateData
					{
						Port = PosConfig.Port,
						Server = PosConfig.Address,
						Password = PosConfig.Password,
						Login = PosConfig.Login
					})
				.GetPaymentClient());

			// A single shared cache, stored under the plugin's data storage directory with a
			// two-day clean interval.
			Kernel.Bind<ICache<OrderForSendingToEvbeNor>>().ToMethod(context => new CacheBuilder()
					.SetFolderPath(Integration.GetDataStorageDirectoryPath())
					.SetRegionName("OrderForSendingToEvbeNor")
					.SetLogger(Serilog.Log.Logger)
					.SetCleanInterval(TimeSpan.FromDays(2))
					.GetCache<OrderForSendingToEvbeNor>())
				.InSingletonScope();


			Kernel.Bind<IWebServerHandler>().ToMethod(context => new WebServerHandler()).InSingletonScope();
		}

		private static void InitializeOrdersClient()
		{
			Kernel.Bind<IOrdersClient>().ToMethod(context =>
					new OrdersClient(
						Serilog.Log.Logger,
						new Awesome.Iiko.EvbeNor.Models.EvbeNorSettings
						{
							AuthToken = EvbeNorConfig.Token,
							BaseUri = new Uri(EvbeNorConfig.Server)
						}))
				.InSingletonScope();
		}

		private static void InitializeAuthClient(string pluginVersion)
		{
			Kernel.Bind<IAuthClient>().ToMethod(context =>
					new AuthClient(
						Serilog.Log.Logger,
						new Awesome.Iiko.EvbeNor.Models.EvbeNorSettings
						{
							AuthToken = EvbeNorConfig.Token,
							BaseUri = new Uri(EvbeNorConfig.Server)
						}))
				.InSingletonScope();

			Awesome.Iiko.EvbeNor.Models.ConnectResponse authResult = null;

			// Tries at most five times and stops at the first successful reply. An exception is
			// logged and the next attempt starts at once, with no delay.
			for (var i = 0; i < 5; ++i)
			{
				try
				{
					var ips = WebServerConfig.Ips;

					if (WebServerConfig.IsDemo)
					{
						// The demo IP is moved to the front and duplicates are removed: Ips {a, b}
						// with DemoIp b becomes {b, a}.
						ips = ips.Prepend(WebServerConfig.DemoIp).Distinct().ToArray();
					}

					authResult = AuthClient.Connect(ips, WebServerConfig.Port, Version.Parse(pluginVersion));

					if (authResult.IsSuccess)
					{
						break;
					}
				}
				catch (Exception ex) when (i < 5)
				{
					Serilog.Log.Error(ex, ex.Message);
				}
			}

			// If every attempt threw, authResult is null, so these fields become null and WalletId
			// becomes Guid.Empty. An unsuccessful reply that did not throw still has its fields
			// copied.
			PluginConfig.Key = authResult?.Key;
			PosConfig.IsEnabled = authResult?.PosEnabled;
			PosConfig.Address = authResult?.PosAddress;
			PosConfig.CredentialsString = authResult?.CredentialsString;
			PosConfig.Credentials = authResult?.Credentials;
			PosConfig.Port = authResult?.PosPort;
			PosConfig.WalletId = authResult?.WalletId ?? Guid.Empty;
			PosConfig.DepositWalletId = authResult?.DepositWalletId;
		}
	}
}
