/*
 * Adds a Serilog helper that registers an IikoSink with an optional format provider. The sink
 * accepts events from Verbose up, so filtering depends on the logger's own minimum level.
 */
using System;
using VeltaTra.App.LogEventSinks;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace VeltaTra.App.Extensions
{
    public static class LoggerSinkConfigurationExtensions
    {
        public static LoggerConfiguration IikoSink
            (
                this LoggerSinkConfiguration loggerConfiguration,
                IFormatProvider formatProvider = null
            )
        {
            return loggerConfiguration
                .Sink(new IikoSink(formatProvider), LogEventLevel.Verbose);
        }
    }
}
