/*
 * Stores tachograph card downloads (raw .ddd byte buffers) in the database and reads them back for
 * reports. AddCardData parses an uploaded buffer, takes the card number, holder name, expiry date
 * and download date from the XML made from it, creates or updates the card row and its enterprise
 * links, and then saves the raw buffer with the date range it covers. The constructor, GetFiles,
 * GetXmlFiles and GetVehicleUsed find the saved rows for a card whose range overlaps a requested
 * period. They return merged XML, raw files, zipped XML files or vehicle records. CorrectXml works
 * on report XML without the database: it folds nested Report1 records into the first card and
 * trims them to a period.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Selriren.Base.Server;
using System.IO;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.ServiceModel;
using System.Data.Entity;
using Ionic.Zip;
using Selriren.Zalvinia.CardReport.Server.ReportClasses;
using Selriren.Zalvinia.DeviceReport.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;
using drv2;
using System.Text;

namespace Selriren.Zalvinia.CardReport.Server
{
  /// <summary>
  /// Marked as a data contract so that XmlData, its only data member, is serialized when the object
  /// is returned.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class CardDataReport
  {
    /// <summary>
    /// Fills XmlData with one XML report merged from every stored download of the card that touches
    /// the period.
    /// </summary>
    public CardDataReport(int cardId, DateTime timeFrom, DateTime timeTo, bool filterByDate)
    {
      try
      {
        using (var db = new TachoDataEntities())
        {
          // Selects the card's rows whose stored DateFrom..DateTo range overlaps timeFrom..timeTo,
          // with both ends inclusive.
          var cardDatas = db.CardDatas.Where(dd => dd.CardCardId == cardId && (dd.DateFrom <= timeTo && dd.DateTo >= timeFrom ||
                       dd.DateFrom <= timeFrom && dd.DateTo >= timeFrom && dd.DateTo <= timeTo ||
                       dd.DateFrom <= timeTo && dd.DateTo >= timeTo && dd.DateFrom >= timeFrom));
          var fileList = new List<byte[]>();
          foreach (var cardData in cardDatas)
          {
                fileList.Add(cardData.Data);
          }

          // Without date filtering, the merge window starts 14 days earlier, so a timeFrom on day
          // 15 of a month is passed on as day 1.
          if (filterByDate)
            XmlData = DriverHelper.MergeCardDddFiles(fileList, timeFrom, timeTo);
          else
           XmlData = DriverHelper.MergeCardDddFiles(fileList, timeFrom.AddDays(-14), timeTo);
        }
      }
      catch (Exception ex)
      {
        // Only the message is traced, and XmlData stays null, so callers must handle a missing
        // report.
        Trace.WriteLine(string.Format("CardDataReport: {0}", ex.Message));
      }
    }

    /// <summary>
    /// Returns the report XML re-serialized with only in-range activity, vehicle and event records,
    /// all placed under the first card; returns an empty string if the text does not deserialize to
    /// a Report.
    /// </summary>
    public static string CorrectXml(string xml, DateTime timeFrom, DateTime timeTo)
    {
      var serializer = new XmlSerializer(typeof (Report));
      var reader = new StringReader(xml);
      var item = serializer.Deserialize(reader) as Report;
      reader.Close();
      if (item == null) return string.Empty;

      var driverActivityList = new List<ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord>();
      // Daily records from every card of the outer report are kept when their date parses in the
      // exact format and falls in the half-open range timeFrom <= time < timeTo; records with a
      // date that does not parse are dropped.
      foreach (var activityDailyRecord in item.Card.SelectMany(report => report.Driver_Activity_Data).SelectMany(driverActivityData => driverActivityData))
      {
        DateTime time;
        if (DateTime.TryParseExact(activityDailyRecord.activityRecordDate, "dd/MM/yyyy HH:mm:ss",
          CultureInfo.InvariantCulture, DateTimeStyles.None, out time) && time >= timeFrom && time < timeTo)
          driverActivityList.Add(activityDailyRecord);
      }

      // Records from nested reports are merged in. A nested record whose date string equals one
      // already kept replaces it, so for the same day the nested copy wins.
      if (item.Report1 != null)
      {
        foreach (var activityDailyRecord in item.Report1.SelectMany(r => r.Card).SelectMany(report => report.Driver_Activity_Data).SelectMany(driverActivityData => driverActivityData))
        {
          DateTime time;
          if (DateTime.TryParseExact(activityDailyRecord.activityRecordDate, "dd/MM/yyyy HH:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out time) && time >= timeFrom && time < timeTo)
          {
            var r = driverActivityList.FirstOrDefault(a => a.activityRecordDate == activityDailyRecord.activityRecordDate);
            if (r != null)
            {
              // r was taken from the list itself, so IndexOf finds it by reference and i is not
              // negative here.
              var i = driverActivityList.IndexOf(r);
              if (i >= 0)
              {
                driverActivityList[i] = activityDailyRecord;
                continue;
              }
            }
            driverActivityList.Add(activityDailyRecord);
          }
        }
      }
      // ParseExact cannot throw here because every kept record already passed TryParseExact with
      // the same format.
      driverActivityList = driverActivityList.OrderBy(a => DateTime.ParseExact(a.activityRecordDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None)).ToList();

      // Only the first activity array of the first card receives the merged list; any other cards
      // or arrays keep their original records and are serialized as they were.
      if (item.Card.Length > 0 && item.Card[0].Driver_Activity_Data.Length > 0)
      {
        item.Card[0].Driver_Activity_Data[0] = driverActivityList.ToArray();
      }
      // A vehicle record is kept only when its whole use period, first use to last use, lies
      // inside timeFrom..timeTo with both ends inclusive. Unlike the activity records, records
      // from the two sources are not matched against each other.
      var cardVehiclesUsedList = new List<ReportCardVehicles_UsedCardVehiclesUsedCardVehicleRecord>();
      foreach (var record in item.Card.SelectMany(card => card.Vehicles_Used).SelectMany(vu => vu.CardVehicleRecord))
      {
        DateTime timeFirstUse, timeLastUse;
        if (DateTime.TryParseExact(record.vehicleFirstUse, "dd/MM/yyyy HH:mm:ss",
          CultureInfo.InvariantCulture, DateTimeStyles.None, out timeFirstUse)
          && DateTime.TryParseExact(record.vehicleLastUse, "dd/MM/yyyy HH:mm:ss",
          CultureInfo.InvariantCulture, DateTimeStyles.None, out timeLastUse) 
          && (timeFirstUse >= timeFrom && timeLastUse <= timeTo))
          cardVehiclesUsedList.Add(record);
      }

      if (item.Report1 != null)
      {
        foreach (var record in item.Report1.SelectMany(r => r.Card).SelectMany(card => card.Vehicles_Used).SelectMany(vu => vu.CardVehicleRecord))
        {
          DateTime timeFirstUse, timeLastUse;
          if (DateTime.TryParseExact(record.vehicleFirstUse, "dd/MM/yyyy HH:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out timeFirstUse)
            && DateTime.TryParseExact(record.vehicleLastUse, "dd/MM/yyyy HH:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out timeLastUse)
            && (timeFirstUse >= timeFrom && timeLastUse <= timeTo))
              cardVehiclesUsedList.Add(record);
        }
      }
      cardVehiclesUsedList = cardVehiclesUsedList.OrderBy(a => DateTime.ParseExact(a.vehicleFirstUse, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None)).ToList();
      if (item.Card.Length > 0 && item.Card[0].Vehicles_Used.Length > 0)
      {
        // As with activities, the combined vehicle records go only into the first Vehicles_Used
        // entry of the first card.
        item.Card[0].Vehicles_Used[0].CardVehicleRecord = cardVehiclesUsedList.ToArray();
      }
      var eventsDataList = new List<ReportCardEvents_DataCardEventDataCardEventRecord>();
      // An event is kept when both its begin and end times parse and it starts and ends inside the
      // range, inclusive.
      foreach (var record in item.Card.SelectMany(card => card.Events_Data).SelectMany(ed => ed))
      {
        DateTime eventBeginTime, eventEndTime;
        if (DateTime.TryParseExact(record.eventBeginTime, "dd/MM/yyyy HH:mm:ss",
          CultureInfo.InvariantCulture, DateTimeStyles.None, out eventBeginTime)
          && DateTime.TryParseExact(record.eventEndTime, "dd/MM/yyyy HH:mm:ss",
          CultureInfo.InvariantCulture, DateTimeStyles.None, out eventEndTime)
          && (eventBeginTime >= timeFrom && eventEndTime <= timeTo))
          eventsDataList.Add(record);
      }

      if (item.Report1 != null)
      {
        foreach (var record in item.Report1.SelectMany(r => r.Card).SelectMany(card => card.Events_Data).SelectMany(ed => ed))
        {
          DateTime eventBeginTime, eventEndTime;
          if (DateTime.TryParseExact(record.eventBeginTime, "dd/MM/yyyy HH:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out eventBeginTime)
            && DateTime.TryParseExact(record.eventEndTime, "dd/MM/yyyy HH:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out eventEndTime)
            && (eventBeginTime >= timeFrom && eventEndTime <= timeTo))
              eventsDataList.Add(record);
        }
      }

      eventsDataList = eventsDataList.OrderBy(a => DateTime.ParseExact(a.eventBeginTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None)).ToList();

      // Removes repeated events that have the same type and the same begin and end strings,
      // keeping the first one. Because the list is already sorted, the order stays by begin time.
      var filtered = new List<ReportCardEvents_DataCardEventDataCardEventRecord>();      
      foreach(var @event in eventsDataList)
      {
        if (filtered.FirstOrDefault(e => e.eventType == @event.eventType && e.eventBeginTime == @event.eventBeginTime && e.eventEndTime == @event.eventEndTime) == null)
          filtered.Add(@event);
      }
      if (item.Card.Length > 0 && item.Card[0].Events_Data.Length > 0)
      {
        item.Card[0].Events_Data[0] = filtered.ToArray();
      }
      // Nested reports are cleared after their records are folded into the first card, so the
      // output does not carry them a second time.
      item.Report1 = null;
      var writer = new StringWriter();
      serializer.Serialize(writer, item);
      var result = writer.ToString();
      writer.Close();

      return result;
    }

    [System.Runtime.Serialization.DataMemberAttribute]
    public string XmlData { get; set; }

    /// <summary>
    /// Returns every stored raw download of the card that overlaps the period, named as card number
    /// followed by its from and to dates with a .ddd extension. Returns null if the query fails.
    /// </summary>
    public static FileItem[] GetFiles(int cardId, DateTime timeFrom, DateTime timeTo)
    {
      try
      {
        using (var db = new TachoDataEntities())
        {
          
          var cardDatas = db.CardDatas.Where(dd => dd.CardCardId == cardId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom);
          var result = new List<FileItem>();
          foreach (var cardData in cardDatas)
          {
            // The card number comes from each row's CardSet navigation property, so the dates in
            // the name are the row's stored range formatted as day.month.year.
            var fileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.ddd", cardData.CardSet.CardNumber,
              cardData.DateFrom, cardData.DateTo);
            result.Add(new FileItem { FileName = fileName, FileData = cardData.Data});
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
    /// Converts each overlapping download to XML and packs it into its own zip archive. FileName
    /// carries the .xml name while FileData holds the zip bytes. Returns null if the query fails.
    /// </summary>
    public static FileItem[] GetXmlFiles(int cardId, DateTime timeFrom, DateTime timeTo)
    {
      try
      {
        using (var db = new TachoDataEntities())
        {

          var cardDatas = db.CardDatas.Where(dd => dd.CardCardId == cardId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom);
          var result = new List<FileItem>();
          foreach (var cardData in cardDatas)
          {
            var xmlFileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.xml", cardData.CardSet.CardNumber,
              cardData.DateFrom, cardData.DateTo);
            // A download that cannot be converted or zipped is traced and skipped, and the other
            // files are still returned.
            try
            {
              // UTF-8, the encoding an XML file without a declaration is read in.
              using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(DriverHelper.ParseBuffer(cardData.Data, cardData.Data.Length))))
              {
                // The entry's stream is read when Save runs, so the zip is saved while ms is still
                // open.
                using (var zip = new ZipFile())
                {
                  zip.AddEntry(xmlFileName, ms);
                  using (var oms = new MemoryStream())
                  {
                    zip.Save(oms);
                    result.Add(new FileItem { FileName = xmlFileName, FileData = oms.ToArray() });
                  }
                }
              }
            }
            catch (Exception ex)
            {
              Trace.WriteLine(ex);
            }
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
    /// The card's vehicle records whose first and last use lie inside the range, from the stored
    /// downloads that overlap it, in order of first use. A record found in several downloads is
    /// given once, as the newest of them has it. Returns null if the query fails.
    /// </summary>
    public static CardVehiclesUsedElement GetVehicleUsed(int cardId, DateTime timeFrom, DateTime timeTo)
    {
      try
      {
        using (var db = new TachoDataEntities())
        {
          // Keyed by first-use time, so the values come out sorted by first use and a later record
          // with the same first use overwrites an earlier one.
          var records = new SortedDictionary<DateTime, CardVehicleRecord>();
          // Rows are read in ascending DateTo, so a record repeated across downloads ends up
          // holding the values from the download with the latest DateTo.
          foreach (var cardData in db.CardDatas.Where(dd => dd.CardCardId == cardId && dd.DateFrom <= timeTo && dd.DateTo >= timeFrom).OrderBy(dd => dd.DateTo).ToList())
          {
            // A buffer that does not parse adds no records instead of failing the whole call.
            var dddElements = DddParser.ParseToObjects(cardData.Data) ?? new List<DddElement>();
            foreach (var record in dddElements.SelectMany(e => e.ChildElements).OfType<CardVehiclesUsedElement>().SelectMany(v => v.CardVehicleRecords))
            {
              DateTime timeFirstUse, timeLastUse;
              if (DateTime.TryParseExact(record.VehicleFirstUse, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeFirstUse)
                && DateTime.TryParseExact(record.VehicleLastUse, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeLastUse)
                && timeFirstUse >= timeFrom && timeLastUse <= timeTo)
                records[timeFirstUse] = record;
            }
          }
          // The returned element serves only as a container for the collected records.
          var result = new CardVehiclesUsedElement(null);
          result.CardVehicleRecords.AddRange(records.Values);
          return result;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
      }
      return null;
    }

    /// <summary>
    /// Parses an uploaded card buffer, builds the result from its XML and extracted elements, and
    /// when a card number is found stores the card row, its enterprise links and the raw buffer.
    /// Returns null if the buffer does not parse.
    /// </summary>
    public static AddCardDataResult AddCardData(byte[] data, int? enterpriseId, Service server)
    {
      DateTime timeFrom;
      DateTime timeTo;
      // The buffer's time range is later stored as the row's DateFrom and DateTo, which the read
      // methods use in their overlap queries.
      DddParser.GetBufferRange(data, out timeFrom, out timeTo);
      var dddElements = DddParser.ParseToObjects(data);
      if (dddElements == null) return null;
      var xml = DddParser.WriteTachoXml(dddElements);
      // For each data kind, the result holds the first matching child element across all parsed
      // elements, or null when there is none.
      var result = new AddCardDataResult
                     {
                       XmlData = xml,
                       CalibrationData = dddElements.SelectMany(e => e.ChildElements).OfType<WorkshopCardCalibrationData>().FirstOrDefault(),
                       CompanyActivityData = dddElements.SelectMany(e => e.ChildElements).OfType<CompanyActivityData>().FirstOrDefault(),
                       ControllerActivityData = dddElements.SelectMany(e => e.ChildElements).OfType<ControllerActivityData>().FirstOrDefault()    
                      };
      var doc = XDocument.Parse(xml);
      var cardNumber = string.Empty;
      if (doc.Root != null)
      {
        var cardHolderName = doc.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(el => el.Name == "CardHolderName");
        var name = string.Empty;
        if (cardHolderName != null)
        {
          var holderFirstNames = cardHolderName.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(e => e.Name == "holderFirstNames");
          var holderSurname = cardHolderName.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(e => e.Name == "holderSurname");
          if (holderFirstNames != null && holderSurname != null)
          {
            // The name is built as surname, a space, then first names, each trimmed; both parts
            // must be present.
            result.CardHolderName = name = string.Format("{0} {1}", holderSurname.Value.Trim(), holderFirstNames.Value.Trim());
          }
        }
        // When there is no holder name, the first non-empty companyName is used as the name
        // instead.
        if (string.IsNullOrEmpty(name))
        {
          var companyName = doc.Root.DescendantNodesAndSelf().OfType<XElement>().Where(xNode => xNode.Name == "companyName" && xNode.Value != string.Empty).ToList();
          foreach (var cname in companyName)
          {
            result.CardHolderName = name = cname.Value;
            break;
          }
        }
        // The first non-empty cardNumber element anywhere in the document is taken as the card's
        // number.
        var cardNumberElements = doc.Root.DescendantNodesAndSelf().OfType<XElement>().Where(xNode => xNode.Name == "cardNumber" && xNode.Value != string.Empty)
                    .ToList();
        foreach (var cardNumberElement in cardNumberElements)
        {
          cardNumber = result.CardNumber = cardNumberElement.Value;
          break;
        }

        // With no card number the parsed result is still returned, but nothing is written to the
        // database.
        if (string.IsNullOrEmpty(cardNumber)) return result;

        // The enterprise receives this card number only when it has none yet and the buffer
        // contains company activity data.
        if (enterpriseId.HasValue && result.CompanyActivityData != null)
        {
          using (var db = new TachoDataEntities(server))
          {
            var enterprise = db.Enterprise.Find(enterpriseId.Value);
            if (enterprise != null && string.IsNullOrEmpty(enterprise.CardNumber))
            {
              enterprise.CardNumber = cardNumber;
              db.SaveChanges();
            }
          }
        }
        // Finds lastCardDownload inside the first Card under the first Report element; the
        // null-conditional steps give null when any level is missing.
        var cardDownloadDateTimeElement = doc.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Report")
          ?.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "Card")
          ?.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(x => x.Name == "lastCardDownload");

        var cardExpiryDateElement = doc.Root.DescendantNodesAndSelf().OfType<XElement>().FirstOrDefault(el => el.Name == "cardExpiryDate");
        var cardExpiryDate = DateTime.MinValue;
        if (cardExpiryDateElement != null)
        {
          // An expiry date in any other format throws. This happens after the enterprise card
          // number above may already have been saved, and before the card and buffer rows are
          // written.
          if (!DateTime.TryParseExact(cardExpiryDateElement.Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out cardExpiryDate))
          {
            throw new Exception("Can't read card expiry date");
          }
        }

        using (var db = new TachoDataEntities(server))
        {
          // Cards are matched by card number alone.
          var cardSet = db.CardSet.FirstOrDefault(dev => dev.CardNumber == cardNumber);
          if (cardSet == null)
          {
            // The operator is looked up by the login of the calling service identity, so this
            // branch needs an active service operation context.
            var operatorSet = db.OperatorSet.FirstOrDefault(o => o.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);

            cardSet = db.CardSet.Create();
            cardSet.CardNumber = cardNumber;
            db.CardSet.Add(cardSet);

            if (!string.IsNullOrWhiteSpace(name))
            {
              cardSet.CardHolderName = name;
            }
            if (cardExpiryDate != DateTime.MinValue)
            {
              cardSet.ExpiryDate = cardExpiryDate;
            }
            if (cardDownloadDateTimeElement != null)
            {
              cardSet.LoadingDate = DateTime.Parse(cardDownloadDateTimeElement.Value);
            }
            cardSet.UploadDate = DateTime.UtcNow;

            // A new card is linked to all enterprises of the uploading operator only when no
            // enterpriseId is given; otherwise it is linked only to the given enterprise, if that
            // enterprise exists.
            if (operatorSet != null && enterpriseId == null)
            {
              foreach (var enterprise in operatorSet.Enterprise)
              {
                cardSet.Enterprise.Add(enterprise);
              }
            }
            else if (enterpriseId.HasValue)
            {
              var enterprise = db.Enterprise.Find(enterpriseId.Value);
              if (enterprise != null)
              {
                cardSet.Enterprise.Add(enterprise);
              }
            }

            // Saving here gives the new card its CardId, which the download row below takes as its
            // foreign key.
            db.SaveChanges();
          }
          else
          {
            // For an existing card, a field is overwritten only when the upload supplies a value
            // for it, while UploadDate is always refreshed.
            if (!string.IsNullOrWhiteSpace(name))
            {
              cardSet.CardHolderName = name;
            }
            if (cardExpiryDate != DateTime.MinValue)
            {
              cardSet.ExpiryDate = cardExpiryDate;
            }
            if (cardDownloadDateTimeElement != null)
            {
              cardSet.LoadingDate = DateTime.Parse(cardDownloadDateTimeElement.Value);
            }
            cardSet.UploadDate = DateTime.UtcNow;
            // The enterprise link is added only if the card is not already linked to that
            // enterprise.
            if (enterpriseId.HasValue && !cardSet.Enterprise.Any(e => e.EnterpriseId == enterpriseId.Value))
            {
              var enterprise = db.Enterprise.Find(enterpriseId.Value);
              if (enterprise != null)
              {
                cardSet.Enterprise.Add(enterprise);
              }
            }
          }

          // Every call that reaches this point adds a new download row, so uploading the same
          // buffer twice stores two rows.
          var cardData = db.CardDatas.Create();
          cardData.Data = data;
          cardData.DateTo = timeTo;
          cardData.DateFrom = timeFrom;
          cardData.CardCardId = cardSet.CardId;
          cardData.UploadDate = DateTime.UtcNow;
          if (cardDownloadDateTimeElement != null)
          {
            // The download date is parsed with the current culture's rules, unlike the expiry date
            // above, which uses an exact format.
            cardData.LoadingDate = DateTime.Parse(cardDownloadDateTimeElement.Value);
          }
          db.CardDatas.Add(cardData);

          db.SaveChanges();
        }
      }
      return result;
    }
  }
}
