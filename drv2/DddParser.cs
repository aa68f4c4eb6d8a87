/*
 * Decides from the first bytes whether a download is a vehicle unit file or a card file, and cuts
 * it into DddElement objects whose children are the element classes built from each block.
 * WriteTachoXml then arranges those elements under Card and VU in one Report document, and
 * GetBufferRange parses the data again only to find its first and last activity day. The public
 * field readers decode strings, times, dates and big-endian numbers for the element classes, while
 * Take and Slice copy blocks out and move a shared position forward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace drv2
{
    /// <summary>
    /// Reads a whole download as laid out in Annex 1B: a card file (each elementary file as tag,
    /// type, length and data; type 1 blocks are signatures) or a vehicle unit file (the transfers
    /// 76 01 to 76 05 back to back, each ending in a 128-byte signature).
    /// </summary>
    public static class DddParser
    {
        /// <summary>
        /// The card files read here, by tag, with the element name that wraps each in the XML.
        /// </summary>
        private static readonly Dictionary<int, string> CardFiles = new Dictionary<int, string>
        {
            { 0x0002, "ICC" }, { 0x0005, "IC" }, { 0x0501, "Application_Identification" },
            { 0x0520, "Identification" }, { 0x050E, "Card_Download" }, { 0x0502, "Events_Data" },
            { 0x0504, "Driver_Activity_Data" }, { 0x0505, "Vehicles_Used" }, { 0x0506, "Places" },
            { 0x0508, "Control_Activity_Data" }, { 0x0522, "Specific_Conditions" }, { 0x050A, "Calibration" },
            { 0x050B, "Sensor_Installation_Data" }, { 0x050C, "Controller_Activity_Data" },
            { 0x050D, "Company_Activity_Data" }
        };

        /// <summary>
        /// Text of a fixed-size field. Names, addresses and registration numbers start with their
        /// code page (the part of ISO/IEC 8859 they use); IA5 text starts with a printable
        /// character. Control characters and padding are dropped.
        /// </summary>
        public static string GetString(byte[] data, int offset, int length)
        {
            // Code page 1 also stands for fields with no code page byte; only a first byte below
            // 0x20 in a field longer than one byte is taken as the code page and skipped.
            var codePage = 1;
            if (length > 1 && data[offset] < 0x20)
            {
                codePage = data[offset];
                offset++;
                length--;
            }
            // The fallback, part 1, is used for code page bytes 0 and 1 and for anything above 16,
            // so bytes 01 41 42 and 41 42 both give "AB".
            var encoding = Encoding.GetEncoding(28591);
            if (codePage > 1 && codePage <= 16)
            {
                try
                {
                    encoding = Encoding.GetEncoding("iso-8859-" + codePage);
                }
                catch (Exception)
                {
                    // A part this platform lacks (or 12, which does not exist) is read as part 1.
                }
            }
            // Dropping characters below 0x20 removes NUL padding anywhere in the field, and Trim
            // then removes trailing spaces, so "SMITH" padded with spaces comes back as "SMITH".
            return new string(encoding.GetString(data, offset, length).Where(c => c >= 0x20).ToArray()).Trim();
        }

        /// <summary>
        /// A TimeReal (4 bytes, seconds since 1970-01-01 00:00 UTC) as "dd/MM/yyyy HH:mm:ss".
        /// </summary>
        public static string GetStringTime(byte[] data, int offset)
        {
            // Big-endian; the uint cast keeps values with the top bit set positive instead of
            // letting the int shift make them negative.
            var seconds = (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
            // The invariant culture keeps "/" and ":" as separators whatever the machine's
            // culture; the result carries no time zone.
            return new DateTime(1970, 1, 1).AddSeconds(seconds).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A Datef (4 BCD bytes yyyy mm dd) as "dd/MM/yyyy".
        /// </summary>
        public static string GetStringDate(byte[] data, int offset)
        {
            // Each byte holds two BCD digits, so X2 prints them as they are; the day comes from
            // byte 3, the month from byte 2 and the year from bytes 0 and 1.
            return string.Format("{0:X2}/{1:X2}/{2:X2}{3:X2}", data[offset + 3], data[offset + 2], data[offset], data[offset + 1]);
        }

        /// <summary>
        /// Big-endian and signed: FF FE gives -2, so callers that need lengths or pointers cast the
        /// result to ushort, giving 65534.
        /// </summary>
        public static short GetInt16(byte[] data, int offset)
        {
            return (short)(data[offset] << 8 | data[offset + 1]);
        }

        /// <summary>
        /// Three big-endian bytes, so 01 00 00 gives 65536.
        /// </summary>
        public static uint GetOdometerValue(byte[] data, int offset)
        {
            return (uint)(data[offset] << 16 | data[offset + 1] << 8 | data[offset + 2]);
        }

        /// <summary>
        /// Eight big-endian bytes; each step shifts the value left by a byte and adds the next, so
        /// 00..00 01 02 gives 258.
        /// </summary>
        public static ulong GetUlong(byte[] data, int offset)
        {
            ulong value = 0;
            for (var i = 0; i < 8; i++) value = value << 8 | data[offset + i];
            return value;
        }

        /// <summary>
        /// Null when the data is neither a card file nor a vehicle unit file. A block cut short or
        /// not fitting its layout is left out with what follows it (on a card, only that block).
        /// </summary>
        public static List<DddElement> ParseToObjects(byte[] data)
        {
            // Checked before the card test: a vehicle unit file starts with 76 and a transfer
            // number from 1 to 5, a card file with a known tag and room for a 5-byte header.
            if (data.Length >= 2 && data[0] == 0x76 && data[1] >= 1 && data[1] <= 5) return ParseVu(data);
            if (data.Length >= 5 && CardFiles.ContainsKey((ushort)GetInt16(data, 0))) return ParseCard(data);
            return null;
        }

        private static List<DddElement> ParseCard(byte[] data)
        {
            var result = new List<DddElement>();
            // Files before the application identification are read as driver files; the
            // identification file depends on 0x0501 having come earlier.
            var cardType = CardType.Driver;
            // Each header is tag (2), type (1) and length (2); fewer than 5 bytes left ends the
            // file.
            for (var pos = 0; pos + 5 <= data.Length;)
            {
                var tag = (ushort)GetInt16(data, pos);
                var type = data[pos + 2];
                var length = (ushort)GetInt16(data, pos + 3);
                pos += 5;
                // A block running past the end stops the loop, keeping the elements read so far.
                if (pos + length > data.Length) break;
                string name;
                if (type != 0 || !CardFiles.TryGetValue(tag, out name))
                {
                    // Signatures, certificates and the files no class reads.
                    pos += length;
                    continue;
                }
                // Take moves pos past the block before the try, so a block that fails to read is
                // skipped and parsing continues with the next one.
                var block = Take(data, ref pos, length);
                try
                {
                    // The first byte of the application identification sets the card kind used for
                    // this and all later files.
                    if (tag == 0x0501) cardType = (CardType)block[0];
                    var element = new DddElement(name, TachoBlockType.Unknown);
                    element.ChildElements.AddRange(ReadCardFile(tag, block, cardType));
                    result.Add(element);
                }
                catch (Exception ex)
                {
                    // The failing file gets no element at all; only the trace records the file
                    // name and message.
                    Trace.WriteLine(string.Format("DddParser: {0}: {1}", name, ex.Message));
                }
            }
            return result;
        }

        /// <summary>
        /// The card kind decides which class reads the application identification and the holder
        /// part of the identification file.
        /// </summary>
        private static IEnumerable<ChildElement> ReadCardFile(int tag, byte[] b, CardType cardType)
        {
            switch (tag)
            {
                case 0x0002: return new ChildElement[] { new IccElement(b) };
                case 0x0005: return new ChildElement[] { new IcElement(b) };
                case 0x0501:
                    if (cardType == CardType.Workshop) return new ChildElement[] { new WorkshopApplicationIdentificationElement(b) };
                    if (cardType == CardType.Company) return new ChildElement[] { new CompanyApplicationIdentificationElement(b) };
                    // No class reads a control card's application identification.
                    if (cardType == CardType.Control) return new ChildElement[0];
                    return new ChildElement[] { new DriverApplicationIdentificationElement(b) };
                case 0x0520:
                    // The card's own number comes first: readers take the first cardNumber.
                    return new[] { new CardIdentification(b),
                        cardType == CardType.Workshop ? new WorkshopCardHolderIdentificationElement(b) :
                        cardType == CardType.Control ? new ControlCardHolderIdentificationElement(b) :
                        cardType == CardType.Company ? new CompanyCardHolderIdentificationElement(b) :
                        (ChildElement)new DriverCardHolderIdentificationElement(b) };
                case 0x050E: return new ChildElement[] { new CardDownload(b) };
                case 0x0502: return new ChildElement[] { new CardEventData(b) };
                case 0x0504: return new ChildElement[] { new CardDriverActivity(b) };
                case 0x0505:
                    // CardDataReport.CorrectXml needs a record in every CardVehiclesUsed.
                    var vehicles = new CardVehiclesUsedElement(b);
                    // The Vehicles_Used element is still added, only with no children, so it
                    // appears as an empty wrapper.
                    return vehicles.CardVehicleRecords.Count > 0 ? new ChildElement[] { vehicles } : new ChildElement[0];
                // The records start after the first byte, 10 bytes each.
                case 0x0506: return Records(b, 1, 10, r => new PlaceRecord(r));
                case 0x0508: return Records(b, 0, 46, r => new CardControlActivityRecord(r, TachoBlockType.Unknown));
                case 0x0522: return Records(b, 0, SpecificConditionRecord.SizeOf, r => new SpecificConditionRecord(r, TachoBlockType.Unknown));
                case 0x050A: return new ChildElement[] { new WorkshopCardCalibrationData(b) };
                case 0x050B: return new ChildElement[] { new SensorInstallationData(b) };
                case 0x050C: return new ChildElement[] { new ControllerActivityData(b) };
                default: return new ChildElement[] { new CompanyActivityData(b) }; // 0x050D
            }
        }

        /// <summary>
        /// Fixed-size records from the offset on; records failing their check (unused) are left out.
        /// </summary>
        private static IEnumerable<ChildElement> Records(byte[] b, int offset, int size, Func<byte[], ChildElement> read)
        {
            // Bytes left over that are shorter than one record are ignored: with 25 bytes, offset
            // 1 and size 10, records start at 1 and 11, and bytes 21 to 24 are dropped.
            var result = new List<ChildElement>();
            for (var i = offset; i + size <= b.Length; i += size)
            {
                var record = read(Slice(b, i, size));
                if (record.Correct) result.Add(record);
            }
            return result;
        }

        private static List<DddElement> ParseVu(byte[] data)
        {
            var result = new List<DddElement>();
            var pos = 0;
            // Any block cut short makes Slice throw; the transfers already finished are kept, and
            // the broken one is lost because it is added only after its signature.
            try
            {
                // Stops quietly at the first two bytes that are not a transfer header, so trailing
                // data ends the list without an error.
                while (pos + 2 <= data.Length && data[pos] == 0x76 && data[pos + 1] >= 1 && data[pos + 1] <= 5)
                {
                    // The transfer number picks the type by position: 76 02 gives Activities, 76
                    // 05 TechnicalData.
                    var type = new[] { TachoBlockType.Overview, TachoBlockType.Activities, TachoBlockType.EventsFaults,
                        TachoBlockType.DetailedSpeed, TachoBlockType.TechnicalData }[data[pos + 1] - 1];
                    pos += 2;
                    // Each daily Activities transfer is wrapped as "Activity", so WriteTachoXml
                    // can group the days under one Activities element.
                    var element = new DddElement(type == TachoBlockType.Activities ? "Activity" : type.ToString(), type);
                    var c = element.ChildElements;
                    byte n;
                    short count;
                    switch (type)
                    {
                        case TachoBlockType.Overview:
                            // The discarded blocks still go through Take, so pos moves past them.
                            Take(data, ref pos, 194); // member state certificate
                            c.Add(new VuCertificate(Take(data, ref pos, 194), type));
                            c.Add(new VehicleIdentificationNumber(Take(data, ref pos, 32), type));
                            c.Add(new CurrentDateTime(Take(data, ref pos, 4), type));
                            c.Add(new VuDownloadablePeriod(Take(data, ref pos, 8), type));
                            Take(data, ref pos, 1); // card slots status
                            c.Add(new VuDownloadActivityData(Take(data, ref pos, 58), type));
                            // A count byte comes before each list: n records of 98 bytes, and n =
                            // 0 gives an empty block.
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuCompanyLocksData(Take(data, ref pos, n * 98), type, n));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuControlActivityData(Take(data, ref pos, n * 31), type, n));
                            break;
                        case TachoBlockType.Activities:
                            c.Add(new TimeReal(Take(data, ref pos, 4), type));
                            c.Add(new OdometerValueMidnight(Take(data, ref pos, 3), type));
                            // Two-byte counts are read signed, so count * 129 is the byte length
                            // of the card insertion records.
                            count = GetInt16(Take(data, ref pos, 2), 0);
                            c.Add(new VuCardIwData(Take(data, ref pos, count * 129), type, count));
                            count = GetInt16(Take(data, ref pos, 2), 0);
                            c.Add(new VuActivityDailyData(Take(data, ref pos, count * 2), type, count));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuPlaceDailyWorkPeriodData(Take(data, ref pos, n * VuPlaceDailyWorkPeriodRecord.SizeOf), type, n));
                            count = GetInt16(Take(data, ref pos, 2), 0);
                            c.Add(new VuSpecificConditionData(Take(data, ref pos, count * SpecificConditionRecord.SizeOf), type, count));
                            break;
                        case TachoBlockType.EventsFaults:
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuFaultData(Take(data, ref pos, n * VuFaultRecord.SizeOf), type, n));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuEventData(Take(data, ref pos, n * VuEventRecord.SizeOf), type, n));
                            c.Add(new VuOverSpeedingControlData(Take(data, ref pos, 9), type));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuOverSpeedingEventData(Take(data, ref pos, n * VuOverSpeedingEventRecord.SizeOf), type, n));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuTimeAdjustmentData(Take(data, ref pos, n * VuTimeAdjustmentRecord.SizeOf), type, n));
                            break;
                        case TachoBlockType.DetailedSpeed:
                            count = GetInt16(Take(data, ref pos, 2), 0);
                            c.Add(new VuDetailedSpeedData(Take(data, ref pos, count * 64), type, count));
                            break;
                        default:
                            c.Add(new VuIdentification(Take(data, ref pos, 116), type));
                            c.Add(new SensorPaired(Take(data, ref pos, 20), type));
                            n = Take(data, ref pos, 1)[0];
                            c.Add(new VuCalibrationData(Take(data, ref pos, n * 167), type, n));
                            break;
                    }
                    // Consuming the signature leaves pos on the next transfer's 76 header.
                    Take(data, ref pos, 128); // signature
                    result.Add(element);
                }
            }
            catch (Exception ex)
            {
                // Without lengths in the file, nothing after a broken transfer can be found.
                Trace.WriteLine(string.Format("DddParser: transfer at {0}: {1}", pos, ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Slice throws when the block runs past the data, and pos then stays where it was; a
        /// successful read moves it by length.
        /// </summary>
        private static byte[] Take(byte[] data, ref int pos, int length)
        {
            var result = Slice(data, pos, length);
            pos += length;
            return result;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            // Each block is copied out so the element classes can index it from 0.
            var result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        /// <summary>
        /// Root Report; card files under Card (the card's identification first), vehicle unit
        /// transfers under VU: Overview, Activities/Activity per day, EventsFaults, DetailedSpeed,
        /// TechnicalData.
        /// </summary>
        public static string WriteTachoXml(List<DddElement> elements)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Report");
                // OrderBy on a bool puts false first, so Identification leads; OrderBy is stable,
                // so the other files keep their file order.
                var card = elements.Where(e => e.BlockType == TachoBlockType.Unknown).OrderBy(e => e.Name != "Identification").ToList();
                if (card.Count > 0)
                {
                    writer.WriteStartElement("Card");
                    foreach (var element in card) element.Write(writer);
                    // CardDataReport.CorrectXml needs these in every card.
                    foreach (var name in new[] { "Driver_Activity_Data", "Vehicles_Used", "Events_Data" }.Where(n => card.All(e => e.Name != n)))
                        writer.WriteElementString(name, string.Empty);
                    writer.WriteEndElement();
                }
                // Ordered by the enum values of the types; the writes below place Overview first,
                // then the Activities wrapper, then every type whose value is greater than
                // Activities.
                var vu = elements.Where(e => e.BlockType != TachoBlockType.Unknown).OrderBy(e => e.BlockType).ToList();
                if (vu.Count > 0)
                {
                    writer.WriteStartElement("VU");
                    foreach (var element in vu.Where(e => e.BlockType == TachoBlockType.Overview)) element.Write(writer);
                    // The Activities wrapper is written whenever any transfer exists, even with no
                    // daily transfers.
                    writer.WriteStartElement("Activities");
                    foreach (var element in vu.Where(e => e.BlockType == TachoBlockType.Activities)) element.Write(writer);
                    writer.WriteEndElement();
                    foreach (var element in vu.Where(e => e.BlockType > TachoBlockType.Activities)) element.Write(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Read after the using block, since disposing the writer flushes what it still buffers
            // into text.
            return text.ToString();
        }

        /// <summary>
        /// The first and last activity day of a download (card daily records or vehicle unit
        /// days); DateTime.MinValue for both when it has none.
        /// </summary>
        public static void GetBufferRange(byte[] data, out DateTime timeFrom, out DateTime timeTo)
        {
            // A download that parses to null counts as empty; days come from card daily records
            // and from the TimeReal that opens each daily Activities transfer.
            var days = (ParseToObjects(data) ?? new List<DddElement>()).SelectMany(e => e.ChildElements)
                .SelectMany(c => c is CardDriverActivity ? ((CardDriverActivity)c).ActivityDailyRecords.Select(r => r.DtActivityRecordDate)
                    : c is TimeReal && ((TimeReal)c).BlockType == TachoBlockType.Activities ? new[] { ((TimeReal)c).DtTime }
                    : Enumerable.Empty<DateTime>()).ToList();
            // Days of 3 and 5 March and 4 March give timeFrom on the 3rd and timeTo on the 5th,
            // whatever the order they were read in.
            timeFrom = days.Count > 0 ? days.Min() : DateTime.MinValue;
            timeTo = days.Count > 0 ? days.Max() : DateTime.MinValue;
        }
    }
}
