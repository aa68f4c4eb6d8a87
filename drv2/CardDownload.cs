using System;
using System.Globalization;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// The card's last download (a 4-byte time), written as lastCardDownload in the sortable
    /// ISO 8601 form, which its readers' DateTime.Parse takes in any culture.
    /// </summary>
    public class CardDownload : TachoChildElement
    {
        public DateTime Time { get; }

        public CardDownload(byte[] data) : base(data, TachoBlockType.Unknown)
        {
            Time = new TimeReal(data, TachoBlockType.Unknown).DtTime;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString("lastCardDownload", Time.ToString("s", CultureInfo.InvariantCulture));
        }
    }
}
