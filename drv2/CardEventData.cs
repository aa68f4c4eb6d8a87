using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// The 24-byte event records of the file, six event types one after another, in one element
    /// (CardDataReport.CorrectXml merges into the first); unused records are left out.
    /// </summary>
    public class CardEventData : ChildElement
    {
        public List<CardEventRecord> CardEventRecords { get; } = new List<CardEventRecord>();

        public CardEventData(byte[] data) : base(data)
        {
            for (var i = 0; i + 24 <= data.Length; i += 24)
            {
                var bytes = new byte[24];
                Array.Copy(data, i, bytes, 0, 24);
                var record = new CardEventRecord(bytes);
                if (record.Correct) CardEventRecords.Add(record);
            }
        }

        /// <summary>
        /// Only the records: the report classes read this element as an array of them.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardEventData");
            foreach (var record in CardEventRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Type 0, begin 1-4, end 5-8, vehicle registration 9-23.
    /// </summary>
    public class CardEventRecord : ChildElement
    {
        public byte EventType { get; }
        public string EventBeginTime { get; }
        public string EventEndTime { get; }
        public VehicleRegistrationIdentification EventVehicleRegistration { get; }

        public CardEventRecord(byte[] data) : base(data)
        {
            EventType = data[0];
            EventBeginTime = DddParser.GetStringTime(data, 1);
            EventEndTime = DddParser.GetStringTime(data, 5);
            EventVehicleRegistration = new VehicleRegistrationIdentification(data, 9, TachoBlockType.Unknown);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardEventRecord");
            writer.WriteElementString("eventType", EventType.ToString());
            writer.WriteElementString("eventBeginTime", EventBeginTime);
            writer.WriteElementString("eventEndTime", EventEndTime);
            EventVehicleRegistration.Write(writer);
            writer.WriteEndElement();
        }

        public override bool Correct => IsCorrectTime(StrToTime(EventBeginTime));
    }
}
