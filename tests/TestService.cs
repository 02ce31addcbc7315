using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using RedSupport1.Shared;
using RedSupport1.Shared.RSWS;
using RedSupport1.Shared.StandardEnums;
using RedSupportServer;
using Xunit;

namespace RedSupport.Tests
{
    [CollectionDefinition("RedSupport")]
    public class RedSupportCollection : ICollectionFixture<TestService>
    {
    }

    /// <summary>
    /// One server stand-in on a free loopback port for the whole run, and RedSupport started once
    /// against it, as an application does, with its cache in a temporary folder
    /// </summary>
    public class TestService
    {
        public const int TraceFlagsBroadcast = 9001;
        public const int FtpLinkBroadcast = 9002;

        public static readonly Server Server = new Server();
        public static readonly RecordingExtension Extension = new RecordingExtension();
        public static string Url;

        public TestService()
        {
            string data = Path.Combine(Path.GetTempPath(), "redsupport-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Url = "http://localhost:" + FreePort() + "/";
            Server.Start(Url);
            Server.AddBroadcast(TraceFlagsBroadcast, "TraceFlags", "alpha,beta");
            Server.AddBroadcast(FtpLinkBroadcast, "WebLink", "ftp://localhost/readme.txt");

            RedSupportClient.UseServiceUrl(Url);
            RedSupportClient.RegisterExtension(Extension);
            RedSupportClient.Startup(UserInterfaceType.ConsoleSupportUI);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static EventEntry WaitFor(Func<EventEntry, bool> match)
        {
            EventEntry found = null;
            WaitUntil(() => (found = Server.Entries.FirstOrDefault(match)) != null);
            return found;
        }

        /// <summary>
        /// Waits up to 30 s, pumping this thread's window messages meanwhile
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Purge is meant for the end of the process and stays set; the tests that end in it put the
        /// shared client back to running, so that the tests after them see it as an application does
        /// </summary>
        public static void ClearPurge()
        {
            ClientField("purge").SetValue(RedSupportClient.DefaultSharedInstance, false);
        }

        /// <summary>
        /// A private field of RedSupportClient, for the tests that set or look at its state
        /// </summary>
        public static System.Reflection.FieldInfo ClientField(string name)
        {
            return typeof(RedSupportClient).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }

        public static string DataOf(EventEntry entry, DataType type)
        {
            return entry.eventData == null ? null : entry.eventData.ChildNodes.Cast<System.Xml.XmlNode>()
                .Where(n => n.LocalName == type.ToString()).Select(n => n.InnerText).FirstOrDefault();
        }
    }

    public class RecordingExtension : IRedSupportExtension
    {
        public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();

        public void OnBeforeStartup()
        {
            Calls.Add("before");
        }

        public void OnAfterStartup()
        {
            Calls.Add("after");
        }
    }
}
