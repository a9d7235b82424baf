/*
 * Caches one TraceSource per name; removal flushes and closes it, and a later lookup creates a
 * fresh one.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace EvteTo.Hub.SfdAgent.Diagnostics
{
    internal class TraceSourceCollection
    {
        private readonly ConcurrentDictionary<string, TraceSource> traceSources;

        public TraceSourceCollection()
        {
            traceSources = new ConcurrentDictionary<string, TraceSource>();
        }

        public TraceSource this[string name] => GetTraceSource(name);

        public bool RemoveTraceSource(string name)
        {
            if (traceSources.TryRemove(name, out var traceSource))
            {
                traceSource.Flush();
                traceSource.Close();
                return true;
            }

            return false;
        }

        public TraceSource GetTraceSource(string name)
        {
            // New sources get a switch passing all levels; concurrent first lookups may each build
            // one, but only one is stored and returned.
            return traceSources.GetOrAdd(name, n => new TraceSource(n) { Switch = new SourceSwitch(name, nameof(SourceLevels.All)) });
        }
    }
}
