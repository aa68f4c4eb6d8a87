using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using Selriren.Zalvinia.TachoData.TachoTerminal;
using Selriren.Zalvinia.TachoDataService.DataModel;
using System.Configuration;
using System.Text;
using System.Xml.Linq;
using Selriren.Base.Server;
using System.Threading;

namespace SolvaTec
{
    /// <summary>
    /// Device plugin for connections whose first data contains "$TACHORUS,". It also imports dump
    /// files from DDDFolder every minute and, when UpdateBeginEndTime is "on", recomputes stored
    /// date ranges once.
    /// </summary>
    public class SolvaTec : IReceiverDevice
    {
        readonly TraceSwitch _tsSolvaTec = new TraceSwitch("SolvaTec", "SolvaTec");

        readonly Timer _importTimer; 
        readonly Timer _updateTimer;
        public SolvaTec()
        {
            _importTimer = new Timer(ImportCallback);
            // First import runs 30 s after construction; ImportCallback then schedules the next
            // run itself.
            _importTimer.Change(30000, 60000);
            _updateTimer = new Timer(UpdateCallback);
            var updateOnOff = ConfigurationManager.AppSettings["UpdateBeginEndTime"];
            // "on" is compared case-insensitively; any other value leaves the update timer
            // unscheduled.
            if (!string.IsNullOrEmpty(updateOnOff) && updateOnOff.ToLower() == "on")
                _updateTimer.Change(30000, 30000);
        }

        /// <summary>
        /// Runs at most once: the timer is stopped and disposed before any work, so a failed
        /// recompute is not retried.
        /// </summary>
        void UpdateCallback(object state)
        {
            
            _updateTimer.Change(-1, -1);
            _updateTimer.Dispose();
            try
            {
                using (var db = new TachoDataEntities(Manager.Server))
                {
                    // Every stored buffer is loaded and its range recomputed, and only rows whose
                    // range changed are modified. Everything is saved in one SaveChanges, so an
                    // exception before it saves nothing.
                    foreach (var device in db.DeviceDatas)
                    {
                        DateTime begin, end;
                        DriverHelper.GetBufferRange(device.Data, device.Data.Length, out begin, out end);
                        if (device.DateFrom == begin && device.DateTo == end)
                            continue;
                        device.DateFrom = begin;
                        device.DateTo = end;
                    }

                    foreach (var crd in db.CardDatas)
                    {
                        DateTime begin, end;
                        DriverHelper.GetBufferRange(crd.Data, crd.Data.Length, out begin, out end);
                        if (crd.DateFrom == begin && crd.DateTo == end)
                            continue;
                        crd.DateFrom = begin;
                        crd.DateTo = end;
                    }
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            
        }

        /// <summary>
        /// Stores one card dump. It returns without storing anything when the XML has no
        /// CardDriverActivity or no cardNumber, and it throws when cardExpiryDate does not match
        /// dd/MM/yyyy HH:mm:ss.
        /// </summary>
        public void ProcessCardData(byte[] data, string deviceNumber)
        {
            var root = XDocument.Parse(DriverHelper.RemoveXmlInvalidCharacters(DriverHelper.ParseBuffer(data, data.Length)));
            string cardNumber = string.Empty;

            // The first cardNumber element anywhere in the document is used.
            foreach (var xCardNumber in root.Root.DescendantNodesAndSelf().OfType<XElement>().Where(xNode => xNode.Name == "cardNumber"))
            {
                cardNumber = xCardNumber.Value;
                break;
            }
            
            var xReport = root.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Report");
            var xCard = xReport?.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Card");
            var xDriverActData = xCard?.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Driver_Activity_Data");
            var xCardDriverAct = xDriverActData?.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "CardDriverActivity");
            if (xCardDriverAct == null)
            {
                //В файле нет данных о деятельности
                return;
            }

            var xlastCardDownload = xCard.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "lastCardDownload");
            if (String.IsNullOrEmpty(cardNumber))
                return;

            // The stored date range comes from the raw buffer, not from the XML.
            DriverHelper.GetBufferRange(data, data.Length, out DateTime fromTime, out DateTime toTime);
            var holderName = root.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(el => el.Name == "CardHolderName");
            var holderNameString = string.Empty;
            if (holderName != null)
            {
                var holderFirstName =
                    holderName.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(e => e.Name == "holderFirstNames");
                var holderSurName =
                    holderName.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(e => e.Name == "holderSurname");
                if (holderFirstName != null && holderSurName != null)
                {
                    holderNameString = holderSurName.Value.Trim() + " " + holderFirstName.Value.Trim();
                }
            }

            var cardExpiryDate =
                root.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(el => el.Name == "cardExpiryDate");
            var expiryDate = DateTime.MinValue;
            if (cardExpiryDate != null)
            {
                if (!DateTime.TryParseExact(cardExpiryDate.Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out expiryDate))
                {
                    throw new Exception("Can't read card expiry date");
                }
            }

            using (var tacho = new TachoDataEntities(Manager.Server))
            {
                var card = tacho.CardSet.FirstOrDefault(dev => dev.CardNumber == cardNumber);
                if (card == null)
                {
                    // A new card is saved at once so that CardId exists before cardData refers to
                    // it. Changes to an existing card are saved by the final SaveChanges.
                    card = tacho.CardSet.Create();
                    card.CardNumber = cardNumber;
                    tacho.CardSet.Add(card);
                    if (!string.IsNullOrWhiteSpace(holderNameString))
                        card.CardHolderName = holderNameString;

                    if (expiryDate != DateTime.MinValue)
                        card.ExpiryDate = expiryDate;
                    if (xlastCardDownload != null)
                        card.LoadingDate = DateTime.Parse(xlastCardDownload.Value);
                    card.UploadDate = DateTime.UtcNow;
                    tacho.SaveChanges();
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(holderNameString))
                        card.CardHolderName = holderNameString;
                    if (expiryDate != DateTime.MinValue)
                        card.ExpiryDate = expiryDate;
                    if (xlastCardDownload != null)
                        card.LoadingDate = DateTime.Parse(xlastCardDownload.Value);
                    card.UploadDate = DateTime.UtcNow;
                }

                // Without a matching device the card data is stored with no DeviceId and no
                // enterprise links are added.
                var device = tacho.DeviceSet.FirstOrDefault(d => d.Id == deviceNumber);
                var cardData = tacho.CardDatas.Create();
                cardData.Data = data;
                cardData.DateTo = toTime;
                cardData.DateFrom = fromTime;
                cardData.CardCardId = card.CardId;
                cardData.UploadDate = DateTime.UtcNow;
                if (device != null)
                {
                    cardData.DeviceId = device.DeviceId;
                    var assignmentsEnterpriseCard = card.Enterprise.ToArray();
                    var enterpriseDevice = device.Enterprise.ToArray();

                    // The card gains every enterprise of the device that it does not already have;
                    // existing links are never removed.
                    foreach (var de in enterpriseDevice)
                    {
                        if (
                            !assignmentsEnterpriseCard.Select(e => e.EnterpriseId).Contains(de.EnterpriseId))
                        {
                            card.Enterprise.Add(de);
                        }
                    }
                }

                if (xlastCardDownload != null)
                    cardData.LoadingDate = DateTime.Parse(xlastCardDownload.Value);


                tacho.CardDatas.Add(cardData);

                tacho.SaveChanges();
            }


        }
        /// <summary>
        /// The timer is stopped for the whole run and re-armed in finally, so imports never
        /// overlap.
        /// </summary>
        private void ImportCallback(object state)
        {
            try
            {
                _importTimer.Change(-1, -1);

                string path = ConfigurationManager.AppSettings["DDDFolder"];
                if (string.IsNullOrEmpty(path))
                {
                    // Card dumps are read from <DDDFolder>\tachodata\card and VU dumps from
                    // <DDDFolder>\tachodata\VU, with c:\logs as the default folder.
                    path = @"c:\logs";
                }

                path = Path.Combine(path, @"tachodata\card");
                if (Directory.Exists(path))
                {
                    string[] fileList;
                    try
                    {
                        fileList = Directory.GetFiles(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                        return;
                    }
                    foreach (var file in fileList)
                    {
                        try
                        {
                            using (Stream stream = new FileStream(file, FileMode.Open))
                            {
                                var buffer = new byte[stream.Length];
                                stream.Read(buffer, 0, buffer.Length);
                                ProcessCardData(buffer, "");
                            }
                            // A file is deleted only after ProcessCardData returns without
                            // throwing, and that includes dumps it skips for lacking an activity
                            // or a card number. Files that throw stay and are retried on every
                            // run.
                            File.Delete(file);
                        }
                        catch (Exception ex) 
                        {
                            Trace.WriteLine(ex);
                        }
                    }

                }

                path = ConfigurationManager.AppSettings["DDDFolder"];
                if (string.IsNullOrEmpty(path))
                {
                    path = @"c:\logs";
                }

                path = Path.Combine(path, @"tachodata\VU");
                if (Directory.Exists(path))
                {
                    // Unlike the card folder, an error listing this folder is caught only by the
                    // outer catch, which ends this run.
                    foreach (var file in Directory.GetFiles(path))
                    {
                        Trace.WriteLine("Parsing file: " + file);

                        try
                        {
                            using (Stream stream = new FileStream(file, FileMode.Open))
                            {
                                var buffer = new byte[stream.Length];
                                stream.Read(buffer, 0, buffer.Length);
                                Trace.WriteLine("File size: " + buffer.Length);
                                
                                string s =
                                    DriverHelper.RemoveXmlInvalidCharacters(DriverHelper.ParseBuffer(buffer, buffer.Length));
                                Trace.WriteLine(!string.IsNullOrWhiteSpace(s)
                                    ? "File parsed successfuly"
                                    : "Can't parse file");

                                // An empty parse result makes XDocument.Parse throw, so the file
                                // stays in the folder.
                                var root = XDocument.Parse(s);

                                var deviceNumber = string.Empty;

                                foreach (
                                    var xDeviceNumber in
                                        root.Root.DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .Where(xNode => xNode.Name == "vuSerialNumber"))
                                {
                                    deviceNumber = xDeviceNumber.Value;
                                    Trace.WriteLine("Device number: " + deviceNumber);
                                    break;
                                }

                                var xMinDownloadableTime = root.Root
                                    .DescendantNodesAndSelf()
                                    .OfType<XElement>()
                                    .FirstOrDefault(x => x.Name == "minDownloadableTime");
                                var xMaxDownloadableTime = root.Root
                                    .DescendantNodesAndSelf()
                                    .OfType<XElement>()
                                    .FirstOrDefault(x => x.Name == "maxDownloadableTime");
                                
                                Trace.WriteLine("Min date: " + xMinDownloadableTime?.Value);
                                Trace.WriteLine("Man date: " + xMaxDownloadableTime?.Value);

                                DateTime toTime;
                                if (xMaxDownloadableTime == null || !DateTime.TryParseExact(xMaxDownloadableTime.Value,
                                    "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out toTime))
                                {
                                    // Files without a parseable max or min downloadable time are
                                    // skipped and kept, so they are tried again on every run.
                                    continue;
                                }
                                DateTime fromTime;
                                if (xMinDownloadableTime == null || !DateTime.TryParseExact(xMinDownloadableTime.Value,
                                    "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out fromTime))
                                {
                                    continue;
                                }
                                var xManufactureName = root.Root.DescendantNodesAndSelf()
                                    .OfType<XElement>()
                                    .FirstOrDefault(x => x.Name == "vuManufacturerName");
                                Trace.WriteLine("Manufacture name: " + xManufactureName?.Value);
                                var nextVerificationDate = DateTime.MinValue;
                                // The latest parseable nextCalibrationDate wins; values that do
                                // not parse are ignored.
                                foreach (
                                    var nextCalibrationDate in
                                        root.Root.DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .Where(x => x.Name == "nextCalibrationDate"))
                                {
                                    DateTime temp;
                                    if (!DateTime.TryParseExact(nextCalibrationDate.Value, "dd/MM/yyyy HH:mm:ss",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None,
                                        out temp)) continue;

                                    if (temp > nextVerificationDate)
                                        nextVerificationDate = temp;
                                }

                                var vehicleRegistrationNumber = root.Root.DescendantNodesAndSelf()
                                    .OfType<XElement>()
                                    .FirstOrDefault(x => x.Name == "vehicleRegistrationNumber");


                                using (var tacho = new TachoDataEntities(Manager.Server))
                                {
                                    var device = tacho.DeviceSet.FirstOrDefault(dev => dev.DeviceNumber == deviceNumber);
                                    if (device == null)
                                    {
                                        // A new device needs a DeviceType named after this
                                        // assembly. Without one the file is skipped and kept.
                                        var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                                        var deviceType = tacho.DeviceType.FirstOrDefault(dt => dt.Name == assemblyName);
                                        if (deviceType == null)
                                            continue;
                                        device = tacho.DeviceSet.Create();
                                        device.DeviceNumber = deviceNumber;
                                        device.DeviceTypeId = deviceType.DeviceTypeId;
                                        if (xManufactureName != null)
                                            device.ManufactureName = xManufactureName.Value.Trim();
                                        if (nextVerificationDate != DateTime.MinValue)
                                            device.DateNextService = nextVerificationDate;
                                        if (vehicleRegistrationNumber != null)
                                            device.VehicleNumber = vehicleRegistrationNumber.Value.Trim();
                                        tacho.DeviceSet.Add(device);

                                        // Saved at once so that DeviceId is assigned before
                                        // deviceData refers to it.
                                        tacho.SaveChanges();
                                    }
                                    else
                                    {
                                        if (xManufactureName != null)
                                            device.ManufactureName = xManufactureName.Value.Trim();
                                        if (nextVerificationDate != DateTime.MinValue)
                                            device.DateNextService = nextVerificationDate;
                                        if (vehicleRegistrationNumber != null)
                                            device.VehicleNumber = vehicleRegistrationNumber.Value.Trim();

                                        tacho.SaveChanges();
                                    }

                                    var deviceData = tacho.DeviceDatas.Create();
                                    deviceData.Data = buffer;
                                    deviceData.DateTo = toTime;
                                    deviceData.DateFrom = fromTime;
                                    deviceData.DeviceDeviceId = device.DeviceId;
                                    deviceData.UploadDate = DateTime.UtcNow;
                                    tacho.DeviceDatas.Add(deviceData);

                                    // If nothing was saved, the file is kept for the next run.
                                    if (tacho.SaveChanges() == 0)
                                        continue;
                                }
                            }

                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex);
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex);
            }
            finally
            {
                _importTimer.Change(60000, 60000);
            }
        }

        public TerminalManager Manager { get; set; }

        /// <summary>
        /// The whole buffer is decoded as ASCII, and the marker may appear anywhere in it.
        /// </summary>
        public bool SupportData(byte[] data)
        {
            return Encoding.ASCII.GetString(data).Contains("$TACHORUS,");
        }

       
        /// <summary>
        /// Per-connection state lives in client.TachoInfo. Input is a short text header, the start
        /// chunk of a binary part, or a continuation chunk counted against RestBytesCount. Replies
        /// go out through client.Send, and the method always returns null.
        /// </summary>
        public List<IMessage> OnData(ReceiveDataEventArgs e)
        {
            try
            {

                // Data on a receiver whose Tag is not a SolvaTecReceiver is ignored.
                SolvaTecReceiver client = e.Tag as SolvaTecReceiver;
                if (client == null)
                    return null;

                var info = client.TachoInfo;
                byte[] buffer = e.Data;

                // Only buffers under 100 bytes are treated as text headers. A longer buffer
                // holding the marker goes to the binary checks below.
                if (buffer.Length < 100 && Encoding.ASCII.GetString(buffer).Contains("$TACHORUS,"))
                {
                    string tempString = Encoding.ASCII.GetString(buffer);
                    if (tempString.Contains("$TACHORUS,"))
                    {


                        if (tempString.Contains("$UCF"))
                        {
                            // With the sample in the comment below, the first line gives the
                            // device number "0000062F1FC34B" as the second field after splitting
                            // on '*' and ','.
                            var parsedByLines = tempString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                            var parsedHead = parsedByLines[0].Split(new[] { '*', ','}, StringSplitOptions.RemoveEmptyEntries);

                            if (parsedHead.Length >= 2)
                                info.DeviceNumber = parsedHead[1];


                            //"$UCF,0000062F1FC34B,11.07.13,12:10:00*20\r\n$INF,6000004818D1C58801,11.07.13,034*71\r\n$DTF,6680\r\n$<end>"

                            var card = parsedByLines.Where(s => s.StartsWith("$UCF")).Select(s => s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            foreach (var aCard in card)
                            {
                                // Only the first $UCF line is used. A 14-character card number
                                // gets "00" appended and a 15-character one gets "0", so both
                                // become 16 characters, for example "0000062F1FC34B" becomes
                                // "0000062F1FC34B00". Other lengths are kept as they are.
                                if (aCard.Length < 2) break;
                                info.CardNumber = aCard[1];
                                if (info.CardNumber.Length == 14) info.CardNumber += "00";
                                if (info.CardNumber.Length != 15)
                                    break;
                                info.CardNumber += "0";
                                break;
                            }



                            Trace.WriteLine("Card number: " + info.CardNumber + " from: " + info.DeviceNumber);




                        }

                        // No card number means a vehicle-unit download. Every marker is removed
                        // and the next 8 characters become the device number unless one is already
                        // set. Substring throws when fewer than 8 characters remain; the outer
                        // catch logs it and no reply is sent.
                        if (string.IsNullOrEmpty(info.CardNumber))
                        {

                            tempString = tempString.Replace("$TACHORUS,", "");
                            //"ED9BF8C0","<OwnerName>Tracker®"

                            tempString = tempString.Substring(0, 8);
                            if (string.IsNullOrWhiteSpace(info.DeviceNumber))
                                info.DeviceNumber = tempString;
                            Trace.WriteLine("Device number: " + info.DeviceNumber);

                            if (Manager.Server.DbAvailable)
                            {
                                using (var dbHost = new TachoDataEntities(Manager.Server))
                                {
                                    DeviceSet device =
                                        dbHost.DeviceSet.FirstOrDefault(dev => dev.DeviceNumber == info.DeviceNumber);

                                    var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

                                    var devType =
                                        dbHost.DeviceType.FirstOrDefault(dt => dt.Name == assemblyName);

                                    // A device is created only when a DeviceType named after this
                                    // assembly exists; otherwise nothing is replied.
                                    if (device == null && devType != null)
                                    {


                                        device = dbHost.DeviceSet.Create();
                                        device.DeviceNumber = info.DeviceNumber;
                                        device.DeviceTypeId = devType.DeviceTypeId;
                                        dbHost.DeviceSet.Add(device);
                                        dbHost.SaveChanges();
                                    }
                                    if (device == null)
                                        return null;
                                    // Setting DeviceId marks the session as a vehicle-unit
                                    // download when the last part is handled.
                                    info.DeviceId = device.DeviceId;

                                    var viewFile =
                                        dbHost.DeviceDatas.Where(dd => dd.DeviceDeviceId == device.DeviceId)
                                           .OrderByDescending(dd => dd.DateTo)
                                           .FirstOrDefault();

                                    // The reply carries, as ddMMyy, the UploadDate of the stored
                                    // download with the latest DateTo, or "000000" when there is
                                    // none. The card path uses DateTo instead.
                                    string tempStr = @"ACS,6521A2FF338911DA," + (viewFile?.UploadDate.ToString("ddMMyy") ?? "000000");
                                    var asciiStr = Encoding.ASCII.GetBytes(tempStr);
                                    // The ACS checksum covers the text between '$' and '*', while
                                    // the $DTF checksum includes its leading '$'. Both are printed
                                    // as lowercase hex without padding, so a sum of 0x0A is
                                    // written "a".
                                    var check = ComputeChecksum(asciiStr);
                                    byte[] ackCardUpdate = Encoding.ASCII.GetBytes(@"$DTF,1111");
                                    var dtfCheck = ComputeChecksum(ackCardUpdate);

                                    string cardUpdateStr = $"${tempStr}*{check:x}\r\n$DTF,1111*{dtfCheck:x}\r\n$<end>";

                                    System.Diagnostics.Trace.WriteLine(cardUpdateStr);
                                    var bCardUpdateStr = Encoding.ASCII.GetBytes(cardUpdateStr);

                                    client.Send(bCardUpdateStr, bCardUpdateStr.Length);
                                    return null;
                                }

                            }
                            else
                                info.DeviceId = 1;

                            string tempStr3 = @"ACS,6521A2FF338911DA,000000";
                            var asciiStr3 = Encoding.ASCII.GetBytes(tempStr3);
                            var check3 = ComputeChecksum(asciiStr3);
                            byte[] ackCardUpdate3 = Encoding.ASCII.GetBytes(@"$DTF,1111");
                            var dtfCheck3 = ComputeChecksum(ackCardUpdate3);


                            string cardUpdateStr3 = $"${tempStr3}*{check3:x}\r\n$DTF,1111*{dtfCheck3:x}\r\n$<end>";

                            System.Diagnostics.Trace.WriteLine(cardUpdateStr3);
                            var bCardUpdateStr3 = Encoding.ASCII.GetBytes(cardUpdateStr3);

                            client.Send(bCardUpdateStr3, bCardUpdateStr3.Length);
                            return null;
                        }

                        // Card session: the card is created if unknown, and CardId marks the
                        // session for last-part handling. This reply uses uppercase hex and has no
                        // $DTF line.
                        if (Manager.Server.DbAvailable)
                        {
                            using (var dbHost = new TachoDataEntities(Manager.Server))
                            {
                                CardSet card =
                                    dbHost.CardSet.FirstOrDefault(crd => crd.CardNumber == info.CardNumber);

                                if (card == null)
                                {
                                    card = dbHost.CardSet.Create();
                                    card.CardNumber = info.CardNumber;
                                    dbHost.CardSet.Add(card);
                                    dbHost.SaveChanges();
                                }
                                info.CardId = card.CardId;

                                var viewFile =
                                    dbHost.CardDatas.Where(cd => cd.CardCardId == card.CardId)
                                           .OrderByDescending(cd => cd.DateTo)
                                           .FirstOrDefault();

                                string tempStr = @"ACS,6521A2FF338911DA," + (viewFile?.DateTo.ToString("ddMMyy") ?? "000000");
                                var asciiStr = Encoding.ASCII.GetBytes(tempStr);
                                var check = ComputeChecksum(asciiStr);
                                byte[] ackCardUpdate = Encoding.ASCII.GetBytes(@"$DTF,1111");
                                var dtfCheck = ComputeChecksum(ackCardUpdate);

                                string cardUpdateStr = $"${tempStr}*{check.ToString("x").ToUpper()}";

                                System.Diagnostics.Trace.WriteLine(cardUpdateStr);
                                var bCardUpdateStr = Encoding.ASCII.GetBytes(cardUpdateStr);

                                client.Send(bCardUpdateStr, bCardUpdateStr.Length);
                                return null;
                            }
                        }

                        // Without a database a card session takes CardId 1.
                        info.CardId = 1;

                        string tempStr2 = @"ACS,6521A2FF338911DA,000000";
                        var asciiStr2 = Encoding.ASCII.GetBytes(tempStr2);
                        var check2 = ComputeChecksum(asciiStr2);
                        byte[] ackCardUpdate2 = Encoding.ASCII.GetBytes(@"$DTF,1111");
                        var dtfCheck2 = ComputeChecksum(ackCardUpdate2);

                        string cardUpdateStr2 = $"${tempStr2}*{check2.ToString("x").ToUpper()}";

                        System.Diagnostics.Trace.WriteLine(cardUpdateStr2);
                        var bCardUpdateStr2 = Encoding.ASCII.GetBytes(cardUpdateStr2);

                        client.Send(bCardUpdateStr2, bCardUpdateStr2.Length);
                        return null;
                    }
                }

                // Start chunk: a 3-byte marker, then an Int16 length L at offset 3, a source byte
                // at 5 and an Int16 part number at 6, with payload from offset 8. BitConverter
                // reads in machine byte order, which is little-endian on x86 and x64.
                if (buffer.Length >= 8 && buffer[0] == 0x80 && buffer[1] == 0xFF && buffer[2] == 0xEE)
                {
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"first chunk of data received. data length = {buffer.Length}");

                    var currentPartLength = BitConverter.ToInt16(buffer, 3);
                    // The first part's length is remembered. Any later part that is shorter is
                    // taken as the last one, for example 1000, 1000, then 400.
                    if (info.InitialPartLength == 0)
                    {
                        info.InitialPartLength = currentPartLength;
                    }
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"packet length = {currentPartLength}");
                    var sourceId = buffer[5];
                    var currentPartNumber = BitConverter.ToInt16(buffer, 6);
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"part number = {currentPartNumber} from : {(info.CardId != 0 ? info.CardNumber : info.DeviceNumber)}");

                    // A whole part is L + 5 bytes: payload at 8 .. L+3 and the checksum at L+4.
                    // Example: L = 100 gives 105 bytes, 96 of them payload. A chunk one byte short
                    // still holds the whole payload and leaves RestBytesCount 1 for the checksum.
                    if (buffer.Length >= currentPartLength + 4)
                    {
                        for (var i = 0; i < currentPartLength - 4; i++)
                        {
                            info.Data.Add(buffer[i + 8]);
                        }
                        info.PartLength = currentPartLength;
                        info.RestBytesCount = (currentPartLength - buffer.Length) + 5;
                        info.PartNumber = currentPartNumber;
                    }
                    else
                    {
                        // Partial start chunk: everything after the header is kept, and
                        // RestBytesCount counts what is still to come, including the checksum.
                        // Example: L = 100 with a 40-byte chunk keeps 32 payload bytes and leaves
                        // 65.
                        for (var i = 0; i < buffer.Length - 8; i++)
                        {
                            info.Data.Add(buffer[i + 8]);
                        }
                        info.PartLength = currentPartLength;
                        info.RestBytesCount = (currentPartLength - buffer.Length) + 5;
                        info.PartNumber = currentPartNumber;
                    }

                    if (currentPartLength < info.InitialPartLength)
                    {
                        info.LastPart = true;
                    }
                }
                else if (buffer.Length <= info.RestBytesCount)
                {
                    // A continuation is accepted only if it is not longer than what remains;
                    // longer chunks fall through to the branch below and are dropped.
                    info.RestBytesCount -= buffer.Length;
                    // The chunk that ends the part ends with the part's checksum, which is not data.
                    info.Data.AddRange(info.RestBytesCount > 0 ? buffer : buffer.Take(buffer.Length - 1));
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"next chunk of data received. length = {buffer.Length}");
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, @" number: " + (info.CardId != 0 ? info.CardNumber : info.DeviceNumber));
                }
                else
                {
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"Something wrong received. Data length = {buffer.Length}");
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, Encoding.ASCII.GetString(buffer));
                }

                // Part complete: acknowledge with the marker 0x80 0xEE 0xFF, an Int16 3, the Int16
                // next part number and one checksum byte summing the seven bytes before it. Data
                // keeps accumulating across parts until the last one.
                if (info.RestBytesCount <= 0 && info.Data.Count > 0)
                {
                    byte[] ackReceived = { 0x80, 0xEE, 0xFF };
                    var ackLength = BitConverter.GetBytes((short)3);
                    var ackNumber = BitConverter.GetBytes((short)(info.PartNumber + 1));
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"Next part number: {(info.PartNumber + 1)} {(info.CardId != 0 ? info.CardNumber : info.DeviceNumber)}");

                    List<byte> ackMess = new List<byte>();
                    ackMess.AddRange(ackReceived);
                    ackMess.AddRange(ackLength);
                    ackMess.AddRange(ackNumber);

                    var ackCheck = ComputeChecksum(ackMess.ToArray());
                    ackMess.Add(ackCheck);

                    client.Send(ackMess.ToArray(), ackMess.Count);
                    info.RestBytesCount = 0;


                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, $@"Received data length = {info.Data.Count}");
                    Trace.WriteLineIf(_tsSolvaTec.TraceInfo, @"send reply data to device " + (info.CardId != 0 ? info.CardNumber : info.DeviceNumber));
                    // Only after the last part is the collected buffer stored or written to a
                    // file.
                    if (info.LastPart)
                    {
                        Trace.WriteLineIf(_tsSolvaTec.TraceInfo, @"Last part detected! " + (info.CardId != 0 ? info.CardNumber : info.DeviceNumber));

                        if (Manager.Server.DbAvailable)
                        {

                            using (TachoDataEntities cont = new TachoDataEntities(Manager.Server))
                            {
                                // A session is treated as a vehicle-unit download when DeviceId is
                                // set, otherwise as a card download when CardId is set.
                                if (info.DeviceId > 0)
                                {
                                    var device = cont.DeviceSet.Find(info.DeviceId);

                                    if (device == null)
                                        return null;

                                    var data = info.Data.ToArray();

                                    //здесь парсинг xml.

                                    DateTime toTime;
                                    DateTime fromTime;
                                    DateTime loadingDate;

                                    try
                                    {
                                        var root =
                                            XDocument.Parse(
                                                DriverHelper.RemoveXmlInvalidCharacters(DriverHelper.ParseBuffer(data,
                                                    data.Length)));
                                        // Missing or unreadable min, max or downloading times send
                                        // the raw buffer to <DDDFolder>\tachodata\VU, where
                                        // ImportCallback tries it again.
                                        if (root?.Root == null)
                                            throw new Exception("Wrong xml format");
                                        var xMinDownloadableTime = root.Root
                                            .DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .FirstOrDefault(x => x.Name == "minDownloadableTime");
                                        var xMaxDownloadableTime = root.Root
                                            .DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .FirstOrDefault(x => x.Name == "maxDownloadableTime");
                                        if (xMaxDownloadableTime == null || !DateTime.TryParseExact(xMaxDownloadableTime.Value,
                                            "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                            out toTime))
                                        {
                                            throw new Exception("Can't read maxDownloadableTime");
                                        }
                                        if (xMinDownloadableTime == null || !DateTime.TryParseExact(xMinDownloadableTime.Value,
                                            "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                            out fromTime))
                                        {
                                             throw new Exception("Can't read minDownloadableTime");
                                        }

                                        var xManufactureName = root.Root.DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .FirstOrDefault(x => x.Name == "vuManufacturerName");
                                        var xLoadingDate = root.Root.DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .FirstOrDefault(x => x.Name == "downloadingTime");
                                        if (xLoadingDate == null || !DateTime.TryParseExact(xLoadingDate.Value,
                                            "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                            out loadingDate))
                                        {
                                            throw new Exception("Can't read downloadingTime");
                                        }



                                        var nextVerificationDate = DateTime.MinValue;
                                        foreach (
                                            var nextCalibrationDate in
                                                root.Root.DescendantNodesAndSelf()
                                                    .OfType<XElement>()
                                                    .Where(x => x.Name == "nextCalibrationDate"))
                                        {
                                            DateTime temp;
                                            if (!DateTime.TryParseExact(nextCalibrationDate.Value, "dd/MM/yyyy HH:mm:ss",
                                                CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                out temp)) continue;

                                            if (temp > nextVerificationDate)
                                                nextVerificationDate = temp;
                                        }

                                        var vehicleRegistrationNumber = root.Root.DescendantNodesAndSelf()
                                            .OfType<XElement>()
                                            .FirstOrDefault(x => x.Name == "vehicleRegistrationNumber");



                                        if (xManufactureName != null)
                                            device.ManufactureName = xManufactureName.Value.Trim();
                                        if (nextVerificationDate != DateTime.MinValue)
                                            device.DateNextService = nextVerificationDate;
                                        if (vehicleRegistrationNumber != null)
                                            device.VehicleNumber = vehicleRegistrationNumber.Value.Trim();

                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLineIf(_tsSolvaTec.TraceError, ex);

                                        string path = ConfigurationManager.AppSettings["DDDFolder"];
                                        if (string.IsNullOrEmpty(path))
                                        {
                                            path = @"c:\logs";
                                        }

                                        string pathFinal =
                                            Path.Combine(path, @"tachodata\VU", $"Tacho{DateTime.Now:dd-MM-yyyy HHmmss}.ddd");

                                        // The file name uses the current time to the second, so
                                        // two failures in the same second write to the same file.
                                        using (var datStr = new FileStream(pathFinal, FileMode.Create))
                                        {
                                            datStr.Write(info.Data.ToArray(), 0, info.Data.Count);
                                            datStr.Flush();
                                        }
                                        info.Data.Clear();
                                        info.LastPart = false;
                                        return null;
                                    }


                                   

                                    var deviceData = cont.DeviceDatas.Create();
                                    deviceData.DeviceDeviceId = device.DeviceId;
                                    deviceData.Data = data;
                                    deviceData.DateFrom = fromTime;
                                    deviceData.DateTo = toTime;
                                    deviceData.UploadDate = DateTime.UtcNow;
                                    
                                    cont.DeviceDatas.Add(deviceData);

                                    deviceData.DeviceSet.UploadDate = DateTime.UtcNow;
                                    deviceData.DeviceSet.LoadingDate = loadingDate;
                                    
                                }
                                else if (info.CardId > 0)
                                {
                                    var card = cont.CardSet.Find(info.CardId);

                                    if (card == null)
                                        return null;

                                    var data = info.Data.ToArray();
                                    try
                                    {
                                        // ProcessCardData stores the dump through its own context.
                                        // Passing the session's device number lets the card take
                                        // that device's enterprises.
                                        ProcessCardData(data, info.DeviceNumber);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLineIf(_tsSolvaTec.TraceError, ex);

                                        string path = ConfigurationManager.AppSettings["DDDFolder"];
                                        if (string.IsNullOrEmpty(path))
                                        {
                                            path = @"c:\logs";
                                        }

                                        // Path.Combine with "" leaves the file in the DDDFolder
                                        // root, which ImportCallback does not read.
                                        string pathFinal =
                                            Path.Combine(path, @"", $"{ToFileNamePart(client.TachoInfo.CardNumber)}_{DateTime.Now:dd-MM-yyyy HHmmss}.ddd");

                                        using (var datStr = new FileStream(pathFinal, FileMode.Create))
                                        {
                                            datStr.Write(info.Data.ToArray(), 0, info.Data.Count);
                                            datStr.Flush();
                                        }
                                        info.Data.Clear();
                                        info.LastPart = false;
                                        return null;
                                    }
                                }



                                // Saves the new DeviceData and device changes of the vehicle-unit
                                // branch; the card branch has already saved through
                                // ProcessCardData.
                                cont.SaveChanges();
                            }
                        }
                        else
                        {
                            // Without a database, dumps are parsed only to validate them and build
                            // a file name, then written under <DDDFolder>\tachodata. That folder
                            // is not the tachodata\VU or tachodata\card folder that ImportCallback
                            // reads.
                            if (info.DeviceId > 0)
                            {
                                var data = info.Data.ToArray();
                                try
                                {
                                    string path = ConfigurationManager.AppSettings["DDDFolder"];
                                    if (string.IsNullOrEmpty(path))
                                    {
                                        path = @"c:\logs";
                                    }

                                    string pathFinal = Path.Combine(path, @"tachodata\");
                                    if (!Directory.Exists(path))
                                        Directory.CreateDirectory(path);
                                    if (!Directory.Exists(pathFinal))
                                        Directory.CreateDirectory(pathFinal);
                                    var root =
                                          XDocument.Parse(
                                              DriverHelper.RemoveXmlInvalidCharacters(DriverHelper.ParseBuffer(data,
                                                  data.Length)));
                                    if (root?.Root == null)
                                        throw new Exception("Wrong xml format");






                                    var xMinDownloadableTime = root.Root
                                        .DescendantNodesAndSelf()
                                        .OfType<XElement>()
                                        .FirstOrDefault(x => x.Name == "minDownloadableTime");
                                    var xMaxDownloadableTime = root.Root
                                        .DescendantNodesAndSelf()
                                        .OfType<XElement>()
                                        .FirstOrDefault(x => x.Name == "maxDownloadableTime");

                                    DateTime toTime;
                                    DateTime fromTime;


                                    if (xMaxDownloadableTime == null || !DateTime.TryParseExact(xMaxDownloadableTime.Value,
                                        "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                        out toTime))
                                    {
                                        throw new Exception("Can't read maxDownloadableTime");
                                    }
                                    if (xMinDownloadableTime == null || !DateTime.TryParseExact(xMinDownloadableTime.Value,
                                        "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                        out fromTime))
                                    {
                                        throw new Exception("Can't read minDownloadableTime");
                                    }

                                    var xManufactureName = root.Root.DescendantNodesAndSelf()
                                        .OfType<XElement>()
                                        .FirstOrDefault(x => x.Name == "vuManufacturerName");

                                    var nextVerificationDate = DateTime.MinValue;
                                    foreach (
                                        var nextCalibrationDate in
                                            root.Root.DescendantNodesAndSelf()
                                                .OfType<XElement>()
                                                .Where(x => x.Name == "nextCalibrationDate"))
                                    {
                                        DateTime temp;
                                        if (!DateTime.TryParseExact(nextCalibrationDate.Value, "dd/MM/yyyy HH:mm:ss",
                                            CultureInfo.InvariantCulture, DateTimeStyles.None,
                                            out temp)) continue;

                                        if (temp > nextVerificationDate)
                                            nextVerificationDate = temp;
                                    }

                                    var vehicleRegistrationNumber = root.Root.DescendantNodesAndSelf()
                                        .OfType<XElement>()
                                        .FirstOrDefault(x => x.Name == "vehicleRegistrationNumber");


                                    // Named after the vehicle registration number, with characters
                                    // that are invalid in file names replaced by '_'.
                                    string pathFinal2 =
                                        Path.Combine(path, "tachodata", $"VU {ToFileNamePart(vehicleRegistrationNumber?.Value.Trim())} {DateTime.Now:dd-MM-yyyy HHmmss}.ddd");
                                    using (var datStr2 = new FileStream(pathFinal2, FileMode.Create))
                                    {
                                        datStr2.Write(info.Data.ToArray(), 0, info.Data.Count);
                                        datStr2.Flush();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLineIf(_tsSolvaTec.TraceError, ex);

                                    string path = ConfigurationManager.AppSettings["DDDFolder"];
                                    if (string.IsNullOrEmpty(path))
                                    {
                                        path = @"c:\logs";
                                    }

                                    // Unreadable vehicle-unit dumps go to the DDDFolder root as
                                    // Tacho<time>.ddd.
                                    string pathFinal =
                                        Path.Combine(path, @"", $"Tacho{DateTime.Now:dd-MM-yyyy HHmmss}.ddd");

                                    using (var datStr = new FileStream(pathFinal, FileMode.Create))
                                    {
                                        datStr.Write(info.Data.ToArray(), 0, info.Data.Count);
                                        datStr.Flush();
                                    }
                                    info.Data.Clear();
                                    info.LastPart = false;
                                    return null;
                                }

                            } else if (info.CardId > 0)
                            {
                                string path = ConfigurationManager.AppSettings["DDDFolder"];
                                if (string.IsNullOrEmpty(path))
                                {
                                    path = @"c:\logs";
                                }

                                string pathFinal = Path.Combine(path, "tachodata");
                                if(!Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                                if (!Directory.Exists(pathFinal))
                                    Directory.CreateDirectory(pathFinal);

                                var data = info.Data.ToArray();
                                
                                // These only show whether at least one activityRecordDate parsed;
                                // they are not written anywhere.
                                DateTime maxTime = DateTime.MaxValue;
                                DateTime minTime = DateTime.MinValue;
                                try
                                {
                                    var root =
                                        XDocument.Parse(
                                            DriverHelper.RemoveXmlInvalidCharacters(DriverHelper.ParseBuffer(data,
                                                data.Length)));

                                    if (root.Root == null)
                                        throw new Exception("Wrong xml format");

                                    var xReport = root.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Report");
                                    if (xReport == null)
                                        throw new Exception("Wrong xml format");
                                    var xCard = xReport.DescendantNodesAndSelf()
                                                       .OfType<XElement>()
                                                       .FirstOrDefault(x => x.Name == "Card");

                                    if (xCard == null)
                                        throw new Exception("Wrong xml format");

                                    var xDriverActData = xCard.DescendantNodesAndSelf()
                                                              .OfType<XElement>()
                                                              .FirstOrDefault(x => x.Name == "Driver_Activity_Data");

                                    if (xDriverActData == null)
                                        throw new Exception("Wrong xml format");

                                    var xCardDriverAct = xDriverActData.DescendantNodesAndSelf()
                                                                       .OfType<XElement>()
                                                                       .FirstOrDefault(x => x.Name == "CardDriverActivity");

                                    if (xCardDriverAct == null)
                                        throw new Exception("Wrong xml format");

                                    var xlastCardDownload = xCard.DescendantNodesAndSelf()
                                                                    .OfType<XElement>()
                                                                    .FirstOrDefault(x => x.Name == "lastCardDownload");

                                    foreach (
                                        var xActRecDate in
                                            xCardDriverAct.DescendantNodesAndSelf()
                                                               .OfType<XElement>()
                                                               .Where(x => x.Name == "ActivityDailyRecord")
                                                               .Select(
                                                                   xElement =>
                                                                       xElement.DescendantNodesAndSelf()
                                                                               .OfType<XElement>()
                                                                               .FirstOrDefault(
                                                                                   x =>
                                                                                       x.Name ==
                                                                                       "activityRecordDate"))
                                                               .Where(dateElement => dateElement != null))
                                    {
                                        DateTime tempTime;
                                        if (DateTime.TryParseExact(xActRecDate.Value,
                                            "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                            DateTimeStyles.None, out tempTime))
                                        {
                                            if (tempTime > minTime)
                                                minTime = tempTime;
                                            if (tempTime < maxTime)
                                                maxTime = tempTime;
                                        }
                                    }

                                    // A dump with no parseable activity date counts as wrong
                                    // format and goes to the fallback file.
                                    if (maxTime == DateTime.MaxValue || minTime == DateTime.MinValue)
                                        throw new Exception("Wrong xml format");

                                    var xHolderName = root.Root.DescendantNodesAndSelf()
                                                               .OfType<XElement>()
                                                               .FirstOrDefault(el => el.Name == "CardHolderName");
                                    var holderName = string.Empty;
                                    if (xHolderName != null)
                                    {
                                        var holderFirstName =
                                            xHolderName.DescendantNodesAndSelf()
                                                       .OfType<XElement>()
                                                       .FirstOrDefault(e => e.Name == "holderFirstNames");
                                        var holderSurName =
                                            xHolderName.DescendantNodesAndSelf()
                                                       .OfType<XElement>()
                                                       .FirstOrDefault(e => e.Name == "holderSurname");
                                        if (holderFirstName != null && holderSurName != null)
                                        {
                                            holderName = holderSurName.Value.Trim() + " " + holderFirstName.Value.Trim();
                                        }
                                    }

                                    var cardExpiryDate =
                                        root.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(el => el.Name == "cardExpiryDate");
                                    var expiryDate = DateTime.MinValue;
                                    if (cardExpiryDate != null)
                                    {
                                        if (!DateTime.TryParseExact(cardExpiryDate.Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                            DateTimeStyles.None, out expiryDate))
                                        {
                                            throw new Exception("Can't read card expiry date");
                                        }
                                    }

                                   
                                    pathFinal = Path.Combine(path, @"tachodata", $"{ToFileNamePart(info.CardNumber)} {DateTime.Now:dd-MM-yyyy HHmmss}.ddd");

                                    using (var datStr = new FileStream(pathFinal, FileMode.Create))
                                    {
                                        datStr.Write(info.Data.ToArray(), 0, info.Data.Count);
                                        datStr.Flush();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLineIf(_tsSolvaTec.TraceError, ex);
                                    // A null card number leaves the name as "_<time>.ddd".
                                    pathFinal =
                                        Path.Combine(path, @"tachodata", $"{ToFileNamePart(client.TachoInfo.CardNumber)}_{DateTime.Now:dd-MM-yyyy HHmmss}.ddd");

                                    using (var datStr = new FileStream(pathFinal, FileMode.Create))
                                    {
                                        datStr.Write(info.Data.ToArray(), 0, info.Data.Count);
                                        datStr.Flush();
                                    }
                                    info.Data.Clear();
                                    info.LastPart = false;
                                    return null;
                                }
                            }





                        }


                        // Reset after the last part so the next download on this connection starts
                        // from empty data. InitialPartLength is kept, so later parts on this
                        // connection are compared with the very first part's length.
                        info.Data.Clear();
                        info.LastPart = false;
                        info.PartLength = 0;
                        info.PartNumber = 0;
                        info.RestBytesCount = 0;


                    }


                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return null;
        }

        /// <summary>
        /// Applies only to terminals whose protocol attribute is exactly "TCP". It returns a
        /// SolvaTecReceiver on the same TcpClient, or null when the connection already has one, so
        /// TcpTerminal keeps the receiver it has.
        /// </summary>
        public ITerminalReceiver GetReceiver(byte[] data, ITerminalReceiver oldReceiver, string protocol)
        {
            if (protocol == @"TCP")
            {
                var client = oldReceiver as ITcpReceiver;
                if (client != null)
                {
                    if (client is SolvaTecReceiver)
                        return null;
                    return new SolvaTecReceiver(client.Client) {Device = this};
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty value is returned unchanged; every character invalid in a file name
        /// becomes '_', so "AB/12" gives "AB_12".
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Byte sum modulo 256. Example: 0x80 + 0xEE + 0xFF = 621, and 621 - 512 = 109 = 0x6D.
        /// </summary>
        private byte ComputeChecksum(IEnumerable<byte> array)
        {
            byte checksum = 0;
            checksum = array.Aggregate(checksum, (current, b) => (byte)(current + b));
            return checksum;
        }
    }
}
