using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Специфические события/состояния
    /// </summary>
    public class VuSpecificConditionData : TachoChildElement
    {
        /// <summary>
        /// Количество записей о нестандартных ситуациях
        /// </summary>
        public int NoOfSpecificConditionRecords 
        { 
            get 
            { 
                // Counted from the list, which holds only records that passed their check, so it
                // can be lower than the constructor argument.
                return SpecificConditionRecords.Count; 
            } 
        }

        /// <summary>
        /// Записи о нестандартных ситуациях
        /// </summary>
        public List<SpecificConditionRecord> SpecificConditionRecords { get; } = new List<SpecificConditionRecord>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        /// <param name="noOfSpecificConditionRecords">Количество записей о нестандартных ситуациях</param>
        public VuSpecificConditionData(byte[] data, TachoBlockType blockType, short noOfSpecificConditionRecords) : base(data, blockType)
        {
            for (int i = 0; i < noOfSpecificConditionRecords; i++)
            {
                byte[] bytes = new byte[SpecificConditionRecord.SizeOf];
                // Record i starts at i * SpecificConditionRecord.SizeOf, and the block must hold
                // the full count of records even if some are later dropped.
                Array.Copy(data, i*SpecificConditionRecord.SizeOf, bytes, 0, SpecificConditionRecord.SizeOf);
                var condition = new SpecificConditionRecord(bytes, blockType);
                // Invalid conditions are dropped, so the written count can be lower than the count
                // in the source data.
                if (condition.Correct) SpecificConditionRecords.Add(condition);
            }
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuSpecificConditionData");
            writer.WriteElementString("noOfSpecificConditionRecords", SpecificConditionRecords.Count.ToString());
            foreach (SpecificConditionRecord record in SpecificConditionRecords) record.Write(writer);
            writer.WriteEndElement();
        }
    }
}
