/*
 * Reads a begin time and the 60 speed bytes after it, and keeps the speeds as one comma-separated
 * string. Write emits both inside one speed block element. Correct checks the begin time through
 * IsCorrectTime, converting it with StrToTime on each read.
 */
using System;
using System.Text;
using System.Xml;

namespace drv2
{
    public class VuDetailedSpeedBlock : TachoChildElement
    {
        public string SpeedBlockBeginDate { get; }
        public string SpeedsPerSecond { get; }

        public DateTime DtSpeedBlockBeginDate
        {
            get { return StrToTime(SpeedBlockBeginDate); }
        }
        public VuDetailedSpeedBlock(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            SpeedBlockBeginDate = DddParser.GetStringTime(data, 0);
            var speedSb = new StringBuilder(60);
            // Bytes 4 to 63 are appended as decimal numbers separated by ", ", with no separator
            // after the last, giving text such as "0, 12, 13, ...". Data shorter than 64 bytes
            // throws IndexOutOfRangeException.
            for (int i = 4; i < 64; i++)
            {
                speedSb.Append(data[i]);
                if (i != 63)
                    speedSb.Append(", ");
            }
            SpeedsPerSecond = speedSb.ToString();
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuDeatailedSpeedBlock");
            writer.WriteElementString("speedBlockBeginDate", SpeedBlockBeginDate);
            writer.WriteElementString("speedsPerSecond", SpeedsPerSecond);
            writer.WriteEndElement();
        }

        public override bool Correct
        {
            get { return IsCorrectTime(DtSpeedBlockBeginDate); }
        }
    }
}
