// Stand-in for the RedSupport web service, which can't be had here. It answers the SOAP calls of the
// RSWS.Service proxy on an HttpListener: AddMultipleEvents gives each entry the next support id and
// keeps it, GetBroadcasts hands out each queued broadcast once. It prints a line for each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using RedSupport1.Shared.RSWS;

namespace RedSupportServer
{
    public class Server
    {
        private const string Ns = "http://redsupport.example/";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private static readonly XmlSerializer eventsSerializer = new XmlSerializer(typeof(EventEntry[]), new XmlRootAttribute("events") { Namespace = Ns });
        private static readonly XmlSerializer idsSerializer = new XmlSerializer(typeof(int[]), new XmlRootAttribute("AddMultipleEventsResult") { Namespace = Ns });
        private static readonly XmlSerializer broadcastsSerializer = new XmlSerializer(typeof(Broadcast[]), new XmlRootAttribute("GetBroadcastsResult") { Namespace = Ns });

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly List<EventEntry> entries = new List<EventEntry>();
        private readonly List<int> batchSizes = new List<int>();
        private readonly Queue<Broadcast> broadcasts = new Queue<Broadcast>();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: RedSupportServer.exe <prefix, e.g. http://localhost:8080/> [broadcasts file]");
                Environment.Exit(2);
            }
            Server server = new Server();
            if (args.Length > 1)
            {
                foreach (string line in File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0))
                {
                    string[] parts = line.Split(new[] { ',' }, 3);
                    server.AddBroadcast(int.Parse(parts[0]), parts[1], parts.Length > 2 ? parts[2] : "");
                }
            }
            server.Start(args[0]);
            Console.WriteLine("RedSupport server stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Queues a broadcast for the next GetBroadcasts call
        /// </summary>
        public void AddBroadcast(int id, string action, string data)
        {
            lock (sync)
                broadcasts.Enqueue(new Broadcast { id = id, broadcastAction = action, data = data });
        }

        /// <summary>
        /// The entries received so far; entry i has support id i + 1
        /// </summary>
        public EventEntry[] Entries
        {
            get { lock (sync) return entries.ToArray(); }
        }

        /// <summary>
        /// The number of entries in each AddMultipleEvents call so far
        /// </summary>
        public int[] BatchSizes
        {
            get { lock (sync) return batchSizes.ToArray(); }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Request failed: " + ex.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlNamespaceManager names = new XmlNamespaceManager(request.NameTable);
            names.AddNamespace("soap", SoapNs);
            XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", names);

            XmlSerializer resultSerializer;
            object result;
            switch (call.LocalName)
            {
                case "AddMultipleEvents":
                    EventEntry[] received = (EventEntry[])eventsSerializer.Deserialize(new XmlNodeReader(call.FirstChild));
                    int[] ids = new int[received.Length];
                    lock (sync)
                    {
                        batchSizes.Add(received.Length);
                        for (int i = 0; i < received.Length; i++)
                        {
                            entries.Add(received[i]);
                            ids[i] = entries.Count;
                            Print(ids[i], received[i]);
                        }
                    }
                    resultSerializer = idsSerializer;
                    result = ids;
                    break;
                case "GetBroadcasts":
                    Broadcast[] handedOut;
                    lock (sync)
                    {
                        handedOut = broadcasts.ToArray();
                        broadcasts.Clear();
                    }
                    foreach (Broadcast b in handedOut)
                        Console.WriteLine("Broadcast {0} handed out: {1} {2}", b.id, b.broadcastAction, b.data);
                    resultSerializer = broadcastsSerializer;
                    result = handedOut;
                    break;
                default:
                    throw new NotSupportedException("No such method: " + call.LocalName);
            }

            MemoryStream body = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNs);
                writer.WriteStartElement("soap", "Body", SoapNs);
                writer.WriteStartElement(call.LocalName + "Response", Ns);
                resultSerializer.Serialize(writer, result);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
            context.Response.Close();
        }

        private static void Print(int id, EventEntry e)
        {
            string data = e.eventData == null ? "" : string.Join("; ", e.eventData.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName + "=" + n.InnerText));
            Console.WriteLine("#{0} {1} {2} {3}/{4} {5}.{6}: {7} [{8}]", id, e.eventLevel, e.eventType, e.projectName, e.componentName,
                e.sourceCodeRef == null ? null : e.sourceCodeRef._class, e.sourceCodeRef == null ? null : e.sourceCodeRef.method, e.eventText, data);
        }
    }
}
