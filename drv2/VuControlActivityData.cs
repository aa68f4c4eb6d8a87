/*
 * Cuts its data into 31-byte control activity records, up to the count the caller gives. It writes
 * that count and the records under a VuControlActivityData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    public class VuControlActivityData : TachoChildElement
    {
        private readonly byte _noOfControls;
        private readonly List<ControlActivityRecord> _controlActivityRecords = new List<ControlActivityRecord>();

        public VuControlActivityData(byte[] data, TachoBlockType blockType, byte noOfControls) : base(data, blockType)
        {
            _noOfControls = noOfControls;
            for (int i = 0; i < _noOfControls; i++)
            {
                int index = i*31;
                // Parsing stops at the first record that would run past the end. With 4 controls
                // and 100 bytes, offsets 0, 31 and 62 fit, but 93 + 31 = 124 exceeds 100, so three
                // are kept.
                if (index + 31 > data.Length)
                    break;
                var controlActivityRecord = new byte[31];
                Array.Copy(data, index, controlActivityRecord, 0, 31);
                _controlActivityRecords.Add(new ControlActivityRecord(controlActivityRecord, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuControlActivityData");
            // Writes the caller's count, which can be larger than the number of records that
            // follow.
            writer.WriteElementString("noOfControls", _noOfControls.ToString());
            foreach (ControlActivityRecord record in _controlActivityRecords)
            {
                record.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
