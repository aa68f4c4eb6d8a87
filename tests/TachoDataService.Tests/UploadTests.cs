/*
 * Integration tests that drive the tachograph data service through a ServiceClient against a
 * shared test database. Each test builds a synthetic card or vehicle unit download with DddBuilder
 * and uploads it. It then checks the parsed reply and what the view, file-list, file and XML calls
 * or the database return afterwards. Every test uses its own card number or serial ending, so rows
 * left by another test cannot break its Single lookups. Stored sums four table counts, so the
 * refusal tests can compare the counts before and after an upload.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using Selriren.Zalvinia.DeviceReport.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;
using static TachoDataService.Tests.DddBuilder;

namespace TachoDataService.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no parallel upload can change
    /// the Stored counts while a test compares them.
    /// </summary>
    [Collection("Database"), Trait("Category", "Database")]
    public class UploadTests
    {
        /// <summary>
        /// Consecutive days, shown in the stored file names as 11.03.2024 - 12.03.2024.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2024, 3, 11), Day2 = Day1.AddDays(1);

        /// <summary>
        /// The tests expect uploads made through this account to be attached to the enterprise
        /// named Clerks.
        /// </summary>
        private static ServiceClient Clerk() => new ServiceClient("clerk", TestDatabase.Password);

        /// <summary>
        /// A driver card expiring 31 Jan 2028 with daily records on Day1 and Day2, so its stored
        /// file spans Day1 to Day2.
        /// </summary>
        private static byte[] Card(string number) => DriverCard(number, new DateTime(2028, 1, 31), Activity(40, 0,
            DailyRecord(0, Day1, Change(0, 0, true, 3, 450)), DailyRecord(14, Day2, Change(0, 0, true, 2, 0)))).ToArray();

        /// <summary>DddBuilder.Vu with one day; its serial number 0123456789ABCDEF ends in the given byte.</summary>
        private static byte[] Vu(byte serial, DateTime max)
        {
            // The max argument becomes the stored file's To, which lets a second download of the
            // same unit differ from the first.
            var data = DddBuilder.Vu(Day1, max, VuDay(Day1, Day1.AddHours(6), Day1.AddHours(15), Change(0, 0, true, 3, 360))).ToArray();
            // Finds the first 0xCD followed by 0xEF and overwrites the 0xEF. For example, serial
            // 0x01 turns ...CDEF into ...CD01, giving device number 0123456789ABCD01. First throws
            // if no such pair exists.
            data[Enumerable.Range(0, data.Length).First(i => data[i] == 0xCD && data[i + 1] == 0xEF) + 1] = serial;
            return data;
        }

        /// <summary>
        /// The FileName of an XML file item must match the entry name inside the zip held in
        /// FileData, because the entry is looked up by that name.
        /// </summary>
        private static string Unzip(FileItem file)
        {
            using (var zip = ZipFile.Read(new MemoryStream(file.FileData)))
            using (var xml = new MemoryStream())
            {
                zip[file.FileName].Extract(xml);
                return Encoding.UTF8.GetString(xml.ToArray());
            }
        }

        private static int Stored()
        {
            using (var db = new TachoDataEntities())
            {
                // A rise in any of the card, card data, device or device data tables shows that
                // something was stored.
                return db.CardSet.Count() + db.CardDatas.Count() + db.DeviceSet.Count() + db.DeviceDatas.Count();
            }
        }

        [Fact]
        public void UploadedCardCreatesItsCardOnceAndStoresEachDownload()
        {
            var data = Card("D000000000000101");
            using (var client = Clerk())
            {
                var result = client.Service.UploadData(data, null);
                Assert.Equal(("D000000000000101", "Müller Hans Peter"), (result.CardNumber, result.CardHolderName));
                // The service's XmlData must be exactly what parsing the same bytes locally gives.
                Assert.Equal(DriverHelper.ParseBuffer(data, data.Length), result.XmlData);

                var card = client.Service.GetCardView(null, null).Cards.Single(c => c.CardNumber == "D000000000000101");
                Assert.Equal("Müller Hans Peter", card.CardHolderName);
                Assert.Equal(new DateTime(2028, 1, 31), card.ExpiryDate);
                Assert.Equal("Clerks", card.Enterprises.Single().Name);
                var file = client.Service.GetCardFileList(card.Id).Single();
                // From and To come from the two daily records, and Size is the upload's byte
                // length.
                Assert.Equal((Day1, Day2, data.Length), (file.From, file.To, file.Size));
                // The loading date is a fixed time taken from the built download, not the upload
                // time, so only UploadDate is checked for being set.
                Assert.Equal(new DateTime(2024, 3, 20, 9, 15, 0), file.LoadingDate);
                Assert.NotNull(file.UploadDate);

                // Sending the same bytes again through AddCardData adds a second file but no
                // second card.
                Assert.Equal("D000000000000101", client.Service.AddCardData(data, null).CardNumber);
                Assert.Single(client.Service.GetCardView(null, null).Cards, c => c.CardNumber == "D000000000000101");
                Assert.Equal(2, client.Service.GetCardFileList(card.Id).Length);
            }
        }

        [Fact]
        public void UploadedVehicleUnitDownloadCreatesItsDeviceAndStoresEachDownload()
        {
            var data = Vu(0x01, Day2.AddHours(20));
            using (var client = Clerk())
            {
                Assert.Equal(DriverHelper.ParseBuffer(data, data.Length), client.Service.UploadData(data, null).XmlData);

                var device = client.Service.GetDeviceView(null, null).Devices.Single(d => d.DeviceNumber == "0123456789ABCD01");
                // Type, manufacturer and registration are read from the download itself.
                Assert.Equal(("SolvaTec", "Maker", "AB 123"), (device.DeviceType.Name, device.ManufactureName, device.VehicleNumber));
                Assert.Equal(new DateTime(2025, 5, 1), device.DateNextService);
                Assert.Equal("Clerks", device.Enterprises.Single().Name);
                var file = client.Service.GetDeviceFileList(device.Id).Single();
                // To equals the max given to Vu, here Day2 plus 20 hours.
                Assert.Equal((Day1, Day2.AddHours(20), data.Length, "AB 123"), (file.From, file.To, file.Size, file.Vehicle));

                // Same serial with a later max: the device stays single and gains a second file,
                // whose To values sort as 20:00 then 22:00.
                client.Service.AddDeviceData(Vu(0x01, Day2.AddHours(22)), null);
                Assert.Single(client.Service.GetDeviceView(null, null).Devices, d => d.DeviceNumber == "0123456789ABCD01");
                Assert.Equal(new[] { Day2.AddHours(20), Day2.AddHours(22) }, client.Service.GetDeviceFileList(device.Id).Select(f => f.To).OrderBy(t => t));
            }
        }

        [Fact]
        public void StoredCardDownloadsAreHandedBackAsFilesAndXml()
        {
            var data = Card("D000000000000102");
            var xml = DriverHelper.ParseBuffer(data, data.Length);
            using (var client = Clerk())
            {
                client.Service.UploadData(data, null);
                var cardId = client.Service.GetCardView(null, null).Cards.Single(c => c.CardNumber == "D000000000000102").Id;
                var id = client.Service.GetCardFileList(cardId).Single().DataId;

                var file = client.Service.GetCardFile(id);
                // The name is the card number followed by From and To as dd.MM.yyyy.
                Assert.Equal("D000000000000102 11.03.2024 - 12.03.2024.ddd", file.FileName);
                Assert.Equal(data, file.FileData);
                Assert.Equal(xml, client.Service.GetCardFileXml(id));
                // The file runs from Day1 to Day2, so a range starting on Day2 returns it, while a
                // range starting the next midnight returns nothing.
                Assert.Equal(data, client.Service.GetCardDataFiles(cardId, Day2, Day2.AddDays(1)).Single().FileData);
                Assert.Empty(client.Service.GetCardDataFiles(cardId, Day2.AddDays(1), Day2.AddDays(2)));
                // XML comes back zipped, under the same name with .xml in place of .ddd.
                var zipped = client.Service.GetCardXmlFiles(cardId, Day1, Day2).Single();
                Assert.Equal("D000000000000102 11.03.2024 - 12.03.2024.xml", zipped.FileName);
                Assert.Equal(xml, Unzip(zipped));
                // An unknown data id gives null rather than a fault.
                Assert.Null(client.Service.GetCardFile(-1));
            }
        }

        [Fact]
        public void StoredVehicleUnitDownloadsAreHandedBackAsFilesAndXml()
        {
            var data = Vu(0x02, Day2.AddHours(20));
            var xml = DriverHelper.ParseBuffer(data, data.Length);
            using (var client = Clerk())
            {
                client.Service.AddDeviceData(data, null);
                var deviceId = client.Service.GetDeviceView(null, null).Devices.Single(d => d.DeviceNumber == "0123456789ABCD02").Id;
                var id = client.Service.GetDeviceFileList(deviceId).Single().DataId;

                var file = client.Service.GetDeviceFile(id);
                Assert.Equal("0123456789ABCD02 11.03.2024 - 12.03.2024.ddd", file.FileName);
                Assert.Equal(data, file.FileData);
                Assert.Equal(xml, client.Service.GetDeviceFileXml(id));
                // The file ends at Day2 20:00. A range starting on Day2 still catches it, and one
                // starting the next midnight does not.
                Assert.Equal(data, client.Service.GetDeviceDataFiles(deviceId, Day2, Day2.AddDays(1)).Single().FileData);
                Assert.Empty(client.Service.GetDeviceDataFiles(deviceId, Day2.AddDays(1), Day2.AddDays(2)));
                Assert.Equal(xml, Unzip(client.Service.GetDeviceXmlFiles(deviceId, Day1, Day2).Single()));
                Assert.Null(client.Service.GetDeviceFile(-1));
            }
        }

        [Fact]
        public void FilesThatAreNoDownloadOrNameNoCardAreRefusedAndNothingIsStored()
        {
            var stored = Stored();
            using (var client = Clerk())
            {
                // Bytes that are not recognized as any download make UploadData return null
                // without a fault.
                Assert.Null(client.Service.UploadData(Encoding.ASCII.GetBytes("hello, world"), null));
                // 0x76 is 'v': taken for a vehicle unit download, which the parser cannot read.
                Assert.ThrowsAny<FaultException>(() => client.Service.UploadData(Encoding.ASCII.GetBytes("vehicle"), null));
                // AddDeviceData tries to parse any input as a vehicle unit, so plain text faults.
                Assert.ThrowsAny<FaultException>(() => client.Service.AddDeviceData(Encoding.ASCII.GetBytes("hello, world"), null));
                // A card file cut before its identification has no card number.
                var result = client.Service.AddCardData(Card("D000000000000103").Take(100).ToArray(), null);
                Assert.Null(result.CardNumber);
                // With no card number the parser still returns a report, but nothing is stored.
                Assert.StartsWith("<Report>", result.XmlData);
            }
            // None of the refused or unnamed uploads may have added rows.
            Assert.Equal(stored, Stored());
        }

        [Fact]
        public void CompanyCardIsNamedAfterTheCompanyAndGivesAnEnterpriseWithoutOneItsNumber()
        {
            // Identification of company card C000000000000104, expiring 28 Feb 2029, with company
            // name Fleet Ltd.
            var identification = new DddBuilder().U8(2).Text("C000000000000104", 16).Name("Authority")
                .Time(Day1).Time(Day1).Time(new DateTime(2029, 2, 28)).Name("Fleet Ltd").Name("Dock 4").Text("en", 2);
            // Three elementary files wrapped into one company card download.
            var companyCard = new DddBuilder().Ef(0x0501, new DddBuilder().U8(4, 0, 1).U16(1))
                .Ef(0x050D, new DddBuilder().U16(0).U8(1).Time(Day2).FullCardNumber(1, "D999999999999900").Registration("AB 1").Time(Day1).Time(Day2))
                .Ef(0x0520, identification).ToArray();
            // Two enterprises, one without a card number and one that already has one.
            int fleet, numbered;
            using (var db = new TachoDataEntities())
            {
                var f = db.Enterprise.Add(new Enterprise { Name = "Fleet" });
                var n = db.Enterprise.Add(new Enterprise { Name = "Numbered", CardNumber = "C000000000000001" });
                db.SaveChanges();
                (fleet, numbered) = (f.EnterpriseId, n.EnterpriseId);
            }
            // Uploads here pass an explicit enterprise id instead of relying on the clerk's own
            // enterprise.
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
            {
                // For a company card the company name is returned as the holder name.
                Assert.Equal("Fleet Ltd", client.Service.UploadData(companyCard, fleet).CardHolderName);
                // The numbered enterprise must keep its own number afterwards.
                client.Service.UploadData(companyCard, numbered);
                // A driver card names no company activity and leaves the enterprise as it is.
                client.Service.UploadData(Card("D000000000000105"), fleet);
            }
            using (var db = new TachoDataEntities())
            {
                Assert.Equal("Fleet Ltd", db.CardSet.Single(c => c.CardNumber == "C000000000000104").CardHolderName);
                // Fleet had no card number, so the upload gives it the company card's number.
                Assert.Equal("C000000000000104", db.Enterprise.Find(fleet).CardNumber);
                Assert.Equal("C000000000000001", db.Enterprise.Find(numbered).CardNumber);
            }
        }

        [Fact]
        public void VehicleUnitDownloadIsNotStoredWithoutItsDeviceType()
        {
            var stored = Stored();
            using (var db = new TachoDataEntities())
            {
                // Without the device type named SolvaTec, the vehicle unit cannot be matched to a
                // type.
                db.DeviceType.Single(t => t.Name == "SolvaTec").Name = "Renamed";
                db.SaveChanges();
            }
            try
            {
                using (var client = Clerk())
                {
                    // The download is still parsed and its XML returned even though nothing is
                    // stored.
                    Assert.NotEmpty(client.Service.UploadData(Vu(0x03, Day2), null).XmlData);
                }
                Assert.Equal(stored, Stored());
            }
            finally
            {
                // Restores the name in finally so later tests that look up SolvaTec still find it,
                // even when an assertion fails.
                using (var db = new TachoDataEntities())
                {
                    db.DeviceType.Single(t => t.Name == "Renamed").Name = "SolvaTec";
                    db.SaveChanges();
                }
            }
        }
    }
}
