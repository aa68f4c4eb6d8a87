/*
 * Reads a nation byte at index and a 14-byte registration number right after it, 15 bytes in all.
 * It writes both under a VehicleRegistrationIdentification element. The setters are private, so
 * outside code cannot change either value after construction.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class VehicleRegistrationIdentification : TachoChildElement
    {
        [DataMember]
        public byte VehicleRegistrationNation { get; private set; }
        [DataMember]
        public string VehicleRegistrationNumber { get; private set; }

        public VehicleRegistrationIdentification(byte[] data, int index, TachoBlockType blockType) : base(data, blockType)
        {
            VehicleRegistrationNation = data[index];
            VehicleRegistrationNumber = DddParser.GetString(data, index + 1, 14);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VehicleRegistrationIdentification");
            writer.WriteElementString("vehicleRegistrationNation", VehicleRegistrationNation.ToString());
            writer.WriteElementString("vehicleRegistrationNumber", VehicleRegistrationNumber);
            writer.WriteEndElement();
        }
    }
}
