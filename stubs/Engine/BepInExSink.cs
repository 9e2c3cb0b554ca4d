// Stand-in for the Serilog.Sinks.BepInEx package (not served here): `WriteTo.BepInExLogger(sourceName, ...)` adds a Serilog sink
// that renders each event with the output template and writes it through a BepInEx ManualLogSource of that name.
using BepInEx.Logging;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Serilog.Sinks.BepInEx;

namespace Serilog.Sinks.BepInEx
{
    public sealed class BepInExSink : ILogEventSink
    {
        private readonly ManualLogSource _source;
        private readonly ITextFormatter _formatter;

        public BepInExSink(ManualLogSource source, ITextFormatter formatter)
        {
            _source = source;
            _formatter = formatter;
        }

        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            _formatter.Format(logEvent, writer);
            _source.Log(logEvent.Level switch
            {
                LogEventLevel.Verbose or LogEventLevel.Debug => LogLevel.Debug,
                LogEventLevel.Information => LogLevel.Info,
                LogEventLevel.Warning => LogLevel.Warning,
                LogEventLevel.Error => LogLevel.Error,
                _ => LogLevel.Fatal,
            }, writer.ToString().TrimEnd('\r', '\n'));
        }
    }
}

namespace Serilog
{
    public static class BepInExLoggerConfigurationExtensions
    {
        private const string DefaultTemplate = "{Message:lj}{NewLine}{Exception}";

        public static LoggerConfiguration BepInExLogger(this LoggerSinkConfiguration sinkConfiguration, string sourceName,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum, string outputTemplate = DefaultTemplate,
            IFormatProvider formatProvider = null, LoggingLevelSwitch levelSwitch = null)
        {
            var source = global::BepInEx.Logging.Logger.CreateLogSource(sourceName);
            var formatter = new MessageTemplateTextFormatter(outputTemplate.Replace("{SourceName}", sourceName), formatProvider);
            return sinkConfiguration.Sink(new BepInExSink(source, formatter), restrictedToMinimumLevel, levelSwitch);
        }
    }
}
