/*
 * Stores device downloads as raw byte blobs in DeviceDatas rows and reads them back for a device
 * and a period. Every read selects the rows whose DateFrom..DateTo range overlaps the requested
 * range. The constructor and GetDriverWork merge those blobs into one XML text through
 * DriverHelper. GetFiles returns each blob as it is, and GetXmlFiles zips each parsed blob alone.
 * AddDeviceData parses an upload, creates or updates the device row from values found in it, and
 * then adds the blob as a new download row. The data contract classes at the end carry these
 * results to service callers.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Selriren.Base.Server;
using Selriren.Zalvinia.DeviceReport.Server.ReportClasses;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Ionic.Zip;

#endregion

namespace Selriren.Zalvinia.DeviceReport.Server
{
    /// <summary>
    /// Carries the merged XML of one device's downloads over a period to a service client.
    /// </summary>
    [DataContract]
    public class DeviceDataReport
    {
        /// <summary>
        /// Loads and merges the overlapping downloads into XmlData. If anything throws, only the
        /// exception message is traced, and the object is still built with XmlData left null.
        /// </summary>
        public DeviceDataReport(int deviceId, DateTime timeFrom, DateTime timeTo, bool filterByDate)
        {
            try
            {
                using (var db = new TachoDataEntities())
                {
                    // A download overlaps the period when it starts no later than timeTo and ends
                    // no earlier than timeFrom. For example, a download running from day 1 to day
                    // 10 matches a request for days 5 to 20, because 1 ≤ 20 and 10 ≥ 5.
                    var downloads = db.DeviceDatas.Where(dd => dd.DeviceDeviceId == deviceId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom);
                    var dataList = new List<byte[]>();
                    foreach (var download in downloads)
                    {
                        dataList.Add(download.Data);
                    }
                    // The blobs and the requested bounds both go to the merge, and the merged text
                    // becomes XmlData.
                    XmlData = DriverHelper.MergeDeviceDddFiles(dataList, timeFrom, timeTo);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DeviceDataReport: " + ex.Message);
            }
        }

        /// <summary>
        /// Serialized to the client, and null when loading or merging failed.
        /// </summary>
        [DataMember]
        public string XmlData { get; set; }


        /// <summary>
        /// Returns the raw blobs of the overlapping downloads with generated names. The array is
        /// empty when nothing matches, and the method returns null when the query throws.
        /// </summary>
        public static FileItem[] GetFiles(int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            try
            {
                using (var db = new TachoDataEntities())
                {
                    var downloads = db.DeviceDatas.Where(dd => dd.DeviceDeviceId == deviceId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom);
                    var result = new List<FileItem>();
                    foreach (var download in downloads)
                    {
                        var fileName = string.Empty;

                        // The file name needs both dates, so a row missing either one is left out
                        // of the result.
                        if (!download.DateTo.HasValue || !download.DateFrom.HasValue)
                        {
                            continue;
                        }

                        // The name is the device number, then both dates as day.month.year joined
                        // by " - ", then the .ddd extension.
                        fileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.ddd",
                            download.DeviceSet.DeviceNumber, download.DateFrom.Value, download.DateTo.Value);
                        result.Add(new FileItem
                        {
                            FileName = fileName,
                            FileData = download.Data,
                        });
                    }
                    return result.ToArray();
                }
            }
            catch (Exception ex2)
            {
                Trace.WriteLine(ex2);
            }
            return null;
        }

        /// <summary>
        /// Like GetFiles, but each blob is parsed to text and put alone in a zip archive. A blob
        /// that fails to parse or zip is traced and skipped, and the others are still returned. The
        /// method returns null only when the query itself throws.
        /// </summary>
        public static FileItem[] GetXmlFiles(int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            try
            {
                using (var db = new TachoDataEntities())
                {
                    var downloads = db.DeviceDatas.Where(dd => dd.DeviceDeviceId == deviceId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom);
                    var result = new List<FileItem>();
                    foreach (var download in downloads)
                    {
                        // The dates are formatted as nullable values here, and a missing date
                        // formats as empty text.
                        var fileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.xml",
                            download.DeviceSet.DeviceNumber, download.DateFrom, download.DateTo);
                        try
                        {
                            // The parsed text is encoded as UTF-8, the encoding an XML file
                            // without a declaration is read in.
                            using (
                                var ms1 =
                                    new MemoryStream(
                                        Encoding.UTF8.GetBytes(DriverHelper.ParseBuffer(download.Data, download.Data.Length))))
                            {
                                // The archive holds one entry under this .xml name. FileName
                                // repeats that entry name, while FileData holds the whole archive.
                                using (var zip1 = new ZipFile())
                                {
                                    zip1.AddEntry(fileName, ms1);
                                    using (var outputStream = new MemoryStream())
                                    {
                                        // The entry is read from ms1 when the archive is saved, so
                                        // Save has to run while ms1 is still open. ToArray only
                                        // has the finished archive after Save.
                                        zip1.Save(outputStream);
                                        result.Add(new FileItem
                                        {
                                            FileName = fileName,
                                            FileData = outputStream.ToArray(),
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here only skips this download, so the loop goes on with
                            // the next one.
                            Trace.WriteLine(ex);
                        }
                    }
                    return result.ToArray();
                }
            }
            catch (Exception ex2)
            {
                Trace.WriteLine(ex2);
            }
            return null;
        }

        /// <summary>
        /// For each day of the stored downloads from timeFrom up to timeTo, the cards inserted
        /// that day: the holder's name ("Surname FirstNames"), insertion and withdrawal with the
        /// odometer at each, and the driving of the card's slot while it was inserted (each change
        /// lasts until the slot's next change, the last one until midnight). Returns null if the
        /// query fails.
        /// </summary>
        public static ReportDriverWork[] GetDriverWork(int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            try
            {
                using (var db = new TachoDataEntities())
                {
                    // Only the Data column is selected, and ToList runs the query before the
                    // merge.
                    var dataList = db.DeviceDatas.Where(dd => dd.DeviceDeviceId == deviceId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom)
                        .Select(dd => dd.Data).ToList();
                    var xmlData = DriverHelper.MergeDeviceDddFiles(dataList, timeFrom, timeTo);
                    var result = new List<ReportDriverWork>();
                    // No merged data gives an empty array. A null result is kept for a failure
                    // that is caught below.
                    if (xmlData == null)
                    {
                        return result.ToArray();
                    }
                    // The expected path is Root/VU/Activities/Activity. A missing element on the
                    // way throws a NullReferenceException, which the catch below turns into a null
                    // result.
                    foreach (var day in XDocument.Parse(xmlData).Root.Element("VU").Element("Activities").Elements("Activity"))
                    {
                        var work = new ReportDriverWork
                        {
                            Date = DateTime.ParseExact(day.Element("TimeReal").Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                        };
                        // The day's changes are listed once and reused for every card record of
                        // that day.
                        var changes = day.Elements("VuActivityDailyData").Elements("ActivityChangeInfo").ToList();
                        foreach (var card in day.Elements("VuCardIWData").Elements("VuCardIWRecord"))
                        {
                            // The (uint) conversions of the odometer elements throw on non-numeric
                            // text, and that also ends in the null result.
                            var record = new DriverWorkRecord
                            {
                                CardInsertionTime = DateTime.ParseExact(card.Element("cardInsertionTime").Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                CardWithdrawalTime = DateTime.ParseExact(card.Element("cardWithdrawalTime").Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                DriverName = string.Format("{0} {1}", card.Element("CardHolderName").Element("holderSurname").Value.Trim(),
                                    card.Element("CardHolderName").Element("holderFirstNames").Value.Trim()),
                                OdometerBegin = (uint)card.Element("vehicleOdometerValueAtInsertion"),
                                OdometerEnd = (uint)card.Element("vehicleOdometerValueAtWithdrawal")
                            };
                            // Only changes of the card's own slot are kept, in document order. The
                            // next entry of this list ends each interval.
                            var slotChanges = changes.Where(c => c.Element("Slot").Value == card.Element("cardSlotNumber").Value).ToList();
                            for (var i = 0; i < slotChanges.Count; i++)
                            {
                                // Only changes whose Activity is "3" add to DrivingTime. The other
                                // changes still end the interval before them through the i + 1
                                // lookup.
                                if (slotChanges[i].Element("Activity").Value != "3")
                                {
                                    continue;
                                }
                                var begin = work.Date + TimeSpan.Parse(slotChanges[i].Element("Time").Value);
                                // The last change of the slot lasts until the start of the next
                                // day.
                                var end = i < slotChanges.Count - 1 ? work.Date + TimeSpan.Parse(slotChanges[i + 1].Element("Time").Value) : work.Date.AddDays(1);
                                // The interval is clipped to the card's insertion window. For
                                // example, a change at 08:00 followed by one at 10:00, with the
                                // card in from 09:00 to 12:00, adds one hour. If the card was
                                // withdrawn at 07:00, end falls before begin and nothing is added.
                                if (begin < record.CardInsertionTime) begin = record.CardInsertionTime;
                                if (end > record.CardWithdrawalTime) end = record.CardWithdrawalTime;
                                if (end > begin) record.DrivingTime += end - begin;
                            }
                            work.DriverWorkRecords.Add(record);
                        }
                        result.Add(work);
                    }
                    return result.ToArray();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return null;
        }

        /// <summary>
        /// Stores one uploaded download. Nothing is caught here, so parse, XML and database
        /// exceptions reach the caller. The call returns without storing anything when the upload
        /// does not deserialize to a Report, lacks a readable download range, or the device type is
        /// missing for a new device.
        /// </summary>
        public static void AddDeviceData(byte[] data, int? enterpriseId, Service server)
        {

            var textData = DriverHelper.ParseBuffer(data, data.Length);
            // Characters that XML forbids are removed first, because XDocument.Parse throws on
            // them.
            var xDoc = XDocument.Parse(DriverHelper.RemoveXmlInvalidCharacters(textData));
            var xmlText = xDoc.ToString();

            var xmlSerializer = new XmlSerializer(typeof (Report));
            var sr = new StringReader(xmlText);
            // Deserialization throws when the text does not fit Report, and a null result ends the
            // call.
            var report = xmlSerializer.Deserialize(sr) as Report;
            sr.Close();
            if (report == null)
            {
                return;
            }

            var deviceNumber = string.Empty;
            if(xDoc.Root == null)
            {
                Trace.WriteLine("AddDeviceData: Wrong Xml data!");
                return;
            }

            // The first vuSerialNumber in document order identifies the device.
            foreach (var xNode in
                    xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                        .Where(xNode => xNode.Name == "vuSerialNumber"))
            {
                deviceNumber = xNode.Value;
                Trace.WriteLine("Device number: " + deviceNumber);
                break;
            }

            var minDateNode = xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                .FirstOrDefault(x => x.Name == "minDownloadableTime");
            var maxDateNode = xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                .FirstOrDefault(x => x.Name == "maxDownloadableTime");
            DateTime dateTo, dateFrom;
            // Both download bounds must be present and match the dd/MM/yyyy HH:mm:ss format,
            // otherwise nothing is stored. They become DateTo and DateFrom of the new row.
            if (maxDateNode == null ||
                !DateTime.TryParseExact(maxDateNode.Value, "dd/MM/yyyy HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTo))
            {
                return;
            }
            if (minDateNode == null ||
                !DateTime.TryParseExact(minDateNode.Value, "dd/MM/yyyy HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dateFrom))
            {
                return;
            }
            var manufactureNode = xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                .FirstOrDefault(x => x.Name == "vuManufacturerName");
            if (manufactureNode != null)
            {
                Trace.WriteLine("AddDeviceData: Manufacture name: " + manufactureNode.Value);
            }
            // MinValue marks that no date was found. It ends up as the latest nextCalibrationDate
            // that parses, and unparsable values are ignored. When none parses, DateNextService is
            // left unchanged.
            var maxDate = DateTime.MinValue;
            foreach (var nextCalibrationNode in
                xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                    .Where(x => x.Name == "nextCalibrationDate"))
            {
                DateTime tmpTime;
                if (DateTime.TryParseExact(nextCalibrationNode.Value,
                    "dd/MM/yyyy HH:mm:ss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out tmpTime) && tmpTime > maxDate)
                {
                    maxDate = tmpTime;
                }
            }

            var vehicleRegNode = xDoc.Root.DescendantNodesAndSelf().OfType<XElement>()
                .FirstOrDefault(x => x.Name == "vehicleRegistrationNumber");

            using (var dm = new TachoDataEntities(server))
            {
                // Devices are matched only by their number.
                var device = dm.DeviceSet.FirstOrDefault(dev => dev.DeviceNumber == deviceNumber);
                if (device == null)
                {
                    // The caller's service identity is matched against operator logins. This needs
                    // a current operation context, so the method must run inside a service call.
                    var op = dm.OperatorSet.FirstOrDefault(o => o.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);

                    var deviceType = dm.DeviceType.FirstOrDefault(dt => dt.Name == "SolvaTec");
                    // Without this device type row, a new device cannot be created and the upload
                    // is dropped.
                    if (deviceType == null)
                    {
                        return;
                    }

                    device = dm.DeviceSet.Create();
                    device.DeviceNumber = deviceNumber;
                    device.DeviceTypeId = deviceType.DeviceTypeId;

                    if (manufactureNode != null)
                    {
                        device.ManufactureName = manufactureNode.Value.Trim();
                    }

                    if (maxDate != DateTime.MinValue)
                    {
                        device.DateNextService = maxDate;
                    }
                    if (vehicleRegNode != null)
                    {
                        device.VehicleNumber = vehicleRegNode.Value.Trim();
                    }

                    // With no enterpriseId given, a known operator's enterprises are all linked to
                    // the new device. With an enterpriseId, only that enterprise is linked, and
                    // only if it exists.
                    if (op != null && enterpriseId == null)
                    {
                        foreach (var enterprise in op.Enterprise)
                        {
                            device.Enterprise.Add(enterprise);
                        }
                    }
                    else
                    {
                        if (enterpriseId.HasValue)
                        {
                            var enterprise = dm.Enterprise.Find(enterpriseId.Value);
                            if (enterprise != null)
                            {
                                device.Enterprise.Add(enterprise);
                            }
                        }
                    }
                    dm.DeviceSet.Add(device);
                    // The new device is saved first so that device.DeviceId is set before the
                    // download row refers to it.
                    dm.SaveChanges();
                }
                else
                {
                    if (manufactureNode != null)
                    {
                        device.ManufactureName = manufactureNode.Value.Trim();
                    }

                    if (maxDate != DateTime.MinValue)
                    {
                        device.DateNextService = maxDate;
                    }
                    if (vehicleRegNode != null)
                    {
                        device.VehicleNumber = vehicleRegNode.Value.Trim();
                    }

                    if (enterpriseId != null)
                    {
                        // An existing device gains the given enterprise only when it is not linked
                        // yet. The operator's enterprises are not added on this path.
                        if (device.Enterprise.All(e => e.EnterpriseId != enterpriseId.Value))
                        {
                            var enterprise = dm.Enterprise.Find(enterpriseId.Value);
                            if (enterprise != null)
                            {
                                device.Enterprise.Add(enterprise);
                            }
                        }
                    }
                    dm.SaveChanges();
                }
                // The download is saved as its own row, whether the device was just created or
                // already existed. UploadDate is recorded in UTC.
                var dd = dm.DeviceDatas.Create();
                dd.Data = data;
                dd.DateTo = dateTo;
                dd.DateFrom = dateFrom;
                dd.DeviceDeviceId = device.DeviceId;
                dd.UploadDate = DateTime.UtcNow;
                dm.DeviceDatas.Add(dd);
                dm.SaveChanges();
            }
        }
    }

    /// <summary>
    /// One named blob returned by GetFiles or GetXmlFiles.
    /// </summary>
    [DataContract]
    public class FileItem
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public byte[] FileData { get; set; }
    }

    /// <summary>
    /// One day of GetDriverWork, with a record for each card inserted that day.
    /// </summary>
    [DataContract]
    public class ReportDriverWork
    {
        /// <summary>
        /// The list is created here because its setter is private and GetDriverWork adds to it.
        /// </summary>
        public ReportDriverWork()
        {
            DriverWorkRecords = new List<DriverWorkRecord>();
        }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public List<DriverWorkRecord> DriverWorkRecords { get; private set; }
    }

    /// <summary>
    /// One card insertion within a day, as filled in by GetDriverWork.
    /// </summary>
    [DataContract]
    public class DriverWorkRecord
    {
        [DataMember]
        public DateTime CardInsertionTime { get; set; }

        [DataMember]
        public DateTime CardWithdrawalTime { get; set; }

        [DataMember]
        public string DriverName { get; set; }

        [DataMember]
        public uint OdometerBegin { get; set; }

        [DataMember]
        public uint OdometerEnd { get; set; }

        /// <summary>
        /// The sum of the slot's clipped intervals for changes with Activity "3", and zero when
        /// there are none.
        /// </summary>
        [DataMember]
        public TimeSpan DrivingTime { get; set; }
    }
}
