namespace Selriren.Zalvinia.DeviceReport.Server.ReportClasses
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalData {
        
        private ReportVUTechnicalDataVuIdentification[] vuIdentificationField;
        
        private ReportVUTechnicalDataSensorPaired[] sensorPairedField;
        
        private ReportVUTechnicalDataVuCalibrationData[] vuCalibrationDataField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuIdentification", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataVuIdentification[] VuIdentification {
            get {
                return this.vuIdentificationField;
            }
            set {
                this.vuIdentificationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SensorPaired", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataSensorPaired[] SensorPaired {
            get {
                return this.sensorPairedField;
            }
            set {
                this.sensorPairedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuCalibrationData", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataVuCalibrationData[] VuCalibrationData {
            get {
                return this.vuCalibrationDataField;
            }
            set {
                this.vuCalibrationDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataSensorPaired {
        
        private string sensorSerialNumberField;
        
        private string sensorApprovalNumberField;
        
        private string sensorPairingDateFirstField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sensorSerialNumber {
            get {
                return this.sensorSerialNumberField;
            }
            set {
                this.sensorSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sensorApprovalNumber {
            get {
                return this.sensorApprovalNumberField;
            }
            set {
                this.sensorApprovalNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sensorPairingDateFirst {
            get {
                return this.sensorPairingDateFirstField;
            }
            set {
                this.sensorPairingDateFirstField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataVuCalibrationData {
        
        private string noOfVuCalibrationRecordsField;
        
        private ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecord[] vuCalibrationRecordField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string noOfVuCalibrationRecords {
            get {
                return this.noOfVuCalibrationRecordsField;
            }
            set {
                this.noOfVuCalibrationRecordsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VuCalibrationRecord", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecord[] VuCalibrationRecord {
            get {
                return this.vuCalibrationRecordField;
            }
            set {
                this.vuCalibrationRecordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecord {
        
        private string calibrationPurposeField;
        
        private string workshopNameField;
        
        private string workshopAddressField;
        
        private string workshopCardExpiryDateField;
        
        private string vehicleIdentificationNumberField;
        
        private string vehicleRegistrationNationField;
        
        private string vehicleRegistrationNumberField;
        
        private string wVehicleCharacteristicConstantField;
        
        private string kConstantOfRecordingEquipmentField;
        
        private string lTyreCircumferenceField;
        
        private string tyreSizeField;
        
        private string authorisedSpeedField;
        
        private string oldOdometerValueField;
        
        private string newOdometerValueField;
        
        private string oldTimeValueField;
        
        private string newTimeValueField;
        
        private string nextCalibrationDateField;
        
        private ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecordWorkshopCardNumber[] workshopCardNumberField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string calibrationPurpose {
            get {
                return this.calibrationPurposeField;
            }
            set {
                this.calibrationPurposeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string workshopName {
            get {
                return this.workshopNameField;
            }
            set {
                this.workshopNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string workshopAddress {
            get {
                return this.workshopAddressField;
            }
            set {
                this.workshopAddressField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string workshopCardExpiryDate {
            get {
                return this.workshopCardExpiryDateField;
            }
            set {
                this.workshopCardExpiryDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vehicleIdentificationNumber {
            get {
                return this.vehicleIdentificationNumberField;
            }
            set {
                this.vehicleIdentificationNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vehicleRegistrationNation {
            get {
                return this.vehicleRegistrationNationField;
            }
            set {
                this.vehicleRegistrationNationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vehicleRegistrationNumber {
            get {
                return this.vehicleRegistrationNumberField;
            }
            set {
                this.vehicleRegistrationNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string wVehicleCharacteristicConstant {
            get {
                return this.wVehicleCharacteristicConstantField;
            }
            set {
                this.wVehicleCharacteristicConstantField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string kConstantOfRecordingEquipment {
            get {
                return this.kConstantOfRecordingEquipmentField;
            }
            set {
                this.kConstantOfRecordingEquipmentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string lTyreCircumference {
            get {
                return this.lTyreCircumferenceField;
            }
            set {
                this.lTyreCircumferenceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tyreSize {
            get {
                return this.tyreSizeField;
            }
            set {
                this.tyreSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string authorisedSpeed {
            get {
                return this.authorisedSpeedField;
            }
            set {
                this.authorisedSpeedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string oldOdometerValue {
            get {
                return this.oldOdometerValueField;
            }
            set {
                this.oldOdometerValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string newOdometerValue {
            get {
                return this.newOdometerValueField;
            }
            set {
                this.newOdometerValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string oldTimeValue {
            get {
                return this.oldTimeValueField;
            }
            set {
                this.oldTimeValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string newTimeValue {
            get {
                return this.newTimeValueField;
            }
            set {
                this.newTimeValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string nextCalibrationDate {
            get {
                return this.nextCalibrationDateField;
            }
            set {
                this.nextCalibrationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WorkshopCardNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecordWorkshopCardNumber[] WorkshopCardNumber {
            get {
                return this.workshopCardNumberField;
            }
            set {
                this.workshopCardNumberField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataVuCalibrationDataVuCalibrationRecordWorkshopCardNumber {
        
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataVuIdentification {
        
        private string _vuManufacturerNameField;
        
        private string _vuManufacturerAddressField;
        
        private string _vuPartNumberField;
        
        private string _vuSerialNumberField;
        
        private string _vuManufacturingDateField;
        
        private string _vuApprovalNumberField;
        
        private ReportVUTechnicalDataVuIdentificationVuSoftwareIdentification[] _vuSoftwareIdentificationField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuManufacturerName {
            get {
                return this._vuManufacturerNameField;
            }
            set {
                this._vuManufacturerNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuManufacturerAddress {
            get {
                return this._vuManufacturerAddressField;
            }
            set {
                this._vuManufacturerAddressField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuPartNumber {
            get {
                return this._vuPartNumberField;
            }
            set {
                this._vuPartNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuSerialNumber {
            get {
                return this._vuSerialNumberField;
            }
            set {
                this._vuSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuManufacturingDate {
            get {
                return this._vuManufacturingDateField;
            }
            set {
                this._vuManufacturingDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuApprovalNumber {
            get {
                return this._vuApprovalNumberField;
            }
            set {
                this._vuApprovalNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("vuSoftwareIdentification", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReportVUTechnicalDataVuIdentificationVuSoftwareIdentification[] VuSoftwareIdentification {
            get {
                return this._vuSoftwareIdentificationField;
            }
            set {
                this._vuSoftwareIdentificationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ReportVUTechnicalDataVuIdentificationVuSoftwareIdentification {
        
        private string vuSoftwareVersionField;
        
        private string vuSoftInstallationDateField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuSoftwareVersion {
            get {
                return this.vuSoftwareVersionField;
            }
            set {
                this.vuSoftwareVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vuSoftInstallationDate {
            get {
                return this.vuSoftInstallationDateField;
            }
            set {
                this.vuSoftInstallationDateField = value;
            }
        }
    }
}
