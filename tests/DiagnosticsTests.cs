/*
 * Tests the diagnostics helpers: the global console and debug listener toggles on Logger, its
 * cache of named trace sources, the TraceSource extensions that add a padded call site and also
 * log, and listener filter updates. CaptureTraceSourceLogger points TraceSourceExtensions.Logger
 * at a "Traces" category that writes into a capturing sink. NewTraceSource gives each test its own
 * source that writes into a StringWriter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvteTo.Hub.SfdAgent.Diagnostics;
using Xunit;

namespace EvteTo.Hub.SfdAgent.Logging.Tests
{
    public class DiagnosticsTests
    {
        private const string CONSOLE_LISTENER_NAME = "EvteTo.Hub.SfdAgent.Listener.Console";

        /// <summary>
        /// The sink is installed first, and then the "Traces" logger is created, so the logger's
        /// events land in the returned Output.
        /// </summary>
        private static CapturingSink CaptureTraceSourceLogger()
        {
            var sink = CapturingSink.Install();
            TraceSourceExtensions.Logger = Logger.CreateLogger("Traces");
            return sink;
        }

        private static (TraceSource, StringWriter) NewTraceSource()
        {
            var output = new StringWriter();
            // A Guid name keeps tests from sharing a source, and SourceLevels.All lets every event
            // type reach the listener.
            var traceSource = new TraceSource(Guid.NewGuid().ToString(), SourceLevels.All);
            traceSource.Listeners.Add(new TextWriterTraceListener(output));
            return (traceSource, output);
        }

        [Fact]
        public void AddConsole_AddsOneTraceListenerUntilRemoveConsole()
        {
            int ConsoleListeners() => Trace.Listeners.Cast<TraceListener>().Count(l => l.Name == CONSOLE_LISTENER_NAME);

            Logger.AddConsole();
            // The second call must not add another listener with the same name.
            Logger.AddConsole();
            Assert.Equal(1, ConsoleListeners());

            Logger.RemoveConsole();
            Assert.Equal(0, ConsoleListeners());
        }

        [Fact]
        public void AddDebug_ForwardsTraceToTheTraceSourceLoggerUntilRemoveDebug()
        {
            var sink = CaptureTraceSourceLogger();

            Logger.AddDebug();
            // A repeated AddDebug must not forward an event twice.
            Logger.AddDebug();
            Trace.TraceWarning("disk low");
            Logger.RemoveDebug();
            Trace.TraceWarning("not forwarded");

            Assert.Matches(@"^WRN Traces: 0 +:  : 00000 : disk low\r?\n$", sink.Output.ToString());
        }

        [Fact]
        public void GetTraceSource_GivesOneSourcePerNameUntilRemoved()
        {
            var source = Logger.GetTraceSource("jobs");
            // Repeated lookups by the same name return the cached instance, with a switch that
            // passes all levels.
            Assert.Same(source, Logger.GetTraceSource("jobs"));
            Assert.Equal(SourceLevels.All, source.Switch.Level);

            Assert.True(Logger.RemoveTraceSource("jobs"));
            // Removal reports true only while the name is cached, and a later lookup creates a new
            // source.
            Assert.False(Logger.RemoveTraceSource("jobs"));
            Assert.NotSame(source, Logger.GetTraceSource("jobs"));

            Assert.Same(Logger.TraceSource, Logger.TraceSource);
            Assert.Equal("EvteTo.Hub.SfdAgent", Logger.TraceSource.Name);
        }

        [Fact]
        public void Extensions_TraceWithCallSiteAndLogIt()
        {
            var sink = CaptureTraceSourceLogger();
            var (traceSource, output) = NewTraceSource();

            traceSource.Warning("careful");
            traceSource.Trace("with id", TraceEventType.Information, 7);
            traceSource.Critical(new InvalidOperationException("boom"));

            var traced = output.ToString().Split(Environment.NewLine);
            var callSite = Regex.Match(traced[0], @" Warning: 0 : ( *DiagnosticsTests : Extensions_TraceWithCallSiteAndLogIt : \d{5} : careful)$");
            // The listener pads the call site so that the event-type name and the prefix before
            // the message take 80 columns. Group 1 here is 80 - 7 + 7 = 80 characters.
            Assert.Equal(80 - "Warning".Length + "careful".Length, callSite.Groups[1].Length);
            // "Information" has 11 characters, so the padded prefix is 80 - 11 = 69.
            Assert.Matches(@" Information: 7 : .{69}with id$", traced[1]);
            Assert.EndsWith("System.InvalidOperationException: boom", traced[2]);

            var logged = sink.Output.ToString().Split(Environment.NewLine);
            // The logger receives the same padded text the listener wrote, after the event id.
            Assert.Equal("WRN Traces: 0 " + callSite.Groups[1].Value, logged[0]);
            Assert.Matches(@"^INF Traces: 7 .{69}with id$", logged[1]);
            Assert.StartsWith("FTL Traces: 0 ", logged[2]);
        }

        [Fact]
        public void Extensions_MapEventTypesToLogLevels()
        {
            var sink = CaptureTraceSourceLogger();
            var (traceSource, _) = NewTraceSource();

            traceSource.Critical("m");
            traceSource.Error("m");
            traceSource.Warning("m");
            traceSource.Information("m");
            traceSource.Verbose("m");
            traceSource.Trace("m", TraceEventType.Start);

            var levels = sink.Output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(0, 3));
            // Six trace calls give five lines, so one event type yields no log line. Critical,
            // Error and Warning become FTL, ERR and WRN.
            Assert.Equal(new[] { "FTL", "ERR", "WRN", "INF", "INF" }, levels);
        }

        [Fact]
        public void Extensions_KeepASourceThatIsNoValidPath()
        {
            var (traceSource, output) = NewTraceSource();

            // A path containing NUL is not a valid path, yet the call site keeps it verbatim
            // instead of failing.
            traceSource.Information("m", "bad\0path.cs");

            Assert.Contains(" bad\0path.cs : ", output.ToString());
        }

        [Fact]
        public void AddConsole_KeepsOneConsoleListenerPerSourceAtTheGivenLevels()
        {
            var (traceSource, _) = NewTraceSource();

            traceSource.AddConsole();
            // The second call replaces the existing console listener, which takes the new level.
            traceSource.AddConsole(SourceLevels.Error);
            var console = Assert.Single(traceSource.Listeners.Cast<TraceListener>(), l => l.Name == CONSOLE_LISTENER_NAME);
            Assert.Equal(SourceLevels.Error, ((EventTypeFilter)console.Filter).EventType);
            Assert.Contains(CONSOLE_LISTENER_NAME + " ", traceSource.ListListeners());

            traceSource.RemoveConsole();
            Assert.DoesNotContain(traceSource.Listeners.Cast<TraceListener>(), l => l.Name == CONSOLE_LISTENER_NAME);
            // After removal only the default listener remains, listed as name and type, followed
            // by a lone " " entry.
            Assert.Equal(new[] { "Default System.Diagnostics.DefaultTraceListener", " " }, traceSource.ListListeners());
        }

        [Fact]
        public void SetSourceLevels_ChangesAnEventTypeFilterOrSetsANewOne()
        {
            // This starts with a non-EventTypeFilter filter, so the first call must replace it.
            var listener = new DefaultTraceListener { Filter = new SourceFilter("other") };

            listener.SetSourceLevels(SourceLevels.Warning);
            var filter = Assert.IsType<EventTypeFilter>(listener.Filter);
            listener.SetSourceLevels(SourceLevels.Error);

            // The second call changes the existing EventTypeFilter in place and does not create a
            // new one.
            Assert.Same(filter, listener.Filter);
            Assert.Equal(SourceLevels.Error, filter.EventType);
        }
    }
}
