namespace Selriren.Zalvinia.CardReport.Server.ReportClasses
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
        
        private ReportCard[] cardField;
        
        private Report[] report1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Card", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportCard[] Card {
            get {
                return this.cardField;
            }
            set {
                this.cardField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Report")]
        public Report[] Report1 {
            get {
                return this.report1Field;
            }
            set {
                this.report1Field = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportCard {
        
        private ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord[][] driver_Activity_DataField;
        
        private ReportCardVehicles_UsedCardVehiclesUsed[] vehicles_UsedField;
        
        private ReportCardEvents_DataCardEventDataCardEventRecord[][] events_DataField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CardDriverActivity", typeof(ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord[]), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ActivityDailyRecord", typeof(ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false, NestingLevel=1)]
        public ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord[][] Driver_Activity_Data {
            get {
                return this.driver_Activity_DataField;
            }
            set {
                this.driver_Activity_DataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CardVehiclesUsed", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ReportCardVehicles_UsedCardVehiclesUsed[] Vehicles_Used {
            get {
                return this.vehicles_UsedField;
            }
            set {
                this.vehicles_UsedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CardEventData", typeof(ReportCardEvents_DataCardEventDataCardEventRecord[]), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CardEventRecord", typeof(ReportCardEvents_DataCardEventDataCardEventRecord), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false, NestingLevel=1)]
        public ReportCardEvents_DataCardEventDataCardEventRecord[][] Events_Data {
            get {
                return this.events_DataField;
            }
            set {
                this.events_DataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord {
        
        private string activityRecordDateField;
        
        private ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecordActivityChangeInfo[] activityChangeInfoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string activityRecordDate {
            get {
                return this.activityRecordDateField;
            }
            set {
                this.activityRecordDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("activityChangeInfo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecordActivityChangeInfo[] activityChangeInfo {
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
    public partial class ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecordActivityChangeInfo {
        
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
    public partial class ReportCardVehicles_UsedCardVehiclesUsed {
        
        private ReportCardVehicles_UsedCardVehiclesUsedCardVehicleRecord[] cardVehicleRecordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CardVehicleRecord", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportCardVehicles_UsedCardVehiclesUsedCardVehicleRecord[] CardVehicleRecord {
            get {
                return this.cardVehicleRecordField;
            }
            set {
                this.cardVehicleRecordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportCardVehicles_UsedCardVehiclesUsedCardVehicleRecord {
        
        private string vehicleFirstUseField;
        
        private string vehicleLastUseField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vehicleFirstUse {
            get {
                return this.vehicleFirstUseField;
            }
            set {
                this.vehicleFirstUseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vehicleLastUse {
            get {
                return this.vehicleLastUseField;
            }
            set {
                this.vehicleLastUseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportCardEvents_DataCardEventDataCardEventRecord {
        
        private string eventTypeField;
        
        private string eventBeginTimeField;
        
        private string eventEndTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string eventType {
            get {
                return this.eventTypeField;
            }
            set {
                this.eventTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string eventBeginTime {
            get {
                return this.eventBeginTimeField;
            }
            set {
                this.eventBeginTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string eventEndTime {
            get {
                return this.eventEndTimeField;
            }
            set {
                this.eventEndTimeField = value;
            }
        }
    }
}
