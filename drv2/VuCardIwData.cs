/*
 * Cuts its data into 129-byte VuCardIwRecord entries, up to the count the caller gives, and writes
 * them under a VuCardIWData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    public class VuCardIwData : TachoChildElement
    {
        public short NoOfVuCardIwRecords { get; }
        public List<VuCardIwRecord> VuCardIwRecords { get; } = new List<VuCardIwRecord>();

        public VuCardIwData(byte[] data, TachoBlockType blockType, short noOfVuCardIwRecords)
            : base(data, blockType)
        {
            NoOfVuCardIwRecords = noOfVuCardIwRecords;
            for (int i = 0; i < NoOfVuCardIwRecords; i++)
            {
                int index = i*129;
                // Parsing stops at the first record that would run past the end. With a count of 3
                // and 300 bytes, offsets 0 and 129 fit, but 258 + 129 = 387 does not, so two
                // records are kept.
                if (index + 129 > data.Length)
                    break;
                var cardIwRecord = new byte[129];
                Array.Copy(data, index, cardIwRecord, 0, 129);

                VuCardIwRecords.Add(new VuCardIwRecord(cardIwRecord, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuCardIWData");
            // Writes the stored caller count, which can be larger than the number of records that
            // follow.
            writer.WriteElementString("noOfVuCardIWRecords", NoOfVuCardIwRecords.ToString());
            foreach (VuCardIwRecord record in VuCardIwRecords)
            {
                record.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
