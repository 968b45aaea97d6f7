// Stands in for Serilog.Sinks.Xamarin: WriteTo.AndroidLog(level, template). The phone's log
// (logcat) is the console's error stream here, so the screen the phone stand-in prints on the
// standard output stays apart from it. Each event is one logcat-style line: level letter,
// "IxvaNix: ", then the event rendered with the template.
using System;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.Xamarin;

namespace Serilog.Sinks.Xamarin
{
    public class AndroidLogSink : ILogEventSink
    {
        static readonly object Gate = new object();
        readonly MessageTemplateTextFormatter _formatter;

        public AndroidLogSink(string outputTemplate) => _formatter = new MessageTemplateTextFormatter(outputTemplate);

        public void Emit(LogEvent logEvent)
        {
            var text = new StringWriter();
            _formatter.Format(logEvent, text);
            var level = logEvent.Level switch
            {
                LogEventLevel.Verbose => "V",
                LogEventLevel.Debug => "D",
                LogEventLevel.Information => "I",
                LogEventLevel.Warning => "W",
                _ => "E"
            };
            lock (Gate)
                Console.Error.WriteLine($"{level}/IxvaNix: {text.ToString().TrimEnd()}");
        }
    }
}

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel, string outputTemplate)
        {
            return sinkConfiguration.Sink(new AndroidLogSink(outputTemplate), restrictedToMinimumLevel);
        }
    }
}
