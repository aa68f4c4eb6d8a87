using System.Xml;

namespace drv2
{
    /// <summary>
    /// One activity change, 2 bytes 'scpaattttttttttt'B: slot (0 driver, 1 co-driver), crew,
    /// card not inserted, activity (0 rest, 1 availability, 2 work, 3 driving) and the minute of
    /// the day it starts.
    /// </summary>
    public class ActivityChangeInfo : ChildElement
    {
        public int Slot { get; }
        public int Crew { get; }
        public int Inserted { get; }
        public int Activity { get; }
        public string Time { get; }

        /// <summary>
        /// Card records write "activityChangeInfo", vehicle unit days "ActivityChangeInfo".
        /// </summary>
        protected string Name { get; set; }

        public ActivityChangeInfo(byte[] data) : base(data)
        {
            var value = (ushort)DddParser.GetInt16(data, 0);
            Slot = value >> 15;
            Crew = value >> 14 & 1;
            Inserted = 1 - (value >> 13 & 1);
            Activity = value >> 11 & 3;
            Time = string.Format("{0:D2}:{1:D2}", (value & 0x7FF) / 60, (value & 0x7FF) % 60);
            Name = "activityChangeInfo";
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteElementString("Time", Time);
            writer.WriteElementString("Slot", Slot.ToString());
            writer.WriteElementString("Activity", Activity.ToString());
            writer.WriteElementString("Inserted", Inserted.ToString());
            writer.WriteElementString("Crew", Crew.ToString());
            writer.WriteEndElement();
        }
    }

    public class ActivityChangeInfoDevice : ActivityChangeInfo
    {
        public ActivityChangeInfoDevice(byte[] data) : base(data)
        {
            Name = "ActivityChangeInfo";
        }
    }
}
