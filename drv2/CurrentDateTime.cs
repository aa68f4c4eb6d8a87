/*
 * Holds one time string read at offset 0 and writes it as a single currentDateTime element with no
 * enclosing element; the time is kept only as a string.
 */
using System.Xml;

namespace drv2
{
    public class CurrentDateTime : TachoChildElement
    {
        private readonly string _currentDateTime;
        public CurrentDateTime(byte[] data, TachoBlockType blockType) : base(data, blockType) {
            _currentDateTime = DddParser.GetStringTime(data, 0);
        }

        public string Time {
            get { return _currentDateTime; }
        }

        public override void Write(XmlWriter writer) {
            writer.WriteElementString("currentDateTime", _currentDateTime);
        }
    }
}
