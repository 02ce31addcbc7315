using RedSupport1.Shared;
using RedSupport1.Shared.StandardEnums;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    /// <summary>
    /// The broadcasts are queued at the server before Startup, so the first transmit thread gets them
    /// </summary>
    [Collection("RedSupport")]
    public class BroadcastTests
    {
        [Fact]
        public void TraceFlagsAreSetAndEveryBroadcastIsAcknowledged()
        {
            foreach (int id in new[] { TraceFlagsBroadcast, FtpLinkBroadcast })
            {
                // The ftp link is not opened, and is acknowledged all the same
                WaitFor(e => DataOf(e, DataType.Data) == id.ToString()
                    && DataOf(e, DataType.EventCode) == EventCodes.RedSupport_BroadcastProcessed.ToString());
            }

            Assert.True(RedSupportClient.DefaultSharedInstance.IsTraceFlagSet("alpha"));
            Assert.True(RedSupportClient.DefaultSharedInstance.IsTraceFlagSet("beta"));
            Assert.False(RedSupportClient.DefaultSharedInstance.IsTraceFlagSet("gamma"));
        }
    }
}
