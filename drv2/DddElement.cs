using System.Collections.Generic;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// One card elementary file (BlockType Unknown) or one vehicle unit transfer, holding the
    /// element objects read from it.
    /// </summary>
    public class DddElement
    {
        public DddElement(string name, TachoBlockType blockType)
        {
            Name = name;
            BlockType = blockType;
        }

        /// <summary>
        /// The element that wraps the children in the XML, e.g. "Driver_Activity_Data" or "Activity".
        /// </summary>
        public string Name { get; }

        public TachoBlockType BlockType { get; }

        public List<ChildElement> ChildElements { get; } = new List<ChildElement>();

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            foreach (var element in ChildElements) element.Write(writer);
            writer.WriteEndElement();
        }
    }
}
