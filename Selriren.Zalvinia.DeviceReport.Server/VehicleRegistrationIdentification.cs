using System.Xml.Serialization;


[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class VehicleRegistrationIdentification {
    
    private string vehicleRegistrationNationField;
    
    private string vehicleRegistrationNumberField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string vehicleRegistrationNation {
        get {
            return this.vehicleRegistrationNationField;
        }
        set {
            this.vehicleRegistrationNationField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string vehicleRegistrationNumber {
        get {
            return this.vehicleRegistrationNumberField;
        }
        set {
            this.vehicleRegistrationNumberField = value;
        }
    }
}
