/*
 * Parses company card holder identification: it drops the first 65 bytes, then reads a 36-byte
 * name, a 36-byte address and a 2-byte language code and writes them as XML.
 */
using System;
using System.Xml;

namespace drv2
{
    public class CompanyCardHolderIdentificationElement : ChildElement
    { 
        public string CompanyName { get; }

        public string CompanyAddress { get; }

        public string CardHolderPreferredLanguage { get; }

        public CompanyCardHolderIdentificationElement(byte[] data) : base(data) {
            var strip = new byte[data.Length - 65];
            Array.Copy(data, 65, strip, 0, strip.Length);
            // Both Data and the local data now refer to the stripped copy, so the offsets below
            // count from original byte 65; the input must hold at least 139 bytes (65 + 74).
            Data = data = strip;
            CompanyName = DddParser.GetString(data, 0, 36);
            CompanyAddress = DddParser.GetString(data, 36, 36);
            CardHolderPreferredLanguage = DddParser.GetString(data, 72, 2);
        }

        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("CompanyCardHolderIdentification");
            writer.WriteElementString("companyName", CompanyName);
            writer.WriteElementString("companyAddress", CompanyAddress);
            writer.WriteElementString("cardHolderPreferredLanguage", CardHolderPreferredLanguage);
            writer.WriteEndElement();
        }
    }
}
