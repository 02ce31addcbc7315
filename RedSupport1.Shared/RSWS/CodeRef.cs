namespace RedSupport1.Shared.RSWS
    {
    // ReSharper disable once InconsistentNaming
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://redsupport.example/")]
    public class CodeRef {
        public string assembly { get; set; }

        public string version { get; set; }

        public string filedate { get; set; }

        public string _class { get; set; }

        public string method { get; set; }

        public int line { get; set; }

        public string sourceFile { get; set; }

        public string authors { get; set; }
        }
    }
