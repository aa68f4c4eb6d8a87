/*
 * Builds a per-month summary of driver activity times and driving-limit violation counts for one
 * device over whole calendar months, and does all of it inside the constructor. Stored device data
 * records that overlap the span are merged into one XML report, which is read twice. The first
 * pass, through XmlDocument, rebuilds timed activity intervals per slot and flags driving that
 * runs too long. The second pass, through XmlSerializer into Report objects, totals rest, ready,
 * work and driving time per daily record. Daily totals and flagged intervals are then grouped by
 * calendar month into ActivityItems, and any exception stops the work and is only traced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Selriren.Base.Server;
using Selriren.Zalvinia.DeviceReport.Common;
using Selriren.Zalvinia.DeviceReport.Server.ReportClasses;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.DeviceReport.Server
{
    [DataContract]
    public class ShortDeviceReportForMonths
    {
        /// <summary>
        /// timeFrom and timeTo are widened to whole months for loading and totals, but TimeFrom and
        /// TimeTo still bound the daily violation scan. ActivityItems is already an empty
        /// collection when this body starts, because of its property initializer, so every early
        /// return leaves it empty rather than null.
        /// </summary>
        public ShortDeviceReportForMonths(int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            DeviceId = deviceId;
            TimeFrom = timeFrom;
            TimeTo = timeTo;

            // Example: a start on day 15 of month 3 and an end on day 10 of month 5 give minDate
            // at 00:00 on day 1 of month 3. They give maxDate at 00:00 on the last day of month 5,
            // reached by stepping to day 1 of month 6 and back one day.
            var minDate = new DateTime(timeFrom.Year, timeFrom.Month, 1);
            var maxDate = new DateTime(timeTo.Year, TimeTo.Month, 1).AddMonths(1).AddDays(-1);

            try
            {
                // activityItems receives one item per accepted daily record and categories
                // receives every flagged interval; both are summarised per month only at the end.
                var activityItems = new ObservableCollection<ActivityItem>();
                var categories = new CategoryIntervalCollectionServer();

                using (var context = new TachoDataEntities())
                {
                    // Selects every stored record of the device whose DateFrom to DateTo range
                    // overlaps minDate to maxDate; ToArray runs the query while the context is
                    // still open.
                    var deviceDatass = context.DeviceDatas.Where
                        (dd =>
                        dd.DeviceDeviceId == deviceId &&
                        dd.DateFrom <= maxDate &&
                        dd.DateTo >= minDate
                        ).ToArray();


                    // Only the raw Data bytes go on to the merge, in the order the query returned
                    // the records.
                    var dddFiles = new List<byte[]>();
                    foreach (var deviceDatas in deviceDatass)
                    {
                        dddFiles.Add(deviceDatas.Data);
                    }

                    // All selected files are merged into one XML report limited to the month span,
                    // its last day included. A null result ends the constructor with no items.
                    var xml = DriverHelper.MergeDeviceDddFiles(dddFiles, minDate, maxDate.AddDays(1));

                    if (xml == null)
                        return;



                    // The merged text is loaded here and deserialized again from the same string
                    // further down, so both passes see identical input.
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xml);

                    // Walks the Report root elements, their VU children, each VU's Activities
                    // elements and finally every Activity element below them. Each Activity is
                    // then read for its VuCardIWData, TimeReal and VuActivityDailyData children.
                    var activityNodes = xmlDoc.ChildNodes.OfType<XmlNode>()
                        .Where(x => x.Name == "Report")
                        .SelectMany(listReport => listReport.ChildNodes.Cast<XmlNode>(),
                    (listReport, listCard) => new { listReport, listCard })
                    .Where(a => a.listCard.Name == "VU")
                    .Select(a => a.listCard)
                    .SelectMany(xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(),
                    (xmlNode, activity) => new { xmlNode, activity })
                    .Where(a => a.activity.Name == "Activities")
                    .Select(a => a.activity)
                    .SelectMany(xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(),
                    (xmlNode, childNode) => new { xmlNode, childNode })
                    .Where(a => a.childNode.Name == "Activity")
                    .Select(a => a.childNode).ToList();

                    // Keyed by absolute time and slot, so a change seen twice, for example in two
                    // overlapping merged records, is stored once. The first one read wins, apart
                    // from the midnight case handled below.
                    var dictionary = new Dictionary<TimeAndSlot, ActivityChangeInfo>();
                    foreach (var activityDay in activityNodes)
                    {
                        // cardProperty may be null, in which case the driver name stays empty for
                        // every change of this record.
                        var cardProperty = activityDay.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "VuCardIWData");
                        var vuActivityDataDaily = activityDay.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "VuActivityDailyData");
                        if (vuActivityDataDaily == null)
                            continue;

                        var timeRealElement = activityDay.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "TimeReal");
                        DateTime timeReal;
                        // TimeReal is the base moment that each change's Time offset is added to;
                        // a record without a parsable TimeReal is dropped together with all its
                        // changes.
                        if (timeRealElement == null ||
                            !DateTime.TryParseExact(timeRealElement.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out timeReal))
                        {
                            continue;
                        }

                        foreach (var activityChangeInfo in vuActivityDataDaily.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "ActivityChangeInfo"))
                        {
                            var timeElement = activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Time");
                            var slotElement = activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Slot");
                            var activityElement = activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Activity");
                            var insertedElement = activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Inserted");
                            var crewElement = activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Crew");

                            TimeSpan timeSpan;
                            // A change that lacks any of its five child elements, or whose Time
                            // does not parse as a TimeSpan, is skipped. Example: TimeReal at 00:00
                            // plus a Time of 06:30 gives 06:30 on that day.
                            if (timeElement == null || slotElement == null || activityElement == null || insertedElement == null || crewElement == null ||
                                !TimeSpan.TryParse(timeElement.InnerText, out timeSpan))
                            {
                                continue;
                            }

                            var time = timeReal.Add(timeSpan);
                            // int.Parse throws on a non-numeric Slot, which ends the whole report
                            // through the outer catch.
                            var timeAndSlot = new TimeAndSlot(time, int.Parse(slotElement.InnerText));
                            if (!dictionary.ContainsKey(timeAndSlot))
                            {
                                var nameDriver = string.Empty;
                                if (cardProperty != null)
                                {
                                    // Takes the first card record whose insertion-to-withdrawal
                                    // window contains the change time and which has both
                                    // holderSurname and holderFirstNames. Records failing any of
                                    // these checks are passed over, and the name is the trimmed
                                    // surname, a space, then the trimmed first names.
                                    foreach (var c in cardProperty.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "VuCardIWRecord"))
                                    {
                                        var cardInsertionTimeXmlNode = 
                                            c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardInsertionTime");
                                        var cardWithdrawalTimeXmlNode =
                                            c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardWithdrawalTime");

                                        DateTime cardInsertionTime;
                                        DateTime cardWithdrawalTime;
                                        if (cardWithdrawalTimeXmlNode == null || cardInsertionTimeXmlNode == null || 
                                            !DateTime.TryParseExact(cardInsertionTimeXmlNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, 
                                            DateTimeStyles.AdjustToUniversal, out cardInsertionTime) ||
                                            !DateTime.TryParseExact(cardWithdrawalTimeXmlNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, 
                                            DateTimeStyles.AdjustToUniversal, out cardWithdrawalTime) ||
                                            !(time >= cardInsertionTime && time <= cardWithdrawalTime)
                                            )
                                        {
                                            continue;
                                        }

                                        var cardHolderNameNode = c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                        if (cardHolderNameNode == null)
                                            continue;

                                        var holderNameNode = cardHolderNameNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderSurname");
                                        var holderFirstNameNode = cardHolderNameNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderFirstNames");
                                        if (!(holderFirstNameNode != null && holderNameNode != null))
                                            continue;

                                        nameDriver = $"{holderNameNode.InnerText.Trim()} {holderFirstNameNode.InnerText.Trim()}";

                                        break;
                                    }                                
                                }

                                // The XML elements themselves are handed over, and
                                // ActivityChangeInfo supplies the Slot, Activity, Inserted, Crew
                                // and Tag values used when building intervals.
                                dictionary.Add(timeAndSlot, new ActivityChangeInfo(slotElement, activityElement, insertedElement, crewElement, nameDriver));
                            }
                            else if (timeSpan == TimeSpan.Zero)
                            {
                                // Reached only when a change at offset 00:00 collides with an
                                // entry already stored for that moment and slot. It is re-keyed to
                                // one second before the next midnight and stored only if that key
                                // is free too. Example: TimeReal at 00:00 of a day gives 23:59:59
                                // of the same day.
                                time = timeReal.Add(timeSpan).AddDays(1);
                                var lastSecondOfDay = time.AddSeconds(-1);

                                var nameDriver = string.Empty;
                                // Same driver lookup as above, but the card window is tested
                                // against the 23:59:59 moment rather than midnight.
                                if (cardProperty != null)
                                {
                                    foreach (var c in cardProperty.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "VuCardIWRecord"))
                                    {
                                        var cardInsertionTimeXmlNode =
                                            c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardInsertionTime");
                                        var cardWithdrawalTimeXmlNode =
                                            c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardWithdrawalTime");

                                        DateTime cardInsertionTime;
                                        DateTime cardWithdrawalTime;
                                        if (cardWithdrawalTimeXmlNode == null || cardInsertionTimeXmlNode == null ||
                                            !DateTime.TryParseExact(cardInsertionTimeXmlNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                            DateTimeStyles.AdjustToUniversal, out cardInsertionTime) ||
                                            !DateTime.TryParseExact(cardWithdrawalTimeXmlNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                            DateTimeStyles.AdjustToUniversal, out cardWithdrawalTime) ||
                                            !(lastSecondOfDay >= cardInsertionTime && lastSecondOfDay <= cardWithdrawalTime)
                                            )
                                        {
                                            continue;
                                        }

                                        var cardHolderNameNode = c.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                        if (cardHolderNameNode == null)
                                            continue;

                                        var holderNameNode = cardHolderNameNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderSurname");
                                        var holderFirstNameNode = cardHolderNameNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderFirstNames");
                                        if (!(holderFirstNameNode != null && holderNameNode != null))
                                            continue;

                                        nameDriver = $"{holderNameNode.InnerText.Trim()} {holderFirstNameNode.InnerText.Trim()}";

                                        break;
                                    }
                                }


                                // The new key keeps the slot number of the colliding change.
                                timeAndSlot = new TimeAndSlot(lastSecondOfDay, int.Parse(slotElement.InnerText));
                                if (!dictionary.ContainsKey(timeAndSlot))
                                {
                                    dictionary.Add(timeAndSlot, new ActivityChangeInfo(slotElement, activityElement, insertedElement, crewElement, nameDriver));
                                }
                            }
                        }
                    }

                    var activityIntervals = new List<ActivityInterval>();

                    // Sorting by slot first keeps each slot's changes together and in time order.
                    // The end-time rule below and the running daily totals in the violation scan
                    // both rely on this order.
                    var entries = dictionary.OrderBy(a => a.Value.Slot).ThenBy(a => a.Key.Time).ToArray();
                    var activityChangeInfos = entries.Select(a => a.Value).ToArray();
                    var timeAndSlots = entries.Select(a => a.Key).ToArray();
                    // Each interval runs from one entry's time to the time of the next entry of
                    // its slot, in order of slot, then time; the last entry of a slot runs to the
                    // midnight after it.
                    for (int i = 0; i < timeAndSlots.Length; i++)
                    {
                        // Example: slot 0 changes at 08:00 and 12:30 plus one slot 1 change at
                        // 09:00 give 08:00 to 12:30 and 12:30 to midnight for slot 0, and 09:00 to
                        // midnight for slot 1.
                        activityIntervals.Add(new ActivityInterval(activityChangeInfos[i].Slot,
                            activityChangeInfos[i].Activity, activityChangeInfos[i].Inserted, activityChangeInfos[i].Crew,
                            timeAndSlots[i].Time, i < timeAndSlots.Length - 1 && activityChangeInfos[i + 1].Slot == activityChangeInfos[i].Slot ? timeAndSlots[i + 1].Time : timeAndSlots[i].Time.Date.AddDays(1), activityChangeInfos[i].Tag));
                    }

                    //формируем нарушения
                    for (var day = TimeFrom.Date; day < TimeTo; day = day.AddDays(1))
                    {
                        // Each day from the date of TimeFrom up to TimeTo is scanned against every
                        // interval, and the driving totals restart at zero for each day, kept
                        // apart for slot 0 and slot 1.
                        var driverDrivingTime = TimeSpan.Zero;
                        var coDriverDrivingTime = TimeSpan.Zero;
                        foreach (var activityInterval in activityIntervals)
                        {
                            // A single driving interval longer than four hours is flagged on the
                            // day it begins; its tooltip describes the continuous-driving limit.
                            if (activityInterval.Activity == Activities.Driving &&
                                activityInterval.End - activityInterval.Begin > TimeSpan.FromHours(4))
                            {
                                if (activityInterval.Begin.Date == day.Date)
                                {
                                    // Start and End hold only times of day, so an interval ending
                                    // at the following midnight shows End as 00:00:00. Each
                                    // category is later counted toward a month through its Date.
                                    categories.Add(new CategoryIntervalServer(day)
                                    {
                                        Start = activityInterval.Begin.TimeOfDay.ToString(),
                                        End = activityInterval.End.TimeOfDay.ToString(),
                                        ToolTipText = "Время непрерывного управления автомобилем более 4-х часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                        ResourceName = "DisturbanceRectStyle"
                                    });
                                }
                            }

                            // Slot 0 driving intervals that begin on the day add to that day's
                            // total. Once the total passes nine hours, the interval that crossed
                            // it and every later slot 0 driving interval that day are flagged.
                            // Example: 4 h, 3 h and 3 h give running totals of 4, 7 and 10 h, so
                            // only the third is flagged.
                            if (activityInterval.Activity == Activities.Driving &&
                                activityInterval.Begin.Date == day.Date &&
                                activityInterval.Slot == 0)
                            {
                                driverDrivingTime += activityInterval.End - activityInterval.Begin;
                                if (driverDrivingTime > TimeSpan.FromHours(9))
                                {
                                    categories.Add(new CategoryIntervalServer(day)
                                    {
                                        Start = activityInterval.Begin.TimeOfDay.ToString(),
                                        End = activityInterval.End.TimeOfDay.ToString(),
                                        ToolTipText = "Водитель 1:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов " +
                                        "\r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                        ResourceName = "DisturbanceRectStyle"
                                    });
                                }
                            }

                            // Same nine-hour accumulation for slot 1, with its own total and a
                            // tooltip naming the second driver.
                            if (activityInterval.Activity == Activities.Driving &&
                                activityInterval.Begin.Date == day.Date &&
                                activityInterval.Slot == 1)
                            {
                                coDriverDrivingTime += activityInterval.End - activityInterval.Begin;
                                if (coDriverDrivingTime > TimeSpan.FromHours(9))
                                {
                                    categories.Add(new CategoryIntervalServer(day)
                                    {
                                        Start = activityInterval.Begin.TimeOfDay.ToString(),
                                        End = activityInterval.End.TimeOfDay.ToString(),
                                        ToolTipText = "Водитель 2:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов " +
                                        "\r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                        ResourceName = "DisturbanceRectStyle" 
                                    });
                                }
                            }
                        }
                    }
                    

                    
                    // The same merged XML is read again into the Report model for the daily
                    // totals. A null result ends the constructor, discarding the flagged intervals
                    // and leaving ActivityItems empty.
                    var xmlSerializer = new XmlSerializer(typeof(Report));
                    var reader = new StringReader(xml);
                    var reportXml = xmlSerializer.Deserialize(reader) as Report;
                    reader.Close();

                    if (reportXml == null)
                        return;

                    // Each activity entry under each VU counts as one daily record, and null
                    // entries or entries without daily data are skipped.
                    foreach (var reportVuActivitiesActivity in reportXml.VU.SelectMany(reportVu => reportVu.Activities))
                    {
                        if (reportVuActivitiesActivity?.VuActivityDailyData == null)
                            continue;

                        //конвертируем строку в DateTime
                        DateTime realTime;
                        // Records whose TimeReal does not parse, or that fall outside minDate to
                        // maxDate, are left out of the totals.
                        if (!DateTime.TryParseExact(reportVuActivitiesActivity.TimeReal, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out realTime))
                            continue;

                        if (realTime < minDate || realTime > maxDate)
                            continue;

                        // One ActivityItem is made per daily record, dated by its TimeReal; its
                        // four totals accumulate over every change list in that record.
                        var activityItem = new ActivityItem(realTime);
                        foreach (var vuActivityInfo in reportVuActivitiesActivity.VuActivityDailyData)
                        {
                            // Each change lasts until the next change in the same daily list, and
                            // the last change in a list until midnight.
                            for (var i = 0; i < (vuActivityInfo.ActivityChangeInfo?.Length ?? 0); i++ )
                            {
                                var ac = vuActivityInfo.ActivityChangeInfo[i];

                                int activity;
                                int slot;
                                TimeSpan timeSpan;
                                // A change is skipped unless Activity and Slot parse as integers
                                // and Time parses as a TimeSpan.
                                if (!int.TryParse(ac.Activity, out activity) || !int.TryParse(ac.Slot, out slot) || !TimeSpan.TryParse(ac.Time, out timeSpan))
                                    continue;

                                // The end defaults to one day, meaning midnight, for the last
                                // change in the list. For any other change, the end is the next
                                // change's Time, and if that Time fails to parse the current
                                // change is dropped.
                                var timeSpanTemp = TimeSpan.FromDays(1);
                                if (i < vuActivityInfo.ActivityChangeInfo.Length - 1 && !TimeSpan.TryParse(vuActivityInfo.ActivityChangeInfo[i + 1].Time, out timeSpanTemp))
                                    continue;

                                //если активность продолжается до конца суток
                                if (i != 0 && timeSpanTemp == TimeSpan.Zero)
                                    timeSpanTemp = TimeSpan.FromDays(1);
                                
                                //resting
                                if (activity == (int)Activities.Rest)
                                {
                                    // Each handled activity adds its end minus its start to the
                                    // matching total. Example: rest at 00:00, driving at 06:30 and
                                    // rest at 10:00 give rest of 6:30 plus 14:00, which is 20:30,
                                    // and driving of 3:30. Activity codes other than these four
                                    // add nothing.
                                    activityItem.RestTime = activityItem.RestTime + (timeSpanTemp - timeSpan);
                                }

                                //available
                                else if (activity == (int)Activities.Ready)
                                {
                                    activityItem.ReadyTime = activityItem.ReadyTime + (timeSpanTemp - timeSpan);
                                }

                                //working
                                else if (activity == (int)Activities.Work)
                                {
                                    activityItem.WorkTime = activityItem.WorkTime + (timeSpanTemp - timeSpan);
                                }
                                    
                                //driving
                                else if (activity == (int)Activities.Driving)
                                {
                                    activityItem.DrivingTime = activityItem.DrivingTime + (timeSpanTemp - timeSpan);
                                }
                            }
                        }

                        // The item is added even if every one of its totals stayed zero.
                        activityItems.Add(activityItem);
                    }
                }

                //собираем информацию по месяцам
                var currentDate = minDate;
                // Steps one month at a time from minDate. maxDate is the last day of the final
                // month, so that month is still visited. A month with no daily records produces no
                // item, so ActivityItems can skip months.
                while (currentDate < maxDate)
                {
                    // Example: with currentDate on day 1 of month 3, this takes items dated from
                    // that moment up to, but not including, day 1 of month 4.
                    var activityItemsTemp = activityItems.Where(a => a.Date >= currentDate && a.Date < currentDate.AddMonths(1)).ToList();
                    if (activityItemsTemp.Count > 0)
                    {
                        var activityItem = new ActivityItem(currentDate);
                        foreach (var item in activityItemsTemp)
                        {
                            activityItem.RestTime = activityItem.RestTime + item.RestTime;
                            activityItem.ReadyTime = activityItem.ReadyTime + item.ReadyTime;
                            activityItem.WorkTime = activityItem.WorkTime + item.WorkTime;
                            activityItem.DrivingTime = activityItem.DrivingTime + item.DrivingTime;
                        }

                        // Counts flagged intervals whose Date falls in the same month window; this
                        // is set only for months that also have daily records.
                        activityItem.DisturbancesCount = categories.Count(d => d.Date >= currentDate && d.Date < currentDate.AddMonths(1));
                       


                        // This is the public ActivityItems property, not the local activityItems
                        // collection filled above.
                        ActivityItems.Add(activityItem);
                    }

                    currentDate = currentDate.AddMonths(1);
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the database, XML parsing, deserialization or
                // int.Parse, is only traced. Months already added stay in ActivityItems.
                Trace.WriteLine("ShortDeviceReportForWeeks " + ex);
            }
        }

        /// <summary>
        /// Only these four properties are data members; the intervals, categories and daily items
        /// built in the constructor are not kept on the instance.
        /// </summary>
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public DateTime TimeFrom { get; set; }

        [DataMember]
        public DateTime TimeTo { get; set; }

        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems { get; set; } = new ObservableCollection<ActivityItem>();
    }
}
