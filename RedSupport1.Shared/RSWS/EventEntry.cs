using System;

using System.Xml;

using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared.RSWS
    {
    // ReSharper disable once InconsistentNaming
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://redsupport.example/")]
    public class EventEntry
        {
        public string sourceComponentVersion { get; set; }

        public string sourceInternalIp { get; set; }

        public string sourceMachineName { get; set; }

        public string sourceLogonName { get; set; }

        public string projectName { get; set; }

        public string componentName { get; set; }

        public string componentClass { get; set; }

        public string eventType { get; set; }

        public string eventLevel { get; set; }

        public System.DateTime eventDate { get; set; }

        public string eventText { get; set; }

        public System.Xml.XmlNode eventData { get; set; }

        public string eventUsername { get; set; }

        public string eventRoles { get; set; }

        public CodeRef sourceCodeRef { get; set; }

        public CodeRef sourceCallerCodeRef { get; set; }

        public CodeRef transferredCodeRef { get; set; }

        public string eventStoryRef { get; set; }

        public bool outcomeUserWarned { get; set; }

        public bool outcomeDataLost { get; set; }

        public bool outcomeRetried { get; set; }
        }
    }
