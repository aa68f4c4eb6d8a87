/*
 * Reads an 18-byte card identity from a caller-given offset: a type byte, an issuing state byte
 * and a 16-byte number. It writes them as XML under an element name the caller can choose. Correct
 * is computed on each read by IsCardNumberCorrect rather than stored.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class FullCardNumber : TachoChildElement
    {
        private readonly string _name;

        [DataMember] public byte CardType { get; private set; }
        [DataMember] public byte CardIssuingMemberState { get; private set; }
        [DataMember] public string CardNumber { get; private set; }

        public FullCardNumber(byte[] data, int index, TachoBlockType blockType)
            : base(data, blockType)
        {
            CardType = data[index];
            CardIssuingMemberState = data[index + 1];
            CardNumber = DddParser.GetString(data, index + 2, 16);
            _name = "FullCardNumber";
        }

        /// <summary>
        /// Chains to the first constructor, which sets the default name, then replaces that name so
        /// the same layout can be written under another element.
        /// </summary>
        public FullCardNumber(byte[] data, int index, TachoBlockType blockType, string name)
            : this(data, index, blockType)
        {
            _name = name;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(_name);
            writer.WriteElementString("cardType", CardType.ToString());
            writer.WriteElementString("cardIssuingMemberState", CardIssuingMemberState.ToString());
            writer.WriteElementString("cardNumber", CardNumber);
            writer.WriteEndElement();
        }

        private bool IsCardNumberCorrect()
        {
            long result;
            // && binds tighter than ||, so this is true only when CardType is below 4 and one of
            // two cases holds. Either the number has 16 characters and its text after the first
            // three parses as a long, or the number is empty and CardType is 0. The length test
            // runs first, so Remove never sees a short string.
            return CardType < 4 && (CardNumber.Length == 16 && long.TryParse(CardNumber.Remove(0, 3), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                 || CardNumber == string.Empty && CardType == 0);
        }

        public override bool Correct
        {
            get { return IsCardNumberCorrect(); }
        }
    }
}
