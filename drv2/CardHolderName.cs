/*
 * Reads a card holder's surname and first names from two 36-byte fields that follow each other
 * from a caller-given index, and writes them in that order as one CardHolderName element.
 */
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Surname and first names, 36 bytes each, from the index.
    /// </summary>
    public class CardHolderName : TachoChildElement
    {
        public string HolderSurname { get; }
        public string HolderFirstNames { get; }

        public CardHolderName(byte[] data, int index, TachoBlockType blockType) : base(data, blockType)
        {
            HolderSurname = DddParser.GetString(data, index, 36);
            // The first names start right after the surname, so 72 bytes from index must exist;
            // GetString may take each field's first byte as a code page.
            HolderFirstNames = DddParser.GetString(data, index + 36, 36);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardHolderName");
            writer.WriteElementString("holderSurname", HolderSurname);
            writer.WriteElementString("holderFirstNames", HolderFirstNames);
            writer.WriteEndElement();
        }
    }
}
