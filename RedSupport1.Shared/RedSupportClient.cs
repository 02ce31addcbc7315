namespace RedSupport1.Shared
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    /// <summary>
    /// Called by TraceSource upon flush, forwards data written by the system itself and third-party components
    /// up through RedSupport
    /// </summary>
    internal class Listener : TraceListener
    {

        public Listener()
            : base()
        {
            // Every message written through this listener is classified at Trace level as
            // DataProcess.
            this.level = RedSupport1.Shared.StandardEnums.EventLevel.Trace;
        }

        public override void Write(string message)
        {
            // OccurredInCaller is applied twice here, where other call sites apply it once.
            new RedSupportEvent().OccurredInCaller().OccurredInCaller()
                .Classify(level, StandardEnums.EventType.DataProcess)
                .SetText(message).Fire();
        }

        public override void WriteLine(string message)
        {
            new RedSupportEvent().OccurredInCaller().OccurredInCaller()
                .Classify(level, StandardEnums.EventType.DataProcess)
                .SetText(message).Fire();
        }

        #region Variables
        RedSupport1.Shared.StandardEnums.EventLevel level;
        #endregion

    }

    /// <summary>
    /// RedSupportClient is the primary client-side entry point for RedSupport for C#/.NET.  Most fundamental operations occur through this class.
    /// It provides the functionality to transmit events through <see cref="RedSupportEvent"/> to the RedSupport remote services,
    /// and can be used by components for various other base services.
    /// </summary>
    public class RedSupportClient
    {

        #region Public methods
        /// <summary>
        /// Overrides the default service URL with the one specified
        /// </summary>
        /// <param name="url">New web service URL</param>
        public static void UseServiceUrl(string url)
        {
            RedSupportClient.url = url;
            // Reading DefaultSharedInstance creates the default client if it does not exist yet.
            // That client picks up the url from the line above.
            RedSupportClient.DefaultSharedInstance.webService.Url = url;
        }

        /// <summary>
        /// Registers an extension to be initialized on startup
        /// </summary>
        /// <param name="extension">Extension to be registered with RedSupport</param>
        public static void RegisterExtension(IRedSupportExtension extension)
        {
            lock (globalSync)
            {
                extensions.Add(extension);
            }
        }

        /// <summary>
        /// Obtains the full-featured user interface type that RedSupport should use, when not overridden by the customer
        /// </summary>
        internal StandardEnums.UserInterfaceType DefaultUiType
        {
            get { return defaultUiType; }
        }

        /// <summary>
        /// Obtains the full-featured user interface manager
        /// </summary>
        public RedSupport1.Shared.SupportUI.Manager UiManager
        {
            get { return uiManager; }
        }

        /// <summary>
        /// Gets whether a trace flag has been set
        /// </summary>
        /// <param name="flag">Flag to be tested</param>
        /// <returns>True if set, false otherwise</returns>
        public bool IsTraceFlagSet(string flag)
        {
            lock (traceFlags)
                return traceFlags.Contains(flag);
        }
        #endregion
        private bool purge = false;
        /// <summary>
        /// Constructs a new RedSupportClient
        /// </summary>
        public RedSupportClient()
        {
            lock (globalSync)
            {
                webService = new RedSupport1.Shared.RSWS.Service();

                // The static url set by UseServiceUrl applies to every client constructed
                // afterwards.
                if (url != null)
                {
                    webService.Url = url;
                }

                uiManager = new RedSupport1.Shared.SupportUI.Manager();
                writer = new RedSupport1.Shared.LocalCache.CacheFileWriter();

                // The first client constructed becomes the shared default, unless
                // DefaultSharedInstance already created one.
                if (defaultStaticInstance == null)
                    defaultStaticInstance = this;
            }
        }

        /// <summary>
        /// Maintains a static/class-wide instance of RedSupportClient.  Not critical, but equally not expected
        /// to change during the products lifecycle, especially when Startup() is used
        /// </summary>
        private static RedSupportClient defaultStaticInstance;

        /// <summary>
        /// Obtains the default/class wide RedSupportClient instance
        /// </summary>
        public static RedSupportClient DefaultSharedInstance
        {
            get
            {
                lock (globalSync)
                {
                    if (defaultStaticInstance == null)
                        defaultStaticInstance = new RedSupportClient();
                    return defaultStaticInstance;
                }
            }
        }

        /// <summary>
        /// Signals RedSupport that shutdown is imminent and wakes the transmit thread to send
        /// remaining events to the RedSupport servers
        /// </summary>
        public static void PurgeGlobal()
        {
            // Returns before DefaultSharedInstance is touched, so purging without Startup never
            // creates a client just to purge it.
            if (!startCalled)
                return;

            DefaultSharedInstance.Purge();
        }

        /// <summary>
        /// Signals RedSupport that shutdown is imminent and wakes the transmit thread to send
        /// remaining events to the RedSupport servers
        /// </summary>
        public void Purge()
        {
            // Set before pulsing, so a woken transmit thread sees it in the continue check and
            // stops once the queue is drained, rather than idling for up to 7.5 seconds.
            purge = true;
            // A pulse only wakes a thread already inside Monitor.Wait and is lost otherwise.
            // Repeating it 100 times, each under a fresh lock, gives the transmit thread more
            // chances to be caught while waiting instead of sleeping out its full window.
            for (int i = 0; i < 100; i++)
            {
                lock (sync)
                {
                    Monitor.PulseAll(sync);
                }
            }
        }

        /// <summary>
        /// Performs startup initialization, typically used to create an automatic component start event for fire and forget support, and invokes
        /// before-startup and after-startup APIs into <see cref="IRedSupportExtension"/>, as
        /// well as initializes support for RedSupport beyond just RedSupport.  Calling this method is optional, but strongly
        /// recommended
        /// </summary>
        /// <param name="defaultUiType">Selects the type of user interface the customer should see by default</param>
        public static void Startup(RedSupport1.Shared.StandardEnums.UserInterfaceType defaultUiType)
        {
            lock (globalSync)
            {
                startCalled = true;

                // Each Startup call adds another Heartbeat to extensions.
                extensions.Add(new RedSupport1.Shared.BuiltinExtensions.Heartbeat());

                foreach (IRedSupportExtension extension in extensions)
                {
                    extension.OnBeforeStartup();
                }
            }
            // Built before the hooks below, because the transmit thread needs it for its first
            // GetBroadcasts call.
            DefaultSharedInstance.broadcastRequest = new RedSupportEvent().OccurredInCaller()
                .Classify(StandardEnums.EventLevel.Information, StandardEnums.EventType.Configuration)
                .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_BroadcastRequest);

            DefaultSharedInstance.defaultUiType = defaultUiType;
            RedSupport1.Shared.SupportUI.Manager.DefaultUISelected(defaultUiType);

            Stopwatch startupTimer = new Stopwatch();
            startupTimer.Reset();
            startupTimer.Start();
            Rectangle res = new Rectangle();
            try {
                // This can throw where no display is available. The event then reports
                // Resolution=0x0.
                res = Screen.PrimaryScreen.Bounds;
            } catch { }
            new RedSupportEvent().OccurredInCaller().Classify(StandardEnums.EventLevel.Information, StandardEnums.EventType.ComponentStartup)
                .SetText(string.Format("Automatic component startup event.  Resolution={0}x{1}", res.Width, res.Height)).Fire();
            // The timing covers building and firing the single startup event above.
            startupTimer.Stop();
            new RedSupportEvent().OccurredInCaller().Classify(StandardEnums.EventLevel.Diagnostic, StandardEnums.EventType.ComponentStartup)
                .SetText("RedSupportSpeed: Startup event took {0}ms", startupTimer.ElapsedMilliseconds).Fire();

            // Each Startup call adds another listener and another set of handlers, so events would
            // be reported once per call. Startup is meant to run once.
            Trace.Listeners.Add(new Listener());
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            lock (globalSync)
            {
                foreach (IRedSupportExtension extension in extensions)
                {
                    extension.OnAfterStartup();
                }
            }
        }

        private static void ProcessBroadcast(RedSupport1.Shared.RSWS.Broadcast bcast)
        {
            switch (bcast.broadcastAction)
            {
                case "MessageUser":
                    MessageBox.Show(bcast.data, "Message from RedSupport");
                    break;
                case "WebLink":
                    Uri link;
                    // Only absolute http or https links are opened. Any other scheme, or a
                    // relative link, is ignored.
                    if (Uri.TryCreate(bcast.data, UriKind.Absolute, out link)
                        && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(link.AbsoluteUri);
                    }
                    break;
                case "TraceFlags":
                    // Entries are split on commas without trimming and appended without
                    // de-duplication. IsTraceFlagSet then matches whole entries exactly, case
                    // included.
                    string[] tfs = bcast.data.Split(',');
                    lock (traceFlags)
                    {
                        foreach (string tf in tfs)
                        {
                            traceFlags.Add(tf);
                        }
                    }
                    break;
                case "Stop":
                    // The broadcast id becomes the process exit code.
                    Environment.Exit(bcast.id);
                    break;
            }
            // An acknowledgement carrying the broadcast id is fired for every broadcast, including
            // unrecognized actions. After "Stop" it is never reached, because the process has
            // already exited.
            new RedSupportEvent().Classify(StandardEnums.EventLevel.Information, StandardEnums.EventType.DataProcess)
                .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_BroadcastProcessed)
                .AddData(StandardEnums.DataType.Data, bcast.id.ToString()).Fire();
        }

        private static void Application_ThreadException(Object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            new RedSupportEvent(e.Exception)
                .Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.UnhandledException)
                .GiveUserInterface(StandardEnums.UserInterfaceType.AutoSupportUI).Fire();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            new RedSupportEvent().OccurredInCaller().Classify(StandardEnums.EventLevel.Information, StandardEnums.EventType.ComponentShutdown)
                .Fire();
            PurgeGlobal();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Both branches report the same event, whether or not the runtime is terminating.
            if (e.IsTerminating)
            {
                new RedSupportEvent(e.ExceptionObject as Exception)
                    .Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.UnhandledException)
                    .GiveUserInterface(StandardEnums.UserInterfaceType.AutoSupportUI).Fire();
            }
            else
            {
                new RedSupportEvent(e.ExceptionObject as Exception)
                    .Classify(StandardEnums.EventLevel.Error, StandardEnums.EventType.UnhandledException)
                    .GiveUserInterface(StandardEnums.UserInterfaceType.AutoSupportUI).Fire();
            }
        }

        #region Operational Methods
        /// <summary>
        /// Obtains the count of events awaiting transmission
        /// </summary>
        public int PendingEvents
        {
            get
            {
                lock (sync)
                {
                    return eventQueue.Count;
                }
            }
        }

        /// <summary>
        /// Fires an event through RedSupport for tracking
        /// </summary>
        /// <param name="evt">An event to be fired</param>
        public void FireEvent(RedSupportEvent evt)
        {
            // Only events that carry a UI are handed to the UI manager and subscribed for support
            // ids, so the UI can update once the id arrives later.
            switch (evt.UiType)
            {
                case StandardEnums.UserInterfaceType.None:
                    break;
                default:
                    this.uiManager.EventFired(evt);
                    evt.SupportIdSet += this.evt_SupportIdSet;
                    break;
            }
            lock (sync)
            {
                evt.Client = this;
                // This is checked and started while sync is held, alongside the enqueue.
                // StartTransmitThread sets transmitThreadRunning, so the next event finds it set.
                if (!transmitThreadRunning)
                {
                    StartTransmitThread();
                }
                eventQueue.Enqueue(evt);
                eventLastAdded = DateTime.Now;
                // Wakes the transmit thread if it is waiting, so the event is sent without waiting
                // out the full window.
                Monitor.Pulse(sync);
            }
        }

        /// <summary>
        /// When a support id is assigned, propogate the change into the UI code.
        /// Otherwise, the UI will stay unresolved, since it needs to track the CreateNew
        /// response to the incident ticket a while after fireevent closes.
        /// </summary>
        protected void evt_SupportIdSet(RedSupportEvent evt, int id)
        {
            this.uiManager.EventAssignedSupportId(evt);
        }

        bool transmitThreadStarting;
        /// <summary>
        /// Start the transmit thread if it isn't running yet
        /// </summary>
        protected void StartTransmitThread()
        {
            // Ensure only one thread gets created even under race conditions
            if (transmitThreadStarting)
                return;
            transmitThreadStarting = true;
            transmitThread = new System.Threading.Thread(TransmitThread);
            transmitThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            transmitThreadRunning = true;
            transmitThread.Start();
            transmitThreadStarting = false;
        }

        protected void TransmitThread()
        {
            bool firstPass = true;
            bool continueThread;

            try
            {
                continueThread = true;
                bool moreEventsQueued = false;
                List<RedSupportEvent> events = new List<RedSupportEvent>();
                Random random = new Random();

                // Startup is called while globalSync is held. Monitor is re-entrant, so Startup's
                // own lock on globalSync succeeds on this thread.
                lock (globalSync)
                {
                    if (!startCalled)
                    {
                        Startup(StandardEnums.UserInterfaceType.None);
                    }
                }

                RedSupport1.Shared.RSWS.Broadcast[] broadcasts;
                // Locking webService serializes GetBroadcasts with AddMultipleEvents, so the
                // service proxy is never used by two calls at once.
                lock (webService)
                {
                    try
                    {
                        // The default client's broadcastRequest is set in Startup, which the block
                        // above guarantees has run.
                        broadcasts = webService.GetBroadcasts(DefaultSharedInstance.broadcastRequest.ToWebServiceEvent());
                        foreach (RedSupport1.Shared.RSWS.Broadcast bcast in broadcasts)
                            ProcessBroadcast(bcast);
                    }
                    catch (Exception ex)
                    {
                        new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.WarningUnexpected,
                                StandardEnums.EventType.RemoteCall)
                            .SetText("Unable to request broadcasts from RedSupport server")
                            .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_BroadcastRequestFailed)
                            .Fire();
                    }
                }
                try
                {
                    RedSupport1.Shared.LocalCache.CacheUpload.UploadCache();
                }
                catch (Exception ex)
                {
                    new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.WarningUnexpected,
                            StandardEnums.EventType.RemoteCall)
                        .SetText("Unable to process/upload RedSupport cache")
                        .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_CacheProcessFailed)
                        .Fire();
                }
                // On the first pass queued events are sent without waiting.
                do
                {
                    if (!firstPass)
                    {
                        lock (sync)
                        {
                            // if there's more to process, wait a very short time
                            if (moreEventsQueued)
                                Monitor.Wait(sync, (int)(TRANSMIT_THREAD_OVERFLOW_INTERVAL_SECONDS * 1000));
                            // wait a short time to service more events
                            else
                                Monitor.Wait(sync, (int)(TRANSMIT_THREAD_WINDOW_SECONDS * 1000));
                        }
                    }
                    else
                    {
                        // Don't wait at all the first time if we're starting up
                        firstPass = false;
                    }

                    lock (sync)
                    {
                        // Batches hold at most 50 events. With 120 queued, uploads go 50, 50, then
                        // 20, with a 1.5 s wait between the first two batches and the third.
                        while (eventQueue.Count > 0 && events.Count < TRANSMIT_THREAD_MAX_GROUPING)
                        {
                            events.Add(eventQueue.Dequeue());
                        }
                        moreEventsQueued = eventQueue.Count > 0;
                    }
                    if (events.Count > 0)
                    {
                        RedSupport1.Shared.RSWS.EventEntry[] wsEntries = new RedSupport1.Shared.RSWS.EventEntry[events.Count];
                        int index = 0;
                        bool flagAsFailure = true;
                        foreach (RedSupportEvent evt in events)
                        {
                            wsEntries[index++] = evt.ToWebServiceEvent();
                            // If this batch already holds an UploadFailed report, a further
                            // failure is not reported. Otherwise each failed upload would queue a
                            // new failure event, and that event's own failed upload would queue
                            // another, without end.
                            if (evt.Data.ContainsKey(StandardEnums.DataType.EventCode) && evt.Data[StandardEnums.DataType.EventCode] == EventCodes.RedSupport_UploadFailed.ToString()) flagAsFailure = false;
                        }

                        bool eventsUploaded = false; int[] supportIds = null;
                        // Upload events, wait for response with support ids
                        try
                        {
                            supportIds = UploadMultipleEvents(wsEntries);
                            eventsUploaded = true;
                        }
                        catch (OverloadException)
                        {
                            // The thread ends here. The finally block clears
                            // transmitThreadRunning, so the next FireEvent starts a new thread.
                            // The events in this batch are not written to the cache and get no
                            // support ids.
                            return;
                        }
                        catch (Exception ex)
                        {
                            if (flagAsFailure)
                            {
                                new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.WarningUnexpected,
                                        StandardEnums.EventType.RemoteCall)
                                    .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_UploadFailed)
                                    .Outcome_WillRetry()
                                    .SetText("Failed to upload {0} RedSupport events", events.Count)
                                    .Fire();
                            }
                            // On failure each event gets a negative random id, in the range
                            // -(int.MaxValue-1)..0, so that support ids still resolve for the UI.
                            // Zero is possible.
                            supportIds = new int[index];
                            index = 0;
                            while (index < supportIds.Length)
                            {
                                supportIds[index] = -random.Next();
                                index++;
                            }
                        }

                        // The cache is written only when the upload failed, so the second argument
                        // is always true here.
                        if (!eventsUploaded)
                        {
                            try
                            {
                                index = 0;
                                while (index < events.Count)
                                {
                                    this.writer.Write(events[index], !eventsUploaded);
                                    index++;
                                }
                            }
                            catch (Exception ex)
                            {
                                new RedSupportEvent(ex).Classify(StandardEnums.EventLevel.Error,
                                        StandardEnums.EventType.Save)
                                    .AddData(StandardEnums.DataType.EventCode, EventCodes.RedSupport_LocalCacheWriteFailed)
                                    .Outcome_DataLost()
                                    .SetText("Failed to write {0} RedSupport events to local cache after upload failure", events.Count)
                                    .Fire();
                            }
                        }
                        index = 0;
                        foreach (RedSupportEvent evt in events)
                        {
                            // Ids are matched to events by position, in the same order as
                            // wsEntries. The returned array must have at least events.Count
                            // entries, or indexing throws.
                            evt.SetSupportId(supportIds[index++]);
                        }
                        events.Clear();

                    }

                    DateTime last;
                    lock (sync)
                    {
                        last = eventLastAdded;
                        moreEventsQueued = eventQueue.Count > 0;
                        // The thread keeps running while events remain queued, or while the last add
                        // is at most 7.5 s old and no purge was requested. For example, with the last
                        // add 8 s ago and an empty queue, the loop exits.
                        continueThread = moreEventsQueued || (System.DateTime.Now.Subtract(last).TotalSeconds <= TRANSMIT_THREAD_IDLE_TIMEOUT_SECONDS && !purge);
                        // Cleared under the same lock as the check, so an event queued after it
                        // starts a new thread.
                        transmitThreadRunning = continueThread;
                    }
                } while (continueThread);
            }
            finally
            {
                // Turn off running flag, unless a newer thread has already taken over
                lock (sync)
                {
                    if (transmitThread == Thread.CurrentThread)
                        transmitThreadRunning = false;
                }
            }
        }

        /// <summary>
        /// Uploads multiple events as a buffered array, for a single round trip transmission
        /// </summary>
        /// <param name="wsEntries">Entries to be uploaded/transmitted to the server</param>
        /// <returns>Support ids for each event</returns>
        private int[] UploadMultipleEvents(RSWS.EventEntry[] wsEntries)
        {
            DateTime start = System.DateTime.Now;

            // The count grows before the call, so it includes batches whose upload then throws.
            eventCount += wsEntries.Length;

            lock (webService)
                return webService.AddMultipleEvents(wsEntries);
        }

        #endregion

        #region Thread management

        private static readonly double TRANSMIT_THREAD_OVERFLOW_INTERVAL_SECONDS = 1.5;
        private static readonly double TRANSMIT_THREAD_IDLE_TIMEOUT_SECONDS = 7.5;
        private static readonly double TRANSMIT_THREAD_WINDOW_SECONDS = 3;
        internal static readonly int TRANSMIT_THREAD_MAX_GROUPING = 50;

        private static bool startCalled = false;

        private readonly object sync = new object();
        private System.Collections.Generic.Queue<RedSupportEvent> eventQueue = new System.Collections.Generic.Queue<RedSupportEvent>();
        private DateTime lastCheckStart = System.DateTime.Now;
        private long eventCount = 0L;
        private int overloadRun = 0;
    #endregion

        #region Extensibility support
        private static System.Collections.Generic.List<RedSupport1.Shared.IRedSupportExtension> extensions = new System.Collections.Generic.List<RedSupport1.Shared.IRedSupportExtension>();
        #endregion

        #region Variables
        private RedSupport1.Shared.LocalCache.CacheFileWriter writer;
        private RedSupport1.Shared.RSWS.Service webService;
        private System.Threading.Thread transmitThread;
        bool transmitThreadRunning;
        private System.DateTime eventLastAdded;
        private RedSupport1.Shared.SupportUI.Manager uiManager;
        private RedSupport1.Shared.StandardEnums.UserInterfaceType defaultUiType;
        private RedSupportEvent broadcastRequest;

        private static List<string> traceFlags = new List<string>();
        internal static string url;

        private static readonly object globalSync = new object();
        #endregion

    }
}
