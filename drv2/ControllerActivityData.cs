/*
 * Splits a controller activity block into a 16-bit newest-record pointer and 46-byte
 * CardControlActivityRecord slices, keeps only records with in-range times, and writes the pointer
 * and records without an enclosing element.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class ControllerActivityData : ChildElement
    {
        [DataMember]
        public short ControllerPointerNewestRecord { get; private set; }
        [DataMember]
        public System.Collections.Generic.List<CardControlActivityRecord> ControllerActivityRecords { get; private set; } = new System.Collections.Generic.List<CardControlActivityRecord>();
        public ControllerActivityData(byte[] data) : base(data) {
            ControllerPointerNewestRecord = DddParser.GetInt16(data, 0);
            // Uses the same stride as CompanyActivityData: from offset 2 in 46-byte steps, copying
            // a full 46 bytes at each step.
            for (int i = 2; i < data.Length; i += 46) {
                var bytes = new byte[46];
                System.Array.Copy(data, i, bytes, 0, 46);
                var record = new CardControlActivityRecord(bytes, TachoBlockType.Unknown);
                if(record.Correct)
                    ControllerActivityRecords.Add(record);
            }
        }

        public override void Write(XmlWriter writer) {
            writer.WriteElementString("controlPointerNewestRecord", ControllerPointerNewestRecord.ToString());
            foreach(var record in ControllerActivityRecords) {
                record.Write(writer);
            }
        }

        public override bool Correct {
            get {
               // Re-checks the same time ranges that the constructor used as its filter.
               return  ControllerActivityRecords.TrueForAll((e) => e.Correct);
            }
        }
    }
}
