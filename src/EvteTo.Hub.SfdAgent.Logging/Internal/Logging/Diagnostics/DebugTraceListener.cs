/*
 * Bridges System.Diagnostics trace output into Logger.TraceSource: events keep their event type,
 * while Write and WriteLine text becomes information events.
 */
using System.Diagnostics;

namespace EvteTo.Hub.SfdAgent.Diagnostics
{
    internal class DebugTraceListener : TraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) =>
            TraceEvent(eventCache, source, eventType, id, string.Format(format, args));

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) =>
            Logger.TraceSource.Trace(message, eventType, string.Empty, string.Empty, 0);

        public override void Write(string message) => Logger.TraceSource.TraceInformation(message);

        public override void WriteLine(string message) => Logger.TraceSource.TraceInformation(message);
    }
}
