using System;
using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Speed blocks are 64 bytes each, placed back to back.
    /// </summary>
    public class VuDetailedSpeedData : TachoChildElement
    {
        public List<VuDeatailedSpeedBlock> VuDeatailedSpeedBlocks { get; } = new List<VuDeatailedSpeedBlock>();
        
        public VuDetailedSpeedData(byte[] data, TachoBlockType blockType, short noOfSpeedBlocks)
            : base(data, blockType)
        {
            for (int i = 0; i < noOfSpeedBlocks; i++)
            {
                // Stops at the first block that would run past the buffer, like the sibling lists.
                if (i * 64 + 64 > data.Length)
                    break;
                var vuDeatailedSpeedBlockData = new byte[64];
                Array.Copy(data, i * 64, vuDeatailedSpeedBlockData, 0, 64);
                VuDeatailedSpeedBlocks.Add(new VuDeatailedSpeedBlock(vuDeatailedSpeedBlockData, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuDetailedSpeedData");
            writer.WriteElementString("noOfSpeedBlocks", VuDeatailedSpeedBlocks.Count.ToString());
            foreach (VuDeatailedSpeedBlock deatailedSpeedBlock in VuDeatailedSpeedBlocks)
            {
                deatailedSpeedBlock.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
