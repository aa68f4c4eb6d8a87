using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Данные о местах за день
    /// </summary>
    public class VuPlaceDailyWorkPeriodData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfPlaceRecords">Количество записей о местах начала/конца дневного периода работы</param>
        public VuPlaceDailyWorkPeriodData(byte[] data, TachoBlockType blockType, short noOfPlaceRecords) : base(data, blockType)
        {
            // Record i starts at i * 28; records that fail their check are dropped, so the result
            // can hold fewer records than noOfPlaceRecords.
            for (var i = 0; i < noOfPlaceRecords; i++)
            {
                var bytes = new byte[VuPlaceDailyWorkPeriodRecord.SizeOf];
                Array.Copy(data, i * VuPlaceDailyWorkPeriodRecord.SizeOf, bytes, 0, VuPlaceDailyWorkPeriodRecord.SizeOf);
                var place = new VuPlaceDailyWorkPeriodRecord(bytes, blockType);
                // Filtering happens here, which is why NoOfPlaceRecords and the written count come
                // from the list rather than the argument.
                if (place.Correct) VuPlaceDailyWorkPeriodRecords.Add(place);
            }
        }

        /// <summary>
        /// Количество записей о местах начала/конца дневного периода работы
        /// </summary>
        public int NoOfPlaceRecords { get { return VuPlaceDailyWorkPeriodRecords.Count; } }

        /// <summary>
        /// Записи о местах начала/конца дневного периода работы
        /// </summary>
        public List<VuPlaceDailyWorkPeriodRecord> VuPlaceDailyWorkPeriodRecords { get; } = new List<VuPlaceDailyWorkPeriodRecord>();

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuPlaceDailyWorkPeriodData");
            writer.WriteElementString("noOfPlaceRecords", VuPlaceDailyWorkPeriodRecords.Count.ToString());
            foreach (VuPlaceDailyWorkPeriodRecord record in VuPlaceDailyWorkPeriodRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Запись о месте начала/конца дневного периода работы
    /// </summary>
    public class VuPlaceDailyWorkPeriodRecord : TachoChildElement
    {
        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        public const int SizeOf = 28;

        /// <summary>
        /// Номер карты
        /// </summary>
        public FullCardNumber CardNumber { get; }

        /// <summary>
        /// Время записи
        /// </summary>
        public string EntryTime { get; }

        /// <summary>
        /// Способ создания записи
        /// </summary>
        public byte EntryTypeDailyWorkPeriod { get; }

        /// <summary>
        /// Номер страны
        /// </summary>
        public byte DailyWorkPeriodCountry { get; }

        /// <summary>
        /// Номер региона
        /// </summary>
        public byte DailyWorkPeriodRegion { get; }
        
        /// <summary>
        /// Одометр транспортного средства
        /// </summary>
        public uint VehicleOdometerValue { get; }

        /// <summary>
        /// DateTime-представление EntryTime
        /// </summary>
        public DateTime DtEntryTime
        {
            get
            {
                return StrToTime(EntryTime);
            }
        }

        public override bool Correct
        {
            get
            {
                // A place record needs both a valid card number and a valid entry time to be kept.
                return CardNumber.Correct && IsCorrectTime(DtEntryTime);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuPlaceDailyWorkPeriodRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout of 28 bytes: card number at 0-17, entry time at 18-21, entry type, country
            // and region as single bytes at 22-24, and the odometer starting at 25 and filling the
            // last 3 bytes.
            CardNumber = new FullCardNumber(data, 0, blockType);
            EntryTime = DddParser.GetStringTime(data, 18);
            EntryTypeDailyWorkPeriod = data[22];
            DailyWorkPeriodCountry = data[23];
            DailyWorkPeriodRegion = data[24];
            VehicleOdometerValue = DddParser.GetOdometerValue(data, 25);
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("VuPlaceDailyWorkPeriodRecord");
            this.CardNumber.Write(writer);
            // Everything except the card number is nested under placeRecord, so consumers find
            // those fields one level deeper.
            writer.WriteStartElement("placeRecord");
            writer.WriteElementString("entryTime", this.EntryTime);
            writer.WriteElementString("entryTypeDailyWorkPeriod", this.EntryTypeDailyWorkPeriod.ToString());
            writer.WriteElementString("dailyWorkPeriodCountry", this.DailyWorkPeriodCountry.ToString());
            writer.WriteElementString("dailyWorkPeriodRegion", this.DailyWorkPeriodRegion.ToString());
            writer.WriteElementString("vehicleOdometerValue", this.VehicleOdometerValue.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
