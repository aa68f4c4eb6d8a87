/*
 * Holds one time, read from offset 0 and kept as a string, and writes it as a bare TimeReal
 * element. DtTime converts it through StrToTime on each read.
 */
using System;
using System.Xml;

namespace drv2
{
    public class TimeReal : TachoChildElement
    {
        public string Time { get; }

        public DateTime DtTime
        {
            get { return StrToTime(Time); }
        }

        public TimeReal(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            Time = DddParser.GetStringTime(data, 0);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString("TimeReal", Time);
        }
    }
}
