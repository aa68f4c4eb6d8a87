/*
 * Cuts its data into 167-byte calibration records, as many as the caller's count says, and writes
 * them under a VuCalibrationData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    public class VuCalibrationData : TachoChildElement
    {
        public List<VuCalibrationRecord> VuCalibrationRecords { get; } = new List<VuCalibrationRecord>();

        public VuCalibrationData(byte[] data, TachoBlockType blockType, byte noOfVuCalibrationRecords) : base(data, blockType)
        {
            for (int i = 0; i < noOfVuCalibrationRecords; i++)
            {
                var calibrationRecordData = new byte[167];
                // Record i starts at i*167, so two records use bytes 0–166 and 167–333. There is
                // no length check here, so short data makes Array.Copy throw.
                Array.Copy(data, i*167, calibrationRecordData, 0, 167);
                VuCalibrationRecords.Add(new VuCalibrationRecord(calibrationRecordData, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuCalibrationData");
            // Writes the number of records parsed, not the count passed in.
            writer.WriteElementString("noOfVuCalibrationRecords", VuCalibrationRecords.Count.ToString());
            foreach (VuCalibrationRecord record in VuCalibrationRecords)
            {
                record.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
