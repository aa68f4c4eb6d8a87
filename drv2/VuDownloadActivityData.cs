using System.Xml;

namespace drv2
{
    /// <summary>
    /// Данные о скачивании
    /// </summary>
    public class VuDownloadActivityData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuDownloadActivityData(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout: time at 0-3, the card number starting at byte 4, and a 36-byte name at bytes
            // 22-57, so the card number takes the 18 bytes 4-21.
            DownloadingTime = DddParser.GetStringTime(data, 0);
            FullCardNumber = new FullCardNumber(data, 4, blockType);
            CompanyOrWorkshopName = DddParser.GetString(data, 22, 36);
        }

        /// <summary>
        /// Время скачивания
        /// </summary>
        public string DownloadingTime { get; }

        /// <summary>
        /// Данные о карте
        /// </summary>
        public FullCardNumber FullCardNumber { get; }

        /// <summary>
        /// Имя компании или мастерской, выполнявшей скачивание
        /// </summary>
        public string CompanyOrWorkshopName { get; }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuDownloadActivityData");
            writer.WriteElementString("downloadingTime", DownloadingTime);
            // The card number writes its own element, placed between the time and the name to keep
            // the field order of the source data.
            FullCardNumber.Write(writer);
            writer.WriteElementString("companyOrWorkshopName", CompanyOrWorkshopName);
            writer.WriteEndElement();
        }
    }
}
