/*
 * Holds a 5-byte condition entry made of a time and a type byte. The time text is read once in the
 * constructor. Correct and DtEntryTime both convert that text back through StrToTime each time
 * they are read.
 */
using System;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Record of at least 5 bytes: a 4-byte time and one type byte.
    /// </summary>
    public class SpecificConditionRecord : TachoChildElement
    {
        /// <summary>
        /// Equals the 4 time bytes at offsets 0 to 3 plus the type byte at offset 4.
        /// </summary>
        public const int SizeOf = 5;

        private readonly string _entryTime;
        private readonly byte _specificConditionType;

        public SpecificConditionRecord(byte[] data, TachoBlockType blockType) : base(data, blockType)
        {
            _entryTime = DddParser.GetStringTime(data, 0);
            _specificConditionType = data[4];
        }

        public string EntryTime
        {
            get { return _entryTime; }
        }

        public byte SpecificConditionType
        {
            get { return _specificConditionType; }
        }

        /// <summary>
        /// Correctness depends only on the entry time.
        /// </summary>
        public override bool Correct
        {
            get { return IsCorrectTime(DtEntryTime); }
        }

        public DateTime DtEntryTime
        {
            // No DateTime is cached; every access parses the stored string again.
            get { return StrToTime(EntryTime); }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("SpecificConditionRecord");
            writer.WriteElementString("entryTime", _entryTime);
            // The type is written as a decimal number, e.g. 0x02 becomes "2".
            writer.WriteElementString("specificConditionType", _specificConditionType.ToString());
            writer.WriteEndElement();
        }
    }
}
