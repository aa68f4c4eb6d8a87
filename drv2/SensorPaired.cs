/*
 * Reads a paired sensor's serial number, approval number and first pairing time from offsets 0, 8
 * and 16 of its data. It writes all three under one SensorPaired element.
 */
using System.Xml;

namespace drv2
{
    public class SensorPaired : TachoChildElement
    {
        public ulong SensorSerialNumber { get; }
        public ulong SensorApprovalNumber { get; }
        public string SensorPairingDateFirst { get; }

        public SensorPaired(byte[] data, TachoBlockType blockType)
            : base(data, blockType)
        {
          
            SensorSerialNumber = DddParser.GetUlong(data, 0);
            SensorApprovalNumber = DddParser.GetUlong(data, 8);
            SensorPairingDateFirst = DddParser.GetStringTime(data, 16);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("SensorPaired");
            // The "X" format writes uppercase hex without leading zeros, so 255 becomes "FF".
            writer.WriteElementString("sensorSerialNumber", SensorSerialNumber.ToString("X"));
            writer.WriteElementString("sensorApprovalNumber", SensorApprovalNumber.ToString("X"));
            writer.WriteElementString("sensorPairingDateFirst", SensorPairingDateFirst);
            writer.WriteEndElement();
        }
    }
}
