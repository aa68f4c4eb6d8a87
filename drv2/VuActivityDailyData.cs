/*
 * Splits a run of 2-byte activity changes into ActivityChangeInfoDevice objects and writes them
 * under a VuActivityDailyData element. The number of changes comes from the caller, not from the
 * data.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    public class VuActivityDailyData : TachoChildElement
    {
        public short NoOfActivityChanges { get; }

        public List<ActivityChangeInfo> ActivityChangeInfos { get; } = new List<ActivityChangeInfo>();

        public VuActivityDailyData(byte[] data, TachoBlockType blockType, short noOfActivityChanges) : base(data, blockType)
        {
            NoOfActivityChanges = noOfActivityChanges;
            int i = 0;
            // Change t starts at byte 2t, so a count of 3 reads bytes 0 to 5. Nothing checks the
            // length, so data shorter than twice the count makes Array.Copy throw. A count of zero
            // or less adds nothing.
            for (int t = 0; t < NoOfActivityChanges; t++)
            {
                var activityChangeInfoData = new byte[2];
                Array.Copy(data, i, activityChangeInfoData, 0, 2);
                i += 2;

                ActivityChangeInfos.Add(new ActivityChangeInfoDevice(activityChangeInfoData));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuActivityDailyData");
            // Writes the count given to the constructor.
            writer.WriteElementString("noOfActivityChanges", NoOfActivityChanges.ToString());
            foreach (ActivityChangeInfo info in ActivityChangeInfos)
            {
                info.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
