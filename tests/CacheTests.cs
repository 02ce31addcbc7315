/*
 * Checks the local cache against the loopback server set up by TestService. The first test points
 * the shared client at a port with nothing listening, so its events fail and are written to cache
 * files. It then restores the real address and uploads the cache. The second test writes cache
 * files by hand and checks how an upload treats a read-only file and a file with a broken line.
 * Every test shares one server and one client, so events are found by a Guid in their text.
 */
using System;
using System.IO;
using System.Linq;
using RedSupport1.Shared;
using RedSupport1.Shared.LocalCache;
using RedSupport1.Shared.StandardEnums;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    [Collection("RedSupport")]
    public class CacheTests
    {
        /// <summary>
        /// The second test writes its files here directly and expects the upload to read and delete
        /// them, so this path has to be the folder the cache uses.
        /// </summary>
        private static string CacheFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RedSupport", "Cache"); }
        }

        [Fact]
        public void EventsThatCouldNotBeSentAreCachedAndSentLater()
        {
            string text = "cached " + Guid.NewGuid();
            // Three identical Audit/Save events share one text, so the final count of exactly 3 on
            // the server shows that each cached copy arrived once.
            RedSupportEvent[] events = Enumerable.Range(0, 3)
                .Select(i => new RedSupportEvent().Classify(EventLevel.Audit, EventType.Save).SetText(text)).ToArray();
            // FreePort stops its probe listener before returning, so nothing listens on this port
            // and every send fails.
            RedSupportClient.UseServiceUrl("http://127.0.0.1:" + FreePort() + "/");
            try
            {
                foreach (RedSupportEvent evt in events)
                    evt.Fire();
                // Waits for any nonzero id. The test then requires every id to be negative, which
                // it takes as the sign that the event reached no server.
                WaitUntil(() => events.All(e => e.SupportId != 0));
                // With the service still unreachable, the cache keeps them
                CacheUpload.UploadCache();
            }
            finally
            {
                // Restored in finally so the later tests in the shared collection are not left
                // pointed at the dead port.
                RedSupportClient.UseServiceUrl(Url);
            }
            Assert.All(events, e => Assert.True(e.SupportId < 0));
            Assert.Contains(new CacheFileReader().GetAllCacheFiles(), f => File.ReadAllText(f).Contains(text));
            // Once an event fired now arrives, whatever failed before it is in the cache too
            new RedSupportEvent().SetText(text + " marker").Fire();
            WaitFor(e => e.eventText == text + " marker");

            // The service is reachable again, so this upload is expected to send the three cached
            // events and empty the files that held them.
            CacheUpload.UploadCache();

            WaitUntil(() => Server.Entries.Count(e => e.eventText == text && e.eventLevel == "Audit" && e.eventType == "Save") == 3);
            Assert.DoesNotContain(new CacheFileReader().GetAllCacheFiles(), f => File.ReadAllText(f).Contains(text));
        }

        [Fact]
        public void ReadOnlyFilesStayAndBadLinesAreReportedWhileTheRestGoes()
        {
            string tag = Guid.NewGuid().ToString();
            // A newline in the text and CRLF in the data test whether an event that spans lines
            // survives a line-per-event cache file. The next line checks that FromString rebuilds
            // the same serialized form.
            string good = new RedSupportEvent().SetText("good\nline " + tag).AddData(DataType.Data, "a\r\nb").ToString();
            string locked = new RedSupportEvent().SetText("locked " + tag).ToString();
            Assert.Equal(good, RedSupportEvent.FromString(good).ToString());
            Directory.CreateDirectory(CacheFolder);
            string lockedFile = Path.Combine(CacheFolder, "locked-" + tag + ".cache");
            string mixedFile = Path.Combine(CacheFolder, "mixed-" + tag + ".cache");
            // Each cache line is written as "True," followed by a serialized event.
            File.WriteAllText(lockedFile, "True," + locked + Environment.NewLine);
            File.SetAttributes(lockedFile, FileAttributes.ReadOnly);
            // The first line is an unfinished EventEntry and the second is whole. The test expects
            // the good event to be recovered, the failure to be reported with this file's path,
            // and the file to be removed.
            File.WriteAllText(mixedFile, "True,<EventEntry>unfinished" + Environment.NewLine + "True," + good + Environment.NewLine);
            try
            {
                CacheUpload.UploadCache();

                var recovered = WaitFor(e => e.eventText == "good\nline " + tag);
                Assert.Equal("a\r\nb", DataOf(recovered, DataType.Data));
                // The count is 1: the broken line and the read-only file add nothing to it.
                WaitFor(e => e.eventText == "Successfully recovered 1 cached events");
                WaitFor(e => DataOf(e, DataType.EventCode) == EventCodes.RedSupport_CacheProcessFailed.ToString() && e.eventText.Contains(mixedFile));
                Assert.False(File.Exists(mixedFile));
                Assert.True(File.Exists(lockedFile));
                Assert.DoesNotContain(Server.Entries, e => e.eventText == "locked " + tag);
            }
            finally
            {
                // The read-only flag is cleared first, because File.Delete refuses a read-only
                // file.
                File.SetAttributes(lockedFile, FileAttributes.Normal);
                File.Delete(lockedFile);
            }
        }
    }
}
