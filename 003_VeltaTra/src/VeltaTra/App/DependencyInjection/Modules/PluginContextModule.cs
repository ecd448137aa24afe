/*
 * Binds plugin interfaces to the values held by the iiko Front API PluginContext, so the kernel
 * can hand the log, services, operations, notifications and integration objects to the classes it
 * builds.
 */
using Ninject.Modules;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using VeltaTra.App.Registry;
using System;

namespace VeltaTra.App.DependencyInjection.Modules
{
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILog>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Log);

            Bind<IRegistry>()
                .ToMethod(context => new Registry.Registry());

            // No scope is set, so the lambda runs on every resolution. Each injected ICredentials
            // comes from a new PIN authentication, and each IRegistry is a new Registry.
            Bind<ICredentials>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(Consts.IikoUserPin));

            Bind<IServiceProvider>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Services);

            Bind<IOperationService>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Operations);

            Bind<INotificationService>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Notifications);

            Bind<IPluginIntegrationService>()
                .ToMethod(context => Resto.Front.Api.PluginContext.Integration);
        }
    }
}
