using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о случаях превышения скорости
    /// </summary>
    public class VuOverSpeedingEventData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfVuOverSpeedingEvents">Количество записей о случаях превышения скорости</param>
        public VuOverSpeedingEventData(byte[] data, TachoBlockType blockType, byte noOfVuOverSpeedingEvents) : base(data, blockType)
        {
            // Record i starts at i * 31; every record is kept without a validity filter.
            for (int i = 0; i < noOfVuOverSpeedingEvents; i++)
            {
                var bytes = new byte[VuOverSpeedingEventRecord.SizeOf];
                Array.Copy(data, i*VuOverSpeedingEventRecord.SizeOf, bytes, 0, VuOverSpeedingEventRecord.SizeOf);
                VuOverSpeedingEventRecords.Add(new VuOverSpeedingEventRecord(bytes, blockType));
            }
        }

        /// <summary>
        /// Записи о случаях превышения скорости
        /// </summary>
        public List<VuOverSpeedingEventRecord> VuOverSpeedingEventRecords { get; } = new List<VuOverSpeedingEventRecord>();

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuOverSpeedingEventData");
            // The written count is the list size, which here always equals the count passed in
            // because nothing is filtered.
            writer.WriteElementString("noOfVuOverSpeedingEvents", VuOverSpeedingEventRecords.Count.ToString());
            foreach (VuOverSpeedingEventRecord record in VuOverSpeedingEventRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Записи о случаях превышения скорости
    /// </summary>
    public class VuOverSpeedingEventRecord : TachoChildElement
    {
        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        public const int SizeOf = 31;

        /// <summary>
        /// Максимальная в подтвержденный случай превышения скорости
        /// </summary>
        public byte MaxSpeedValue { get; }

        /// <summary>
        /// Средняя скорость в подтвержденный случай превышения скорости
        /// </summary>
        public byte AverageSpeedValue { get; }

        /// <summary>
        /// Время окончания последнего в серии случаев превышения скорости
        /// </summary>
        public string EventEndTime { get; }

        /// <summary>
        /// Время начала первого в серии случаев превышения скорости
        /// </summary>
        public string EventBeginTime { get; }

        /// <summary>
        /// Назначение записи о случаях превышения скорости
        /// </summary>
        public byte EventRecordPurpose { get; }

        /// <summary>
        /// Тип случая превышения скорости
        /// </summary>
        public byte EventType { get; }

        /// <summary>
        /// Информация о карте в слоте водителя на начало события
        /// </summary>
        public FullCardNumber CardNumberDriverSlotBegin { get; }

        /// <summary>
        /// Количество записей с аналогичными случаями превышения скорости
        /// </summary>
        public byte SimilarEventsNumber { get; }

        /// <summary>
        /// DateTime-представление EventEndTime
        /// </summary>
        public DateTime DtEventEndTime
        {
            get
            {
                return StrToTime(EventEndTime);
            }
        }

        /// <summary>
        /// DateTime-представление EventBeginTime
        /// </summary>
        public DateTime DtEventBeginTime
        {
            get
            {
                return StrToTime(EventBeginTime);
            }
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuOverSpeedingEventRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout of 31 bytes: type and purpose at 0-1, begin and end times at 2-9, maximum and
            // average speed as single bytes at 10 and 11, one 18-byte card number at 12-29 and the
            // similar-events count at 30.
            EventType = data[0];
            EventRecordPurpose = data[1];
            EventBeginTime = DddParser.GetStringTime(data, 2);
            EventEndTime = DddParser.GetStringTime(data, 6);
            // Speeds are raw bytes, so the range is 0-255 and no unit conversion is applied here.
            MaxSpeedValue = data[10];
            AverageSpeedValue = data[11];
            CardNumberDriverSlotBegin = new FullCardNumber(data, 12, blockType, "CardNumberDriverSlotBegin");
            SimilarEventsNumber = data[30];
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuOverSpeedingEventRecord");
            writer.WriteElementString("eventType", EventType.ToString());
            writer.WriteElementString("eventRecordPurpose", EventRecordPurpose.ToString());
            writer.WriteElementString("eventBeginTime", EventBeginTime);
            writer.WriteElementString("eventEndTime", EventEndTime);
            writer.WriteElementString("maxSpeedValue", MaxSpeedValue.ToString());
            writer.WriteElementString("averageSpeedValue", AverageSpeedValue.ToString());
            CardNumberDriverSlotBegin.Write(writer);
            writer.WriteElementString("similarEventsNumber", SimilarEventsNumber.ToString());
            writer.WriteEndElement();
        }

        public override bool Correct
        {
            get
            {
                // Only the two times decide correctness; the card number and speeds are not
                // checked.
                return IsCorrectTime(DtEventEndTime) && IsCorrectTime(DtEventBeginTime);
            }
        }
    }
}
