namespace Selriren.Zalvinia.DeviceReport.Server.ReportClasses
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverviewVuDownloadablePeriod {
        
        private string minDownloadableTimeField;
        
        private string maxDownloadableTimeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string minDownloadableTime {
            get {
                return this.minDownloadableTimeField;
            }
            set {
                this.minDownloadableTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string maxDownloadableTime {
            get {
                return this.maxDownloadableTimeField;
            }
            set {
                this.maxDownloadableTimeField = value;
            }
        }
    }
}
