using System;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Данные с карты о диапазоне времени для скачивания
    /// </summary>
    public class VuDownloadablePeriod : TachoChildElement
    {
        /// <summary>
        /// Both bounds are stored as the formatted strings DddParser returns, so the XML carries
        /// them verbatim and the DateTime views convert on every read.
        /// </summary>
        private readonly string _minDownloadableTime;
        private readonly string _maxDownloadableTime;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="blockType">Тип контейнера данных</param>
        public VuDownloadablePeriod(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            // The two 4-byte time fields sit back to back: bytes 0-3 hold the lower bound and
            // bytes 4-7 the upper one, so the data must be at least 8 bytes long.
            _minDownloadableTime = DddParser.GetStringTime(data, 0);
            _maxDownloadableTime = DddParser.GetStringTime(data, 4);
        }

        /// <summary>
        /// minDownloadableTime – минимальное время, за которое доступны данные для скачивания
        /// </summary>
        public string MinDownloadableTime
        {
            get { return _minDownloadableTime; }
        }

        /// <summary>
        /// maxDownloadableTime – максимальное время, за которое доступны данные для скачивания
        /// </summary>
        public string MaxDownloadableTime
        {
            get { return _maxDownloadableTime; }
        }

        /// <summary>
        /// DateTime-представление MinDownloadableTime
        /// </summary>
        public DateTime DtMinDownloadableTime
        {
            get
            {
                // Parsed again on each access through StrToTime; nothing here caches the result.
                return StrToTime(MinDownloadableTime);
            }
        }

        /// <summary>
        /// DateTime-представление MaxDownloadableTime
        /// </summary>
        public DateTime DtMaxDownloadableTime
        {
            get
            {
                return StrToTime(MaxDownloadableTime);
            }
        }

        /// <summary>
        /// Запись данных в Xml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public override void Write(XmlWriter writer)
        {
            // Element names follow the field names of the download format, so consumers of the XML
            // depend on their exact spelling.
            writer.WriteStartElement("VuDownloadablePeriod");
            writer.WriteElementString("minDownloadableTime", _minDownloadableTime);
            writer.WriteElementString("maxDownloadableTime", _maxDownloadableTime);
            writer.WriteEndElement();
        }
    }
}
