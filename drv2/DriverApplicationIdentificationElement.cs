/*
 * Decodes a fixed 10-byte card application block into typed values and writes them back out as
 * XML. The constructor reads every field once, from fixed offsets in the array it also hands to
 * the base class. The read-only properties expose those values, and Write emits them in the same
 * order inside one DriverCardApplicationIdentification element.
 */
using System.Xml;

namespace drv2
{
    public class DriverApplicationIdentificationElement : ChildElement
    {
        private readonly byte _typeOfTachographCardId;
        private readonly string _cardStructureVersion;
        private readonly byte _noOfEventsPerType;
        private readonly byte _noOfFaultsPerType;
        private readonly ushort _activityStructureLength;
        private readonly short _noOfCardVehicleRecords;
        private readonly byte _noOfCardPlaceRecords;

        public DriverApplicationIdentificationElement(byte[] data)
            : base(data)
        {
            _typeOfTachographCardId = data[0];
            // Two bytes become a version string with the second padded to two digits: data[1] = 1
            // and data[2] = 5 give "1.05".
            _cardStructureVersion = string.Format("{0}.{1:D2}", data[1], data[2]);
            _noOfEventsPerType = data[3];
            _noOfFaultsPerType = data[4];
            // The next field sits at offset 7, so each GetInt16 call here covers two bytes. The
            // cast reinterprets the signed result, so a value returned as -1 is stored as 65535.
            // The vehicle record count at offset 7 stays signed.
            _activityStructureLength = (ushort)DddParser.GetInt16(data, 5);
            _noOfCardVehicleRecords = DddParser.GetInt16(data, 7);
            _noOfCardPlaceRecords = data[9];
        }

        public byte TypeOfTachographCardId
        {
            get { return _typeOfTachographCardId; }
        }

        public string CardStructureVersion
        {
            get { return _cardStructureVersion; }
        }

        public byte NoOfEventsPerType
        {
            get { return _noOfEventsPerType; }
        }

        public byte NoOfFaultsPerType
        {
            get { return _noOfFaultsPerType; }
        }

        public ushort ActivityStructureLength
        {
            get { return _activityStructureLength; }
        }

        public short NoOfCardVehicleRecords
        {
            get { return _noOfCardVehicleRecords; }
        }

        public byte NoOfCardPlaceRecords
        {
            get { return _noOfCardPlaceRecords; }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DriverCardApplicationIdentification");
            writer.WriteElementString("typeOfTachographCardId", _typeOfTachographCardId.ToString());
            writer.WriteElementString("cardStructureVersion", _cardStructureVersion);
            writer.WriteElementString("noOfEventsPerType", _noOfEventsPerType.ToString());
            writer.WriteElementString("noOfFaultsPerType", _noOfFaultsPerType.ToString());
            writer.WriteElementString("activityStructureLength", _activityStructureLength.ToString());
            writer.WriteElementString("noOfCardVehicleRecords", _noOfCardVehicleRecords.ToString());
            writer.WriteElementString("noOfCardPlaceRecords", _noOfCardPlaceRecords.ToString());
            writer.WriteEndElement();
        }
    }
}
