/*
 * Builds synthetic card and vehicle-unit downloads with DddBuilder and uploads them once through
 * the service. The reports, the day, week and month summaries and the driver-work and vehicle
 * lists are then checked against totals worked out by hand. Every test gets its client from
 * Client(), which reads Ids first so the shared uploads are in the database before any report is
 * asked for. The tests all read the same stored card and unit and only add downloads under card or
 * serial numbers of their own, so they can run in any order. Rows and Days turn service results
 * into short strings for comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;
using static TachoDataService.Tests.DddBuilder;
using CardItem = Selriren.Zalvinia.CardReport.Server.ActivityItem;
using DeviceItem = Selriren.Zalvinia.DeviceReport.Server.ActivityItem;

namespace TachoDataService.Tests
{
    /// <summary>
    /// The reports of a card and of a vehicle unit, each with two uploaded downloads that share
    /// 31 March (the newer one has it complete), round the end of March 2024.
    /// </summary>
    [Collection("Database"), Trait("Category", "Database")]
    public class ReportTests
    {
        /// <summary>
        /// Card number of both March/April card downloads; Upload finds the stored card by it.
        /// </summary>
        private const string CardNumber = "D700000000000001";

        /// <summary>
        /// 29 March 2024 is a Friday, so Mar31 is a Sunday and Apr1 a Monday; the week and month
        /// tests rely on this.
        /// </summary>
        private static readonly DateTime Mar29 = new DateTime(2024, 3, 29), Mar30 = Mar29.AddDays(1), Mar31 = Mar29.AddDays(2),
            Apr1 = Mar29.AddDays(3), Apr2 = Mar29.AddDays(4), Apr3 = Mar29.AddDays(5);

        /// <summary>
        /// The four uploads run once for the whole class, on the first read of Value by whichever
        /// test comes first; later reads reuse the stored ids.
        /// </summary>
        private static readonly Lazy<(int Card, int Device)> Ids = new Lazy<(int, int)>(Upload);

        /// <summary>Changes of slot 0 such as "R0:00 D6:00": Rest, Available, Work or Driving from a time.</summary>
        private static int[] Changes(string changes) => changes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(c => Change(0, 0, true, "RAWD".IndexOf(c[0]), (int)TimeSpan.Parse(c.Substring(1)).TotalMinutes)).ToArray();

        /// <summary>
        /// Keyed by day; Apr1 has no changes and gives an empty array. Each string is read by
        /// Changes(string): "D6:00" is index 3 of "RAWD" at 360 minutes, and an empty string gives
        /// no changes.
        /// </summary>
        private static readonly Dictionary<DateTime, string> Day = new Dictionary<DateTime, string>
        {
            // 5 h of driving at a stretch, then rest to midnight.
            { Mar29, "R0:00 D6:00 W11:00 R12:00" },
            // 10 h of driving in stretches of 2 h.
            { Mar30, "R0:00 D6:00 R8:00 D8:30 R10:30 D11:00 R13:00 D13:30 R15:30 D16:00 R18:00" },
            { Mar31, "W0:00 D1:00 R3:00" },
            { Apr1, "" },
            // 5 h of driving up to midnight.
            { Apr2, "A0:00 D19:00" }
        };

        /// <summary>The changes of a day in the download that begins with first: the older one lacks 31 March's last.</summary>
        private static int[] Changes(DateTime day, DateTime first) => Changes(day == Mar31 && first == Mar29 ? "W0:00 D1:00" : Day[day]);

        /// <summary>
        /// Builds one card download holding a daily record for each given day, in order.
        /// </summary>
        private static byte[] Card(params DateTime[] days)
        {
            var records = new List<byte[]>();
            // A record's first argument is the previous record's length, or 0 for the first.
            // days[0] tells Changes whether this is the older download, whose 31 March ends at the
            // driving from 1:00.
            foreach (var day in days)
                records.Add(DailyRecord(records.Count == 0 ? 0 : records.Last().Length, day, Changes(day, days[0])));
            // The card's number, expiry date and the Activity arguments are the same for both
            // downloads, so the service sees two downloads of one card.
            return DriverCard(CardNumber, new DateTime(2028, 1, 31), Activity(300, 0, records.ToArray())).ToArray();
        }

        /// <summary>
        /// Builds a unit download covering the first day to 20:00 of the last. Each day's In and
        /// Out are hours after that day's midnight, so (Apr2, 18, 25) runs from 18:00 on 2 April to
        /// 01:00 on 3 April.
        /// </summary>
        private static byte[] Vu(params (DateTime Day, double In, double Out)[] days) =>
            Serial(0x70, DddBuilder.Vu(days[0].Day, days.Last().Day.AddHours(20), days.Select(d => VuDay(d.Day, d.Day.AddHours(d.In), d.Day.AddHours(d.Out), Changes(d.Day, days[0].Day))).ToArray()));

        /// <summary>A serial number of its own (first byte given), so that no other test's downloads join this unit.</summary>
        private static byte[] Serial(byte first, DddBuilder vu)
        {
            var bytes = vu.ToArray();
            // Overwrites the first of the bytes 01 23 45 67 found in the built download. With 0x70
            // the unit is stored as 7023456789ABCDEF, the number Upload looks up.
            bytes[Enumerable.Range(0, bytes.Length).First(i => bytes[i] == 0x01 && bytes[i + 1] == 0x23 && bytes[i + 2] == 0x45 && bytes[i + 3] == 0x67)] = first;
            return bytes;
        }

        /// <summary>
        /// Dates of the second card, kept apart from the March data.
        /// </summary>
        private static readonly DateTime May1 = new DateTime(2024, 5, 1), May31 = new DateTime(2024, 5, 31);

        /// <summary>Another card: 6 h 15 of driving in short stretches on each of 1-15 May (93.75 h), 5 h at a stretch on 31 May.</summary>
        private static readonly Lazy<int> FortnightCard = new Lazy<int>(() =>
        {
            // One daily record per day: 1-15 May, then 31 May after a gap.
            var records = new List<byte[]>();
            foreach (var day in Enumerable.Range(0, 15).Select(d => May1.AddDays(d)).Concat(new[] { May31 }))
                records.Add(DailyRecord(records.Count == 0 ? 0 : records.Last().Length, day,
                    Changes(day == May31 ? "R0:00 D6:00 R11:00" : "R0:00 D6:00 R8:00 D8:30 R10:30 D11:00 R13:15")));
            // Uploads under its own card number, so the March card's reports are unchanged.
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
                client.Service.UploadData(DriverCard("D700000000000003", new DateTime(2028, 1, 31), Activity(600, 0, records.ToArray())).ToArray(), null);
            using (var db = new TachoDataEntities())
                return db.CardSet.Single(c => c.CardNumber == "D700000000000003").CardId;
        });

        /// <summary>
        /// Uploads the older card and unit downloads before the newer ones, then reads back the ids
        /// the service stored.
        /// </summary>
        private static (int, int) Upload()
        {
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
            {
                // The two card downloads share 31 March; only the second holds its rest from 3:00.
                client.Service.UploadData(Card(Mar29, Mar30, Mar31), null);
                client.Service.UploadData(Card(Mar31, Apr1, Apr2), null);
                // Unit downloads with insertions and withdrawals per day. The withdrawal at 10:00
                // on 29 March is what cuts that day's driving in DriverWork.
                client.Service.UploadData(Vu((Mar29, 5, 10), (Mar30, 5, 20), (Mar31, 5, 6)), null);
                client.Service.UploadData(Vu((Mar31, 0.5, 2), (Apr1, 7, 8), (Apr2, 18, 25)), null);
            }
            // Single throws unless each upload pair was stored as exactly one card and one unit.
            using (var db = new TachoDataEntities())
                return (db.CardSet.Single(c => c.CardNumber == CardNumber).CardId, db.DeviceSet.Single(d => d.DeviceNumber == "7023456789ABCDEF").DeviceId);
        }

        /// <summary>
        /// The downloads are uploaded first: under Mono a client's first call hangs while another
        /// client's channel is made but not yet opened.
        /// </summary>
        private static ServiceClient Client()
        {
            // Reading Value runs Upload on its own client before this one is made.
            var _ = Ids.Value;
            return new ServiceClient("admini$trator", TestDatabase.Password);
        }

        /// <summary>
        /// Formats one summary row with invariant culture. For example 29 March: rest 0-6 and 12-24
        /// = 18 h, driving 6-11 = 5 h and work 11-12 = 1 h give "29.03 R18 A0 W1 D5 x1".
        /// </summary>
        private static string Row(DateTime date, TimeSpan rest, TimeSpan ready, TimeSpan work, TimeSpan driving, int marks) =>
            string.Format(CultureInfo.InvariantCulture, "{0:dd.MM} R{1} A{2} W{3} D{4} x{5}", date, rest.TotalHours, ready.TotalHours, work.TotalHours, driving.TotalHours, marks);

        /// <summary>
        /// Card and unit summary rows are of different types with the same members, hence two
        /// overloads.
        /// </summary>
        private static string[] Rows(IEnumerable<CardItem> items) => items.Select(i => Row(i.Date, i.RestTime, i.ReadyTime, i.WorkTime, i.DrivingTime, i.DisturbancesCount)).ToArray();

        private static string[] Rows(IEnumerable<DeviceItem> items) => items.Select(i => Row(i.Date, i.RestTime, i.ReadyTime, i.WorkTime, i.DrivingTime, i.DisturbancesCount)).ToArray();

        /// <summary>
        /// Reads the first five characters of each non-empty day element's first child, such as
        /// 30/03, and counts that day's ActivityChangeInfo elements case-insensitively. A day given
        /// by both downloads would show up twice.
        /// </summary>
        private static string[] Days(string xml, string path) =>
            XDocument.Parse(xml).Root.Descendants(path).Where(d => d.HasElements).Select(d => d.Elements().First().Value.Substring(0, 5) + " " + d.Descendants().Count(e => e.Name.LocalName.ToLower() == "activitychangeinfo")).ToArray();

        [Fact]
        public void CardDataReportHoldsEachDayOnceAndWithoutFilterTwoWeeksMore()
        {
            using (var client = Client())
            {
                var service = client.Service;
                // 31/03 has 3 changes, so the filtered report takes the newer download's day and
                // lists it once.
                Assert.Equal(new[] { "30/03 11", "31/03 3", "01/04 0", "02/04 2" },
                    Days(service.GetCardDataReportFiltered(Ids.Value.Card, Mar30, Apr3).XmlData, "ActivityDailyRecord"));
                // The unfiltered report also holds 29/03 from before the period.
                Assert.Equal(new[] { "29/03 4", "30/03 11", "31/03 3", "01/04 0", "02/04 2" },
                    Days(service.GetCardDataReport(Ids.Value.Card, Mar30, Apr3).XmlData, "ActivityDailyRecord"));
            }
        }

        [Fact]
        public void DeviceDataReportHoldsEachDayOnce()
        {
            using (var client = Client())
            {
                var service = client.Service;
                // For the unit both reports give the same days, each once and with the newer 31
                // March.
                var expected = new[] { "30/03 11", "31/03 3", "01/04 0", "02/04 2" };
                Assert.Equal(expected, Days(service.GetDeviceDataReport(Ids.Value.Device, Mar30, Apr3).XmlData, "Activity"));
                Assert.Equal(expected, Days(service.GetDeviceDataReportFiltered(Ids.Value.Device, Mar30, Apr3).XmlData, "Activity"));
            }
        }

        /// <summary>
        /// Each day's last activity runs to midnight; a day without changes counts nothing; a
        /// driving stretch over 4 h and daily driving over 9 h are marked.
        /// </summary>
        [Theory, InlineData(true), InlineData(false)]
        public void ShortReportsForDaysGiveEachDaysTotalsAndMarks(bool card)
        {
            using (var client = Client())
            {
                var service = client.Service;
                // 31 March rests from 3:00 to midnight: 21 h. 2 April is available 0-19 and drives
                // 19-24. 30 March's 10 h of driving is marked once; none of its stretches is over
                // 4 h.
                Assert.Equal(new[] { "29.03 R18 A0 W1 D5 x1", "30.03 R14 A0 W0 D10 x1",
                    "31.03 R21 A0 W1 D2 x0", "01.04 R0 A0 W0 D0 x0",
                    "02.04 R0 A19 W0 D5 x1" },
                    card ? Rows(service.GetShortCardReportForDays(Ids.Value.Card, Mar29, Apr3).ActivityItems)
                        : Rows(service.GetShortDeviceReportForDays(Ids.Value.Device, Mar29, Apr3).ActivityItems));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ShortReportsForWeeksSumTheWeeksStartingOnTheGivenDay(bool card)
        {
            using (var client = Client())
            {
                var service = client.Service;
                Func<DayOfWeek, string[]> weeks = first => card ? Rows(service.GetShortCardReportForWeeks(first, Ids.Value.Card, Mar29, Apr3).ActivityItems)
                    : Rows(service.GetShortDeviceReportForWeeks(first, Ids.Value.Device, Mar29, Apr3).ActivityItems);
                // Monday weeks: 25 March's week sums 29-31 March: rest 18+14+21 = 53, driving
                // 5+10+2 = 17.
                Assert.Equal(new[] { "25.03 R53 A0 W2 D17 x2", "01.04 R0 A19 W0 D5 x1" },
                    weeks(DayOfWeek.Monday));
                // Saturday weeks: Friday 29 March stands alone in the week from 23 March, and 30
                // March-2 April fall in the next.
                Assert.Equal(new[] { "23.03 R18 A0 W1 D5 x1", "30.03 R35 A19 W1 D17 x2" },
                    weeks(DayOfWeek.Saturday));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ShortReportsForMonthsSumTheMonthsWithTheirLastDay(bool card)
        {
            using (var client = Client())
            {
                var service = client.Service;
                Func<DateTime, string[]> months = to => card ? Rows(service.GetShortCardReportForMonths(Ids.Value.Card, Mar29, to).ActivityItems)
                    : Rows(service.GetShortDeviceReportForMonths(Ids.Value.Device, Mar29, to).ActivityItems);
                // Same sums as the Monday week of 25 March, as that week's days with data are all
                // in March.
                var march = "01.03 R53 A0 W2 D17 x2";
                Assert.Equal(new[] { march, "01.04 R0 A19 W0 D5 x1" }, months(Apr3));
                // A period ending in March still counts 31 March.
                Assert.Equal(new[] { march }, months(Apr1.AddSeconds(-1)));
            }
        }

        /// <summary>A week starts at midnight of its first day, whatever the time of day of the period's ends.</summary>
        [Theory, InlineData(true), InlineData(false)]
        public void ShortReportsForWeeksStartAtMidnightWhateverTheTimesOfThePeriod(bool card)
        {
            using (var client = Client())
            {
                var service = client.Service;
                // The card row starts at 10:00 on 30 March and so holds only 31 March-2 April:
                // driving 2+5 = 7. The unit row also holds all of 30 March: driving 17.
                Func<DayOfWeek, DateTime, DateTime, string[]> weeks = (first, from, to) => card ? Rows(service.GetShortCardReportForWeeks(first, Ids.Value.Card, from, to).ActivityItems)
                    : Rows(service.GetShortDeviceReportForWeeks(first, Ids.Value.Device, from, to).ActivityItems);
                // The card counts only the days in the period, the unit those of the whole week.
                Assert.Equal(new[] { card ? "30.03 R21 A19 W1 D7 x2" : "30.03 R35 A19 W1 D17 x2" }, weeks(DayOfWeek.Saturday, Mar30.AddHours(10), Apr3));
                // A Tuesday week from 26 March ends on 1 April, which has no changes, so the sums
                // match March's.
                Assert.Equal(new[] { "26.03 R53 A0 W2 D17 x2" }, weeks(DayOfWeek.Tuesday, Mar29, Apr1.AddHours(10)));
            }
        }

        /// <summary>No two weeks of 1-15 May hold over 90 h of driving: only 31 May's 5 h at a stretch is marked.</summary>
        [Fact]
        public void ShortCardReportsSumTheDrivingOfTwoWeeksOverFourteenDays()
        {
            // Uploads the second card on first use only.
            var card = FortnightCard.Value;
            using (var client = Client())
            {
                var service = client.Service;
                // Each report sums its marks over all rows, so 93.75 h over 1-15 May gives no mark
                // in any of the three.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { service.GetShortCardReportForDays(card, May1, May31.AddDays(1)).ActivityItems.Sum(i => i.DisturbancesCount),
                    service.GetShortCardReportForWeeks(DayOfWeek.Monday, card, May1, May31.AddDays(1)).ActivityItems.Sum(i => i.DisturbancesCount),
                    service.GetShortCardReportForMonths(card, May1, May31.AddMonths(1)).ActivityItems.Sum(i => i.DisturbancesCount) });
            }
        }

        [Fact]
        public void ShortCardReportForMonthsChecksTheLastDayOfTheFinalMonth()
        {
            // The period ends one second before 1 June, so the month of May must still count its
            // last day, 31 May.
            var card = FortnightCard.Value;
            using (var client = Client())
                Assert.Equal(1, client.Service.GetShortCardReportForMonths(card, May1, May31.AddDays(1).AddSeconds(-1)).ActivityItems.Single().DisturbancesCount);
        }

        /// <summary>
        /// A unit's day with changes of both slots, listed slot by slot: slot 0's driving from
        /// 18:00 runs to midnight (over 4 h at a stretch), not to slot 1's first change.
        /// </summary>
        [Fact]
        public void ShortDeviceReportsTimeEachSlotsChangesByThemselves()
        {
            // A Monday with its own unit, uploaded in this test only.
            var day = new DateTime(2024, 6, 3);
            // Slot 0 rests from 0:00 and drives from 18:00; slot 1 is available from 0:00.
            int[] changes = { Change(0, 0, true, 0, 0), Change(0, 0, true, 3, 18 * 60), Change(1, 0, true, 1, 0) };
            using (var client = Client())
            {
                var service = client.Service;
                // Serial 0x71 gives the unit number 7123456789ABCDEF, read back below.
                service.UploadData(Serial(0x71, DddBuilder.Vu(day, day.AddHours(20), VuDay(day, day, day.AddHours(23), changes))), null);
                int device;
                using (var db = new TachoDataEntities())
                    device = db.DeviceSet.Single(d => d.DeviceNumber == "7123456789ABCDEF").DeviceId;
                Assert.Equal(new[] { 1, 1, 1 }, new[] { service.GetShortDeviceReportForDays(device, day, day.AddDays(1)).ActivityItems.Single().DisturbancesCount,
                    service.GetShortDeviceReportForWeeks(DayOfWeek.Monday, device, day, day.AddDays(1)).ActivityItems.Single().DisturbancesCount,
                    service.GetShortDeviceReportForMonths(device, day, day.AddDays(1)).ActivityItems.Single().DisturbancesCount });
            }
        }

        [Fact]
        public void DriverWorkGivesEachDaysCardsWithTheirSlotsDrivingWhileInserted()
        {
            using (var client = Client())
            {
                var days = client.Service.GetDriverWork(Ids.Value.Device, Mar29, Apr3);
                // One entry per day 29 March-2 April, and each holds one card record.
                Assert.Equal(new[] { Mar29, Mar30, Mar31, Apr1, Apr2 }, days.Select(d => d.Date));
                var cards = days.Select(d => d.DriverWorkRecords.Single()).ToList();
                // The withdrawal at 10:00 cuts the 5 h of 29 March; 2 April's driving runs to midnight.
                Assert.Equal(new double[] { 4, 10, 1, 0, 5 }, cards.Select(c => c.DrivingTime.TotalHours));
                Assert.Equal(new[] { Apr2.AddHours(18), Apr3.AddHours(1) }, new[] { cards[4].CardInsertionTime, cards[4].CardWithdrawalTime });
                Assert.All(cards, c => Assert.Equal("Müller Hans Peter 5000 5100", c.DriverName + " " + c.OdometerBegin + " " + c.OdometerEnd));
            }
        }

        [Fact]
        public void VehicleUsedGivesTheCardsVehicleRecordsInThePeriodOnce()
        {
            using (var client = Client())
            {
                var service = client.Service;
                // Two downloads of another card (its days 11 and 12 March) hold the same two vehicles.
                var day = new DateTime(2024, 3, 11);
                // The two downloads of card ...02 hold the days 11 and 12 March, each with driving
                // from 6:00.
                service.UploadData(DriverCard("D700000000000002", new DateTime(2028, 1, 31), Activity(50, 0, DailyRecord(0, day, Changes("D6:00")))).ToArray(), null);
                service.UploadData(DriverCard("D700000000000002", new DateTime(2028, 1, 31), Activity(50, 0, DailyRecord(0, day.AddDays(1), Changes("D6:00")))).ToArray(), null);
                int cardId;
                using (var db = new TachoDataEntities())
                    cardId = db.CardSet.Single(c => c.CardNumber == "D700000000000002").CardId;

                // The period 11-13 March covers both downloads, yet each vehicle comes back once.
                var vehicles = service.GetVehicleUsed(cardId, day, day.AddDays(2)).CardVehicleRecords;
                Assert.Equal(new[] { "AB 123 1000 1250", "CD 456 1250 1400" },
                    vehicles.Select(v => v.VehicleRegistration.VehicleRegistrationNumber + " " + v.VehicleOdometerBegin + " " + v.VehicleOdometerEnd));
                // The last use of the second vehicle, as text.
                Assert.Equal("12/03/2024 12:00:00", vehicles[1].VehicleLastUse);
                // Starting on 12 March leaves only the vehicle of that day.
                Assert.Equal(new[] { "CD 456" }, service.GetVehicleUsed(cardId, day.AddDays(1), day.AddDays(2)).CardVehicleRecords.Select(v => v.VehicleRegistration.VehicleRegistrationNumber));
            }
        }

        [Fact]
        public void PeriodWithoutDownloadsGivesEmptyReports()
        {
            using (var client = Client())
            {
                var service = client.Service;
                int card = Ids.Value.Card, device = Ids.Value.Device;
                DateTime from = new DateTime(2020, 1, 1), to = new DateTime(2020, 2, 1);
                // A period with no data gives null XML for the full reports and empty lists for
                // all the others.
                Assert.Null(service.GetCardDataReport(card, from, to).XmlData);
                Assert.Empty(service.GetShortCardReportForDays(card, from, to).ActivityItems);
                Assert.Empty(service.GetShortCardReportForWeeks(DayOfWeek.Monday, card, from, to).ActivityItems);
                Assert.Empty(service.GetShortCardReportForMonths(card, from, to).ActivityItems);
                Assert.Empty(service.GetVehicleUsed(card, from, to).CardVehicleRecords);
                Assert.Null(service.GetDeviceDataReport(device, from, to).XmlData);
                Assert.Empty(service.GetShortDeviceReportForDays(device, from, to).ActivityItems);
                Assert.Empty(service.GetShortDeviceReportForWeeks(DayOfWeek.Monday, device, from, to).ActivityItems);
                Assert.Empty(service.GetShortDeviceReportForMonths(device, from, to).ActivityItems);
                Assert.Empty(service.GetDriverWork(device, from, to));
            }
        }
    }
}
