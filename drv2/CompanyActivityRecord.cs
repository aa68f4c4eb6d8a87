/*
 * Parses a company activity block. CompanyActivityData reads a 16-bit newest-record pointer and
 * then cuts 46-byte CompanyActivityRecord slices, keeping only records whose three times fall in
 * the years 2001–2099. Each record reads its fields at fixed offsets, stores raw time strings
 * alongside parsed DateTime copies, and writes the strings as XML. CompanyActivityData writes no
 * enclosing element, so the caller must open and close one around its output.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class CompanyActivityData : ChildElement
    {
        [DataMember]
        public short CompanyPointerNewestRecord { get; private set; }
        [DataMember]
        public System.Collections.Generic.List<CompanyActivityRecord> CompanyActivityRecords { get; private set; } = new System.Collections.Generic.List<CompanyActivityRecord>();
        public CompanyActivityData(byte[] data) : base(data) {
            CompanyPointerNewestRecord = DddParser.GetInt16(data, 0);
            // The loop steps 46 bytes from offset 2 and copies a full 46 bytes each time, so the
            // body after the pointer is expected to hold whole records.
            for (int i = 2; i < data.Length; i += 46) {
                var bytes = new byte[46];
                System.Array.Copy(data, i, bytes, 0, 46);
                var record = new CompanyActivityRecord(bytes);
                // A record with any time outside the range is discarded, not kept and flagged.
                if(record.Correct)
                    CompanyActivityRecords.Add(record);
            }
        }

        public override void Write(XmlWriter writer) {
            writer.WriteElementString("companyPointerNewestRecord", CompanyPointerNewestRecord.ToString());
            foreach(var record in CompanyActivityRecords) {
                record.Write(writer);
            }
        }
    }

    [DataContract]
    public class CompanyActivityRecord : ChildElement
    {
        [DataMember]
        public byte CompanyActivityType { get; private set; }
        [DataMember]
        public string CompanyActivityTime { get; private set; }
        [DataMember]
        public VehicleRegistrationIdentification VehicleRegistrationInformation { get; private set; }
        [DataMember]
        public string DownloadPeriodBegin { get; private set; }
        [DataMember]
        public string DownloadPeriodEnd { get; private set; }

        [DataMember]
        public FullCardNumber CompanyCardNumber { get; private set; }

        /// <summary>
        /// Offsets 0, 1, 5, 23, 38 and 42 match the CardControlActivityRecord layout; both the card
        /// number and the vehicle registration get TachoBlockType.Unknown.
        /// </summary>
        public CompanyActivityRecord(byte[] data) : base(data) {
            CompanyActivityType = data[0];
            CompanyActivityTime = DddParser.GetStringTime(data, 1);
            CompanyCardNumber = new FullCardNumber(data, 5, TachoBlockType.Unknown, "companylCardNumber");
            VehicleRegistrationInformation = new VehicleRegistrationIdentification(data, 23, TachoBlockType.Unknown);
            DownloadPeriodBegin = DddParser.GetStringTime(data, 38);
            DownloadPeriodEnd = DddParser.GetStringTime(data, 42);
            
            // Strings that cannot be parsed become DateTime.MinValue, which Correct rejects.
            DtCompanyActivityTime = StrToTime(CompanyActivityTime);
            DtDownloadPeriodBegin = StrToTime(DownloadPeriodBegin);
            DtDownloadPeriodEnd = StrToTime(DownloadPeriodEnd);
        }

        [DataMember]
        public System.DateTime DtDownloadPeriodEnd { get; set; }

        [DataMember]
        public System.DateTime DtDownloadPeriodBegin { get; set; }

        [DataMember]
        public System.DateTime DtCompanyActivityTime { get; set; }

        /// <summary>
        /// The card number comes before the vehicle registration here, the reverse of
        /// CardControlActivityRecord.Write.
        /// </summary>
        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("companyActivityRecord");
            writer.WriteElementString("companyActivityType", CompanyActivityType.ToString());
            writer.WriteElementString("companyActivityTime", CompanyActivityTime);
            CompanyCardNumber.Write(writer);
            VehicleRegistrationInformation.Write(writer);
            writer.WriteElementString("downloadPeriodBegin", DownloadPeriodBegin);
            writer.WriteElementString("downloadPeriodEnd", DownloadPeriodEnd);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The CompanyActivityData constructor uses this as its filter when deciding whether to add
        /// a record.
        /// </summary>
        public override bool Correct {
            get {
                return IsCorrectTime(DtCompanyActivityTime) && IsCorrectTime(DtDownloadPeriodBegin) && IsCorrectTime(DtDownloadPeriodEnd);
            }
        }
    }
}
