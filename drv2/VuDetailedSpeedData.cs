/*
 * Splits a buffer into consecutive 64-byte speed blocks and writes them as XML. The constructor
 * asks for noOfSpeedBlocks blocks but keeps only those that fit completely in the buffer. Write
 * reports the number actually kept.
 */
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
        public List<VuDetailedSpeedBlock> VuDetailedSpeedBlocks { get; } = new List<VuDetailedSpeedBlock>();
        
        public VuDetailedSpeedData(byte[] data, TachoBlockType blockType, short noOfSpeedBlocks)
            : base(data, blockType)
        {
            // A zero or negative count skips the loop, leaving the list empty.
            for (int i = 0; i < noOfSpeedBlocks; i++)
            {
                // Stops at the first block that would run past the buffer, like the sibling lists.
                if (i * 64 + 64 > data.Length)
                    break;
                // Each block gets its own 64-byte copy, so VuDetailedSpeedBlock never sees the
                // neighbouring bytes.
                var vuDetailedSpeedBlockData = new byte[64];
                Array.Copy(data, i * 64, vuDetailedSpeedBlockData, 0, 64);
                VuDetailedSpeedBlocks.Add(new VuDetailedSpeedBlock(vuDetailedSpeedBlockData, blockType));
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuDetailedSpeedData");
            // The kept count is written, not the requested one. For example, a request for 5
            // blocks with 200 bytes keeps 3, because a fourth block would need bytes 192 to 255,
            // so "3" is written.
            writer.WriteElementString("noOfSpeedBlocks", VuDetailedSpeedBlocks.Count.ToString());
            foreach (VuDetailedSpeedBlock detailedSpeedBlock in VuDetailedSpeedBlocks)
            {
                detailedSpeedBlock.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
