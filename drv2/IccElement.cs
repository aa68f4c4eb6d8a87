/*
 * Decodes a fixed-layout chip identification record and writes it back out as XML. The constructor
 * reads every field straight from the byte array at fixed offsets and stores the results in
 * get-only properties. Write then only reads those properties, so it depends on the constructor
 * having run to completion.
 */
using System;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Fixed-layout chip record of at least 25 bytes.
    /// </summary>
    public class IccElement : ChildElement
    {
        public int ClockStop { get; }
        public uint SerialNumber { get; }
        public int Year { get; }
        public byte Month { get; }
        public byte Type { get; }
        public byte ManufacturerCode { get; }
        public string CardApprovalNumber { get; }
        public string CardPersonaliserId { get; }
        public string EmbedderIcAssemblerId { get; }
        public string IcIdentifier { get; }

        /// <summary>
        /// Offsets run from 0 to 24 with no gaps: a clock-stop byte, a 4-byte serial number, month,
        /// year, type and manufacturer code, then strings of 8, 1, 5 and 2 bytes. The direct
        /// indexing alone needs at least 9 bytes.
        /// </summary>
        public IccElement(byte[] data)
            : base(data)
        {
            // The byte is widened to int, so it holds the raw value from 0 to 255 with no bit
            // decoding.
            ClockStop = data[0];
            // Big-endian, like the DddParser readers used elsewhere.
            SerialNumber = (uint)(data[1] << 24 | data[2] << 16 | data[3] << 8 | data[4]);
            // monthYear is two BCD bytes, the month then the year's last two digits, so 03 24 gives
            // March 2024; years before 2000 cannot be expressed.
            Year = (data[6] >> 4) * 10 + (data[6] & 0x0F) + 2000;
            Month = (byte)((data[5] >> 4) * 10 + (data[5] & 0x0F));
            Type = data[7];
            ManufacturerCode = data[8];
            CardApprovalNumber = DddParser.GetString(data, 9, 8);
            CardPersonaliserId = DddParser.GetString(data, 17, 1);
            EmbedderIcAssemblerId = DddParser.GetString(data, 18, 5);
            IcIdentifier = DddParser.GetString(data, 23, 2);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardIccIdentification");
            writer.WriteElementString("clockStop", ClockStop.ToString());
            // Only serialNumber, year, month, type and manufacturerCode are nested under
            // ExtendedSerialNumber. Year is written as the full number, e.g. 2024 rather than 24.
            writer.WriteStartElement("ExtendedSerialNumber");
            writer.WriteElementString("serialNumber", SerialNumber.ToString());
            writer.WriteElementString("year", Year.ToString());
            writer.WriteElementString("month", Month.ToString());
            writer.WriteElementString("type", Type.ToString());
            writer.WriteElementString("manufacturerCode", ManufacturerCode.ToString());
            writer.WriteEndElement();
            // These four strings come after the nested element is closed, so they sit directly
            // under CardIccIdentification.
            writer.WriteElementString("cardApprovalNumber", CardApprovalNumber);
            writer.WriteElementString("cardPersonaliserID", CardPersonaliserId);
            writer.WriteElementString("embedderIcAssemblerId", EmbedderIcAssemblerId);
            writer.WriteElementString("icIdentifier", IcIdentifier);
            writer.WriteEndElement();
        }
    }
}
