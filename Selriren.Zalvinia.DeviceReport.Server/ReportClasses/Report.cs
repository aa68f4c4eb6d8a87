namespace Selriren.Zalvinia.DeviceReport.Server.ReportClasses
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Report {
        
        private ReportVU[] vUField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VU", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVU[] VU {
            get {
                return this.vUField;
            }
            set {
                this.vUField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVU {
        
        private ReportVUOverview[] overviewField;
        
        private ReportVUActivitiesActivity[] activitiesField;
        
        private ReportVUTechnicalData[] technicalDataField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Overview", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverview[] Overview {
            get {
                return this.overviewField;
            }
            set {
                this.overviewField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Activity", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ReportVUActivitiesActivity[] Activities {
            get {
                return this.activitiesField;
            }
            set {
                this.activitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TechnicalData", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalData[] TechnicalData {
            get {
                return this.technicalDataField;
            }
            set {
                this.technicalDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverview {
        
        private ReportVUOverviewVuDownloadablePeriod[] vuDownloadablePeriodField;
        
        private ReportVUOverviewVuDownloadActivityData[] vuDownloadActivityDataField;
        
        private ReportVUOverviewVuControlActivityData[] vuControlActivityDataField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuDownloadablePeriod", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverviewVuDownloadablePeriod[] VuDownloadablePeriod {
            get {
                return this.vuDownloadablePeriodField;
            }
            set {
                this.vuDownloadablePeriodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuDownloadActivityData", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverviewVuDownloadActivityData[] VuDownloadActivityData {
            get {
                return this.vuDownloadActivityDataField;
            }
            set {
                this.vuDownloadActivityDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuControlActivityData", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverviewVuControlActivityData[] VuControlActivityData {
            get {
                return this.vuControlActivityDataField;
            }
            set {
                this.vuControlActivityDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUOverviewVuControlActivityData {
        
        private string noOfControlsField;
        
        private ReportVUOverviewVuControlActivityDataControlActivityRecord[] controlActivityRecordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string noOfControls {
            get {
                return this.noOfControlsField;
            }
            set {
                this.noOfControlsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ControlActivityRecord", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUOverviewVuControlActivityDataControlActivityRecord[] ControlActivityRecord {
            get {
                return this.controlActivityRecordField;
            }
            set {
                this.controlActivityRecordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUActivitiesActivity {
        
        private string timeRealField;
        
        private ReportVUActivitiesActivityVuActivityDailyData[] vuActivityDailyDataField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TimeReal {
            get {
                return this.timeRealField;
            }
            set {
                this.timeRealField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuActivityDailyData", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUActivitiesActivityVuActivityDailyData[] VuActivityDailyData {
            get {
                return this.vuActivityDailyDataField;
            }
            set {
                this.vuActivityDailyDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUActivitiesActivityVuActivityDailyData {
        
        private string noOfActivityChangesField;
        
        private ReportVUActivitiesActivityVuActivityDailyDataActivityChangeInfo[] activityChangeInfoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string noOfActivityChanges {
            get {
                return this.noOfActivityChangesField;
            }
            set {
                this.noOfActivityChangesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ActivityChangeInfo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUActivitiesActivityVuActivityDailyDataActivityChangeInfo[] ActivityChangeInfo {
            get {
                return this.activityChangeInfoField;
            }
            set {
                this.activityChangeInfoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUActivitiesActivityVuActivityDailyDataActivityChangeInfo {
        
        private string timeField;
        
        private string slotField;
        
        private string activityField;
        
        private string insertedField;
        
        private string crewField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Slot {
            get {
                return this.slotField;
            }
            set {
                this.slotField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Activity {
            get {
                return this.activityField;
            }
            set {
                this.activityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Inserted {
            get {
                return this.insertedField;
            }
            set {
                this.insertedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Crew {
            get {
                return this.crewField;
            }
            set {
                this.crewField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class FullCardNumber {
        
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
