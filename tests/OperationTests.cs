/*
 * Checks the client's running behaviour after the single Startup in TestService. It covers the
 * extension calls and the startup and heartbeat events, forwarding of Trace lines, Purge on a
 * separate client, nested operation contexts, profiler limits, and service start and stop events.
 * The service test calls ClearPurge after ServiceOnStop, so the shared client keeps sending for
 * the tests after it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RedSupport1.Shared;
using RedSupport1.Shared.StandardEnums;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    [Collection("RedSupport")]
    public class OperationTests
    {
        [Fact]
        public void StartupRunsExtensionsAndReportsStartupAndHeartbeat()
        {
            // Startup ran once, in the fixture's constructor, so the extension must have seen
            // exactly one before-call and one after-call, in that order.
            Assert.Equal(new[] { "before", "after" }, Extension.Calls);
            WaitFor(e => e.eventType == "ComponentStartup" && e.eventText != null && e.eventText.StartsWith("Automatic component startup event."));
            var heartbeat = WaitFor(e => e.eventType == "Heartbeat");
            Assert.Equal("Information", heartbeat.eventLevel);
            Assert.Equal(EventCodes.RedSupport_Heartbeat.ToString(), DataOf(heartbeat, DataType.EventCode));
        }

        [Fact]
        public void TraceLinesAreForwardedAsTraceEvents()
        {
            string text = "trace " + Guid.NewGuid();
            // Nothing here adds a trace listener. The line has to reach the server through what
            // Startup set up.
            Trace.WriteLine(text);
            var entry = WaitFor(e => e.eventText == text);
            Assert.Equal("Trace", entry.eventLevel);
            Assert.Equal("DataProcess", entry.eventType);
        }

        [Fact]
        public void PurgeSendsEverythingQueued()
        {
            string text = "purge " + Guid.NewGuid();
            RedSupportClient client = new RedSupportClient();
            // Purge is called before anything is fired on this new client. All 120 later events
            // must still arrive and the pending count must fall to 0.
            client.Purge();
            for (int i = 0; i < 120; i++)
                client.FireEvent(new RedSupportEvent().SetText(text));

            WaitUntil(() => client.PendingEvents == 0 && Server.Entries.Count(e => e.eventText == text) == 120);
        }

        [Fact]
        public void OperationContextsFollowTheirRulesAndFireBeginAndEnd()
        {
            string text = "context " + Guid.NewGuid();
            Guid manual = Guid.NewGuid();
            Guid outer;
            Assert.Null(PFT.GetPftData());
            // The context data reads "current|parent". A context created at the top has no parent,
            // which gives "outer|".
            using (new PFTSandwich(PftMode.Create, text, null))
            {
                outer = PFT.GetGuid();
                Assert.Equal(outer + "|", PFT.GetPftData());
                // Sensing inside a context reuses the outer guid and records it as parent as well,
                // which gives "outer|outer".
                using (new PFTSandwich(PftMode.ContextSenseOrCreate))
                    Assert.Equal(outer + "|" + outer, PFT.GetPftData());
                using (new PFTSandwich(PftMode.Create))
                    Assert.Equal(PFT.GetGuid() + "|" + outer, PFT.GetPftData());
                // A manual guid replaces the context and has no parent, even inside the outer
                // context.
                using (new PFTSandwich(PftMode.SpecifyManual, manual))
                    Assert.Equal(manual + "|", PFT.GetPftData());
                // Leaving each inner context brings back the outer data.
                Assert.Equal(outer + "|", PFT.GetPftData());
            }
            // With no enclosing context, ContextSense creates nothing.
            using (new PFTSandwich(PftMode.ContextSense))
                Assert.Null(PFT.GetPftData());
            Assert.Null(PFT.GetPftData());

            // The begin text shows the name and "(null)" for the null third argument. Both the
            // begin and end events carry the outer context's data.
            WaitFor(e => e.eventType == "PftBegin" && e.eventText == "PFT-ContextBegin: " + text + ", (null)"
                && DataOf(e, DataType.PFT) == outer + "|");
            WaitFor(e => e.eventType == "PftEnd" && e.eventText == "PFT-ContextEnd" && DataOf(e, DataType.PFT) == outer + "|");
        }

        [Fact]
        public void ProfilerReportsOnlySpansOverTheirLimit()
        {
            string tag = Guid.NewGuid().ToString();
            // The empty span stays within its limit of 10000 and must not be reported. The 120 ms
            // sleep is expected to exceed the limit of 50 on the next span.
            using (new RedSupportProfiler("fast " + tag, "p", 10000))
            {
            }
            using (new RedSupportProfiler("slow " + tag, "p", 50))
                Thread.Sleep(120);

            var entry = WaitFor(e => e.eventText != null && e.eventText.StartsWith("PROFILER[slow " + tag + "]"));
            // The report names the method that opened the profiler.
            Assert.Equal(nameof(ProfilerReportsOnlySpansOverTheirLimit), entry.sourceCodeRef.method);
            Assert.DoesNotContain(Server.Entries, e => e.eventText != null && e.eventText.StartsWith("PROFILER[fast " + tag));
        }

        [Fact]
        public void ServiceStartAndStopFireTheirEvents()
        {
            RedSupportCommonEvents.ServiceOnStart();
            RedSupportCommonEvents.ServiceOnStop();
            // ServiceOnStop leaves the shared client in purge. Clearing it lets this test's waits
            // and the later tests see events sent.
            ClearPurge();

            var start = WaitFor(e => e.eventText == "Service startup (OnStart)");
            Assert.Equal("ComponentStartup", start.eventType);
            Assert.Equal(nameof(ServiceStartAndStopFireTheirEvents), start.sourceCodeRef.method);
            Assert.Equal("ComponentShutdown", WaitFor(e => e.eventText == "Service shutdown (OnStop)").eventType);
            // At least two resource snapshots are expected among all entries received so far.
            WaitUntil(() => Server.Entries.Count(e => e.eventText != null && e.eventText.StartsWith("ResourceSnapshot: CPU=")) >= 2);
        }
    }
}
