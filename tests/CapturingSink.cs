/*
 * Captures Serilog output as text for test assertions. Install replaces the global Log.Logger with
 * a Verbose-minimum logger that writes only to a fresh sink. Emit renders each event through one
 * template into the Output writer, which keeps growing until the sink is dropped.
 */
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace EvteTo.Hub.SfdAgent.Logging.Tests
{
    /// <summary>Sets Log.Logger to write every event, as "LVL Category: message" lines, into <see cref="Output"/>.</summary>
    internal class CapturingSink : ILogEventSink
    {
        /// <summary>
        /// u3 prints the level as three capitals, such as WRN or FTL, and :l writes string values
        /// without quotes.
        /// </summary>
        private readonly MessageTemplateTextFormatter formatter = new MessageTemplateTextFormatter("{Level:u3} {SourceContext}: {Message:l}{NewLine}");

        public StringWriter Output { get; } = new StringWriter();

        public void Emit(LogEvent logEvent) => formatter.Format(logEvent, Output);

        public static CapturingSink Install()
        {
            var sink = new CapturingSink();
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(sink).CreateLogger();
            return sink;
        }
    }
}
