/*
 * Decodes one fixed-layout control activity record into raw time strings plus parsed DateTime
 * copies, and writes the string forms out as XML; the parsed copies are used only by Correct.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class CardControlActivityRecord : TachoChildElement
    {
        [DataMember]
        public byte ControlType { get; private set; }
        [DataMember]
        public string ControlTime { get; private set; }
        [DataMember]
        public FullCardNumber ControlCardNumber { get; private set; }

        [DataMember]
        public VehicleRegistrationIdentification VehicleRegistrationInformation { get; private set; }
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
        /// The three-argument constructor overwrites this value after the chained two-argument
        /// constructor has run.
        /// </summary>
        private readonly string _name = "ControlActivityRecord";

        /// <summary>
        /// Fields are read at fixed offsets 0, 1, 5, 23, 38 and 42, so data must extend past offset
        /// 42; ControllerActivityData passes 46-byte slices.
        /// </summary>
        public CardControlActivityRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            ControlType = data[0];
            ControlTime = DddParser.GetStringTime(data, 1);
            ControlCardNumber = new FullCardNumber(data, 5, blockType, "controlCardNumber");
            VehicleRegistrationInformation = new VehicleRegistrationIdentification(data, 23, TachoBlockType.Unknown);
            DownloadPeriodBeginTime = DddParser.GetStringTime(data, 38);
            DownloadPeriodEndTime = DddParser.GetStringTime(data, 42);

            // A string that does not match dd/MM/yyyy HH:mm:ss becomes DateTime.MinValue, which
            // Correct then rejects.
            DtControlTime = StrToTime(ControlTime);
            DtDownloadPeriodBegin = StrToTime(DownloadPeriodBeginTime);
            DtDownloadPeriodEnd = StrToTime(DownloadPeriodEndTime);
        }
        
        public CardControlActivityRecord(byte[] data, TachoBlockType blockType, string name) : this(data, blockType)
        {
            _name = name;
        }
        /// <summary>
        /// Writes the vehicle registration before the card number, the reverse of the parse order,
        /// and emits only the raw strings, never the Dt values.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(_name);
            writer.WriteElementString("controlType", ControlType.ToString());
            writer.WriteElementString("controlTime", ControlTime);
            VehicleRegistrationInformation.Write(writer);
            ControlCardNumber.Write(writer);
            writer.WriteElementString("downloadPeriodBeginTime", DownloadPeriodBeginTime);
            writer.WriteElementString("downloadPeriodEndTime", DownloadPeriodEndTime);
            writer.WriteEndElement();
        }

        /// <summary>
        /// True only when all three parsed times have a year from 2001 to 2099.
        /// </summary>
        public override bool Correct {
            get {
                return IsCorrectTime(DtControlTime) && IsCorrectTime(DtDownloadPeriodBegin) &&
                    IsCorrectTime(DtDownloadPeriodEnd);
            }
        }
    }
}
