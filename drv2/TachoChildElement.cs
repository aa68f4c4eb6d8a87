/*
 * Base for elements that carry, beside their raw bytes, the block type they were read from. Each
 * subclass shown passes that type up unchanged.
 */
using System.Runtime.Serialization;

namespace drv2
{
    [DataContract]
    public abstract class TachoChildElement : ChildElement
    {
        public TachoBlockType BlockType { get; }

        protected TachoChildElement(byte[] data, TachoBlockType blockType)
            : base(data)
        {
            BlockType = blockType;
        }
    }
}
