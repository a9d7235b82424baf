/*
 * Central static entry point for tracing and logging. A single TraceSource is built lazily with a
 * switch passing every level, and named sources come from a shared TraceSourceCollection. Console
 * and debug listeners are cached in fields, so each joins the global Trace.Listeners only once.
 * ILogger instances write through Serilog's static Log.Logger, and BeginLogFileScope adds the
 * scope property that routes events to a separate file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Serilog;
using EvteTo.Hub.SfdAgent.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace EvteTo.Hub.SfdAgent.Diagnostics
{
    public static class Logger
    {
        private const string SOURCE_NAME = "EvteTo.Hub.SfdAgent";
        private const string CONSOLE_LISTENER_NAME = "EvteTo.Hub.SfdAgent.Listener.Console";
        internal const string LogNameScopePropertyName = "EvteTo.Hub.SfdAgent.Log.Name";

        private static TraceSource traceSource;
        private static readonly TraceSourceCollection traceSourceCollection = new TraceSourceCollection();
        private static TraceListener debugTraceListener;
        private static TraceListener consoleTraceListener;

        public static void AddConsole()
        {
            // Reusing the cached instance makes the Contains check effective, so repeated calls
            // never add a second console listener.
            consoleTraceListener = consoleTraceListener ?? new TextWriterTraceListener(System.Console.Out, CONSOLE_LISTENER_NAME);
            if (!Trace.Listeners.Contains(consoleTraceListener))
            {
                Trace.Listeners.Add(consoleTraceListener);
            }
        }

        public static void RemoveConsole() => Trace.Listeners.Remove(consoleTraceListener);

        public static void AddDebug()
        {
            debugTraceListener = debugTraceListener ?? new DebugTraceListener();
            if (!Trace.Listeners.Contains(debugTraceListener))
            {
                Trace.Listeners.Add(debugTraceListener);
            }
        }

        public static void RemoveDebug() => Trace.Listeners.Remove(debugTraceListener);

        public static TraceSource GetTraceSource(string name) => traceSourceCollection.GetTraceSource(name);

        public static bool RemoveTraceSource(string name) => traceSourceCollection.RemoveTraceSource(name);

        public static TraceSource TraceSource
        {
            // The switch value "All" lets every event level through; the source is created on
            // first read and reused after that.
            get => traceSource ?? (traceSource = new TraceSource(SOURCE_NAME) { Switch = new SourceSwitch(SOURCE_NAME, nameof(SourceLevels.All)) });
        }

        public static ILogger CreateLogger(string categoryName)
        {
            // A null logger makes the provider write through Serilog's static Log.Logger, and
            // false keeps that logger alive when the factory is disposed on leaving the using
            // block.
            using (var loggerFactory = LoggerFactory.Create(builder => builder.AddSerilog(null, false)))
            {
                return loggerFactory.CreateLogger(categoryName);
            }
        }

        public static ILogger<T> CreateLogger<T>()
        {
            using (var loggerFactory = LoggerFactory.Create(builder => builder.AddSerilog(null, false)))
            {
                return loggerFactory.CreateLogger<T>();
            }
        }


        /// <summary>
        /// The dictionary entry becomes a scope property that the Map sink in ConfigureLogger reads
        /// to pick a per-name file in the log folder.
        /// </summary>
        public static IDisposable BeginLogFileScope(this ILogger logger, string logFileName) =>
            logger.BeginScope(new Dictionary<string, object> { { LogNameScopePropertyName, logFileName } });
    }
}
