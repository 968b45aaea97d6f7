/*
 * Sends Serilog events to App Center Analytics. Only levels from the configured minimum up to, but
 * not including, Error are forwarded. Shared properties are merged with the event's own, and the
 * event is tracked under its message template. The extension method lets the sink be registered
 * through WriteTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public class AppCenterLogger : ILogEventSink
    {
        private LogEventLevel _minLevel;
        /// <summary>
        /// Property names that are never copied into the analytics payload.
        /// </summary>
        private readonly List<string> _ignoredProperties = new List<string> { "EscapedException", "SourceContext", "FullCaller" };

        public AppCenterLogger(LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
        {
            _minLevel = restrictedToMinimumLevel;
        }

        public void Emit(LogEvent logEvent)
        {
            // With the default Information minimum, Information and Warning pass, while Verbose,
            // Debug, Error and Fatal are dropped.
            if (logEvent.Level < _minLevel || logEvent.Level >= LogEventLevel.Error) { return; }
            try
            {
                var properties = new Dictionary<string, string>(AppCenterManager.Current.Properties);
                
                foreach(var prop in logEvent.Properties)
                {
                    if (!_ignoredProperties.Contains(prop.Key))
                    {
                        // An event property replaces a shared property with the same key. Quoted
                        // string renderings such as "abc" are stored as abc.
                        properties[prop.Key] = prop.Value.ToString().TrimStart('"').TrimEnd('"');
                    }
                }

                // The template, not the rendered message, names the event, so events from one
                // template group together.
                Analytics.TrackEvent(logEvent.MessageTemplate.ToString(), properties);
            }
            catch (Exception)
            {
                // Failures are swallowed so logging never throws into the caller.
                return;
            }
        }
    }

    public static class AppCenterLoggerExtensions
    {
        public static LoggerConfiguration AppCenterLogger(
            this LoggerSinkConfiguration loggerConfiguration,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
        {
            return loggerConfiguration.Sink(new AppCenterLogger(restrictedToMinimumLevel));
        }
    }
}
