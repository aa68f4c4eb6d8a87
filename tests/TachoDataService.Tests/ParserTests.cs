/*
 * Builds synthetic tachograph downloads with DddBuilder and checks what DriverHelper makes of
 * them: a driver card holding three days in a wrapping activity buffer, and a vehicle unit
 * download with two days. ParseBuffer turns a download into report XML, which the tests read both
 * as elements and by deserialising into the card and device report classes. Dates come out as
 * dd/MM/yyyy HH:mm:ss, which D reproduces. Further tests cover the date range of a buffer, merging
 * several card or vehicle unit downloads over a period whose end is excluded, cut or unknown
 * input, and the identification written for workshop, company and control cards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;
using static TachoDataService.Tests.DddBuilder;
using CardReport = Selriren.Zalvinia.CardReport.Server.ReportClasses.Report;
using DeviceReport = Selriren.Zalvinia.DeviceReport.Server.ReportClasses.Report;

namespace TachoDataService.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Four consecutive days starting at midnight on 11 March 2024; activity and event times
        /// are built as offsets from them.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2024, 3, 11), Day2 = Day1.AddDays(1), Day3 = Day1.AddDays(2), Day4 = Day1.AddDays(3);

        /// <summary>
        /// Matches the parser's date text, so Day1 gives 11/03/2024 00:00:00; the invariant culture
        /// keeps the slashes whatever the machine's culture.
        /// </summary>
        private static string D(DateTime t) => t.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Three days in a 60-byte cyclic buffer; the oldest starts at 50 and wraps round its end.
        /// </summary>
        private static byte[] Card()
        {
            // Each record is 12 bytes plus 2 per change, giving 18, 16 and 20. Day 1 fills bytes
            // 50 to 59 and 0 to 7, day 2 starts at 8 and day 3 at 24, which becomes the newest
            // pointer. Each record begins with the length of the record before it (0, 18, 16),
            // which chains the records backwards.
            var activity = Activity(60, 50,
                DailyRecord(0, Day1, Change(0, 0, true, 3, 450), Change(0, 0, true, 0, 600), Change(1, 1, false, 2, 1439)),
                DailyRecord(18, Day2, Change(0, 0, true, 2, 0), Change(0, 0, true, 1, 720)),
                DailyRecord(16, Day3, Change(0, 0, true, 0, 0), Change(0, 1, true, 3, 60), Change(0, 0, true, 2, 120), Change(0, 0, true, 0, 180)));
            // The three event begins fill both slots of event type 1 and the first slot of type 2;
            // the other nine slots stay zero.
            return DriverCard("D123456789012300", new DateTime(2028, 1, 31), activity, Day1.AddHours(8), Day2.AddHours(9), Day3.AddHours(7)).ToArray();
        }

        /// <summary>
        /// Card in at 06:00 and out at 15:00; the second change, also at minute 360, is for slot 1
        /// with the card-inserted flag off.
        /// </summary>
        private static DddBuilder VuDay1() =>
            VuDay(Day1, Day1.AddHours(6), Day1.AddHours(15), Change(0, 0, true, 3, 360), Change(1, 0, false, 0, 360), Change(0, 0, true, 2, 900));

        /// <summary>
        /// The overview spans Day1 to 20:00 on Day2 around two daily transfers; the second day's
        /// changes fall at 07:00 and 08:00.
        /// </summary>
        private static byte[] Vu() => DddBuilder.Vu(Day1, Day2.AddHours(20), VuDay1(),
            VuDay(Day2, Day2.AddHours(7), Day2.AddHours(8), Change(0, 0, true, 1, 420), Change(0, 0, true, 3, 480))).ToArray();

        /// <summary>
        /// XElement.Parse cannot take the empty string that ParseBuffer returns for unreadable
        /// input, so those cases call ParseBuffer directly.
        /// </summary>
        private static XElement Parse(byte[] data) => XElement.Parse(DriverHelper.ParseBuffer(data, data.Length));

        private static T Deserialize<T>(string xml) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));

        /// <summary>
        /// The five fields of a change in a fixed order; an absent element gives null.
        /// </summary>
        private static string[] Fields(XElement change) => new[] { "Time", "Slot", "Activity", "Inserted", "Crew" }.Select(n => (string)change.Element(n)).ToArray();

        [Fact]
        public void CardDownloadGivesTheValuesTheReportsRead()
        {
            var report = Parse(Card());

            Assert.Equal("Report", report.Name);
            // The first cardNumber and cardExpiryDate of the document are the card's own.
            Assert.Equal("D123456789012300", report.Descendants("cardNumber").First().Value);
            Assert.Equal(D(new DateTime(2028, 1, 31)), report.Descendants("cardExpiryDate").First().Value);
            var name = report.Descendants("CardHolderName").First();
            Assert.Equal("Müller", (string)name.Element("holderSurname"));
            Assert.Equal("Hans Peter", (string)name.Element("holderFirstNames"));
            // The four BCD bytes 19 85 04 12 of the birth date come out as 12/04/1985.
            Assert.Equal("12/04/1985", report.Descendants("cardHolderBirthDate").Single().Value);
            // Read as its consumers read it, with DateTime.Parse in the current culture.
            Assert.Equal(new DateTime(2024, 3, 20, 9, 15, 0), DateTime.Parse(report.Element("Card").Descendants("lastCardDownload").Single().Value));

            // The days come out oldest first, although the oldest record wraps round the buffer
            // end and the newest lies in the middle of the buffer.
            var days = report.Elements("Card").Elements("Driver_Activity_Data").Elements("CardDriverActivity").Elements("ActivityDailyRecord").ToList();
            Assert.Equal(new[] { D(Day1), D(Day2), D(Day3) }, days.Select(d => (string)d.Element("activityRecordDate")));
            Assert.Equal(new[] { 3, 2, 4 }, days.Select(d => d.Elements("activityChangeInfo").Count()));
            var first = days[0].Elements("activityChangeInfo").ToList();
            // Minute 450 gives 07:30; a cleared inserted bit in the ActivityChangeInfo word is
            // written as Inserted 1.
            Assert.Equal(new[] { "07:30", "0", "3", "1", "0" }, Fields(first[0]));
            Assert.Equal(new[] { "10:00", "0", "0", "1", "0" }, Fields(first[1]));
            // Slot 1, crew 1, card not inserted, activity 2, at minute 1439, the last minute of
            // the day.
            Assert.Equal(new[] { "23:59", "1", "2", "0", "1" }, Fields(first[2]));
            // Day 3's second change at minute 60 has the crew bit set, so Crew reads 1.
            Assert.Equal(new[] { "01:00", "0", "3", "1", "1" }, Fields(days[2].Elements("activityChangeInfo").ElementAt(1)));

            // The empty vehicle slot and the unused event records are left out.
            var vehicles = report.Element("Card").Element("Vehicles_Used").Element("CardVehiclesUsed").Elements("CardVehicleRecord").ToList();
            // The vehicles file holds two 31-byte records and a zeroed third slot, with the
            // newest-record pointer at 1; the two used records come out in that order.
            Assert.Equal(new[] { D(new DateTime(2024, 3, 11, 6, 0, 0)), D(new DateTime(2024, 3, 12, 6, 0, 0)) }, vehicles.Select(v => (string)v.Element("vehicleFirstUse")));
            Assert.Equal("CD 456", vehicles[1].Descendants("vehicleRegistrationNumber").Single().Value);
            var events = report.Element("Card").Element("Events_Data").Elements("CardEventData").Single().Elements("CardEventRecord").ToList();
            Assert.Equal(new[] { D(Day1.AddHours(8)), D(Day2.AddHours(9)), D(Day3.AddHours(7)) }, events.Select(e => (string)e.Element("eventBeginTime")));
            // The event type is the begin's index divided by two, plus one, so the first two
            // begins are type 1 and the third is type 2.
            Assert.Equal(new[] { "1", "1", "2" }, events.Select(e => (string)e.Element("eventType")));
            Assert.Equal("C000000000000999", report.Descendants("controlCardNumber").Single().Element("cardNumber").Value);
        }

        [Fact]
        public void VehicleUnitDownloadGivesTheValuesTheReportsRead()
        {
            var report = Parse(Vu());
            var vu = report.Element("VU");

            // The eight serial number bytes are written as upper-case hexadecimal.
            Assert.Equal("0123456789ABCDEF", report.Descendants("vuSerialNumber").First().Value);
            Assert.Equal("Maker", report.Descendants("vuManufacturerName").First().Value);
            Assert.Equal(D(Day1), report.Descendants("minDownloadableTime").Single().Value);
            Assert.Equal(D(Day2.AddHours(20)), report.Descendants("maxDownloadableTime").Single().Value);
            // The download time is the first time after the registration in the overview transfer,
            // which here equals the maximum.
            Assert.Equal(D(Day2.AddHours(20)), report.Descendants("downloadingTime").Single().Value);
            // The vehicle's own registration comes before the one of the calibration record.
            Assert.Equal("AB 123", report.Descendants("vehicleRegistrationNumber").First().Value);
            Assert.Equal(D(new DateTime(2025, 5, 1)), report.Descendants("nextCalibrationDate").Single().Value);
            // The events-and-faults transfer starts with a fault count of 0, followed by one event
            // of type 0x07.
            Assert.Equal("0", vu.Element("EventsFaults").Element("VuFaultData").Element("noOfVuFaults").Value);
            Assert.Equal("7", vu.Element("EventsFaults").Element("VuEventData").Element("VuEventRecord").Element("eventType").Value);
            Assert.Equal(D(Day1), vu.Element("DetailedSpeed").Descendants("speedBlockBeginDate").Single().Value);

            var days = vu.Element("Activities").Elements("Activity").ToList();
            Assert.Equal(new[] { D(Day1), D(Day2) }, days.Select(d => (string)d.Element("TimeReal")));
            var changes = days[0].Element("VuActivityDailyData").Elements("ActivityChangeInfo").ToList();
            // Minute 360 is 06:00; the slot 1 change at the same minute follows the slot 0 change,
            // in the order the transfer lists them.
            Assert.Equal(new[] { "06:00", "0", "3", "1", "0" }, Fields(changes[0]));
            Assert.Equal(new[] { "06:00", "1", "0", "0", "0" }, Fields(changes[1]));
            Assert.Equal(new[] { "15:00", "0", "2", "1", "0" }, Fields(changes[2]));
            Assert.Equal(2, days[1].Element("VuActivityDailyData").Elements("ActivityChangeInfo").Count());
            // The card inserted on day 2 at 07:00 and withdrawn at 08:00 shows up in that day's
            // insertion and withdrawal data.
            var card = days[1].Element("VuCardIWData").Element("VuCardIWRecord");
            Assert.Equal(D(Day2.AddHours(7)), (string)card.Element("cardInsertionTime"));
            Assert.Equal(D(Day2.AddHours(8)), (string)card.Element("cardWithdrawalTime"));
            Assert.Equal("Müller", (string)card.Element("CardHolderName").Element("holderSurname"));
            Assert.Equal("Hans Peter", (string)card.Element("CardHolderName").Element("holderFirstNames"));
        }

        [Fact]
        public void DownloadsDeserialiseIntoTheReportClasses()
        {
            // Card() builds a new array on each call; both calls give the same bytes.
            var card = Deserialize<CardReport>(DriverHelper.ParseBuffer(Card(), Card().Length)).Card.Single();
            var days = card.Driver_Activity_Data.Single();
            Assert.Equal(new[] { D(Day1), D(Day2), D(Day3) }, days.Select(d => d.activityRecordDate));
            var c = days[0].activityChangeInfo[2];
            // The report classes hold the same strings as the XML elements.
            Assert.Equal(new[] { "23:59", "1", "2", "0", "1" }, new[] { c.Time, c.Slot, c.Activity, c.Inserted, c.Crew });
            Assert.Equal(D(new DateTime(2024, 3, 12, 12, 0, 0)), card.Vehicles_Used.Single().CardVehicleRecord[1].vehicleLastUse);
            // Each event ends five minutes after it begins, so 09:00 on day 2 gives 09:05.
            Assert.Equal(D(Day2.AddHours(9).AddMinutes(5)), card.Events_Data.Single()[1].eventEndTime);

            var vu = Deserialize<DeviceReport>(DriverHelper.ParseBuffer(Vu(), Vu().Length)).VU.Single();
            Assert.Equal(new[] { D(Day1), D(Day2) }, vu.Activities.Select(a => a.TimeReal));
            Assert.Equal(new[] { "3", "0", "2" }, vu.Activities[0].VuActivityDailyData.Single().ActivityChangeInfo.Select(c => c.Activity));
            Assert.Equal("08:00", vu.Activities[1].VuActivityDailyData.Single().ActivityChangeInfo[1].Time);
            Assert.Equal(D(Day1), vu.Overview.Single().VuDownloadablePeriod.Single().minDownloadableTime);
            Assert.Equal("F000000000000777", vu.Overview.Single().VuDownloadActivityData.Single().FullCardNumber.Single().cardNumber);
            // The control activity's download period ends at the last time in the overview
            // transfer, 20:00 on day 2.
            Assert.Equal(D(Day2.AddHours(20)), vu.Overview.Single().VuControlActivityData.Single().ControlActivityRecord.Single().downloadPeriodEndTime);
            var identification = vu.TechnicalData.Single().VuIdentification.Single();
            Assert.Equal("0101", identification.VuSoftwareIdentification.Single().vuSoftwareVersion);
            var calibration = vu.TechnicalData.Single().VuCalibrationData.Single().VuCalibrationRecord.Single();
            Assert.Equal("CAL 1", calibration.vehicleRegistrationNumber);
            Assert.Equal(D(new DateTime(2025, 5, 1)), calibration.nextCalibrationDate);
        }

        [Fact]
        public void ChipSerialNumberIsBigEndianAndItsMonthYearBcd()
        {
            var icc = Parse(new DddBuilder().Ef(0x0002, new DddBuilder().U8(1, 0x01, 0x02, 0x03, 0x04, 0x03, 0x24, 5, 0x10).Text("APPROVAL", 8).Zero(8)).ToArray())
                .Descendants("ExtendedSerialNumber").Single();
            // The bytes 01 02 03 04 read big-endian give 16,909,060 (16,777,216 + 131,072 + 768 +
            // 4); the next two BCD bytes give month 3 and year byte 24, read as 2024.
            Assert.Equal(new[] { "16909060", "2024", "3" }, new[] { "serialNumber", "year", "month" }.Select(n => (string)icc.Element(n)));
        }

        [Fact]
        public void BufferRangeIsTheFirstAndLastActivityDay()
        {
            // The range uses the dates of the first and last daily records, not the downloadable
            // period, so the vehicle unit gives Day2 rather than 20:00 on Day2.
            DriverHelper.GetBufferRange(Card(), Card().Length, out var from, out var to);
            Assert.Equal((Day1, Day3), (from, to));
            DriverHelper.GetBufferRange(Vu(), Vu().Length, out from, out to);
            Assert.Equal((Day1, Day2), (from, to));
            // Only the given length counts: the cut leaves the card without its activity file.
            DriverHelper.GetBufferRange(Card(), 700, out from, out to);
            // With no readable activity, both ends are DateTime.MinValue.
            Assert.Equal((DateTime.MinValue, DateTime.MinValue), (from, to));
        }

        [Fact]
        public void MergingCardDownloadsGivesEachDayOnceFromTheNewest()
        {
            // The older card has days 1 to 3, with its day 3 ending at 03:00, and events on days
            // 1, 2 and 3.
            var older = Card();
            // The newer download has day 3 complete and day 4; both hold the two events of type 1.
            var newer = DriverCard("D123456789012300", new DateTime(2028, 1, 31), Activity(100, 0,
                DailyRecord(0, Day3, Change(0, 0, true, 3, 0), Change(0, 0, true, 0, 600)),
                DailyRecord(16, Day4, Change(0, 0, true, 2, 30))), Day1.AddHours(8), Day2.AddHours(9)).ToArray();

            // The newer card comes first, and a three-byte buffer that is no download is passed
            // too; the period runs from Day2 to the start of the day after Day4.
            var xml = DriverHelper.MergeCardDddFiles(new List<byte[]> { newer, older, new byte[] { 1, 2, 3 } }, Day2, Day4.AddDays(1));

            var doc = XDocument.Parse(xml);
            var days = doc.Root.Elements("Card").Elements("Driver_Activity_Data").Elements("CardDriverActivity").Elements("ActivityDailyRecord").ToList();
            // Day 1 lies before the period, and day 3, found in both cards, appears once.
            Assert.Equal(new[] { D(Day2), D(Day3), D(Day4) }, days.Select(d => (string)d.Element("activityRecordDate")));
            // The day 3 kept is the newer card's, whose last change is at 10:00; the older card's
            // day 3 ends with a change at 03:00.
            Assert.Equal(new[] { "10:00", "0", "0", "1", "0" }, Fields(days[1].Elements("activityChangeInfo").Last()));
            // The merged card data sits in one document, with no nested Report element.
            Assert.Empty(doc.Root.Elements("Report"));
            // Day 1 and its event lie before the period; the events of both downloads appear once.
            Assert.Equal(new[] { D(Day2.AddHours(9)), D(Day3.AddHours(7)) }, doc.Descendants("eventBeginTime").Select(e => e.Value));
            Assert.Equal(3, Deserialize<CardReport>(xml).Card.Single().Driver_Activity_Data.Single().Length);

            // A list without any card download gives null rather than an empty document.
            Assert.Null(DriverHelper.MergeCardDddFiles(new List<byte[]> { Vu() }, Day1, Day4));
        }

        [Fact]
        public void MergingVehicleUnitDownloadsGivesEachDayOnceFromTheNewest()
        {
            // The newer download has day 2 with three changes, the last at minute 1000, plus a day
            // 3; its overview runs to 20:00 on Day3.
            var newer = DddBuilder.Vu(Day2, Day3.AddHours(20),
                VuDay(Day2, Day2.AddHours(7), Day2.AddHours(18), Change(0, 0, true, 1, 420), Change(0, 0, true, 3, 480), Change(0, 0, true, 0, 1000)),
                VuDay(Day3, Day3.AddHours(7), Day3.AddHours(8), Change(0, 0, true, 2, 420))).ToArray();

            // The card download in the list is skipped, and the period covers days 1 to 3.
            var xml = DriverHelper.MergeDeviceDddFiles(new List<byte[]> { newer, Vu(), Card() }, Day1, Day3.AddDays(1));

            var days = XDocument.Parse(xml).Root.Elements("VU").Elements("Activities").Elements("Activity").ToList();
            Assert.Equal(new[] { D(Day1), D(Day2), D(Day3) }, days.Select(d => (string)d.Element("TimeReal")));
            // Day 2 carries the newer unit's three changes, not the two from Vu().
            Assert.Equal(3, days[1].Element("VuActivityDailyData").Elements("ActivityChangeInfo").Count());
            // The rest of the document is the newest download's.
            Assert.Equal(D(Day3.AddHours(20)), XDocument.Parse(xml).Descendants("maxDownloadableTime").Single().Value);
            Assert.Equal(3, Deserialize<DeviceReport>(xml).VU.Single().Activities.Length);

            // The end of the period is not included.
            Assert.Equal(new[] { D(Day2) }, XDocument.Parse(DriverHelper.MergeDeviceDddFiles(new List<byte[]> { Vu(), newer }, Day2, Day3)).Descendants("TimeReal").Select(t => t.Value));
            // No day falls in the period, so the result is null, as it is for an empty list.
            Assert.Null(DriverHelper.MergeDeviceDddFiles(new List<byte[]> { Vu() }, Day4, Day4.AddDays(1)));
            Assert.Null(DriverHelper.MergeDeviceDddFiles(new List<byte[]>(), Day1, Day4));
        }

        [Fact]
        public void TruncatedOrUnknownFilesGiveWhatCanBeRead()
        {
            // Unrecognised bytes, no bytes at all, and a 76 01 header with almost no data each
            // give an empty string rather than an exception.
            Assert.Equal(string.Empty, DriverHelper.ParseBuffer(new byte[] { 0x68, 0x65, 0x6C, 0x6C, 0x6F }, 5));
            Assert.Equal(string.Empty, DriverHelper.ParseBuffer(new byte[0], 0));
            Assert.Equal(string.Empty, DriverHelper.ParseBuffer(new byte[] { 0x76, 0x01, 0x00 }, 3));

            // A card cut inside the driver activity file (from byte 1638) keeps the files before it.
            var cut = Parse(Card().Take(1660).ToArray());
            // The identification and events files lie before the cut, so they are read.
            Assert.Equal("D123456789012300", cut.Descendants("cardNumber").First().Value);
            Assert.Equal(3, cut.Descendants("CardEventRecord").Count());
            Assert.Empty(cut.Descendants("ActivityDailyRecord"));

            // An identification file too short for its layout is left out, the rest is read.
            var shortIdentification = new DddBuilder().Ef(0x0002, new DddBuilder().Zero(25)).Ef(0x0520, new DddBuilder().Zero(10))
                .Ef(0x0504, Activity(30, 0, DailyRecord(0, Day1, Change(0, 0, true, 3, 0)))).ToArray();
            var partial = Parse(shortIdentification);
            // The 10-byte identification is too short and gives no Identification element, yet the
            // activity file after it is still read.
            Assert.Empty(partial.Descendants("Identification"));
            Assert.Equal(D(Day1), partial.Descendants("activityRecordDate").Single().Value);

            // A vehicle unit file cut inside the second day (the overview is 654 bytes) keeps the
            // overview and the first day.
            var vu = Parse(Vu().Take(654 + VuDay1().Count + 20).ToArray());
            Assert.Equal(D(Day1), vu.Descendants("minDownloadableTime").Single().Value);
            // Only the first day is whole, so only its date appears.
            Assert.Equal(new[] { D(Day1) }, vu.Descendants("TimeReal").Select(t => t.Value));

            // A newest-record pointer the walk never meets: the buffer holds one record.
            var loop = new DddBuilder().Ef(0x0504, new DddBuilder().U16(0).U16(7).Add(DailyRecord(0, Day1, Change(0, 0, true, 3, 0)))).ToArray();
            // The buffer is the 14-byte record alone, with pointer 7 inside it; the walk stops
            // after that one record instead of going round again.
            Assert.Single(Parse(loop).Descendants("ActivityDailyRecord"));

            // The control character U+0001, the unpaired low surrogate and U+FFFE are removed,
            // while the surrogate pair before the stray half is kept.
            Assert.Equal("ab\uD83D\uDE00c", DriverHelper.RemoveXmlInvalidCharacters("a\u0001b\uD83D\uDE00\uDE00c\uFFFE"));
        }

        [Fact]
        public void WorkshopCompanyAndControlCardsWriteTheirOwnIdentification()
        {
            // Identification shared by the three cards: card number, issuing authority and three
            // dates with expiry on 28 February 2029, followed by the holder block each card passes
            // in.
            DddBuilder Identification(DddBuilder holder) => new DddBuilder().U8(2).Text("X000000000000042", 16).Name("Authority")
                .Time(Day1).Time(Day1).Time(new DateTime(2029, 2, 28)).Add(holder.ToArray());
            var calibration = new DddBuilder().U16(2).U8(1);
            // Two calibration records for the registrations R 0 and R 1; the second is the last
            // data in the file.
            for (var i = 0; i < 2; i++)
                calibration.U8(1).Text("VIN", 17).Registration("R " + i).U16(1).U16(2).U16(3).Text("tyre", 15).U8(90).U24(1).U24(2)
                    .Time(Day1).Time(Day1.AddDays(i)).Time(Day4).Text("part", 16).Zero(16);

            // The first byte of the application identification is the card type, 2 here, and the
            // identification then comes out as WorkshopCardHolderIdentification.
            var workshopCard = new DddBuilder().Ef(0x0501, new DddBuilder().U8(2, 0, 1, 3, 3).U16(100).U16(4).U8(2, 2))
                .Ef(0x0520, Identification(new DddBuilder().Name("Garage").Name("Lane 3").Name("Smith").Name("Ann").Text("en", 2)))
                .Ef(0x050A, calibration).Ef(0x0505, new DddBuilder().U16(0).Zero(4 * 31)).ToArray();
            var workshop = Parse(workshopCard);
            Assert.Equal("Garage", workshop.Descendants("WorkshopCardHolderIdentification").Single().Element("workshopName").Value);
            Assert.Equal("3", workshop.Descendants("noOfFaultsPerType").Single().Value);
            // The record that ends the file is read too.
            Assert.Equal(new[] { "R 0", "R 1" }, workshop.Descendants("WorkshopCardCalibrationRecord").Select(r => r.Descendants("vehicleRegistrationNumber").Single().Value));

            // Company card 4 (EU equipment type) with a company activity naming another card.
            var companyCard = new DddBuilder().Ef(0x0501, new DddBuilder().U8(4, 0, 1).U16(1))
                .Ef(0x050D, new DddBuilder().U16(0).U8(1).Time(Day2).FullCardNumber(1, "D999999999999900").Registration("AB 1").Time(Day1).Time(Day2))
                .Ef(0x0520, Identification(new DddBuilder().Name("Fleet Ltd").Name("Dock 4").Text("en", 2))).ToArray();
            var company = Parse(companyCard);
            // The company activity file comes before the identification in the bytes, yet the
            // card's own number is the first cardNumber in the XML.
            Assert.Equal("X000000000000042", company.Descendants("cardNumber").First().Value);
            Assert.Equal("Fleet Ltd", company.Descendants("CompanyCardHolderIdentification").Single().Element("companyName").Value);
            // The card named in the company activity record appears under companylCardNumber.
            Assert.Equal("D999999999999900", company.Descendants("companylCardNumber").Single().Element("cardNumber").Value);

            // Control card 3.
            var control = Parse(new DddBuilder().Ef(0x0501, new DddBuilder().U8(3, 0, 1).U16(1))
                .Ef(0x0520, Identification(new DddBuilder().Name("Police").Name("Main St").Name("Roe").Name("Jo").Text("en", 2))).ToArray());
            Assert.Equal("Police", control.Descendants("ControlCardHolderIdentification").Single().Element("controlBodyName").Value);
            // The control card's expiry is the third date in the identification.
            Assert.Equal(D(new DateTime(2029, 2, 28)), control.Descendants("cardExpiryDate").Single().Value);

            // Cards without activity, events or vehicles (or with only empty vehicle slots) still merge.
            var merged = DriverHelper.MergeCardDddFiles(new List<byte[]> { workshopCard, companyCard }, Day1, Day4);
            // The workshop card's vehicle file holds only empty slots and the company card has
            // none, so Vehicles_Used is empty.
            Assert.Empty(Deserialize<CardReport>(merged).Card.Single().Vehicles_Used);
        }
    }
}
