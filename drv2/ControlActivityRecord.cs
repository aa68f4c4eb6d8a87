/*
 * Turns one control activity record from a byte array into a type byte, a card number and three
 * times, each time held both as the raw string and as a parsed DateTime. Write emits the strings
 * as one ControlActivityRecord element, and Correct checks the parsed copies.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class ControlActivityRecord : TachoChildElement
    {
        [DataMember]
        public byte ControlType { get; private set; }
        [DataMember]
        public string ControlTime { get; private set; }
        [DataMember]
        public FullCardNumber ControlCardNumber { get; private set; }

        [DataMember]
        public string DownloadPeriodBeginTime { get; private set; }
        [DataMember]
        public string DownloadPeriodEndTime { get; private set; }


        [DataMember]
        public System.DateTime DtDownloadPeriodEnd { get; set; }

        [DataMember]
        public System.DateTime DtDownloadPeriodBegin { get; set; }

        [DataMember]
        public System.DateTime DtControlTime { get; set; }




        /// <summary>
        /// Layout: type 0, time 1-4, card number 5-22, then 4-byte download period begin at 23 and
        /// end at 27.
        /// </summary>
        public ControlActivityRecord(byte[] data, TachoBlockType blockType) : base(data, blockType) {
            ControlType = data[0];
            ControlTime = DddParser.GetStringTime(data, 1);
            // The block type from the constructor is passed on to the card number parser here.
            ControlCardNumber = new FullCardNumber(data, 5, blockType, "controlCardNumber");
            // The period bounds are 4-byte times like the control time.
            DownloadPeriodBeginTime = DddParser.GetStringTime(data, 23);
            DownloadPeriodEndTime = DddParser.GetStringTime(data, 27);

            
            // These parsed copies come from the strings above, so they must be set after them;
            // Correct reads only these values, never the strings.
            DtControlTime = StrToTime(ControlTime);
            DtDownloadPeriodBegin = StrToTime(DownloadPeriodBeginTime);
            DtDownloadPeriodEnd = StrToTime(DownloadPeriodEndTime);
        }

        public override void Write(XmlWriter writer) {
            // The output order puts the card number's own element between controlTime and the
            // download period, matching the byte order of the record.
            writer.WriteStartElement("ControlActivityRecord");
            writer.WriteElementString("controlType", ControlType.ToString());
            writer.WriteElementString("controlTime", ControlTime);
            ControlCardNumber.Write(writer);
            writer.WriteElementString("downloadPeriodBeginTime", DownloadPeriodBeginTime);
            writer.WriteElementString("downloadPeriodEndTime", DownloadPeriodEndTime);
            writer.WriteEndElement();
        }

        public override bool Correct {
            get {
                // All three times must pass IsCorrectTime; one failing time makes the whole record
                // incorrect.
                return IsCorrectTime(DtControlTime) && IsCorrectTime(DtDownloadPeriodBegin) &&
                    IsCorrectTime(DtDownloadPeriodEnd);
            }
        }
    }
}
