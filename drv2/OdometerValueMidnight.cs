/*
 * Reads one odometer value from the start of its data and writes it as a single bare element, with
 * no wrapper, into whatever element the caller has open.
 */
using System.Xml;

namespace drv2
{
    public class OdometerValueMidnight : TachoChildElement
    {
        public uint Odometer { get; }

        public OdometerValueMidnight(byte[] data, TachoBlockType blockType)
            : base(data, blockType)
        {
            Odometer = DddParser.GetOdometerValue(data, 0);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString("odometerValueMidnight", Odometer.ToString());
        }
    }
}
