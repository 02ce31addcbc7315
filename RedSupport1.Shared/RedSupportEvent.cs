using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using RedSupport1.Shared.RSWS;
using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared
{
    /// <summary>
    /// An event to be reported through RedSupport.  Built fluently, then fired:
    /// new RedSupportEvent().Classify(...).SetText(...).AddData(...).Fire()
    /// </summary>
    public class RedSupportEvent
    {
        /// <summary>
        /// Stamps the event and keeps the stack from the creating method up; the creating method is
        /// the event's source
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RedSupportEvent()
        {
            stack = new StackTrace(1, true);
        }

        /// <summary>
        /// An event reporting an exception: its message becomes the text, its details the data
        /// </summary>
        /// <param name="ex">The exception, or null</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RedSupportEvent(Exception ex)
        {
            stack = new StackTrace(1, true);
            if (ex == null)
                return;

            exception = ex;
            text = ex.Message;
            AddData(DataType.ExceptionMessage, ex.Message);
            AddData(DataType.ExceptionSource, ex.Source);
            AddData(DataType.StackTrace, ex.StackTrace);
            AddData(DataType.ExceptionString, ex.ToString());
        }

        #region Builders
        /// <summary>
        /// Moves the source one frame up, to the caller of the current source
        /// </summary>
        public RedSupportEvent OccurredInCaller()
        {
            sourceFrame++;
            return this;
        }

        /// <summary>
        /// Moves the source to the nearest frame outside the RedSupport library
        /// </summary>
        public RedSupportEvent OccurredInUserCode()
        {
            Assembly own = typeof(RedSupportEvent).Assembly;
            while (sourceFrame < stack.FrameCount - 1 && MethodAt(sourceFrame) != null
                && MethodAt(sourceFrame).Module.Assembly == own)
            {
                sourceFrame++;
            }
            return this;
        }

        public RedSupportEvent Classify(EventLevel level, EventType type)
        {
            this.level = level;
            this.type = type;
            return this;
        }

        /// <summary>
        /// Sets the text; it is formatted with the arguments only when some are given
        /// </summary>
        public RedSupportEvent SetText(string text, params object[] args)
        {
            this.text = args != null && args.Length > 0 ? string.Format(text, args) : text;
            return this;
        }

        public RedSupportEvent AddData(DataType dataType, object value)
        {
            data[dataType] = value == null ? null : value.ToString();
            return this;
        }

        public RedSupportEvent Outcome_WillRetry()
        {
            retried = true;
            return this;
        }

        public RedSupportEvent Outcome_DataLost()
        {
            dataLost = true;
            return this;
        }

        public RedSupportEvent GiveUserInterface(UserInterfaceType uiType)
        {
            this.uiType = uiType;
            return this;
        }
        #endregion

        /// <summary>
        /// Hands the event to the default client for transmission
        /// </summary>
        public void Fire()
        {
            RedSupportClient.DefaultSharedInstance.FireEvent(this);
        }

        /// <summary>
        /// Sets the support id that the service assigned, and notifies subscribers
        /// </summary>
        public void SetSupportId(int id)
        {
            supportId = id;
            if (SupportIdSet != null)
                SupportIdSet(this, id);
        }

        /// <summary>
        /// Raised when the support id is set
        /// </summary>
        public event Action<RedSupportEvent, int> SupportIdSet;

        #region Properties
        public EventLevel Level
        {
            get { return level; }
        }

        public string Text
        {
            get { return text; }
        }

        public Dictionary<DataType, string> Data
        {
            get { return data; }
        }

        public UserInterfaceType UiType
        {
            get { return uiType; }
        }

        /// <summary>
        /// Support id given by the service; negative where the upload failed
        /// </summary>
        public int SupportId
        {
            get { return supportId; }
        }

        /// <summary>
        /// The client that the event was fired through
        /// </summary>
        public RedSupportClient Client { get; internal set; }
        #endregion

        #region Web service form
        /// <summary>
        /// Builds the entry that is uploaded to the RedSupport service
        /// </summary>
        public EventEntry ToWebServiceEvent()
        {
            if (recovered != null)
                return recovered;

            MethodBase source = MethodAt(sourceFrame);
            RedSupportMarker marker = FindMarker(source);
            EventEntry entry = new EventEntry();
            if (marker != null)
            {
                entry.projectName = marker.ProjectName;
                entry.componentName = marker.ComponentName;
                entry.componentClass = marker.ComponentClass.ToString();
                entry.eventStoryRef = marker.StoryRef;
                entry.sourceComponentVersion = marker.ComponentVersion;
            }
            if (entry.sourceComponentVersion == null && source != null)
                entry.sourceComponentVersion = source.Module.Assembly.GetName().Version.ToString();

            entry.eventLevel = level.ToString();
            entry.eventType = type.ToString();
            entry.eventDate = date;
            entry.eventText = text;
            entry.eventData = DataElement();
            entry.sourceCodeRef = CodeRefFor(stack.GetFrame(sourceFrame));
            entry.sourceCallerCodeRef = CodeRefFor(stack.GetFrame(sourceFrame + 1));
            if (exception != null)
                entry.transferredCodeRef = CodeRefFor(new StackTrace(exception, true).GetFrame(0));
            entry.sourceMachineName = Environment.MachineName;
            entry.sourceLogonName = Environment.UserName;
            entry.outcomeUserWarned = uiType != UserInterfaceType.None;
            entry.outcomeDataLost = dataLost;
            entry.outcomeRetried = retried;
            return entry;
        }

        /// <summary>
        /// The event on one line, for the local cache: line breaks in its values are written as
        /// character references
        /// </summary>
        public override string ToString()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, settings))
                entrySerializer.Serialize(writer, ToWebServiceEvent());
            return text.ToString().Replace("\n", "&#xA;");
        }

        /// <summary>
        /// Rebuilds an event written by <see cref="ToString"/>
        /// </summary>
        public static RedSupportEvent FromString(string text)
        {
            RedSupportEvent evt = new RedSupportEvent();
            evt.recovered = (EventEntry)entrySerializer.Deserialize(new StringReader(text));
            return evt;
        }

        private XmlElement DataElement()
        {
            if (data.Count == 0)
                return null;

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("data");
            foreach (KeyValuePair<DataType, string> item in data)
                root.AppendChild(doc.CreateElement(item.Key.ToString())).InnerText = item.Value ?? "";
            return root;
        }

        private MethodBase MethodAt(int frame)
        {
            StackFrame sf = stack.GetFrame(frame);
            return sf == null ? null : sf.GetMethod();
        }

        /// <summary>
        /// The marker on the method, else on its type, else on its assembly
        /// </summary>
        private static RedSupportMarker FindMarker(MethodBase method)
        {
            if (method == null)
                return null;
            return (RedSupportMarker)(Attribute.GetCustomAttribute(method, typeof(RedSupportMarker))
                ?? (method.DeclaringType == null ? null : Attribute.GetCustomAttribute(method.DeclaringType, typeof(RedSupportMarker)))
                ?? Attribute.GetCustomAttribute(method.Module.Assembly, typeof(RedSupportMarker)));
        }

        private static CodeRef CodeRefFor(StackFrame frame)
        {
            MethodBase method = frame == null ? null : frame.GetMethod();
            if (method == null)
                return null;

            Assembly assembly = method.Module.Assembly;
            RedSupportMarker marker = FindMarker(method);
            CodeRef codeRef = new CodeRef();
            codeRef.assembly = assembly.GetName().Name;
            codeRef.version = assembly.GetName().Version.ToString();
            if (!assembly.IsDynamic && File.Exists(assembly.Location))
                codeRef.filedate = File.GetLastWriteTime(assembly.Location).ToString("s");
            codeRef._class = method.DeclaringType == null ? null : method.DeclaringType.FullName;
            codeRef.method = method.Name;
            codeRef.line = frame.GetFileLineNumber();
            codeRef.sourceFile = frame.GetFileName();
            codeRef.authors = marker == null ? null : marker.Authors;
            return codeRef;
        }
        #endregion

        #region Variables
        private static readonly XmlSerializer entrySerializer = new XmlSerializer(typeof(EventEntry));

        private readonly DateTime date = DateTime.Now;
        private readonly StackTrace stack;
        private int sourceFrame;
        private readonly Exception exception;
        private EventEntry recovered;

        private EventLevel level;
        private EventType type;
        private string text;
        private readonly Dictionary<DataType, string> data = new Dictionary<DataType, string>();
        private UserInterfaceType uiType = UserInterfaceType.None;
        private bool dataLost;
        private bool retried;
        private int supportId;
        #endregion
    }
}
