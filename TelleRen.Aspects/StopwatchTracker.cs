/*
 * Keeps one shared Stopwatch per long id for the whole process, creating it on first request and
 * dropping it on removal; each access locks the dictionary so concurrent callers get the same
 * instance.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace TelleRen.Aspects
{
    public static class StopwatchTracker
    {
        private static readonly Dictionary<long, Stopwatch> Stopwatches;

        static StopwatchTracker()
        {
            Stopwatches = new Dictionary<long, Stopwatch>();
        }

        public static Stopwatch Get(long id)
        {
            lock (Stopwatches)
            {
                if (!Stopwatches.TryGetValue(id, out Stopwatch res))
                {
                    // A new Stopwatch is not running yet, so the caller must start it.
                    res = new Stopwatch();
                    Stopwatches[id] = res;
                }

                return res;
            }
        }

        public static void Remove(long id)
        {
            lock (Stopwatches)
            {
                // Removing an id that is not present does nothing.
                Stopwatches.Remove(id);
            }
        }
    }
}
