using System;

using System.Xml.Serialization;

namespace RedSupport1.Shared.RSWS
    {
    // ReSharper disable once InconsistentNaming
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://redsupport.example/")]
    // ReSharper disable once InconsistentNaming
    public class Broadcast {
        public int id { get; set; }

        public string broadcastAction { get; set; }

        public string data { get; set; }
        }
    }
