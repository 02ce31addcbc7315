/*
 * Keeps a per-thread stack of operation context GUIDs and fires a trace event when each context
 * begins and ends, tagged with the current and parent GUIDs. PFT finds or creates the calling
 * thread's tracker in a shared dictionary and forwards each call to it. PFTSandwich calls Begin on
 * construction and End on Dispose, so a using block brackets one context. End on a thread with an
 * empty stack throws, so each End needs an earlier Begin on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace RedSupport1.Shared
{
    /// <summary>
    /// Operational context UID sandwich.  Usage: using(PFTSandwich controlled syntax).
    /// </summary>
    public class PFTSandwich : IDisposable
    {
        /// <summary>
        /// Hidden so that every instance opens a context through Begin before Dispose ends it.
        /// </summary>
        private PFTSandwich() { }

        public PFTSandwich(PftMode mode, Guid manual, params object[] data)
        {
            PFT.Begin(mode, manual, data);
        }

        public PFTSandwich(PftMode mode, params object[] data)
        {
            PFT.Begin(mode, Guid.Empty, data);
        }

        #region IDisposable Members

        public void Dispose()
        {
            PFT.End();
        }

        #endregion
    }

    public static class PFT
    {
        /// <summary>
        /// Keyed by managed thread id, and shown code only adds entries. Only the dictionary is
        /// locked, because each tracker is reached through GetTracker for the calling thread alone.
        /// </summary>
        static private Dictionary<int, PFTThreadTracker> tracker = new Dictionary<int, PFTThreadTracker>();
        static private PFTThreadTracker GetTracker()
        {
            int id = Thread.CurrentThread.ManagedThreadId;
            lock (tracker)
            {
                if (!tracker.ContainsKey(id))
                    tracker[id] = new PFTThreadTracker(id);
                return tracker[id];
            }
        }

        public static void SpecifyPftGuid(Guid guid)
        {
            GetTracker().SpecifyPftGuid(guid);
        }

        public static void Begin(PftMode mode, Guid manual, params object[] data)
        {
            GetTracker().Begin(mode, manual, data);
        }

        public static void End()
        {
            GetTracker().End();
        }

        public static Guid GetGuid()
        {
            return GetTracker().GetGuid();
        }

        /// <summary>
        /// Gets the pft data for test purposes.
        /// </summary>
        public static string GetPftData()
        {
            return GetTracker().GetPftData();
        }
    }

    public class PFTThreadTracker
    {
        private int managedThreadId;
        List<Guid> pftStack = new List<Guid>();

        /// <summary>
        /// Pushes the GUID as a single entry with no Empty marker below it; Guid.Empty is ignored.
        /// </summary>
        public void SpecifyPftGuid(Guid guid)
        {
            if (guid == Guid.Empty)
                return;

            pftStack.Insert(0, guid);
        }

        public int ManagedThreadId
        {
            get { return managedThreadId; }
        }

        public PFTThreadTracker(int managedThreadId)
        {
            this.managedThreadId = managedThreadId;
        }

        /// <summary>
        /// Builds "current|parent" from the top two entries. It returns null if the stack is empty
        /// or its top is Empty, and "current|" when there is no usable second entry.
        /// </summary>
        internal string GetPftData()
        {
            if (this.pftStack.Count == 0)
                return null;
            if (this.pftStack[0] == Guid.Empty)
                return null;

            if (this.pftStack.Count == 1)
                return this.pftStack[0] + "|";

            if (this.pftStack[1] == Guid.Empty)  //This case would be very bad
                return this.pftStack[0] + "|";

            return this.pftStack[0] + "|" + this.pftStack[1];
        }

        public void Begin(PftMode mode, Guid manual, params object[] data)
        {
            // SpecifyManual takes precedence over the other flags. It pushes the manual GUID above
            // an Empty marker, so the context has no parent and End pops both entries.
            if ((mode & PftMode.SpecifyManual) == PftMode.SpecifyManual)
            {
                this.pftStack.Insert(0, Guid.Empty);
                this.pftStack.Insert(0, manual);
            }
            else if ((mode & PftMode.ContextSenseOrCreate) == PftMode.Create)
            {
                // Create without ContextSense always makes a fresh GUID as one entry, so the
                // enclosing context shows as its parent.
                this.pftStack.Insert(0, Guid.NewGuid());
            }
            else if ((mode & PftMode.ContextSense) != PftMode.ContextSense)
            {
                // Reached when none of the three flags is set, e.g. mode 0. Two Empty entries mean
                // events inside report no PFT data, and End pops both.
                this.pftStack.Insert(0, Guid.Empty);
                this.pftStack.Insert(0, Guid.Empty);
            }
            else
            {
                if (this.pftStack.Count == 0)
                {
                    if ((mode & PftMode.Create) == PftMode.Create)
                    {
                        this.pftStack.Insert(0, Guid.NewGuid());
                    }
                    else
                    {
                        this.pftStack.Insert(0, Guid.Empty);
                        this.pftStack.Insert(0, Guid.Empty);
                    }
                }
                else
                {
                    // Continues the outer context by duplicating its top GUID, e.g. [a] becomes
                    // [a, a] and the data reads "a|a".
                    this.pftStack.Insert(0, this.pftStack[0]);
                }
            }

            StringBuilder sb = new StringBuilder();
            foreach (object obj in data)
            {
                if (sb.Length > 0)
                    sb.Append(", ");

                if (obj == null)
                    sb.Append("(null)");
                else if (obj == System.DBNull.Value)
                    sb.Append("(dbnull)");
                else
                {
                    string s = obj.ToString();
                    // Values longer than 50 characters keep their first 50 plus "(...)"; items are
                    // joined with ", ".
                    if (s.Length > 50)
                        sb.Append(s.Substring(0, 50) + "(...)");
                    else
                        sb.Append(s);
                }
            }

            new RedSupportEvent().Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.PftBegin).SetText("PFT-ContextBegin: " + sb.ToString())
                        .AddData(StandardEnums.DataType.PFT, this.GetPftData()).Fire();
        }

        /// <summary>
        /// Fires the end event before popping, so it carries the closing context's data. An Empty
        /// marker left on top is popped as well, removing the pair that a two-entry Begin pushed.
        /// </summary>
        public void End()
        {
            new RedSupportEvent().Classify(StandardEnums.EventLevel.Trace, StandardEnums.EventType.PftEnd).SetText("PFT-ContextEnd")
                .AddData(StandardEnums.DataType.PFT, this.GetPftData()).Fire();

            this.pftStack.RemoveAt(0);

            if (this.pftStack.Count == 0)
                return;

            if (this.pftStack[0] == Guid.Empty)
                this.pftStack.RemoveAt(0);
        }

        public Guid GetGuid()
        {
            return this.pftStack.Count > 0 ? this.pftStack[0] : Guid.Empty;
        }
    }
}
