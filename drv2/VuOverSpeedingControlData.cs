using System.Xml;

namespace drv2
{
    /// <summary>
    /// Информация о контроле за превышением скорости
    /// </summary>
    public class VuOverSpeedingControlData : TachoChildElement
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuOverSpeedingControlData(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // Layout: two 4-byte times at 0-3 and 4-7, then a one-byte counter at 8, so the count
            // can be at most 255.
            LastOverspeedControlTime = DddParser.GetStringTime(data, 0);
            FirstOverspeedSince = DddParser.GetStringTime(data, 4);
            // Taken as a raw byte with no further conversion.
            NumberOfOverspeedSince = data[8];
        }

        /// <summary>
        /// Время последнего контроля за превышением скорости
        /// </summary>
        public string LastOverspeedControlTime { get; }

        /// <summary>
        /// Время первого случая с момента последнего контроля
        /// </summary>
        public string FirstOverspeedSince { get; }

        /// <summary>
        /// Число случаев превышения скорости с момента последнего контроля
        /// </summary>
        public byte NumberOfOverspeedSince { get; }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuOverSpeedingControlData");
            writer.WriteElementString("lastOverspeedControlTime", LastOverspeedControlTime);
            writer.WriteElementString("firstOverspeedSince", FirstOverspeedSince);
            writer.WriteElementString("numberOfOverspeedSince", NumberOfOverspeedSince.ToString());
            writer.WriteEndElement();
        }
    }
}
