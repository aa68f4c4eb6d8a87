/*
 * Decodes one company lock record from fixed offsets (two times at 0 and 4, a 36-byte name at 8, a
 * 36-byte address at 44 and an 18-byte card number at 80, 98 bytes in all) and writes each as a
 * child of a CompanyLocksRecord element.
 */
using System.Xml;

namespace drv2
{
    public class CompanyLocksRecord : TachoChildElement
    {
        public string LockInTime { get; }
        public string LockOutTime { get; }
        public string CompanyName { get; }
        public string CompanyAddress { get; }
        public string CompanyCardNumber { get; }

        public CompanyLocksRecord(byte[] data, TachoBlockType blockType) : base(data, blockType) {
            LockInTime = DddParser.GetStringTime(data, 0);
            LockOutTime = DddParser.GetStringTime(data, 4);
            CompanyName = DddParser.GetString(data, 8, 36);
            CompanyAddress = DddParser.GetString(data, 44, 36);
            // The card number is kept as a plain string here, not as a FullCardNumber as in the
            // activity records.
            CompanyCardNumber = DddParser.GetString(data, 80, 18);
        }

        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("CompanyLocksRecord");
            writer.WriteElementString("lockInTime", LockInTime);
            writer.WriteElementString("lockOutTime", LockOutTime);
            writer.WriteElementString("companyName", CompanyName);
            writer.WriteElementString("companyAddress", CompanyAddress);
            writer.WriteElementString("companyCardNumber", CompanyCardNumber);
            writer.WriteEndElement();
        }
    }
}
