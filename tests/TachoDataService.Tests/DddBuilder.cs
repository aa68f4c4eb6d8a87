using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TachoDataService.Tests
{
    /// <summary>
    /// Writes downloads byte by byte as Annex 1B lays them out (all numbers big-endian).
    /// </summary>
    internal class DddBuilder
    {
        private readonly List<byte> _bytes = new List<byte>();

        public int Count => _bytes.Count;

        public byte[] ToArray() => _bytes.ToArray();

        public DddBuilder U8(params int[] values)
        {
            foreach (var v in values) _bytes.Add((byte)v);
            return this;
        }

        public DddBuilder U16(int v) => U8(v >> 8, v);

        public DddBuilder U24(int v) => U8(v >> 16, v >> 8, v);

        public DddBuilder Zero(int count) => U8(new int[count]);

        public DddBuilder Add(byte[] bytes)
        {
            _bytes.AddRange(bytes);
            return this;
        }

        /// <summary>TimeReal: seconds since 1970-01-01 00:00 UTC.</summary>
        public DddBuilder Time(DateTime time)
        {
            var s = (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
            return U8((int)(s >> 24), (int)(s >> 16), (int)(s >> 8), (int)s);
        }

        /// <summary>IA5 text padded with spaces.</summary>
        public DddBuilder Text(string text, int size) => Add(Encoding.GetEncoding(28591).GetBytes(text.PadRight(size)));

        /// <summary>Name, Address or registration number: code page 1 (ISO 8859-1), then the text.</summary>
        public DddBuilder Name(string text, int size = 36) => U8(1).Text(text, size - 1);

        public DddBuilder FullCardNumber(int type, string number) => U8(type, 2).Text(number, 16);

        public DddBuilder Registration(string number) => U8(2).Name(number, 14);

        /// <summary>A card elementary file (tag, type 0, length, data) and its signature (type 1).</summary>
        public DddBuilder Ef(int tag, DddBuilder data) => U16(tag).U8(0).U16(data.Count).Add(data.ToArray()).U16(tag).U8(1).U16(128).Zero(128);

        /// <summary>A vehicle unit transfer 76 0x, its data and its signature.</summary>
        public DddBuilder Trep(int number, DddBuilder data) => U8(0x76, number).Add(data.ToArray()).Zero(128);

        /// <summary>ActivityChangeInfo 'scpaattttttttttt'B.</summary>
        public static int Change(int slot, int crew, bool inserted, int activity, int minute) =>
            slot << 15 | crew << 14 | (inserted ? 0 : 1) << 13 | activity << 11 | minute;

        /// <summary>A card daily record: lengths, day, presence counter, distance, changes.</summary>
        public static byte[] DailyRecord(int previousLength, DateTime day, params int[] changes)
        {
            var record = new DddBuilder().U16(previousLength).U16(12 + 2 * changes.Length).Time(day).U8(0x00, 0x42).U16(250);
            foreach (var c in changes) record.U16(c);
            return record.ToArray();
        }

        /// <summary>
        /// The driver activity file: the records laid one after another in a cyclic buffer of the
        /// given size from the offset on, so a record may wrap round its end.
        /// </summary>
        public static DddBuilder Activity(int size, int offset, params byte[][] records)
        {
            var buffer = new byte[size];
            int pos = offset, newest = offset;
            foreach (var r in records)
            {
                newest = pos;
                for (var i = 0; i < r.Length; i++) buffer[(pos + i) % size] = r[i];
                pos = (pos + r.Length) % size;
            }
            return new DddBuilder().U16(offset).U16(newest).Add(buffer);
        }

        /// <summary>
        /// A driver card: ICC, IC, application identification, a certificate, identification,
        /// last download, events, driver activity, vehicles used and a control record.
        /// </summary>
        public static DddBuilder DriverCard(string number, DateTime expiry, DddBuilder activity, params DateTime[] eventBegins)
        {
            var events = new DddBuilder();
            for (var type = 0; type < 6; type++)
                for (var slot = 0; slot < 2; slot++)
                    if (type * 2 + slot < eventBegins.Length)
                        events.U8(type + 1).Time(eventBegins[type * 2 + slot]).Time(eventBegins[type * 2 + slot].AddMinutes(5)).Registration("EV 1");
                    else events.Zero(24);
            return new DddBuilder()
                .Ef(0x0002, new DddBuilder().Zero(25))
                .Ef(0x0005, new DddBuilder().Text("IC01REF1", 8))
                .Ef(0x0501, new DddBuilder().U8(1, 0, 1, 2, 0).U16(activity.Count - 4).U16(3).U8(0))
                .Ef(0xC100, new DddBuilder().Zero(194))
                .Ef(0x0520, new DddBuilder().U8(2).Text(number, 16).Name("Authority")
                    .Time(expiry.AddYears(-5)).Time(expiry.AddYears(-5)).Time(expiry)
                    .Name("Müller").Name("Hans Peter").U8(0x19, 0x85, 0x04, 0x12).Text("de", 2))
                .Ef(0x050E, new DddBuilder().Time(new DateTime(2024, 3, 20, 9, 15, 0)))
                .Ef(0x0502, events)
                .Ef(0x0504, activity)
                .Ef(0x0505, new DddBuilder().U16(1)
                    .U24(1000).U24(1250).Time(new DateTime(2024, 3, 11, 6, 0, 0)).Time(new DateTime(2024, 3, 11, 17, 0, 0)).Registration("AB 123").U8(0, 1)
                    .U24(1250).U24(1400).Time(new DateTime(2024, 3, 12, 6, 0, 0)).Time(new DateTime(2024, 3, 12, 12, 0, 0)).Registration("CD 456").U8(0, 2)
                    .Zero(31))
                .Ef(0x0508, new DddBuilder().U8(1).Time(new DateTime(2024, 3, 12, 10, 0, 0)).FullCardNumber(3, "C000000000000999")
                    .Registration("CD 456").Time(new DateTime(2024, 3, 1)).Time(new DateTime(2024, 3, 12)));
        }

        /// <summary>One vehicle unit day: 76 02 with a card insertion and the activity changes.</summary>
        public static DddBuilder VuDay(DateTime day, DateTime inserted, DateTime withdrawn, params int[] changes)
        {
            var data = new DddBuilder().Time(day).U24(5000)
                .U16(1).Name("Müller").Name("Hans Peter").FullCardNumber(1, "D123456789012300").Time(new DateTime(2028, 1, 31))
                .Time(inserted).U24(5000).U8(0).Time(withdrawn).U24(5100).Registration("XY 9").Time(day.AddDays(-1)).U8(0)
                .U16(changes.Length);
            foreach (var c in changes) data.U16(c);
            return new DddBuilder().Trep(2, data.U8(0).U16(0));
        }

        /// <summary>
        /// A vehicle unit download: overview, the given days, events and faults, detailed speed
        /// and technical data with one calibration.
        /// </summary>
        public static DddBuilder Vu(DateTime min, DateTime max, params DddBuilder[] days)
        {
            var result = new DddBuilder().Trep(1, new DddBuilder().Zero(194).Zero(194).Text("VIN00000000000001", 17).Registration("AB 123")
                .Time(max).Time(min).Time(max).U8(0)
                .Time(max).FullCardNumber(4, "F000000000000777").Name("Fleet Ltd")
                .U8(0).U8(1).U8(1).Time(min).FullCardNumber(3, "C000000000000999").Time(min).Time(max));
            foreach (var day in days) result.Add(day.ToArray());
            return result
                .Trep(3, new DddBuilder().U8(0)
                    .U8(1).U8(0x07, 1).Time(min).Time(min.AddHours(1)).Zero(72).U8(1)
                    .Time(min).Time(min).U8(0).U8(0).U8(0))
                .Trep(4, new DddBuilder().U16(1).Time(min).Zero(60))
                .Trep(5, new DddBuilder().Name("Maker").Name("Street 1").Text("PART-1", 16).U8(0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF)
                    .Text("0101", 4).Time(new DateTime(2020, 1, 1)).Time(new DateTime(2019, 6, 1)).Text("e1-00001", 8)
                    .Zero(16).Time(new DateTime(2020, 1, 2))
                    .U8(1).U8(2).Name("Workshop").Name("Road 2").FullCardNumber(2, "W000000000000555").Time(new DateTime(2026, 1, 1))
                    .Text("VIN00000000000001", 17).Registration("CAL 1").U16(8000).U16(8000).U16(3000).Text("315/80R22.5", 15).U8(90)
                    .U24(4000).U24(4000).Time(new DateTime(2023, 5, 1)).Time(new DateTime(2023, 5, 1)).Time(new DateTime(2025, 5, 1)));
        }
    }
}
