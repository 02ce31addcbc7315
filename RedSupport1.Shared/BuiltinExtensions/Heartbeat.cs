using System;
using System.Threading;
using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared.BuiltinExtensions
{
    /// <summary>
    /// Built-in extension that reports a heartbeat at startup and then every two hours, so the
    /// service can tell that the component is still alive
    /// </summary>
    internal class Heartbeat : IRedSupportExtension
    {
        private static readonly TimeSpan Interval = TimeSpan.FromHours(2);

        /// <summary>
        /// A thread pool timer, which does not keep the process alive
        /// </summary>
        private Timer timer;

        public void OnBeforeStartup()
        {
        }

        public void OnAfterStartup()
        {
            timer = new Timer(Beat, null, TimeSpan.Zero, Interval);
        }

        private static void Beat(object state)
        {
            new RedSupportEvent().Classify(EventLevel.Information, EventType.Heartbeat)
                .SetText("Heartbeat")
                .AddData(DataType.EventCode, EventCodes.RedSupport_Heartbeat).Fire();
        }
    }
}
