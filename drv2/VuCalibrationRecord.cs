/*
 * Decodes one calibration entry from a fixed byte layout into get-only properties, all set in the
 * constructor. Two fields are built by nested types that also receive the block type: the workshop
 * card number and the vehicle identification. Write then emits the flat fields as elements and
 * lets the card number write itself. The vehicle identification is flattened into three sibling
 * elements instead.
 */
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Fixed 167-byte layout; each offset equals the previous one plus its field width.
    /// </summary>
    public class VuCalibrationRecord : TachoChildElement
    {
        public byte CalibrationPurpose { get; }
        public string WorkshopName { get; }
        public string WorkshopAddress { get; }
        public FullCardNumber WorkshopCardNumber { get; }
        public string WorkshopCardExpiryDate { get; }
        public VehicleIdentificationNumber VehicleIdentificationNumber { get; }
        public short WVehicleCharacteristicConstant { get; }
        public short KConstantOfRecordingEquipment { get; }
        public short LTyreCircumference { get; }
        public string TyreSize { get; }
        public byte AuthorisedSpeed { get; }
        public uint OldOdometerValue { get; }
        public uint NewOdometerValue { get; }
        public string OldTimeValue { get; }
        public string NewTimeValue { get; }
        public string NextCalibrationDate { get; }

        /// <summary>
        /// No length check is made. Each reader takes its fixed offset from the start of data, so
        /// the buffer must begin exactly at the calibration purpose byte.
        /// </summary>
        public VuCalibrationRecord(byte[] data, TachoBlockType blockType)
            : base(data, blockType)
        {
            // The raw purpose byte is stored without mapping it to any named value.
            CalibrationPurpose = data[0];
            // The name covers bytes 1 to 36 and the address bytes 37 to 72, both 36 bytes wide.
            // The address therefore ends right before the card number at 73.
            WorkshopName = DddParser.GetString(data, 1, 36);
            WorkshopAddress = DddParser.GetString(data, 37, 36);
            // 18-byte card number at 73 to 90, written under a custom element name.
            WorkshopCardNumber = new FullCardNumber(data, 73, blockType, "WorkshopCardNumber");
            // A 4-byte time at 91 to 94, just before the vehicle identification starts at 95.
            WorkshopCardExpiryDate = DddParser.GetStringTime(data, 91);
            // 32 bytes at 95 to 126: a 17-character identification number and a 15-byte
            // registration.
            VehicleIdentificationNumber = new VehicleIdentificationNumber(data, 95, blockType);
            // Three signed two-byte constants at 127, 129 and 131; values above 32767 would read
            // as negative.
            WVehicleCharacteristicConstant = DddParser.GetInt16(data, 127);
            KConstantOfRecordingEquipment = DddParser.GetInt16(data, 129);
            LTyreCircumference = DddParser.GetInt16(data, 131);
            // The tyre size covers bytes 133 to 147, which leaves the single speed byte at 148
            // directly before the first odometer value.
            TyreSize = DddParser.GetString(data, 133, 15);
            AuthorisedSpeed = data[148];
            // The odometer values take 3 bytes each, so the second one starts at 152, right after
            // 149 to 151.
            OldOdometerValue = DddParser.GetOdometerValue(data, 149);
            NewOdometerValue = DddParser.GetOdometerValue(data, 152);
            // Three 4-byte times at 155, 159 and 163 end exactly at byte 166, the last byte of the
            // record.
            OldTimeValue = DddParser.GetStringTime(data, 155);
            NewTimeValue = DddParser.GetStringTime(data, 159);
            NextCalibrationDate = DddParser.GetStringTime(data, 163);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuCalibrationRecord");
            writer.WriteElementString("calibrationPurpose", CalibrationPurpose.ToString());
            writer.WriteElementString("workshopName", WorkshopName);
            writer.WriteElementString("workshopAddress", WorkshopAddress);
            // This element's name comes from the string passed to FullCardNumber in the
            // constructor, not from this method.
            WorkshopCardNumber.Write(writer);
            writer.WriteElementString("workshopCardExpiryDate", WorkshopCardExpiryDate);
            // The vehicle identification has no element of its own. Its number and nested
            // registration fields become three siblings inside VuCalibrationRecord.
            writer.WriteElementString("vehicleIdentificationNumber", VehicleIdentificationNumber.IdentificationNumber);
            // The nation is converted with ToString, so its text depends on the type of
            // VehicleRegistrationNation.
            writer.WriteElementString("vehicleRegistrationNation", VehicleIdentificationNumber.RegistrationIdentification.VehicleRegistrationNation.ToString());
            writer.WriteElementString("vehicleRegistrationNumber", VehicleIdentificationNumber.RegistrationIdentification.VehicleRegistrationNumber);
            writer.WriteElementString("wVehicleCharacteristicConstant", WVehicleCharacteristicConstant.ToString());
            writer.WriteElementString("kConstantOfRecordingEquipment", KConstantOfRecordingEquipment.ToString());
            writer.WriteElementString("lTyreCircumference", LTyreCircumference.ToString());
            writer.WriteElementString("tyreSize", TyreSize);
            writer.WriteElementString("authorisedSpeed", AuthorisedSpeed.ToString());
            // Odometer values are written as unsigned decimals, not as the original 3-byte form.
            writer.WriteElementString("oldOdometerValue", OldOdometerValue.ToString());
            writer.WriteElementString("newOdometerValue", NewOdometerValue.ToString());
            writer.WriteElementString("oldTimeValue", OldTimeValue);
            writer.WriteElementString("newTimeValue", NewTimeValue);
            writer.WriteElementString("nextCalibrationDate", NextCalibrationDate);
            writer.WriteEndElement();
        }
    }
}
