/*
 * Decodes one 31-byte vehicle-used record into odometer readings, first and last use times and the
 * registration, and writes them as one CardVehicleRecord element. The DataMember marks let a data
 * contract serializer carry the same five values. Correct holds only when both use times pass
 * IsCorrectTime.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// 31 bytes: odometer at first and last use (3 each), first and last use (4 each), the
    /// vehicle registration at 14 (15) and a 2-byte block counter.
    /// </summary>
    [DataContract]
    public class CardVehicleRecord : ChildElement
    {
        [DataMember]
        public uint VehicleOdometerBegin { get; private set; }
        [DataMember]
        public uint VehicleOdometerEnd { get; private set; }
        [DataMember]
        public string VehicleFirstUse { get; private set; }
        [DataMember]
        public string VehicleLastUse { get; private set; }
        [DataMember]
        public VehicleRegistrationIdentification VehicleRegistration { get; private set; }

        public CardVehicleRecord(byte[] data) : base(data)
        {
            // Odometers are 3 big-endian bytes, so 00 01 00 reads as 256 and the largest value is
            // 16777215.
            VehicleOdometerBegin = DddParser.GetOdometerValue(data, 0);
            VehicleOdometerEnd = DddParser.GetOdometerValue(data, 3);
            VehicleFirstUse = DddParser.GetStringTime(data, 6);
            VehicleLastUse = DddParser.GetStringTime(data, 10);
            // The registration takes bytes 14 to 28; the block counter at 29 and 30 is not read.
            VehicleRegistration = new VehicleRegistrationIdentification(data, 14, TachoBlockType.Unknown);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardVehicleRecord");
            writer.WriteElementString("vehicleOdometerBegin", VehicleOdometerBegin.ToString());
            writer.WriteElementString("vehicleOdometerEnd", VehicleOdometerEnd.ToString());
            writer.WriteElementString("vehicleFirstUse", VehicleFirstUse);
            writer.WriteElementString("vehicleLastUse", VehicleLastUse);
            VehicleRegistration.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Both times must pass, so failing either check marks the record as not correct.
        /// </summary>
        public override bool Correct => IsCorrectTime(StrToTime(VehicleFirstUse)) && IsCorrectTime(StrToTime(VehicleLastUse));
    }
}
