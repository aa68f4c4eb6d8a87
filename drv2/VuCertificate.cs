/*
 * Keeps its raw bytes and writes them as one dash-free hex string, in an element named by Name.
 */
using System;
using System.Xml;

namespace drv2
{
    public class VuCertificate : TachoChildElement
    {
        public VuCertificate(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            Name = "VUCertificate";
        }

        /// <summary>
        /// Protected and settable, so a subclass can change the element name Write uses after this
        /// constructor sets the default.
        /// </summary>
        protected string Name { get; set; }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString(Name, BitConverter.ToString(Data).Replace("-", string.Empty));
        }
    }
}
