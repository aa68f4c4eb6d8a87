/*
 * Abstract base for parsed elements: it keeps the raw bytes, requires an XML Write, and gives
 * subclasses time parsing and a year-range check for their Correct.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public abstract class ChildElement
    {
        protected byte[] Data;

        public abstract void Write(XmlWriter writer);

        protected ChildElement(byte[] data) {
            Data = data;
        }

        protected static DateTime StrToTime(string str) {
            DateTime time;
            // "05/03/2021 14:00:00" parses to a date in 2021; any other format returns
            // DateTime.MinValue, whose year 1 fails IsCorrectTime.
            return DateTime.TryParseExact(str,"dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,  DateTimeStyles.None, out time) ? 
                time : DateTime.MinValue;
        }
        protected static bool IsCorrectTime(DateTime time) {
            return time.Year > 2000 && time.Year < 2100;
        }

        public virtual bool Correct { get { return true; } }
    }
}
