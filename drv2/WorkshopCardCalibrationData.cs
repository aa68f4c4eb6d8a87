/*
 * Decodes a workshop card's calibration block: a header with a total count and a newest-record
 * pointer, followed by fixed-size calibration records. The constructor slices the records from
 * offset 3 and keeps only those whose Correct is true. Write emits the header values as read,
 * together with the kept records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о калибровках
    /// </summary>
    [DataContract]
    public class WorkshopCardCalibrationData : ChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        public WorkshopCardCalibrationData(byte[] data) : base(data)
        {
            // The header is a short at bytes 0-1 and a byte at 2; the records start right after
            // it, at offset 3.
            CalibrationTotalNumber = DddParser.GetInt16(data, 0);
            CalibrationPointerNewestRecord = data[2];

            // Reads every whole record, including one that ends exactly at the last byte.
            for (int i = 3; i + WorkshopCardCalibrationRecord.SizeOf <= data.Length; i += WorkshopCardCalibrationRecord.SizeOf)
            {
                // Each record gets its own copy, so its offsets start at 0. With a data length of
                // 3 + 2*SizeOf + 5, two records are read and the 5 trailing bytes are ignored.
                var bytes = new byte[WorkshopCardCalibrationRecord.SizeOf];
                Array.Copy(data, i, bytes, 0, WorkshopCardCalibrationRecord.SizeOf);
                var cal = new WorkshopCardCalibrationRecord(bytes);
                // Records that fail Correct are dropped without notice, so the list can be shorter
                // than CalibrationTotalNumber.
                if (cal.Correct)
                {
                    WorkshopCardCalibrationRecords.Add(cal);
                }
            }
        }

        /// <summary>
        /// Количество калибровок
        /// </summary>
        [DataMember]
        public short CalibrationTotalNumber { get; private set; }

        /// <summary>
        /// Указатель последней калибровки
        /// </summary>
        [DataMember]
        public byte CalibrationPointerNewestRecord { get; private set; }

        /// <summary>
        /// Записи о калибровках
        /// </summary>
        [DataMember]
        public List<WorkshopCardCalibrationRecord> WorkshopCardCalibrationRecords { get; private set; } = new List<WorkshopCardCalibrationRecord>();

        /// <summary>
        /// Writes CalibrationTotalNumber as read from the header rather than the list count, so the
        /// number in the XML can differ from the number of records written.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("WorkshopCardCalibrationData");
            writer.WriteElementString("calibrationTotalNumber", CalibrationTotalNumber.ToString());
            writer.WriteElementString("calibrationPointerNewestRecord", CalibrationPointerNewestRecord.ToString());
            writer.WriteStartElement("calibrationRecords");
            foreach (WorkshopCardCalibrationRecord record in WorkshopCardCalibrationRecords) record.Write(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
