/*
 * Splits a vehicles-used block into a leading 16-bit newest-record pointer and 31-byte
 * CardVehicleRecord entries, skips unused slots, and writes the rest under a CardVehiclesUsed
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class CardVehiclesUsedElement : ChildElement
    {
        private readonly short _vehiclePointerNewestRecord;

        [DataMember]
        public List<CardVehicleRecord> CardVehicleRecords { get; private set; } = new List<CardVehicleRecord>();

        public CardVehiclesUsedElement(byte[] data) : base(data) {
            // Null data leaves the list empty and the pointer at 0.
            if (data == null)
                return;
            _vehiclePointerNewestRecord = DddParser.GetInt16(data, 0);
            // Only whole records are read. For 64 bytes, i = 2 and i = 33 pass (33 ≤ 64 and 64 ≤
            // 64) and i = 64 stops, giving two records; any leftover bytes are ignored.
            for (int i = 2; i + 31 <= data.Length; i += 31) {
                var bytes = new byte[31];
                System.Array.Copy(data, i, bytes, 0, 31);
                var record = new CardVehicleRecord(bytes);
                // A slot with both odometers at zero and equal first and last use is treated as
                // empty and dropped.
                if ((record.VehicleOdometerBegin == 0 && record.VehicleOdometerEnd == 0) &&
                    (record.VehicleFirstUse == record.VehicleLastUse)) {
                    continue;
                }
                CardVehicleRecords.Add(record);
            }
        }

        public short VehiclePointerNewestRecord {
            get { return _vehiclePointerNewestRecord; }
        }

        public override void Write(XmlWriter writer) {
            writer.WriteStartElement("CardVehiclesUsed");
            writer.WriteElementString("vehiclePointerNewestRecord", _vehiclePointerNewestRecord.ToString());
            foreach (var record in CardVehicleRecords) {
                record.Write(writer);
            }
            writer.WriteEndElement();
        }

        public override bool Correct {
            get {
                return CardVehicleRecords.AsParallel().All((e) => e.Correct);
            }
        }
    }
}
