/*
 * Parses workshop card records from raw byte arrays into typed properties and writes them out as
 * XML elements. Each class passes its bytes to the ChildElement base constructor and then reads
 * fields at fixed offsets through DddParser helpers. Each Write method emits one element per
 * property in a fixed order. The calibration record also turns its old and new time strings into
 * DateTime values, which its Correct check uses. Two enums list card kinds and tachograph block
 * groups.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{

    [DataContract]
    public class WorkshopCardCalibrationRecord : ChildElement
    {
        /// <summary>
        /// Byte length of one record: the constructor's last read starts at offset 97, which leaves
        /// eight bytes for the sensor serial number.
        /// </summary>
        public const int SizeOf = 105;

        [DataMember]
        public string VuPartNumber { get; private set; }

        [DataMember]
        public ulong VuSerialNumber { get; private set; }

        [DataMember]
        public ulong SensorSerialNumber { get; private set; }

        [DataMember]
        public byte CalibrationPurpose { get; private set; }

        [DataMember]
        public VehicleIdentificationNumber VehicleIdentificationNumber { get; private set; }

        [DataMember]
        public short WVehicleCharacteristicConstant { get; private set; }

        [DataMember]
        public short KConstantOfRecordingEquipment { get; private set; }

        [DataMember]
        public short LTyreCircumference { get; private set; }

        [DataMember]
        public string TyreSize { get; private set; }

        [DataMember]
        public byte AuthorisedSpeed { get; private set; }

        [DataMember]
        public uint OldOdometerValue { get; private set; }

        [DataMember]
        public uint NewOdometerValue { get; private set; }

        [DataMember]
        public string OldTimeValue { get; private set; }

        [DataMember]
        public string NewTimeValue { get; private set; }

        [DataMember]
        public string NextCalibrationDate { get; private set; }

        public WorkshopCardCalibrationRecord(byte[] data) : base(data)
        {
            // Field layout: purpose at 0, vehicle identification from 1 to 32, the three constants
            // at 33, 35 and 37, tyre size as 15 characters from 39 to 53, then speed at 54.
            CalibrationPurpose = data[0];
            // The vehicle identification parses itself from offset 1 of the same array, tagged
            // with TachoBlockType.Unknown.
            VehicleIdentificationNumber = new VehicleIdentificationNumber(data, 1, TachoBlockType.Unknown);
            WVehicleCharacteristicConstant = DddParser.GetInt16(data, 33);
            KConstantOfRecordingEquipment = DddParser.GetInt16(data, 35);
            LTyreCircumference = DddParser.GetInt16(data, 37);
            TyreSize = DddParser.GetString(data, 39, 15);
            AuthorisedSpeed = data[54];
            // The odometer values start three bytes apart, at 55 and 58.
            OldOdometerValue = DddParser.GetOdometerValue(data, 55);
            NewOdometerValue = DddParser.GetOdometerValue(data, 58);
            // The three time fields start four bytes apart, at 61, 65 and 69, and are kept as
            // strings.
            OldTimeValue = DddParser.GetStringTime(data, 61);
            NewTimeValue = DddParser.GetStringTime(data, 65);
            NextCalibrationDate = DddParser.GetStringTime(data, 69);
            VuPartNumber = DddParser.GetString(data, 73, 16);
            VuSerialNumber = DddParser.GetUlong(data, 89);
            SensorSerialNumber = DddParser.GetUlong(data, 97);

            // Only the old and new times get DateTime copies, so NextCalibrationDate plays no part
            // in Correct.
            DtOldTimeValue = StrToTime(OldTimeValue);
            DtNewTimeValue = StrToTime(NewTimeValue);
        }

        [DataMember]
        public DateTime DtNewTimeValue { get; private set; }
        [DataMember]
        public DateTime DtOldTimeValue { get; private set; }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("WorkshopCardCalibrationRecord");

            writer.WriteElementString("calibrationPurpose", CalibrationPurpose.ToString());
            VehicleIdentificationNumber.Write(writer);
            writer.WriteElementString("wVehicleCharacteristicConstant", WVehicleCharacteristicConstant.ToString());
            writer.WriteElementString("kConstantOfRecordingEquipment", KConstantOfRecordingEquipment.ToString());
            writer.WriteElementString("lTyreCircumference", LTyreCircumference.ToString());
            writer.WriteElementString("tyreSize", TyreSize);
            writer.WriteElementString("authorisedSpeed", AuthorisedSpeed.ToString());
            writer.WriteElementString("oldOdometerValue", OldOdometerValue.ToString());
            writer.WriteElementString("newOdometerValue", NewOdometerValue.ToString());
            writer.WriteElementString("oldTimeValue", OldTimeValue);
            writer.WriteElementString("newTimeValue", NewTimeValue);
            writer.WriteElementString("nextCalibrationDate", NextCalibrationDate);
            writer.WriteElementString("vuPartNumber", VuPartNumber);
            // Serial numbers are written as uppercase hexadecimal with no padding, so 255 becomes
            // "FF".
            writer.WriteElementString("vuSerialNumber", VuSerialNumber.ToString("X"));
            writer.WriteElementString("sensorSerialNumber", SensorSerialNumber.ToString("X"));

            writer.WriteEndElement();
        }



        /// <summary>
        /// A record counts as correct only when both converted times pass IsCorrectTime.
        /// </summary>
        public override bool Correct => IsCorrectTime(DtNewTimeValue) && IsCorrectTime(DtOldTimeValue);
    }

    /// <summary>
    /// Reads the workshop and holder names and the preferred language from the bytes that follow a
    /// 65-byte leading part.
    /// </summary>
    public class WorkshopCardHolderIdentificationElement : ChildElement
    {

        public string WorkshopName { get; }

        public string WorkshopAddress { get; }

        public string HolderSurname { get; }

        public string HolderFirstNames { get; }

        public string CardHolderPreferredLanguage { get; }

        public WorkshopCardHolderIdentificationElement(byte[] data) : base(data)
        {
            // The input must be at least 65 bytes long, or the array length is negative and
            // creation throws.
            byte[] holderData = new byte[data.Length - 65];
            Array.Copy(data, 65, holderData, 0, holderData.Length);
            // Both the local parameter and the stored Data are replaced, so the offsets below
            // count from the trimmed bytes and Data no longer holds the leading 65 bytes.
            data = Data = holderData;

            // Four 36-character fields at 0, 36, 72 and 108, then a 2-character language at 144,
            // so the trimmed data needs 146 bytes, or 211 before trimming.
            WorkshopName = DddParser.GetString(data, 0, 36);
            WorkshopAddress = DddParser.GetString(data, 36, 36);
            HolderSurname = DddParser.GetString(data, 72, 36);
            HolderFirstNames = DddParser.GetString(data, 108, 36);
            CardHolderPreferredLanguage = DddParser.GetString(data, 144, 2);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("WorkshopCardHolderIdentification");
            writer.WriteElementString("workshopName", WorkshopName);
            writer.WriteElementString("workshopAddress", WorkshopAddress);
            // Surname and first names are grouped under a nested CardHolderName element.
            writer.WriteStartElement("CardHolderName");
            writer.WriteElementString("holderSurname", HolderSurname);
            writer.WriteElementString("holderFirstNames", HolderFirstNames);
            writer.WriteEndElement();
            writer.WriteElementString("cardHolderPreferredLanguage", CardHolderPreferredLanguage);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Tipos de información en la tarjeta
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// The values are explicit and do not follow declaration order, so Workshop is 2 and
        /// Company is 4.
        /// </summary>
        Driver = 1,
        Company = 4,
        Workshop = 2,
        Control = 3,
        Unknown = 5
    }

    /// <summary>
    /// Grupos de información de Tacógrafo
    /// </summary>
    public enum TachoBlockType
    {
        /// <summary>
        /// Later members number themselves from here: Activities 1, Unknown 2, EventsFaults 3,
        /// DetailedSpeed 4, TechnicalData 5.
        /// </summary>
        Overview = 0,
        Activities,
        Unknown,
        EventsFaults,
        DetailedSpeed,
        TechnicalData,
    }
}
