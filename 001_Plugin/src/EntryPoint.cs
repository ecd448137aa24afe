/*
 * Host plugin entry point. The constructor first builds the global Serilog logger, which writes to
 * an HTTP endpoint, to Sentry and to the host log. It then hands its subscription stack to
 * VeltaTra.Plugin.Run. Dispose reverses this: it stops VeltaTra.Plugin, then pops and disposes
 * each subscription. Every failure is written to the host log, and the unload goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Serilog;
using Plugin.Extensions;
using VeltaTra;
using VeltaTra.App.Helpers.Config;
using Sentry.Serilog;
using PluginContext = Resto.Front.Api.PluginContext;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    [UsedImplicitly]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Subscriptions are pushed by VeltaTra.Plugin.Run and disposed in reverse order of
        /// creation on unload.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        public EntryPoint()
        {
            // The logger is built before Run, so Log.Logger is already set when Run is called.
            try
            {
                InitializeComponents();

                VeltaTra.Plugin.Run(subscriptions, Consts.ReleaseType, Consts.ReleaseVersion);
            }
            catch (Exception ex)
            {
                // This goes through the host log, not Serilog, because logger setup itself may be
                // what failed; rethrowing lets the host see that loading failed.
                PluginContext.Log.Error(ex.Message, ex);

                throw;
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
        }

        private static void InitializeLogger()
        {
            // The config is chosen by release type, and its Token is attached both as an event
            // property and as a Sentry tag.
            var cfg = EvbeNorConfigHelper.Load(Consts.ReleaseType);
            
            var terminal = PluginContext.Operations.GetHostTerminal();
            // With no host terminal, the null-conditional leaves TerminalId null instead of
            // throwing here.
            var terminalId = terminal?.Id.ToString();
            
            // Each property is attached to every event without destructuring, since the last
            // argument is false.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("Token", cfg.Token, false)
                .Enrich.WithProperty("TerminalId", terminalId, false)
                .Enrich.WithProperty("ProjectName", Consts.ProjectName, false)
                .Enrich.WithProperty("SourceName", Consts.SourceName, false)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion, false)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType, false)
                .WriteTo.Http(Consts.ElkUrl, queueLimitBytes: null)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Consts.SentryDsn;
                    // Sentry may attach default personally identifying data to events.
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 100;
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    // Information and above are kept as breadcrumbs, and only Warning and above
                    // are sent as Sentry events. For example, an Information line appears only as
                    // context on a later Warning.
                    item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    item.DefaultTags.Add("Token", cfg.Token);
                    item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    item.DefaultTags.Add("SourceName", Consts.SourceName);
                    item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                    // Terminal and restaurant tags are read once, while the logger is built, so
                    // they stay fixed for the logger's lifetime.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions item)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("CompanyName", restaurant.CompanyName);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        /// <summary>
        /// Stop runs before the subscriptions are disposed, and its failure is logged but does not
        /// skip the disposal loop.
        /// </summary>
        public void Dispose()
        {
            try
            {
                VeltaTra.Plugin.Stop();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();

                // Each disposal has its own try, so one throwing subscription does not leave the
                // ones below it in the stack undisposed.
                try
                {
                    subscription.Dispose();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.Message, ex);
                }
            }

            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
