/*
 * Cuts its data into 98-byte company lock records, up to the count the caller gives. It writes
 * that count and the records under a VuCompanyLocksData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    public class VuCompanyLocksData : TachoChildElement
    {
        private readonly byte _noOfLocks;
        private readonly List<CompanyLocksRecord> _companyLocksRecords = new List<CompanyLocksRecord>();

        public VuCompanyLocksData(byte[] data, TachoBlockType blockType, byte noOfLocks) : base(data, blockType)
        {
            _noOfLocks = noOfLocks;
            for (int i = 0; i < noOfLocks; i++)
            {
                int index = i*98;
                // Parsing stops at the first record that would run past the end. With 2 locks and
                // 150 bytes, the record at 0 fits, but 98 + 98 = 196 exceeds 150, so only one is
                // kept.
                if (index + 98 > data.Length)
                    break;
                var companyLocksRecord = new byte[98];
                Array.Copy(data, index, companyLocksRecord, 0, 98);
                _companyLocksRecords.Add(new CompanyLocksRecord(companyLocksRecord, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuCompanyLocksData");
            // Writes the caller's count, which can be larger than the number of records that
            // follow.
            writer.WriteElementString("noOfLocks", _noOfLocks.ToString());
            foreach (CompanyLocksRecord record in _companyLocksRecords)
            {
                record.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
