/*
 * Reads the five-byte head of a company card application identification block (a card type byte at
 * offset 0 and 16-bit values at offsets 1 and 3) and writes them as a
 * CompanyCardApplicationIdentification XML element.
 */
using System.Xml;

namespace drv2
{
    public class CompanyApplicationIdentificationElement : ChildElement
    {
        public byte TypeOfTachographCardId { get; }

        public short CardStructureVersion { get; }

        public short NoOfCompanyActivityRecords { get; }

        public CompanyApplicationIdentificationElement(byte[] data) : base(data) {
            TypeOfTachographCardId = data[0];
            CardStructureVersion = DddParser.GetInt16(data, 1);
            // This count is only read and written out; CompanyActivityData sizes its loop from
            // data.Length, not from this value.
            NoOfCompanyActivityRecords = DddParser.GetInt16(data, 3);
        }

        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("CompanyCardApplicationIdentification");
            writer.WriteElementString("typeOfTachographCardId", TypeOfTachographCardId.ToString());
            writer.WriteElementString("cardStructureVersion", CardStructureVersion.ToString());
            writer.WriteElementString("noOfCompanyActivityRecords", NoOfCompanyActivityRecords.ToString());
            writer.WriteEndElement();
        }
    }
}
