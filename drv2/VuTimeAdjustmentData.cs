using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о корректировках времени
    /// </summary>
    public class VuTimeAdjustmentData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfVuTimeAdjRecords">Количество записей о корректировках</param>
        public VuTimeAdjustmentData(byte[] data, TachoBlockType blockType, byte noOfVuTimeAdjRecords) : base(data, blockType)
        {
            // Record i starts at i * 98; all records are kept, and Correct is only evaluated when
            // something asks for it.
            for (var i = 0; i < noOfVuTimeAdjRecords; i++)
            {
                var bytes = new byte[VuTimeAdjustmentRecord.SizeOf];
                Array.Copy(data, i*VuTimeAdjustmentRecord.SizeOf, bytes, 0, VuTimeAdjustmentRecord.SizeOf);
                VuTimeAdjustmentRecords.Add(new VuTimeAdjustmentRecord(bytes, blockType));
            }
        }

        /// <summary>
        /// Записи о корректировках
        /// </summary>
        public List<VuTimeAdjustmentRecord> VuTimeAdjustmentRecords { get; } = new List<VuTimeAdjustmentRecord>();

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuTimeAdjustmentData");
            writer.WriteElementString("noOfVuTimeAdjRecords", VuTimeAdjustmentRecords.Count.ToString());
            foreach (VuTimeAdjustmentRecord record in VuTimeAdjustmentRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }


    /// <summary>
    /// Информация о корректировке времени
    /// </summary>
    public class VuTimeAdjustmentRecord : TachoChildElement
    {
        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        public const int SizeOf = 98;

        /// <summary>
        /// Прежнее показание на VU
        /// </summary>
        public string OldTimeValue { get; }

        /// <summary>
        /// Новое показание на VU
        /// </summary>
        public string NewTimeValue { get; }

        /// <summary>
        /// Название мастерской
        /// </summary>
        public string WorkshopName { get; }

        /// <summary>
        /// Адрес мастерской
        /// </summary>
        public string WorkshopAddress { get; }

        /// <summary>
        /// Данные о карте
        /// </summary>
        public FullCardNumber WorkshopCardNumber { get; }

        /// <summary>
        /// DateTime-представление OldTimeValue
        /// </summary>
        public DateTime DtOldTimeValue
        {
            get
            {
                return StrToTime(OldTimeValue);
            }
        }

        /// <summary>
        /// DateTime-представление NewTimeValue
        /// </summary>
        public DateTime DtNewTimeValue
        {
            get
            {
                return StrToTime(NewTimeValue);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuTimeAdjustmentRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout of 98 bytes: old and new time at 0-3 and 4-7, workshop name at 8-43, address
            // at 44-79 and the 18-byte workshop card number at 80-97.
            OldTimeValue = DddParser.GetStringTime(data, 0);
            NewTimeValue = DddParser.GetStringTime(data, 4);
            WorkshopName = DddParser.GetString(data, 8, 36);
            WorkshopAddress = DddParser.GetString(data, 44, 36);
            WorkshopCardNumber = new FullCardNumber(data, 80, blockType, "workshopCardNumber");
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuTimeAdjustmentRecord");
            writer.WriteElementString("oldTimeValue", OldTimeValue);
            writer.WriteElementString("newTimeValue", NewTimeValue);
            writer.WriteElementString("workshopName", WorkshopName);
            writer.WriteElementString("workshopAddress", WorkshopAddress);
            WorkshopCardNumber.Write(writer);
            writer.WriteEndElement();
        }

        public override bool Correct
        {
            get
            {
                // Only the new time is checked; the old value may be out of range and the record
                // still counts as correct.
                return IsCorrectTime(DtNewTimeValue);
            }
        }
    }
}
