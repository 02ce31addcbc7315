// Reports one event and runs one quality-checked method through the PostSharp stand-in, against
// the RedSupport service at the URL given: Example.exe <service url> [UserInterfaceType name]
using System;
using System.ComponentModel;
using PostSharp.Aspects;
using RedSupport1.Shared;
using RedSupport1.Shared.StandardEnums;
using TelleRen.Aspects;

namespace Example
{
    /// <summary>
    /// RedSupportEvent looks for this marker on the source method, then its type, then its
    /// assembly, so events whose source is a method of Program, such as the one fired in Main, take
    /// these project and component names.
    /// </summary>
    [RedSupportMarker(ProjectName = "Example", ComponentName = "Orders", ComponentClass = ComponentClass.CommandLine)]
    public static class Program
    {
        public static void Main(string[] args)
        {
            RedSupportClient.UseServiceUrl(args[0]);
            // Enum.Parse needs the exact name of a UserInterfaceType member and throws on any
            // other name; with one argument the console UI is used.
            RedSupportClient.Startup(args.Length > 1
                ? (UserInterfaceType)Enum.Parse(typeof(UserInterfaceType), args[1])
                : UserInterfaceType.ConsoleSupportUI);

            new RedSupportEvent().Classify(EventLevel.Error, EventType.DataProcess)
                .SetText("The order file could not be read")
                .AddData(DataType.Data, "orders.csv")
                .GiveUserInterface(UserInterfaceType.AutoSupportUI).Fire();

            try
            {
                // LoadOrder always throws, so the call always ends in the catch below: the
                // WebController profile raises a BackendException carrying the problem reference.
                Weaver.Invoke(new Func<int, string>(LoadOrder), 42);
            }
            catch (BackendException ex)
            {
                Console.WriteLine(ex.Message);
            }

            RedSupportClient.PurgeGlobal();
        }

        /// <summary>
        /// The Description text becomes part of the BackendException message, as in "Failed: Load
        /// an order - problem reference" followed by the reference.
        /// </summary>
        [TelleRenQuality(QualityProfile.WebController)]
        [Description("Load an order")]
        public static string LoadOrder(int id)
        {
            throw new InvalidOperationException("The order store is not reachable");
        }
    }
}
