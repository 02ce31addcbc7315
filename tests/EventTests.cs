/*
 * Checks single events end to end against the shared server. It covers the fields that arrive,
 * including those taken from the RedSupportMarker attribute and from the calling method, and the
 * id sent back. It also checks text formatting and how firing is grouped into one transmit thread
 * and into batches. Events are told apart by a Guid in their text, since every test writes to the
 * same server.
 */
using System;
using System.Linq;
using System.Threading;
using RedSupport1.Shared;
using RedSupport1.Shared.StandardEnums;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    /// <summary>
    /// These marker values are what the first test expects in the entry's project, component,
    /// class, story, author and version fields.
    /// </summary>
    [Collection("RedSupport")]
    [RedSupportMarker(ProjectName = "Tests", ComponentName = "Events", ComponentClass = ComponentClass.ClassLibrary,
        StoryRef = "STORY-1", Authors = "dev:Test Author", ComponentVersion = "1.2.3")]
    public class EventTests
    {
        [Fact]
        public void FiredEventArrivesWithItsFieldsAndGetsTheServersId()
        {
            string text = "event " + Guid.NewGuid();
            int notified = 0;
            // With an argument, SetText formats "{0} rows", so the server sees the Guid text
            // followed by " rows".
            RedSupportEvent evt = new RedSupportEvent().Classify(EventLevel.BusinessAlert, EventType.Export)
                .SetText("{0} rows", text).AddData(DataType.Version, 7);
            evt.SupportIdSet += (e, id) => notified = id;
            evt.Fire();

            var entry = WaitFor(e => e.eventText == text + " rows");
            WaitUntil(() => notified != 0);
            Assert.Equal(Array.IndexOf(Server.Entries, entry) + 1, notified);
            Assert.Equal(notified, evt.SupportId);
            Assert.Equal("BusinessAlert", entry.eventLevel);
            Assert.Equal("Export", entry.eventType);
            Assert.Equal("7", DataOf(entry, DataType.Version));
            Assert.Equal("Tests", entry.projectName);
            Assert.Equal("Events", entry.componentName);
            Assert.Equal("ClassLibrary", entry.componentClass);
            Assert.Equal("STORY-1", entry.eventStoryRef);
            Assert.Equal("1.2.3", entry.sourceComponentVersion);
            // The class and method are those of the code that built and fired the event, not of
            // the library.
            Assert.Equal(typeof(EventTests).FullName, entry.sourceCodeRef._class);
            Assert.Equal(nameof(FiredEventArrivesWithItsFieldsAndGetsTheServersId), entry.sourceCodeRef.method);
            Assert.Equal("dev:Test Author", entry.sourceCodeRef.authors);
            Assert.Equal(Environment.MachineName, entry.sourceMachineName);
            Assert.False(entry.outcomeUserWarned);
        }

        [Fact]
        public void TextWithBracesAndNoArgumentsArrivesAsWritten()
        {
            // string.Format would reject this text, so its arrival unchanged shows that text
            // without arguments is not formatted.
            string text = "{not a format} " + Guid.NewGuid();
            new RedSupportEvent().SetText(text).Fire();
            WaitFor(e => e.eventText == text);
        }

        [Fact]
        public void EventsFiredInQuickSuccessionShareOneTransmitThread()
        {
            string text = "one thread " + Guid.NewGuid();
            System.Reflection.FieldInfo transmitThread = ClientField("transmitThread");
            // The race is lost only now and then, so it is run on a few new clients
            for (int round = 0; round < 5; round++)
            {
                // Each round uses a new client, so the first FireEvent starts a transmit thread.
                // The nine that follow, fired while it may still be starting, must reuse that same
                // thread object.
                RedSupportClient client = new RedSupportClient();
                client.FireEvent(new RedSupportEvent().SetText(text));
                object first = transmitThread.GetValue(client);
                for (int i = 0; i < 9; i++)
                    client.FireEvent(new RedSupportEvent().SetText(text));
                Assert.Same(first, transmitThread.GetValue(client));
            }
            // 5 rounds of 10 events each make 50.
            WaitUntil(() => Server.Entries.Count(e => e.eventText == text) == 50);
        }

        [Fact]
        public void ManyEventsGoInBatchesOfAtMostFifty()
        {
            string text = "batch " + Guid.NewGuid();
            for (int i = 0; i < 120; i++)
                new RedSupportEvent().SetText(text).Fire();

            WaitUntil(() => Server.Entries.Count(e => e.eventText == text) == 120);
            // BatchSizes holds every batch the server has received in the run. Sending 120 events
            // within a limit of 50 takes at least three batches, for example 50, 50 and 20.
            Assert.All(Server.BatchSizes, size => Assert.InRange(size, 1, 50));
        }
    }
}
