/*
 * Splits the first eight bytes of its data into two 4-byte strings, serial number and
 * manufacturing references, and writes both under a CardChipIdentification element. Offsets are
 * absolute, so the caller must pass an array that starts at this block.
 */
using System.Xml;

namespace drv2
{
    public class IcElement : ChildElement
    {
        public string IcSerialNumber { get; }
        public string IcManufacturingReferences { get; }

        public IcElement(byte[] data)
            : base(data)
        {
            IcSerialNumber = DddParser.GetString(data, 0, 4);
            IcManufacturingReferences = DddParser.GetString(data, 4, 4);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardChipIdentification");
            writer.WriteElementString("icSerialNumber", IcSerialNumber);
            writer.WriteElementString("icManufacturingReferences", IcManufacturingReferences);
            writer.WriteEndElement();
        }
    }
}
