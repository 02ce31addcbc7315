using System;
using System.Threading;
using System.Diagnostics;

namespace RedSupport1.Shared
{
    /// <summary>
    /// Profile-related (timing) RedSupportEvent utilities
    /// </summary>
    public class RedSupportProfiler : IDisposable
    {
        /// <summary>
        /// Private so a profiler cannot be created without a reference, parameter and threshold.
        /// </summary>
        private RedSupportProfiler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedSupportProfiler"/> class. Timer starts as soon as object is constructed, until Dispose.
        /// </summary>
        /// <param name="evtRef">The event ref.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="minLimit">The minimum run-time limit before generating an event.</param>
        public RedSupportProfiler(string evtRef, string parameter, double minLimit)
        {
            this.evtRef = evtRef;
            this.parameter = parameter;
            this.minLimit = minLimit;

            // CPU time is sampled for the whole process, so work on other threads during the timed
            // span is counted as well.
            proc = Process.GetCurrentProcess();
            originalCpu = proc.TotalProcessorTime;

            watch.Reset();
            watch.Start();
        }

        private double minLimit;

        private Process proc;
        private TimeSpan originalCpu;
        private TimeSpan finalCpu;

        private string evtRef;
        private string parameter;

        private Stopwatch watch = new Stopwatch();

        #region IDisposable Members

        public void Dispose()
        {
            watch.Stop();

            // Spans shorter than minLimit fire nothing; a minLimit of 0 or less reports every
            // span.
            if (watch.ElapsedMilliseconds < minLimit)
            {
                proc.Dispose();
                return;
            }

            this.finalCpu = proc.TotalProcessorTime;
            proc.Dispose();

            double cpuUsed = finalCpu.Subtract(originalCpu).TotalMilliseconds;
            // For example, 50ms of CPU over 200ms elapsed gives 25%. Values above 100% are
            // possible when several cores were busy. A span under 1ms gives 0%.
            double cpuPercentage = watch.ElapsedMilliseconds > 0 ? 100.0 * cpuUsed / watch.ElapsedMilliseconds : 0;
            new RedSupportEvent().OccurredInUserCode().SetText("PROFILER[" + this.evtRef + "] - " + watch.ElapsedMilliseconds + "ms: Parameter [" + parameter + "] CPU=" + cpuUsed + "ms (" + String.Format("{0:0.000}", cpuPercentage) + "%) @ " + DateTime.Now.Ticks)
                .Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.DataProcess).Fire();
        }

        #endregion
    }
}
