namespace Selriren.Zalvinia.DeviceReport.Server.ReportClasses
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverviewVuDownloadActivityData {
        
        private string downloadingTimeField;
        
        private string companyOrWorkshopNameField;
        
        private FullCardNumber[] fullCardNumberField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadingTime {
            get {
                return this.downloadingTimeField;
            }
            set {
                this.downloadingTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string companyOrWorkshopName {
            get {
                return this.companyOrWorkshopNameField;
            }
            set {
                this.companyOrWorkshopNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FullCardNumber")]
        public FullCardNumber[] FullCardNumber {
            get {
                return this.fullCardNumberField;
            }
            set {
                this.fullCardNumberField = value;
            }
        }
    }
}
