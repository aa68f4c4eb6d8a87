/*
 * Keeps its raw bytes undecoded and writes them as one hex string: BitConverter gives "0A-1B", and
 * removing the dashes yields "0A1B".
 */
using System;
using System.Xml;

namespace drv2
{
    public class SensorInstallationData : ChildElement
    {
        public SensorInstallationData(byte[] data)
            : base(data)
        {
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString("SensorInstallationSecData", BitConverter.ToString(Data).Replace("-", string.Empty));
        }
    }
}
