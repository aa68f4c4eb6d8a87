using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Данные сбоев
    /// </summary>
    public class VuFaultData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfVuFaults">Количество записей о сбоях</param>
        public VuFaultData(byte[] data, TachoBlockType blockType, byte noOfVuFaults) : base(data, blockType)
        {
            // Unlike events, faults are counted from the parsed list, and every record is kept
            // even if it fails its own check.
            for (var i = 0; i < noOfVuFaults; i++)
            {
                var bytes = new byte[VuFaultRecord.SizeOf];
                // Record i begins at i * 82; with 2 faults the block must hold at least 164 bytes.
                Array.Copy(data, i*VuFaultRecord.SizeOf, bytes, 0, VuFaultRecord.SizeOf);
                VuFaultRecords.Add(new VuFaultRecord(bytes, blockType));
            }
        }

        /// <summary>
        /// Количество записей о сбоях
        /// </summary>
        public int NoOfVuFaults { get { return VuFaultRecords.Count; } }

        public override bool Correct
        {
            get
            {
                // An empty list is treated as correct; otherwise every record must pass, and the
                // parallel check only reads properties so order does not matter.
                return NoOfVuFaults != 0 ? VuFaultRecords.AsParallel().All(r => r.Correct) : true;
            }
        }

        /// <summary>
        /// Записи о сбоях
        /// </summary>
        public List<VuFaultRecord> VuFaultRecords { get; } = new List<VuFaultRecord>();

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuFaultData");
            writer.WriteElementString("noOfVuFaults", VuFaultRecords.Count.ToString());
            foreach (VuFaultRecord record in VuFaultRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Запись данных о сбоях
    /// </summary>
    public class VuFaultRecord : TachoChildElement
    {
        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        public const int SizeOf = 82;

        /// <summary>
        /// Тип сбоя
        /// </summary>
        public byte FaultType { get; }

        /// <summary>
        /// Назначение записи о сбоях
        /// </summary>
        public byte FaultRecordPurpose { get; }

        /// <summary>
        /// Время начала сбоя
        /// </summary>
        public string FaultBeginTime { get; }

        /// <summary>
        /// Время окончания сбоя
        /// </summary>
        public string FaultEndTime { get; }

        /// <summary>
        /// Данные о карте в слоте водителя на начало сбоя
        /// </summary>
        public FullCardNumber CardNumberDriverSlotBegin { get; }
        /// <summary>
        /// Данные о карте в слоте второго водителя на начало сбоя
        /// </summary>
        public FullCardNumber CardNumberCodriverSlotBegin { get; }

        /// <summary>
        /// Данные о карте в слоте водителя на конец сбоя
        /// </summary>
        public FullCardNumber CardNumberDriverSlotEnd { get; }
        /// <summary>
        /// Данные о карте в слоте второго водителя на конец сбоя
        /// </summary>
        public FullCardNumber CardNumberCodriverSlotEnd { get; }

        /// <summary>
        /// DateTime-представление FaultBeginTime
        /// </summary>
        public DateTime DtFaultBeginTime
        {
            get
            {
                return StrToTime(FaultBeginTime);
            }
        }

        /// <summary>
        /// DateTime-представление FaultEndTime
        /// </summary>
        public DateTime DtFaultEndTime
        {
            get
            {
                return StrToTime(FaultEndTime);
            }
        }

        public override bool Correct
        {
            get
            {
                // A fault is correct only if all four card numbers and both times pass, which is
                // stricter than the check on events.
                return CardNumberCodriverSlotBegin.Correct && CardNumberCodriverSlotEnd.Correct && CardNumberDriverSlotBegin.Correct && CardNumberDriverSlotEnd.Correct &&
                    IsCorrectTime(DtFaultBeginTime) && IsCorrectTime(DtFaultEndTime);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuFaultRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Same layout as an event record but 82 bytes long, with no trailing similar-events
            // byte.
            FaultType = data[0];
            FaultRecordPurpose = data[1];
            FaultBeginTime = DddParser.GetStringTime(data, 2);
            FaultEndTime = DddParser.GetStringTime(data, 6);
            CardNumberDriverSlotBegin = new FullCardNumber(data, 10, blockType, "CardNumberDriverSlotBegin");
            CardNumberCodriverSlotBegin = new FullCardNumber(data, 28, blockType, "CardNumberCodriverSlotBegin");
            CardNumberDriverSlotEnd = new FullCardNumber(data, 46, blockType, "CardNumberDriverSlotEnd");
            CardNumberCodriverSlotEnd = new FullCardNumber(data, 64, blockType, "CardNumberCodriverSlotEnd");
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuFaultRecord");
            writer.WriteElementString("faultType", FaultType.ToString());
            writer.WriteElementString("faultRecordPurpose", FaultRecordPurpose.ToString());
            writer.WriteElementString("faultBeginTime", FaultBeginTime);
            writer.WriteElementString("faultEndTime", FaultEndTime);
            CardNumberDriverSlotBegin.Write(writer);
            CardNumberCodriverSlotBegin.Write(writer);
            CardNumberDriverSlotEnd.Write(writer);
            CardNumberCodriverSlotEnd.Write(writer);
            writer.WriteEndElement();
        }
    }
}
