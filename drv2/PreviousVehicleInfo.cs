/*
 * Combines a registration identification and a card withdrawal time, both read from the same array
 * at a caller-given offset. The registration takes 15 bytes, one nation byte and a 14-byte number,
 * so the time follows at index + 15. Write nests the registration element inside
 * PreviousVehicleInfo.
 */
using System.Xml;

namespace drv2
{
    public class PreviousVehicleInfo : TachoChildElement
    {
        public VehicleRegistrationIdentification RegistrationIdentification { get; }
        public string CardWithdrawalTime { get; }

        public PreviousVehicleInfo(byte[] data, int index, TachoBlockType blockType)
            : base(data, blockType)
        {
            RegistrationIdentification = new VehicleRegistrationIdentification(data, index, blockType);
            CardWithdrawalTime = DddParser.GetStringTime(data, index + 15);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PreviousVehicleInfo");
            RegistrationIdentification.Write(writer);
            writer.WriteElementString("cardWithdrawalTime", CardWithdrawalTime);
            writer.WriteEndElement();
        }
    }
}
