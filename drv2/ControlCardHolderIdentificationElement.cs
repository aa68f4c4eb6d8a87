/*
 * Parses control card holder identification: it skips the first 65 bytes, reads four 36-byte
 * fields and a 2-byte language code from the rest, and writes them as XML with surname and first
 * names grouped in a CardHolderName element.
 */
using System;
using System.Xml;

namespace drv2
{
    public class ControlCardHolderIdentificationElement : ChildElement
    {
        public string ControlBodyName { get; }
        public string ControlBodyAddress { get; }
        public string HolderSurname { get; }

        public string HolderFirstNames { get; }

        public string CardHolderPreferredLanguage { get; }

        public ControlCardHolderIdentificationElement(byte[] data) : base(data) {
            var strip = new byte[data.Length - 65];
            Array.Copy(data, 65, strip, 0, strip.Length);
            // Data and the local now point at the stripped copy, so offsets count from original
            // byte 65; reading up to stripped offset 146 needs at least 211 bytes in all.
            Data = data = strip;
            ControlBodyName = DddParser.GetString(data, 0, 36);
            ControlBodyAddress = DddParser.GetString(data, 36, 36);
            HolderSurname = DddParser.GetString(data, 72, 36);
            HolderFirstNames = DddParser.GetString(data, 108, 36);
            CardHolderPreferredLanguage = DddParser.GetString(data, 144, 2);
        }

        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("ControlCardHolderIdentification");
            writer.WriteElementString("controlBodyName", ControlBodyName);
            writer.WriteElementString("controlBodyAddress", ControlBodyAddress);
            writer.WriteStartElement("CardHolderName");
            writer.WriteElementString("holderSurname", HolderSurname);
            writer.WriteElementString("holderFirstNames", HolderFirstNames);
            // This closes CardHolderName and the final WriteEndElement closes
            // ControlCardHolderIdentification, so the language element must come between them.
            writer.WriteEndElement();
            writer.WriteElementString("cardHolderPreferredLanguage", CardHolderPreferredLanguage);
            writer.WriteEndElement();
        }
    }
}
