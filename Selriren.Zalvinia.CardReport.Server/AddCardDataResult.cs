/*
 * A WCF data contract whose six properties are all data members, so every one of them, the drv2
 * types included, is serialized and sent to the client in a single reply.
 */
using System.Runtime.Serialization;
using drv2;

namespace Selriren.Zalvinia.CardReport.Server
{
  /// <summary>
  /// What CardDataReport.AddCardData gives back for an uploaded card file.
  /// </summary>
  [DataContract]
  public class AddCardDataResult
  {
    [DataMember]
    public string XmlData { get; set; }

    [DataMember]
    public WorkshopCardCalibrationData CalibrationData { get; set; }

    [DataMember]
    public CompanyActivityData CompanyActivityData { get; set; }

    [DataMember]
    public ControllerActivityData ControllerActivityData { get; set; }

    [DataMember]
    public string CardHolderName { get; set; }

    [DataMember]
    public string CardNumber { get; set; }
  }
}
