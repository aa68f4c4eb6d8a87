/*
 * Decodes a fixed-layout vehicle unit identification record into strings and writes them back out
 * as XML. The constructor reads each field from a fixed offset, text through DddParser.GetString
 * and times through DddParser.GetStringTime, so the buffer must reach at least byte 115. Correct
 * judges the record by the software version alone, and Write nests the version and installation
 * date under one child element.
 */
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о VU
    /// </summary>
    public class VuIdentification : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuIdentification(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            VuManufacturerName = DddParser.GetString(data, 0, 36);
            VuManufacturerAddress = DddParser.GetString(data, 36, 36);
            VuPartNumber = DddParser.GetString(data, 72, 16);
            // The serial number is read as an unsigned integer at offset 88 (the next field starts
            // at 96) and formatted as uppercase hex with no leading zeros. The loop below
            // left-pads it to 16 digits, so 0x1A2B becomes 0000000000001A2B.
            VuSerialNumber = DddParser.GetUlong(data, 88).ToString("X");
            while (VuSerialNumber.Length < 16) VuSerialNumber = "0" + VuSerialNumber;
            VuSoftwareVersion = DddParser.GetString(data, 96, 4);
            VuSoftInstallationDate = DddParser.GetStringTime(data, 100);
            VuManufacturingDate = DddParser.GetStringTime(data, 104);
            VuApprovalNumber = DddParser.GetString(data, 108, 8);
        }

        /// <summary>
        /// Имя производителя
        /// </summary>
        public string VuManufacturerName { get; }

        /// <summary>
        /// Адрес производителя
        /// </summary>
        public string VuManufacturerAddress { get; }

        /// <summary>
        /// Номер устройства
        /// </summary>
        public string VuPartNumber { get; }

        /// <summary>
        /// Серийный номер
        /// </summary>
        public string VuSerialNumber { get; }

        /// <summary>
        /// Версия ПО
        /// </summary>
        public string VuSoftwareVersion { get; }

        /// <summary>
        /// Дата установки ПО
        /// </summary>
        public string VuSoftInstallationDate { get; }

        /// <summary>
        /// Дата производства
        /// </summary>
        public string VuManufacturingDate { get; }

        /// <summary>
        /// Номер сертификата
        /// </summary>
        public string VuApprovalNumber { get; }

        /// <summary>
        /// True only when VuSoftwareVersion parses as an int, for example "0123"; the names, dates
        /// and serial number are not checked.
        /// </summary>
        public override bool Correct
        {
            get
            {
                int softVer;
                return int.TryParse(VuSoftwareVersion, out softVer);
            }
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuIdentification");
            writer.WriteElementString("vuManufacturerName", VuManufacturerName);
            writer.WriteElementString("vuManufacturerAddress", VuManufacturerAddress);
            writer.WriteElementString("vuPartNumber", VuPartNumber);
            writer.WriteElementString("vuSerialNumber", VuSerialNumber);
            // Version and installation date are grouped under vuSoftwareIdentification; the next
            // WriteEndElement closes only that group, and the last one closes VuIdentification.
            writer.WriteStartElement("vuSoftwareIdentification");
            writer.WriteElementString("vuSoftwareVersion", VuSoftwareVersion);
            writer.WriteElementString("vuSoftInstallationDate", VuSoftInstallationDate);
            writer.WriteEndElement();
            writer.WriteElementString("vuManufacturingDate", VuManufacturingDate);
            writer.WriteElementString("vuApprovalNumber", VuApprovalNumber);
            writer.WriteEndElement();
        }
    }
}
