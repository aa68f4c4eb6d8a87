using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// The driver activity file: pointers to the oldest and the newest daily record (2 bytes
    /// each, counted from the start of the cyclic buffer that follows them), then the buffer.
    /// Records may wrap round its end.
    /// </summary>
    public class CardDriverActivity : ChildElement
    {
        public List<CardActivityDailyRecord> ActivityDailyRecords { get; } = new List<CardActivityDailyRecord>();

        public CardDriverActivity(byte[] data) : base(data)
        {
            int oldest = (ushort)DddParser.GetInt16(data, 0), newest = (ushort)DddParser.GetInt16(data, 2), size = data.Length - 4;
            // From the oldest record forward by each record's length until the newest one; the
            // records walked together cannot be longer than the buffer.
            for (int pos = oldest, walked = 0; size > 0;)
            {
                var length = (ushort)DddParser.GetInt16(Cyclic(data, size, pos, 4), 2);
                walked += length;
                if (length < 12 || walked > size) break;
                var record = new CardActivityDailyRecord(Cyclic(data, size, pos, length));
                if (record.Correct) ActivityDailyRecords.Add(record);
                if (pos == newest) break;
                pos = (pos + length) % size;
            }
        }

        private static byte[] Cyclic(byte[] data, int size, int pos, int length)
        {
            var result = new byte[length];
            for (var i = 0; i < length; i++) result[i] = data[4 + (pos + i) % size];
            return result;
        }

        /// <summary>
        /// Only the records: the report classes read this element as an array of them.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("CardDriverActivity");
            foreach (var record in ActivityDailyRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Previous and own record length (2 each), the day (4), the daily presence counter (2 BCD
    /// bytes), the distance (2) and from 12 the activity changes, 2 bytes each.
    /// </summary>
    public class CardActivityDailyRecord : ChildElement
    {
        public string ActivityRecordDate { get; }
        public string ActivityDailyPresenceCounter { get; }
        public ushort ActivityDayDistance { get; }
        public List<ActivityChangeInfo> ActivityChangeInfos { get; } = new List<ActivityChangeInfo>();

        public DateTime DtActivityRecordDate
        {
            get { return StrToTime(ActivityRecordDate); }
        }

        public CardActivityDailyRecord(byte[] data) : base(data)
        {
            ActivityRecordDate = DddParser.GetStringTime(data, 4);
            ActivityDailyPresenceCounter = string.Format("{0:X2}{1:X2}", data[8], data[9]);
            ActivityDayDistance = (ushort)DddParser.GetInt16(data, 10);
            for (var i = 12; i + 2 <= data.Length; i += 2)
                ActivityChangeInfos.Add(new ActivityChangeInfo(new[] { data[i], data[i + 1] }));
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("ActivityDailyRecord");
            writer.WriteElementString("activityRecordDate", ActivityRecordDate);
            writer.WriteElementString("activityDailyPresenceCounter", ActivityDailyPresenceCounter);
            writer.WriteElementString("activityDayDistance", ActivityDayDistance.ToString());
            foreach (var info in ActivityChangeInfos) info.Write(writer);
            writer.WriteEndElement();
        }

        public override bool Correct => IsCorrectTime(DtActivityRecordDate);
    }
}
