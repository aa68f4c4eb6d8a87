using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Selriren.Zalvinia.TachoData.TachoTerminal;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Xunit;
using static TachoDataService.Tests.DddBuilder;

namespace TachoDataService.Tests
{
    /// <summary>
    /// A device on the test terminal's socket.
    /// </summary>
    internal sealed class Unit : IDisposable
    {
        /// <summary>
        /// Each Unit is its own connection to the terminal's port 17101.
        /// </summary>
        private readonly TcpClient _client = TerminalTests.Connect(17101);

        public void Send(string text, params byte[] data) => Send(Encoding.ASCII.GetBytes(text).Concat(data).ToArray());

        public void Send(byte[] data) => _client.GetStream().Write(data, 0, data.Length);

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked for. If the terminal closes the
        /// connection, the rest stays zero and the comparison fails instead of hanging. A silent
        /// terminal makes Read throw after 30 s.
        /// </summary>
        public byte[] Read(int count)
        {
            var stream = _client.GetStream();
            stream.ReadTimeout = 30000;
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(data, read, count - read)) == 0) break;
            }
            return data;
        }

        /// <summary>
        /// Reads as many bytes as the expected text has, so the caller's Assert.Equal shows any
        /// difference.
        /// </summary>
        public string Read(string expected) => Encoding.ASCII.GetString(Read(expected.Length));

        /// <summary>Closes the sending half: the terminal then hands on what it holds at once.</summary>
        public void EndSending() => _client.Client.Shutdown(SocketShutdown.Send);

        public void Dispose() => _client.Close();

        /// <summary>
        /// The card and the VU builders use these days, and the tests assert the stored periods
        /// against them.
        /// </summary>
        public static readonly DateTime Day1 = new DateTime(2024, 3, 11), Day2 = Day1.AddDays(1);

        /// <summary>
        /// Activity days Day1 and Day2, so a stored card file covers Day1 to Day2. A change's last
        /// argument is the minute of the day: 450 is 07:30.
        /// </summary>
        public static byte[] Card(string number) => DriverCard(number, new DateTime(2028, 1, 31), Activity(40, 0,
            DailyRecord(0, Day1, Change(0, 0, true, 3, 450)), DailyRecord(14, Day2, Change(0, 0, true, 2, 60)))).ToArray();

        /// <summary>
        /// One activity day with the card in from 06:00 to 15:00. The downloadable period runs from
        /// Day1 to Day1 + 20 h.
        /// </summary>
        public static byte[] Vu() => DddBuilder.Vu(Day1, Day1.AddHours(20), VuDay(Day1, Day1.AddHours(6), Day1.AddHours(15), Change(0, 0, true, 3, 360))).ToArray();

        /// <summary>
        /// Byte addition wraps, so this is the sum modulo 256.
        /// </summary>
        public static byte Sum(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0, (s, b) => (byte)(s + b));

        /// <summary>SolvaTec's answer to a unit: the day of its last upload, checksums in hex.</summary>
        public static string UnitAnswer(string day) => $"$ACS,6521A2FF338911DA,{day}*{Sum(Encoding.ASCII.GetBytes("ACS,6521A2FF338911DA," + day)):x}\r\n$DTF,1111*f2\r\n$<end>";

        /// <summary>A SolvaTec part: 0x80 0xFF 0xEE, length of what follows it, source, number, data, checksum.</summary>
        public static byte[] Part(int number, byte[] data)
        {
            var part = new List<byte> { 0x80, 0xFF, 0xEE };
            // The length counts the source byte, the two-byte number and the checksum as well as
            // the data. For 512 data bytes it is 516.
            part.AddRange(BitConverter.GetBytes((short)(data.Length + 4)));
            part.Add(1);
            part.AddRange(BitConverter.GetBytes((short)number));
            part.AddRange(data);
            // The checksum covers every byte before it, the 0x80 0xFF 0xEE start included.
            part.Add(Sum(part));
            return part.ToArray();
        }

        /// <summary>The acknowledgement that asks for the next part.</summary>
        public static byte[] Ack(int next)
        {
            var ack = new List<byte> { 0x80, 0xEE, 0xFF, 3, 0 };
            // Eight bytes in all, which is what SendParts reads.
            ack.AddRange(BitConverter.GetBytes((short)next));
            ack.Add(Sum(ack));
            return ack.ToArray();
        }

        /// <summary>
        /// Sends 512-byte parts numbered from 1 and needs each one acknowledged with the next
        /// number before sending on. For 1300 bytes that is parts 1 and 2 of 512 and part 3 of 276.
        /// The download ends on a part shorter than the first, so data whose length is a multiple
        /// of 512 would have no such part.
        /// </summary>
        public void SendParts(byte[] data)
        {
            for (var n = 1; (n - 1) * 512 < data.Length; n++)
            {
                Send(Part(n, data.Skip((n - 1) * 512).Take(512).ToArray()));
                Assert.Equal(Ack(n + 1), Read(8));
            }
        }

        /// <summary>
        /// Polls every 200 ms. After the deadline it checks once more, so a condition met during
        /// the last sleep still counts. It returns false rather than throwing, and callers assert
        /// the result.
        /// </summary>
        public static bool Until(Func<bool> done, int seconds)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(200))
            {
                if (done()) return true;
            }
            return done();
        }

        /// <summary>The file of the tachodata folder (or its subfolder) that matches, once it has the given length.</summary>
        public static byte[] Written(string pattern, int length, string folder = "")
        {
            // Waits up to 20 s for the file to reach its full length while it is still being
            // written. The result is not checked: Single below throws if there is no file or more
            // than one.
            Until(() => Directory.GetFiles(Folder(folder), pattern).Any(f => new FileInfo(f).Length >= length), 20);
            // FileShare.ReadWrite lets the file open while the terminal still holds it for
            // writing.
            using (var file = new FileStream(Directory.GetFiles(Folder(folder), pattern).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var data = new byte[file.Length];
                file.Read(data, 0, data.Length);
                return data;
            }
        }

        /// <summary>The DDDFolder setting's tachodata folder.</summary>
        public static string Folder(params string[] names) => Path.Combine(new[] { ConfigurationManager.AppSettings["DDDFolder"], "tachodata" }.Concat(names).ToArray());
    }

    [Collection("Database"), Trait("Category", "Database")]
    public class DeviceTests
    {
        private readonly TestDatabase _database;

        public DeviceTests(TestDatabase database)
        {
            _database = database;
        }

        [Fact]
        public void WialonUnitLogsInSendsPacketsAndACardFileThatAppearsThroughTheService()
        {
            var card = Unit.Card("D000000000000600");
            // Every test starts its own terminal; disposing it at the end of the using block stops
            // it.
            using (new TerminalManager(_database.Service))
            using (var unit = new Unit())
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
            {
                unit.Send("#L#356000000000001;pw\r\n");
                Assert.Equal("#AL#1\r\n", unit.Read("#AL#1\r\n"));
                // Later data is handed on after 15 s of quiet, by then after the terminal's request
                // for the tachograph file (#QT#, 10 s after the login). A message may follow a block's data.
                unit.Send("#P#\r\n#SD#040324;101500;5544.6025;N;03739.6834;E;60;90;150;8\r\n" +
                    "#D#040324;101600;5544.6025;N;03739.6834;E;60;90;150;8;1.2;3;0;1.5,2.0;NA;SOS:1:1\r\n" +
                    "#B#040324;101500;5544.6;N;03739.6;E;0;0;0;8|320324;101600;5544.6;N;03739.6;E;0;0;0;8\r\n#M#hello\r\n" +
                    "#IT#1;1;WIALON0000000001;0;2\r\n#T#1;1000;0\r\n", card.Take(1000).ToArray());
                unit.Send("#P#\r\n");
                // One #AP# answers each of the two #P# pings.
                var answers = "#QT#\r\n#AP#\r\n#ASD#1\r\n#AD#1\r\n#AB#2\r\n#AM#1\r\n#AIT#1\r\n#AT#0;1\r\n#AP#\r\n";
                Assert.Equal(answers, unit.Read(answers));
                unit.Send($"#T#2;{card.Length - 1000};1\r\n", card.Skip(1000).ToArray());
                // Without this, the second block would only be handed on after 15 s of quiet.
                unit.EndSending();
                Assert.Equal("#AT#1\r\n", unit.Read("#AT#1\r\n"));

                // The card the #IT# block names, with the holder and the days of the file.
                Assert.True(Unit.Until(() => client.Service.GetCardView(null, null).Cards.Any(c => c.CardNumber == "WIALON0000000001" && client.Service.GetCardFileList(c.Id).Length > 0), 20));
                var row = client.Service.GetCardView(null, null).Cards.Single(c => c.CardNumber == "WIALON0000000001");
                // The holder's name comes from the card file, not from the #IT# block.
                Assert.Equal("Müller Hans Peter", row.CardHolderName);
                var file = client.Service.GetCardFileList(row.Id).Single();
                // The full size shows that the two #T# blocks were joined into one file.
                Assert.Equal((Unit.Day1, Unit.Day2, card.Length), (file.From, file.To, file.Size));
                Assert.Equal(card, client.Service.GetCardFile(file.DataId).FileData);
            }
        }

        [Fact]
        public void SolvaTecUnitsDownloadIsAcknowledgedPartByPartAndStoredForTheUnit()
        {
            var vu = Unit.Vu();
            using (new TerminalManager(_database.Service))
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
            {
                using (var unit = new Unit())
                {
                    unit.Send("$TACHORUS,SOLVA001,Tracker\r\n");
                    // A unit with no stored upload is answered with the day 000000.
                    Assert.Equal(Unit.UnitAnswer("000000"), unit.Read(Unit.UnitAnswer("000000")));
                    unit.SendParts(vu);
                    // The unit stays connected until the download is stored.
                    Assert.True(Unit.Until(() => client.Service.GetDeviceView(null, null).Devices.Any(d => d.DeviceNumber == "SOLVA001" && client.Service.GetDeviceFileList(d.Id).Length > 0), 20));
                }
                var row = client.Service.GetDeviceView(null, null).Devices.Single(d => d.DeviceNumber == "SOLVA001");
                // The cast makes the tuple types match the nullable DateNextService.
                Assert.Equal(("SolvaTec", "Maker", "AB 123", (DateTime?)new DateTime(2025, 5, 1)), (row.DeviceType.Name, row.ManufactureName, row.VehicleNumber, row.DateNextService));
                var file = client.Service.GetDeviceFileList(row.Id).Single();
                Assert.Equal((Unit.Day1, Unit.Day1.AddHours(20)), (file.From, file.To));
                Assert.Equal(vu, client.Service.GetDeviceFile(file.DataId).FileData);

                // Now the unit is told the day of its last upload.
                using (var unit = new Unit())
                {
                    unit.Send("$TACHORUS,SOLVA001\r\n");
                    // The day is the current UTC date, as ddMMyy.
                    var answer = Unit.UnitAnswer(DateTime.UtcNow.ToString("ddMMyy"));
                    Assert.Equal(answer, unit.Read(answer));
                }
            }
        }

        [Fact]
        public void SolvaTecUnitsDownloadThatCannotBeReadIsLeftToTheUnitImport()
        {
            // A download cut short: nothing in it can be read.
            var vu = Unit.Vu().Take(600).ToArray();
            // Written lists this folder, which must exist before the terminal writes into it.
            Directory.CreateDirectory(Unit.Folder("VU"));
            using (new TerminalManager(_database.Service))
            using (var unit = new Unit())
            {
                unit.Send("$TACHORUS,SOLVA005\r\n");
                unit.Read(Unit.UnitAnswer("000000"));
                unit.SendParts(vu);
                Assert.Equal(vu, Unit.Written("Tacho*.ddd", vu.Length, "VU"));
            }
            // Removed so that Written's Single finds only one Tacho file on the next run.
            foreach (var file in Directory.GetFiles(Unit.Folder("VU"), "Tacho*.ddd")) File.Delete(file);
        }

        [Fact]
        public void SolvaTecCardsDownloadIsStoredForTheCard()
        {
            var card = Unit.Card("D000000000000700");
            using (new TerminalManager(_database.Service))
            using (var client = new ServiceClient("admini$trator", TestDatabase.Password))
            using (var unit = new Unit())
            {
                // A 14-character card number gets "00".
                unit.Send("$TACHORUS,SOLVA002\r\n$UCF,D0000000000007,11.07.13,12:10:00*20\r\n$DTF,6680\r\n$<end>");
                // Only the $ACS line is checked after a $UCF card announcement.
                Assert.Equal("$ACS,6521A2FF338911DA,000000*DA", unit.Read("$ACS,6521A2FF338911DA,000000*DA"));
                unit.SendParts(card);
                Assert.True(Unit.Until(() => client.Service.GetCardView(null, null).Cards.Any(c => c.CardNumber == "D000000000000700" && client.Service.GetCardFileList(c.Id).Length > 0), 20));
                var row = client.Service.GetCardView(null, null).Cards.Single(c => c.CardNumber == "D000000000000700");
                Assert.Equal(("Müller Hans Peter", (DateTime?)new DateTime(2028, 1, 31)), (row.CardHolderName, row.ExpiryDate));
                var file = client.Service.GetCardFileList(row.Id).Single();
                // LoadingDate is the card's last download time from the file, not the time in the
                // $UCF line.
                Assert.Equal((Unit.Day1, Unit.Day2, (DateTime?)new DateTime(2024, 3, 20, 9, 15, 0)), (file.From, file.To, file.LoadingDate));
                Assert.Equal(card, client.Service.GetCardFile(file.DataId).FileData);
            }
        }

        [Fact]
        public void DddFilesDroppedIntoTheImportFoldersAreStoredAndRemoved()
        {
            var card = Unit.Card("D000000000000800");
            var vu = Unit.Vu();
            Directory.CreateDirectory(Unit.Folder("card"));
            Directory.CreateDirectory(Unit.Folder("VU"));
            File.WriteAllBytes(Unit.Folder("card", "card.ddd"), card);
            File.WriteAllBytes(Unit.Folder("VU", "vu.ddd"), vu);
            // SolvaTec imports 30 s after it is loaded, then every minute.
            using (new TerminalManager(_database.Service))
            {
                // 100 s is enough for the first import at 30 s and one more run a minute later.
                Assert.True(Unit.Until(() => !File.Exists(Unit.Folder("card", "card.ddd")) && !File.Exists(Unit.Folder("VU", "vu.ddd")), 100));
            }
            using (var db = new TachoDataEntities())
            {
                var cardData = db.CardDatas.First(c => c.CardSet.CardNumber == "D000000000000800");
                Assert.Equal(card, cardData.Data);
                Assert.Equal((Unit.Day1, Unit.Day2), (cardData.DateFrom, cardData.DateTo));
                // The unit is the one the file's vuSerialNumber names.
                var device = db.DeviceSet.Single(d => d.DeviceNumber == "0123456789ABCDEF");
                Assert.Equal(("SolvaTec", "Maker"), (device.DeviceType.Name, device.ManufactureName));
                // Contains, so other downloads already stored for the same unit do not matter.
                Assert.Contains(device.DeviceDatas, d => d.Data.SequenceEqual(vu) && d.DateFrom == Unit.Day1);
            }
        }

        [Fact]
        public void UpdateBeginEndTimeRecomputesTheStoredPeriods()
        {
            DeviceDatas deviceData;
            CardDatas cardData;
            using (var db = new TachoDataEntities())
            {
                var device = db.DeviceSet.Add(new DeviceSet { DeviceNumber = "PERIOD01", DeviceTypeId = db.DeviceType.Single(t => t.Name == "SolvaTec").DeviceTypeId });
                // No DateTo and a DateFrom of MinValue, so the recompute has to set both (to Day1,
                // the only day of the VU file).
                deviceData = db.DeviceDatas.Add(new DeviceDatas { DeviceSet = device, Data = Unit.Vu(), DateFrom = DateTime.MinValue, UploadDate = DateTime.UtcNow });
                // The card's period is deliberately stored as Day2 to Day2; its activity runs from
                // Day1 to Day2.
                cardData = db.CardDatas.Add(new CardDatas { CardSet = new CardSet { CardNumber = "D000000000000900" }, Data = Unit.Card("D000000000000900"), DateFrom = Unit.Day2, DateTo = Unit.Day2 });
                db.SaveChanges();
            }
            // Switched on in the settings, it runs once, 30 s after SolvaTec is loaded.
            SetUpdateBeginEndTime("on");
            // The setting lives in process-wide configuration, so it is switched off even when the
            // wait fails.
            try
            {
                using (new TerminalManager(_database.Service))
                {
                    Assert.True(Unit.Until(() =>
                    {
                        using (var db = new TachoDataEntities())
                        {
                            var d = db.DeviceDatas.Find(deviceData.DeviceDataId);
                            var c = db.CardDatas.Find(cardData.CardDataId);
                            return (d.DateFrom, d.DateTo, c.DateFrom, c.DateTo) == (Unit.Day1, Unit.Day1, Unit.Day1, Unit.Day2);
                        }
                    }, 60));
                }
            }
            finally
            {
                SetUpdateBeginEndTime("off");
            }
        }

        /// <summary>Sets the setting in the configuration the program reads (Mono does not refresh a changed file).</summary>
        private static void SetUpdateBeginEndTime(string value)
        {
            // Reaches the in-memory configuration through private runtime members. GetField
            // returns null on a runtime that names them differently.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // The change is never saved to the file. The key must already exist in appSettings, or
            // the indexer gives null.
            config.AppSettings.Settings["UpdateBeginEndTime"].Value = value;
        }
    }

    /// <summary>
    /// Without a database (its file is missing), on every machine.
    /// </summary>
    public class DeviceRuleTests : IDisposable
    {
        /// <summary>
        /// Kept here and put back in Dispose.
        /// </summary>
        private readonly object _dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory");
        private readonly TerminalManager _terminals;

        public DeviceRuleTests()
        {
            // A new GUID folder, so the service finds no database and downloads go to the
            // tachodata folder as files.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetTempPath() + Guid.NewGuid() + Path.DirectorySeparatorChar);
            _terminals = new TerminalManager(new TachoDataService());
            Directory.CreateDirectory(Unit.Folder());
            // Only top-level .ddd files are removed, so each test's Written finds a single match.
            foreach (var file in Directory.GetFiles(Unit.Folder(), "*.ddd")) File.Delete(file);
        }

        public void Dispose()
        {
            _terminals.Dispose();
            AppDomain.CurrentDomain.SetData("DataDirectory", _dataDirectory);
        }

        [Fact]
        public void SolvaTecDownloadsAreWrittenToTheTachodataFolder()
        {
            var vu = Unit.Vu();
            using (var unit = new Unit())
            {
                unit.Send("$TACHORUS,SOLVA003\r\n");
                Assert.Equal(Unit.UnitAnswer("000000"), unit.Read(Unit.UnitAnswer("000000")));
                unit.SendParts(vu);
                // The file is named after the registration in the VU download.
                Assert.Equal(vu, Unit.Written("VU AB 123 *.ddd", vu.Length));
            }

            var card = Unit.Card("D000000000001000");
            using (var unit = new Unit())
            {
                unit.Send("$TACHORUS,SOLVA003\r\n$UCF,D000000000001000,11.07.13,12:10:00*20\r\n$<end>");
                Assert.Equal("$ACS,6521A2FF338911DA,000000*DA", unit.Read("$ACS,6521A2FF338911DA,000000*DA"));
                unit.SendParts(card);
                // A card file is named after its card number.
                Assert.Equal(card, Unit.Written("D000000000001000 *.ddd", card.Length));
            }
        }

        [Fact]
        public void PartsAreJoinedUntilOneShorterThanTheFirst()
        {
            var vu = Unit.Vu();
            using (var unit = new Unit())
            {
                unit.Send("$TACHORUS,SOLVA004\r\n");
                unit.Read(Unit.UnitAnswer("000000"));
                // 700 bytes, more than 512; later parts are measured against this first length.
                unit.Send(Unit.Part(1, vu.Take(700).ToArray()));
                // The acknowledgement for part 2, written out byte by byte so that Ack's layout is
                // checked against fixed bytes.
                Assert.Equal(new byte[] { 0x80, 0xEE, 0xFF, 0x03, 0x00, 0x02, 0x00, 0x72 }, unit.Read(8));
                // A part as long as the first, in two pieces; its checksum is not data.
                var part = Unit.Part(2, vu.Skip(700).Take(700).ToArray());
                unit.Send(part.Take(300).ToArray());
                // The pause makes the two pieces arrive separately, so the terminal has to join
                // them.
                Thread.Sleep(300);
                unit.Send(part.Skip(300).ToArray());
                Assert.Equal(Unit.Ack(3), unit.Read(8));
                // A shorter part ends the download.
                unit.Send(Unit.Part(3, vu.Skip(1400).ToArray()));
                Assert.Equal(Unit.Ack(4), unit.Read(8));
                // The three parts joined make the whole download, with no checksum byte in it.
                Assert.Equal(vu, Unit.Written("VU AB 123 *.ddd", vu.Length));
            }
        }

        /// <summary>
        /// The #SD# and #D# rows are still answered, with 0 rather than the 1 given for the packets
        /// in the Wialon test.
        /// </summary>
        [Theory]
        [InlineData("#P#\r\n", "#AP#\r\n")]
        [InlineData("#L#2.0;356000000000002;pw;ABCD\r\n", "#AL#1\r\n")]
        [InlineData("#SD#320324;101500;5544.6025;N;03739.6834;E;60;90;150;8\r\n", "#ASD#0\r\n")]
        [InlineData("#D#040324;256000;5544.6025;N;03739.6834;E;60;90;150;8;1.2;3;0;1.5;NA;NA\r\n", "#AD#0\r\n")]
        public void WialonTakesDataThatStartsWithAHashTypeAndEndsALine(string data, string answer)
        {
            using (var unit = new Unit())
            {
                unit.Send(data);
                Assert.Equal(answer, unit.Read(answer));
            }
        }

        [Theory]
        [InlineData("#L#1;2")]
        [InlineData("#LOGIN#1;2\r\n")]
        [InlineData("$TACHORUS\r\n")]
        public void DataNoPluginSupportsIsRefused(string data)
        {
            // Any data no plugin accepts gets this fixed text.
            Assert.Equal("Error! Can't recognize this.", TerminalTests.Exchange(17101, Encoding.ASCII.GetBytes(data)));
        }
    }
}
