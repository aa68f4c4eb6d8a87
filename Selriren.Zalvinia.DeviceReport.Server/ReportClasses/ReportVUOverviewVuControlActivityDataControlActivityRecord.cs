namespace Selriren.Zalvinia.DeviceReport.Server.ReportClasses
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverviewVuControlActivityDataControlActivityRecord {
        
        private string controlTypeField;
        
        private string controlTimeField;
        
        private string downloadPeriodBeginTimeField;
        
        private string downloadPeriodEndTimeField;
        
        private ReportVUOverviewVuControlActivityDataControlActivityRecordControlCardNumber[] controlCardNumberField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string controlType {
            get {
                return this.controlTypeField;
            }
            set {
                this.controlTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string controlTime {
            get {
                return this.controlTimeField;
            }
            set {
                this.controlTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadPeriodBeginTime {
            get {
                return this.downloadPeriodBeginTimeField;
            }
            set {
                this.downloadPeriodBeginTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadPeriodEndTime {
            get {
                return this.downloadPeriodEndTimeField;
            }
            set {
                this.downloadPeriodEndTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("controlCardNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverviewVuControlActivityDataControlActivityRecordControlCardNumber[] controlCardNumber {
            get {
                return this.controlCardNumberField;
            }
            set {
                this.controlCardNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverviewVuControlActivityDataControlActivityRecordControlCardNumber {
        
        private string cardTypeField;
        
        private string cardIssuingMemberStateField;
        
        private string cardNumberField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cardType {
            get {
                return this.cardTypeField;
            }
            set {
                this.cardTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cardIssuingMemberState {
            get {
                return this.cardIssuingMemberStateField;
            }
            set {
                this.cardIssuingMemberStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cardNumber {
            get {
                return this.cardNumberField;
            }
            set {
                this.cardNumberField = value;
            }
        }
    }
}
