using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Данные о событиях VU
    /// </summary>
    public class VuEventData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfVuEvents">Количество записей о событиях</param>
        public VuEventData(byte[] data, TachoBlockType blockType, byte noOfVuEvents) : base(data, blockType)
        {
            // The count is kept as the caller passed it, while Write emits the number of records
            // actually parsed; both match because every record is added without filtering.
            NoOfVuEvents = noOfVuEvents;
            for (int i = 0; i < noOfVuEvents; i++)
            {
                // Records are fixed-size slices: record i starts at i * 83, so 3 events need at
                // least 249 bytes or Array.Copy throws.
                var bytes = new byte[VuEventRecord.SizeOf];
                Array.Copy(data, i*VuEventRecord.SizeOf, bytes, 0, VuEventRecord.SizeOf);
                // Each record gets its own copy, so its offsets start at zero regardless of its
                // position in the block.
                VuEventRecords.Add(new VuEventRecord(bytes, blockType));
            }
        }
        /// <summary>
        /// Количество событий
        /// </summary>
        public byte NoOfVuEvents { get; }

        /// <summary>
        /// Список записей о событиях
        /// </summary>
        public List<VuEventRecord> VuEventRecords { get; } = new List<VuEventRecord>();

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuEventData");
            // The count comes from the list, not from NoOfVuEvents, so the written number always
            // equals the number of records that follow.
            writer.WriteElementString("noOfVuEvents", VuEventRecords.Count.ToString());
            foreach (VuEventRecord record in VuEventRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Запись о событии
    /// </summary>
    public class VuEventRecord : TachoChildElement
    {
        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        public const int SizeOf = 83;

        /// <summary>
        /// Количество событий каждого типа
        /// </summary>
        public byte SimilarEventsNumber { get; }

        /// <summary>
        /// Тип события
        /// </summary>
        public byte EventType { get; }

        /// <summary>
        /// Назначение записи события
        /// </summary>
        public byte EventRecordPurpose { get; }

        /// <summary>
        /// Время начала события
        /// </summary>
        public string EventBeginTime { get; }

        /// <summary>
        /// Время окончания события
        /// </summary>
        public string EventEndTime { get; }

        /// <summary>
        /// Данные о карте в слоте водителя на начало события
        /// </summary>
        public FullCardNumber CardNumberDriverSlotBegin { get; }
        /// <summary>
        /// Данные о карте в слоте второго водителя на начало события
        /// </summary>
        public FullCardNumber CardNumberCodriverSlotBegin { get; }

        /// <summary>
        /// Данные о карте в слоте водителя на конец события
        /// </summary>
        public FullCardNumber CardNumberDriverSlotEnd { get; }
        /// <summary>
        /// Данные о карте в слоте второго водителя на конец события
        /// </summary>
        public FullCardNumber CardNumberCodriverSlotEnd { get; }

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
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuEventRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout of 83 bytes: type and purpose at 0-1, two 4-byte times at 2-9, four 18-byte
            // card numbers at 10, 28, 46 and 64, and the similar-events count in the last byte,
            // 82.
            EventType = data[0];
            EventRecordPurpose = data[1];
            EventBeginTime = DddParser.GetStringTime(data, 2);
            EventEndTime = DddParser.GetStringTime(data, 6);
            CardNumberDriverSlotBegin = new FullCardNumber(data, 10, blockType, "CardNumberDriverSlotBegin");
            CardNumberCodriverSlotBegin = new FullCardNumber(data, 28, blockType, "CardNumberCodriverSlotBegin");
            CardNumberDriverSlotEnd = new FullCardNumber(data, 46, blockType, "CardNumberDriverSlotEnd");
            CardNumberCodriverSlotEnd = new FullCardNumber(data, 64, blockType, "CardNumberCodriverSlotEnd");
            SimilarEventsNumber = data[82];
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuEventRecord");
            writer.WriteElementString("eventType", EventType.ToString());
            writer.WriteElementString("eventRecordPurpose", EventRecordPurpose.ToString());
            writer.WriteElementString("eventBeginTime", EventBeginTime);
            writer.WriteElementString("eventEndTime", EventEndTime);
            CardNumberDriverSlotBegin.Write(writer);
            CardNumberCodriverSlotBegin.Write(writer);
            CardNumberDriverSlotEnd.Write(writer);
            CardNumberCodriverSlotEnd.Write(writer);
            writer.WriteElementString("similarEventsNumber", SimilarEventsNumber.ToString());
            writer.WriteEndElement();
        }

        public override bool Correct
        {
            get
            {
                // Only the two times are checked; the card numbers play no part in whether the
                // event counts as correct.
                return IsCorrectTime(DtEventBeginTime) && IsCorrectTime(DtEventEndTime);
            }
        }
    }
}
