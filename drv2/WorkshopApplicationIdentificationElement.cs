/*
 * Decodes a card's application identification header into eight counts and structure values and
 * writes them as XML. The constructor reads bytes 0 to 10 once into readonly fields, the
 * properties only return those fields, and Write emits each one in decimal. Unlike the VU classes
 * here, it derives from ChildElement and takes no block type.
 */
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о идентификаторе карты
    /// </summary>
    public class WorkshopApplicationIdentificationElement : ChildElement
    {
        /// <summary>
        /// Set only in the constructor; single-byte values are taken straight from the buffer, the
        /// short ones through DddParser.GetInt16.
        /// </summary>
        private readonly byte _typeOfTachographCardId;
        private readonly short _cardStructureVersion;
        private readonly byte _noOfEventsPerType;
        private readonly byte _noOfFaultsPerType;
        private readonly short _activityStructureLength;
        private readonly short _noOfCardVehicleRecords;
        private readonly byte _noOfCardPlaceRecords;
        private readonly byte _noOfCalibrationRecords;

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        public WorkshopApplicationIdentificationElement(byte[] data) : base(data)
        {
            // Layout is byte 0, two bytes at 1, bytes 3 and 4, two bytes at 5 and at 7, then bytes
            // 9 and 10. Reading data[10] throws IndexOutOfRangeException if the buffer is shorter
            // than 11 bytes.
            _typeOfTachographCardId = data[0];
            _cardStructureVersion = DddParser.GetInt16(data, 1);
            _noOfEventsPerType = data[3];
            _noOfFaultsPerType = data[4];
            // Offsets 5 and 7 follow the two single bytes at 3 and 4; shifting either read by one
            // byte would misalign every later field.
            _activityStructureLength = DddParser.GetInt16(data, 5);
            _noOfCardVehicleRecords = DddParser.GetInt16(data, 7);
            _noOfCardPlaceRecords = data[9];
            _noOfCalibrationRecords = data[10];
        }

        /// <summary>
        /// Тип идентификатора карты
        /// </summary>
        public byte TypeOfTachographCardId
        {
            get { return _typeOfTachographCardId; }
        }

        /// <summary>
        /// Версия структуры карты
        /// </summary>
        public short CardStructureVersion
        {
            get { return _cardStructureVersion; }
        }

        /// <summary>
        /// Количество записей о событиях каждого типа
        /// </summary>
        public byte NoOfEventsPerType
        {
            get { return _noOfEventsPerType; }
        }

        /// <summary>
        /// Количество записей о сбоях каждого типа
        /// </summary>
        public byte NoOfFaultsPerType
        {
            get { return _noOfFaultsPerType; }
        }

        /// <summary>
        /// Длина структуры активности
        /// </summary>
        public short ActivityStructureLength
        {
            get { return _activityStructureLength; }
        }

        /// <summary>
        /// Количество записей транспортных средств
        /// </summary>
        public short NoOfCardVehicleRecords
        {
            get { return _noOfCardVehicleRecords; }
        }

        /// <summary>
        /// Количество записей мест
        /// </summary>
        public byte NoOfCardPlaceRecords
        {
            get { return _noOfCardPlaceRecords; }
        }

        /// <summary>
        /// Количество записей калибровок
        /// </summary>
        public byte NoOfCalibrationRecords
        {
            get { return _noOfCalibrationRecords; }
        }

        /// <summary>
        /// запись в Xml
        /// </summary>
        /// <param name="writer">Writer</param>
        public override void Write(XmlWriter writer)
        {
            // The written element name differs from the class name, so renaming the class does not
            // change the XML and renaming the element does not change the class.
            writer.WriteStartElement("WorkshopCardApplicationIdentification");
            // Each value is written with the default ToString, so bytes appear as 0 to 255 and
            // shorts as signed decimals, for example -1 rather than 65535.
            writer.WriteElementString("typeOfTachographCardId", _typeOfTachographCardId.ToString());
            writer.WriteElementString("cardStructureVersion", _cardStructureVersion.ToString());
            writer.WriteElementString("noOfEventsPerType", _noOfEventsPerType.ToString());
            writer.WriteElementString("noOfFaultsPerType", _noOfFaultsPerType.ToString());
            writer.WriteElementString("activityStructureLength", _activityStructureLength.ToString());
            writer.WriteElementString("noOfCardVehicleRecords", _noOfCardVehicleRecords.ToString());
            writer.WriteElementString("noOfCardPlaceRecords", _noOfCardPlaceRecords.ToString());
            writer.WriteElementString("noOfCalibrationRecords", _noOfCalibrationRecords.ToString());
            writer.WriteEndElement();
        }
    }
}
