/*
 * Decodes the fixed fields at the start of a card identification file and writes them, in the same
 * order, as one CardIdentification element. No field is checked, and each date becomes text
 * through DddParser.GetStringTime.
 */
using System.Xml;

namespace drv2
{
    /// <summary>
    /// The first 65 bytes of the card's identification file, which the holder elements skip:
    /// issuing state 0, card number 1-16, issuing authority 17-52, issue date 53, validity begin
    /// 57 and expiry date 61.
    /// </summary>
    public class CardIdentification : ChildElement
    {
        public byte CardIssuingMemberState { get; }
        public string CardNumber { get; }
        public string CardIssuingAuthorityName { get; }
        public string CardIssueDate { get; }
        public string CardValidityBegin { get; }
        public string CardExpiryDate { get; }

        public CardIdentification(byte[] data) : base(data)
        {
            // Written as its number, not as a state name.
            CardIssuingMemberState = data[0];
            // A card number starting with a printable byte is read whole; a leading byte below
            // 0x20 would be taken as a code page by GetString.
            CardNumber = DddParser.GetString(data, 1, 16);
            CardIssuingAuthorityName = DddParser.GetString(data, 17, 36);
            // Each date is 4 big-endian bytes of seconds: 00 00 00 3C gives 60 seconds past the
            // epoch, a time part of 00:01:00.
            CardIssueDate = DddParser.GetStringTime(data, 53);
            CardValidityBegin = DddParser.GetStringTime(data, 57);
            CardExpiryDate = DddParser.GetStringTime(data, 61);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardIdentification");
            writer.WriteElementString("cardIssuingMemberState", CardIssuingMemberState.ToString());
            writer.WriteElementString("cardNumber", CardNumber);
            writer.WriteElementString("cardIssuingAuthorityName", CardIssuingAuthorityName);
            writer.WriteElementString("cardIssueDate", CardIssueDate);
            writer.WriteElementString("cardValidityBegin", CardValidityBegin);
            writer.WriteElementString("cardExpiryDate", CardExpiryDate);
            writer.WriteEndElement();
        }
    }
}
