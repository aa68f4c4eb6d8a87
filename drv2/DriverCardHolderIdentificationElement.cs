/*
 * Parses a card holder block into surname, first names, birth date and preferred language, then
 * writes them as nested XML. The constructor first drops the leading 65 bytes and stores the
 * remainder as Data, so every later offset counts from that cut.
 */
using System;
using System.Text;
using System.Xml;

namespace drv2
{
    public class DriverCardHolderIdentificationElement : ChildElement
    {
        public string HolderSurname { get; }
        public string HolderFirstNames { get; }
        public string CardHolderBirthDate { get; }
        public string CardHolderPreferredLanguage { get; }

        public DriverCardHolderIdentificationElement(byte[] data)
            : base(data)
        {
            // A data array shorter than 65 bytes gives a negative length here, so the constructor
            // throws before any property is set.
            byte[] holderData = new byte[data.Length - 65];
            Array.Copy(data, 65, holderData, 0, holderData.Length);
            data = Data = holderData;
            HolderSurname = DddParser.GetString(data, 0, 36);
            HolderFirstNames = DddParser.GetString(data, 36, 36);
            try
            {
                // The four date bytes become eight hex digits and are accepted only if that text
                // parses as a decimal int, which needs every nibble to be 0–9. Bytes 0x19 0x85
                // 0x12 0x31 give "19851231" and pass. A nibble from A to F fails the parse and
                // leaves CardHolderBirthDate null.
                StringBuilder dateDigits = new StringBuilder();
                for (int i = 0; i < 4; i++)
                {
                    dateDigits.Append(string.Format("{0:X2}", data[72 + i]));
                }
                int dateNumber;
                if (int.TryParse(dateDigits.ToString(), out dateNumber))
                    CardHolderBirthDate = DddParser.GetStringDate(data, 72);
            }
            catch (Exception)
            {
                // Any exception from reading or formatting the date, such as too few bytes after
                // the cut, falls back to this fixed date.
                CardHolderBirthDate = "01/01/1970";
            }

            CardHolderPreferredLanguage = DddParser.GetString(data, 76, 2);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DriverCardHolderIdentification");
            writer.WriteStartElement("CardHolderName");
            writer.WriteElementString("holderSurname", HolderSurname);
            writer.WriteElementString("holderFirstNames", HolderFirstNames);
            writer.WriteEndElement();
            writer.WriteElementString("cardHolderBirthDate", CardHolderBirthDate);
            writer.WriteElementString("cardHolderPreferredLanguage", CardHolderPreferredLanguage);
            writer.WriteEndElement();
        }
    }
}
