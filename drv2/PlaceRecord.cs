/*
 * Decodes one place record from fixed offsets: an entry time, three single-byte codes and an
 * odometer value. It writes them as a PlaceRecord XML element. The time is kept as the string
 * GetStringTime returns. DtEntryTime converts it through StrToTime on every read, and Correct
 * depends on that conversion through IsCorrectTime.
 */
using System;
using System.Xml;

namespace drv2
{
    public class PlaceRecord : ChildElement
    {
        private readonly string _entryTime;
        private readonly byte _entryTypeDailyWorkPeriod;
        private readonly byte _dailyWorkPeriodCountry;
        private readonly byte _dailyWorkPeriodRegion;
        private readonly uint _vehicleOdometerValue;

        public PlaceRecord(byte[] data) : base(data)
        {
            // The entry time takes offsets 0 to 3, since the next field sits at offset 4. The
            // odometer read at offset 7 follows the three code bytes at 4, 5 and 6.
            _entryTime = DddParser.GetStringTime(data, 0);
            _entryTypeDailyWorkPeriod = data[4];
            _dailyWorkPeriodCountry = data[5];
            _dailyWorkPeriodRegion = data[6];
            _vehicleOdometerValue = DddParser.GetOdometerValue(data, 7);
        }

        public string EntryTime
        {
            get { return _entryTime; }
        }

        public byte EntryTypeDailyWorkPeriod
        {
            get { return _entryTypeDailyWorkPeriod; }
        }

        public byte DailyWorkPeriodCountry
        {
            get { return _dailyWorkPeriodCountry; }
        }

        public byte DailyWorkPeriodRegion
        {
            get { return _dailyWorkPeriodRegion; }
        }

        public uint VehicleOdometerValue
        {
            get { return _vehicleOdometerValue; }
        }

        public DateTime DtEntryTime
        {
            get { return StrToTime(EntryTime); }
        }

        /// <summary>
        /// Only the stored string and byte values are written, so Write never calls StrToTime.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PlaceRecord");
            writer.WriteElementString("entryTime", _entryTime);
            writer.WriteElementString("entryTypeDailyWorkPeriod", _entryTypeDailyWorkPeriod.ToString());
            writer.WriteElementString("dailyWorkPeriodCountry", _dailyWorkPeriodCountry.ToString());
            writer.WriteElementString("dailyWorkPeriodRegion", _dailyWorkPeriodRegion.ToString());
            writer.WriteElementString("vehicleOdometerValue", _vehicleOdometerValue.ToString());
            writer.WriteEndElement();
        }

        public override bool Correct
        {
            get { return IsCorrectTime(DtEntryTime); }
        }
    }
}
