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

        public IccElement(byte[] data)
            : base(data)
        {
            ClockStop = data[0];
            // Read with BitConverter, so byte order follows the machine, unlike the DddParser
            // readers used elsewhere.
            SerialNumber = BitConverter.ToUInt32(data, 1);
            // One byte holds the year offset from 2000, so 24 gives 2024; years before 2000 cannot
            // be expressed.
            Year = data[5] + 2000;
            Month = data[6];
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
            writer.WriteStartElement("ExtendedSerialNumber");
            writer.WriteElementString("serialNumber", SerialNumber.ToString());
            writer.WriteElementString("year", Year.ToString());
            writer.WriteElementString("month", Month.ToString());
            writer.WriteElementString("type", Type.ToString());
            writer.WriteElementString("manufacturerCode", ManufacturerCode.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("cardApprovalNumber", CardApprovalNumber);
            writer.WriteElementString("cardPersonaliserID", CardPersonaliserId);
            writer.WriteElementString("embedderIcAssemblerId", EmbedderIcAssemblerId);
            writer.WriteElementString("icIdentifier", IcIdentifier);
            writer.WriteEndElement();
        }
    }
}
