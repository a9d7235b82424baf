/*
 * Adds leveled tracing helpers to TraceSource that stamp each message with the caller's file,
 * member and line. Each public helper funnels into the private Trace, which builds a padded
 * position prefix and calls the public params Trace. That overload writes the comma-joined text as
 * a TraceEvent and, when the static Logger property is set, mirrors it to that ILogger with a
 * mapped level. Other helpers set listener filters, attach or remove a named console listener and
 * describe listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace EvteTo.Hub.SfdAgent.Diagnostics
{
    public static class TraceSourceExtensions
    {
        private const string CONSOLE_LISTENER_NAME = "EvteTo.Hub.SfdAgent.Listener.Console";

        /// <summary>
        /// Shared by all callers; while null, events go only to the TraceSource listeners.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// The compiler fills the caller-info defaults at each call site, so callers normally pass
        /// only the message.
        /// </summary>
        public static void Error(this TraceSource traceSource, string error, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Error, 0, source, method, lineNumber, error);

        public static void Error(this TraceSource traceSource, Exception exception, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Error, 0, source, method, lineNumber, exception);

        public static void Critical(this TraceSource traceSource, string error, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Critical, 0, source, method, lineNumber, error);

        public static void Critical(this TraceSource traceSource, Exception exception, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Critical, 0, source, method, lineNumber, exception);

        public static void Warning(this TraceSource traceSource, string message, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Warning, 0, source, method, lineNumber, message);

        public static void Information(this TraceSource traceSource, string message, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Information, 0, source, method, lineNumber, message);

        public static void Verbose(this TraceSource traceSource, string message, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(TraceEventType.Verbose, 0, source, method, lineNumber, message);

        public static void Trace(this TraceSource traceSource, string message, TraceEventType type, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(type, 0, source, method, lineNumber, message);

        public static void Trace(this TraceSource traceSource, string message, TraceEventType type, int id, [CallerFilePath] string source = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int lineNumber = 0) =>
            traceSource.Trace(type, id, source, method, lineNumber, message);

        /// <summary>
        /// Arguments are joined with commas using their ToString, so an Exception contributes its
        /// full text including the stack trace.
        /// </summary>
        public static void Trace(this TraceSource traceSource, TraceEventType type, int id, params object[] args)
        {
            traceSource.TraceEvent(type, id, string.Join(",", args));

            if (Logger != null)
            {
                // The ILogger copy is prefixed with the event id, e.g. id 0 with text "x" gives "0
                // x".
                Logger.Log(type.ToLogLevel(), $"{id} {string.Join(",", args)}");
            }
        }

        public static void SetSourceLevels(this TraceListener listener, SourceLevels levels = SourceLevels.All)
        {
            // An existing EventTypeFilter is updated in place; any other filter is replaced.
            if (listener.Filter is EventTypeFilter eventTypeFilter)
            {
                eventTypeFilter.EventType = levels;
                return;
            }

            listener.Filter = new EventTypeFilter(levels);
        }

        public static void AddConsole(this TraceSource traceSource, SourceLevels levels = SourceLevels.All)
        {
            // Finding the listener by name makes repeated calls only update its level filter
            // instead of adding another console listener.
            var textWriterTraceListener = traceSource.Listeners.OfType<TextWriterTraceListener>()
                .FirstOrDefault(l => l.Name == CONSOLE_LISTENER_NAME);
            if (textWriterTraceListener == null)
            {
                textWriterTraceListener = new TextWriterTraceListener(System.Console.Out, CONSOLE_LISTENER_NAME);
                traceSource.Listeners.Add(textWriterTraceListener);
            }

            textWriterTraceListener.SetSourceLevels(levels);
        }

        public static void RemoveConsole(this TraceSource traceSource) => traceSource.Listeners.Remove(CONSOLE_LISTENER_NAME);

        public static IEnumerable<string> ListListeners(this TraceSource traceSource)
        {
            foreach (TraceListener listener in traceSource.Listeners)
            {
                if (listener is TextWriterTraceListener textWriter)
                {
                    // The file path appears only when the writer is a StreamWriter over a
                    // FileStream; otherwise the line is the name followed by a space.
                    yield return textWriter.Name + " " + ((textWriter.Writer as StreamWriter)?.BaseStream as FileStream)?.Name;
                }
                else
                {
                    yield return $"{listener.Name} {listener}";
                }
            }
        }

        private static void Trace(this TraceSource traceSource, TraceEventType type, int id, string source, string method, int lineNumber, params object[] args)
        {
            // A null source fails this check because the lifted comparison is false, and a path
            // with invalid characters is kept whole; otherwise a Windows path such as
            // C:\src\Worker.cs becomes Worker.
            if (source?.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                source = Path.GetFileNameWithoutExtension(source);
            }

            const int METHOD_INDENT = 80;
            var posInfo = $"{source} : {method} : {lineNumber:00000} : ";

            // The position prefix is right-aligned in a field of 80 minus the type name's length,
            // e.g. 75 for Error and 69 for Information, so name length plus field width is always
            // 80; a longer prefix is not cut.
            var format = $"{{0, {METHOD_INDENT - type.ToString().Length}}}";
            traceSource.Trace(type, id, string.Format(format, posInfo) + string.Join(",", args));
        }

        private static LogLevel ToLogLevel(this TraceEventType traceEventType)
        {
            // Verbose is raised to Information, and unlisted event types such as Start or Stop map
            // to None, a level meant for disabling rather than writing.
            return traceEventType switch
            {
                TraceEventType.Critical => LogLevel.Critical,
                TraceEventType.Error => LogLevel.Error,
                TraceEventType.Information => LogLevel.Information,
                TraceEventType.Verbose => LogLevel.Information,
                TraceEventType.Warning => LogLevel.Warning,
                _ => LogLevel.None
            };
        }
    }
}
