/*
 * Builds a weekly summary of one tachograph device's recorded activity for a requested time range,
 * and does all of its work in the constructor. The range is widened to whole weeks. The device's
 * stored data blocks that overlap it are merged into one XML string. That XML is read twice: once
 * through XmlDocument to build per-slot activity intervals and flag long driving day by day, and
 * once through XmlSerializer into Report to total rest, ready, work and driving time per day.
 * Daily totals and flag counts are then rolled up into one ActivityItem per week in ActivityItems.
 */
namespace Selriren.Zalvinia.DeviceReport.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using Selriren.Base.Server;
    using Common;
    using ReportClasses;
    using System.Runtime.Serialization;
    using System.Diagnostics;
    using TachoDataService.DataModel;

    /// <summary>
    /// Only the four DataMember properties are exposed by the contract; the working lists built in
    /// the constructor are not kept.
    /// </summary>
    [DataContract]
    public class ShortDeviceReportForWeeks
    {
        /// <summary>
        /// firstDayOfWeek sets the week boundaries. timeFrom and timeTo bound the days scanned for
        /// long driving, while their widened whole-week form bounds the data query and the weekly
        /// buckets.
        /// </summary>
        public ShortDeviceReportForWeeks(DayOfWeek firstDayOfWeek, int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            DeviceId = deviceId;

            TimeFrom = timeFrom;
            TimeTo = timeTo;

            // Dates only, with the time of day dropped; both values are widened to week boundaries
            // below.
            var minDate = timeFrom.Date;
            var maxDate = timeTo.Date;

            // Steps minDate back to the midnight of the nearest firstDayOfWeek, or leaves it alone
            // if it already falls on one. For example, with Monday as first day, a Wednesday start
            // moves back 2 days.
            var dayOfWeek = CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(minDate);
            while (dayOfWeek != firstDayOfWeek)
            {
                minDate = minDate.AddDays(-1);
                dayOfWeek = CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(minDate);
            }

            // Unlike the loop above, the do-while always moves at least one day, so maxDate lands
            // on the first week start strictly after timeTo's date. With Monday first, a Sunday
            // end moves 1 day and a Monday end moves a full 7 days, which makes maxDate an
            // exclusive bound.
            do
            {
                maxDate = maxDate.AddDays(1);
                dayOfWeek = CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(maxDate);
            } while (dayOfWeek != firstDayOfWeek);

            

            try
            {
                // Per-day totals from the deserialized report; they become weekly totals only in
                // the final loop.
                var activityItems = new ObservableCollection<ActivityItem>();
                // Collects flagged long-driving intervals, which are later counted per week into
                // DisturbancesCount.
                var categoryIntervals = new CategoryIntervalCollectionServer();

                using (var dataContext = new TachoDataEntities())
                {
                    // Selects every stored block whose DateFrom..DateTo overlaps minDate..maxDate,
                    // inclusive at both ends. The query runs when the foreach below enumerates it,
                    // while the context is still open.
                    var deviceDatas = dataContext.DeviceDatas.Where(dd => dd.DeviceDeviceId == deviceId
                       && dd.DateFrom <= maxDate && dd.DateTo >= minDate);

                    var dataBytesList = new List<byte[]>();

                    foreach (var dd in deviceDatas)
                    {
                        dataBytesList.Add(dd.Data);
                    }

                    // If the merged XML for the widened range is null, construction ends with
                    // ActivityItems still empty.
                    var dataString = DriverHelper.MergeDeviceDddFiles(dataBytesList, minDate, maxDate);
                    if (dataString == null)
                    {
                        return;
                    }


                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(dataString);

                    // Flattens Report > VU > Activities > Activity into one list of per-day
                    // Activity nodes, keeping only elements with exactly those names at each
                    // level. Only top-level Report nodes of the document are searched.
                    var activityDays = xmlDoc.ChildNodes.OfType<XmlNode>().Where(x=>x.Name == "Report").ToList()
                        .SelectMany(listReport => listReport.ChildNodes.Cast<XmlNode>(), (listReport, listCard) => new { listReport, listCard }).Where(a => a.listCard.Name == "VU").Select(a => a.listCard).ToList()
                            .SelectMany(xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(), (xmlNode, activity) => new { xmlNode, activity }).Where(a => a.activity.Name == "Activities").Select(a => a.activity).ToList()
                                .SelectMany(xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(), (xmlNode, childNode) => new { xmlNode, childNode }).Where(a => a.childNode.Name == "Activity").Select(a => a.childNode).ToList();

                    // Keyed by change time and slot, so the first change seen for a given moment
                    // and slot wins and later duplicates are dropped, apart from the midnight case
                    // handled below.
                    var activityChangeInfos = new Dictionary<TimeAndSlot, ActivityChangeInfo>();
                    
                    foreach (var activityDay in activityDays)
                    {
                        // Card insertion and withdrawal records for this day, used to find who
                        // held the card when a change happened. If they are absent, driver names
                        // stay empty.
                        var vuCardIwData = activityDay.ChildNodes.OfType<XmlNode>().FirstOrDefault(x=>x.Name == "VuCardIWData");

                        var actDailyData = activityDay.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "VuActivityDailyData");
                        if (actDailyData == null)
                        {
                            continue;
                        }

                        // Each change time is an offset from the day's TimeReal, so a day without
                        // a TimeReal that parses as dd/MM/yyyy HH:mm:ss is skipped.
                        var timeReal = activityDay.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "TimeReal");
                        DateTime activityDate;
                        if (timeReal == null || !DateTime.TryParseExact(timeReal.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal, out activityDate))
                        {
                            continue;
                        }

                        var activityChangeInfoNodes = actDailyData.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "ActivityChangeInfo");

                        foreach (var activityChangeInfoNode in activityChangeInfoNodes)
                        {
                            var timeNode = activityChangeInfoNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Time");
                            var slotNode = activityChangeInfoNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Slot");
                            var activityNode = activityChangeInfoNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Activity");
                            var insertedNode = activityChangeInfoNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Inserted");
                            var crewNode = activityChangeInfoNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Crew");

                            // A change that lacks any of its five child elements is skipped
                            // entirely.
                            if (timeNode == null || slotNode == null || activityNode == null || insertedNode == null || crewNode == null)
                            {
                                continue;
                            }

                            TimeSpan time;
                            if (!TimeSpan.TryParse(timeNode.InnerText, out time))
                            {
                                continue;
                            }


                            // Absolute change time is the day's TimeReal plus the change's time of
                            // day. For example, a day at 00:00:00 with Time 07:30 gives 07:30 on
                            // that day.
                            var trueDateTime = activityDate.Add(time);

                            // int.Parse throws on a non-numeric slot; the outer catch then logs
                            // the error and no weekly items are produced.
                            var timeAndSlot = new TimeAndSlot(trueDateTime, int.Parse(slotNode.InnerText));

                            if (!activityChangeInfos.ContainsKey(timeAndSlot))
                            {
                                string driverName = string.Empty;

                                if (vuCardIwData != null)
                                {

                                    // The name comes from the first card record that meets three
                                    // conditions: its times parse, its inclusive
                                    // insertion..withdrawal range contains the change time, and
                                    // its holder name has both parts. Records that fail any of
                                    // these are passed over.
                                    foreach (var vuCardIwRecord in vuCardIwData.ChildNodes.OfType<XmlNode>().Where(x=>x.Name == "VuCardIWRecord"))
                                    {


                                        var cardInsertionTimeNode = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x=>x.Name == "cardInsertionTime");
                                        var cardWithdrawalTimeNode = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x=>x.Name == "cardWithdrawalTime");

                                        DateTime cardInsertionTimeNodeValue, cardWithdrawalTimeNodeValue;
                                        if (cardWithdrawalTimeNode != null && cardInsertionTimeNode != null 
                                            && DateTime.TryParseExact(cardInsertionTimeNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                                DateTimeStyles.AdjustToUniversal, out cardInsertionTimeNodeValue)
                                            && DateTime.TryParseExact(cardWithdrawalTimeNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                                DateTimeStyles.AdjustToUniversal, out cardWithdrawalTimeNodeValue)
                                            && trueDateTime >= cardInsertionTimeNodeValue && trueDateTime <= cardWithdrawalTimeNodeValue)
                                        {

                                            var cardHolderName = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                            if (cardHolderName != null)
                                            {
                                                var holderSurname = cardHolderName.ChildNodes.OfType<XmlNode>().FirstOrDefault(x =>
                                                x.Name == "holderSurname");

                                                var holderFirstNames = cardHolderName.ChildNodes.OfType<XmlNode>().FirstOrDefault(x =>
                                                    x.Name == "holderFirstNames");

                                                if (holderFirstNames != null && holderSurname != null)
                                                {
                                                    // The name is built as the surname, a space, then
                                                    // the first names, each trimmed.
                                                    driverName = string.Format("{0} {1}", holderSurname.InnerText.Trim(), holderFirstNames.InnerText.Trim());

                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }

                                activityChangeInfos.Add(timeAndSlot, new ActivityChangeInfo(
                                            slotNode,
                                            activityNode,
                                            insertedNode,
                                            crewNode,
                                            driverName));
                            }
                            else if(time == TimeSpan.Zero)
                            {
                                // A duplicate key whose time is midnight is re-keyed to the last
                                // second of the same day, so day D 00:00:00 becomes D 23:59:59.
                                var trueNewTime = activityDate.Add(time);
                                trueNewTime = trueNewTime.AddDays(1);
                                trueDateTime = trueNewTime.AddSeconds(-1);

                                // Same driver lookup as in the first branch, but matched against
                                // the re-keyed 23:59:59 time.
                                string driverName = string.Empty;

                                if (vuCardIwData != null)
                                {

                                    foreach (var vuCardIwRecord in vuCardIwData.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "VuCardIWRecord"))
                                    {


                                        var cardInsertionTimeNode = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardInsertionTime");
                                        var cardWithdrawalTimeNode = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardWithdrawalTime");

                                        DateTime cardInsertionTimeNodeValue, cardWithdrawalTimeNodeValue;
                                        if (cardWithdrawalTimeNode != null && cardInsertionTimeNode != null
                                            && DateTime.TryParseExact(cardInsertionTimeNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                                DateTimeStyles.AdjustToUniversal, out cardInsertionTimeNodeValue)
                                            && DateTime.TryParseExact(cardWithdrawalTimeNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                                DateTimeStyles.AdjustToUniversal, out cardWithdrawalTimeNodeValue)
                                                && trueDateTime >= cardInsertionTimeNodeValue && trueDateTime <= cardWithdrawalTimeNodeValue)
                                        {

                                            var cardHolderName = vuCardIwRecord.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                            if (cardHolderName != null)
                                            {
                                                var holderSurname = cardHolderName.ChildNodes.OfType<XmlNode>().FirstOrDefault(x =>
                                                x.Name == "holderSurname");

                                                var holderFirstNames = cardHolderName.ChildNodes.OfType<XmlNode>().FirstOrDefault(x =>
                                                    x.Name == "holderFirstNames");

                                                if (holderFirstNames != null && holderSurname != null)
                                                {
                                                    driverName = string.Format("{0} {1}", holderSurname.InnerText.Trim(), holderFirstNames.InnerText.Trim());

                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }

                                var newTimeAndSlot = new TimeAndSlot(trueDateTime, int.Parse(slotNode.InnerText));

                                // Added only if the end-of-day key is also free; otherwise the
                                // duplicate is dropped.
                                if (!activityChangeInfos.ContainsKey(newTimeAndSlot))
                                {
                                    activityChangeInfos.Add(newTimeAndSlot, new ActivityChangeInfo(slotNode, activityNode, insertedNode, crewNode, driverName));
                                }
                            }
                        }
                    }

                    var activityIntervals = new List<ActivityInterval>();
                
                    // Sorting by slot first keeps each slot's changes contiguous, which the
                    // end-time rule in the loop below relies on.
                    var entries = activityChangeInfos.OrderBy(a => a.Value.Slot).ThenBy(a => a.Key.Time).ToArray();
                    var activityTimes = entries.Select(a => a.Value).ToArray();
                    var times = entries.Select(a => a.Key).ToArray();

                    // In order of slot, then time, each interval runs from one entry to the next
                    // entry of its slot. The last entry of a slot runs to the midnight after it.
                    // With no entries, no intervals exist.
                    for (var i = 0; i < times.Length; ++i)
                    {

                        activityIntervals.Add(new ActivityInterval(activityTimes[i].Slot, activityTimes[i].Activity,
                            activityTimes[i].Inserted, activityTimes[i].Crew, times[i].Time, i < times.Length - 1 && activityTimes[i + 1].Slot == activityTimes[i].Slot ? times[i + 1].Time : times[i].Time.Date.AddDays(1), activityTimes[i].Tag));
                    }

                    DateTime trueBeginDateTime;
                    // Scans each calendar day from TimeFrom's date up to TimeTo rather than the
                    // widened week range, so intervals beginning outside the requested days raise
                    // no flags.
                    for (var currentDateTime = TimeFrom.Date; currentDateTime < TimeTo; currentDateTime = currentDateTime.AddDays(1))
                    {
                        // Running per-day driving totals for slot 0 and slot 1, reset at the start
                        // of each day.
                        var firstDriverSummaryDrivingINTime = TimeSpan.Zero;
                        var secondDriverSummaryDrivingINTime = TimeSpan.Zero;

                        foreach (var activityInterval in activityIntervals)
                        {
                            // First rule: any single driving interval longer than 4 hours that
                            // begins on this day is flagged once, whatever its slot. An interval
                            // of exactly 4 hours is not flagged.
                            if (activityInterval.Activity == Activities.Driving && activityInterval.End - activityInterval.Begin > TimeSpan.FromHours(4))
                            {
                                trueBeginDateTime = activityInterval.Begin;
                                if (trueBeginDateTime.Date == currentDateTime.Date)
                                {
                                    // Start and End hold times of day only, so an interval that
                                    // ends at the following midnight gets an End of 00:00:00.
                                    categoryIntervals.Add(new CategoryIntervalServer(currentDateTime)
                                    {
                                        Start = activityInterval.Begin.TimeOfDay.ToString(),
                                        End = activityInterval.End.TimeOfDay.ToString(),
                                        ToolTipText = "Время непрерывного управления автомобилем более 4-х часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                        ResourceName = "DisturbanceRectStyle"
                                    });
                                }
                            }
                            if (activityInterval.Activity == Activities.Driving)
                            {
                                trueBeginDateTime = activityInterval.Begin;
                                // Second rule, for slot 0: driving intervals that begin on this
                                // day are summed in list order, which is time order within the
                                // slot. Once the sum passes 9 hours, that interval and every later
                                // one is flagged. For driving of 5h, 3h and 2h the sums are 5, 8
                                // and 10, so only the 2h interval is flagged here; the 5h one is
                                // also flagged by the first rule.
                                if (trueBeginDateTime.Date == currentDateTime.Date && activityInterval.Slot == 0)
                                {
                                    firstDriverSummaryDrivingINTime += activityInterval.End - activityInterval.Begin;
                                    if (firstDriverSummaryDrivingINTime > TimeSpan.FromHours(9))
                                    {
                                        categoryIntervals.Add(new CategoryIntervalServer(currentDateTime)
                                        {
                                            Start = activityInterval.Begin.TimeOfDay.ToString(),
                                            End = activityInterval.End.TimeOfDay.ToString(),
                                            ToolTipText = "Водитель 1:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                            ResourceName = "DisturbanceRectStyle"
                                        });
                                    }
                                }
                            }
                            if (activityInterval.Activity == Activities.Driving)
                            {
                                trueBeginDateTime = activityInterval.Begin;
                                // Same running check for slot 1, kept in its own separate total.
                                if (trueBeginDateTime.Date == currentDateTime.Date && activityInterval.Slot == 1)
                                {
                                    secondDriverSummaryDrivingINTime += activityInterval.End - activityInterval.Begin;
                                    if (secondDriverSummaryDrivingINTime > TimeSpan.FromHours(9))
                                    {
                                        categoryIntervals.Add(new CategoryIntervalServer(currentDateTime)
                                        {
                                            Start = activityInterval.Begin.TimeOfDay.ToString(),
                                            End = activityInterval.End.TimeOfDay.ToString(),
                                            ToolTipText = "Водитель 2:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                            ResourceName = "DisturbanceRectStyle"
                                        });
                                    }
                                }
                            }
                        }
                    }


                    // Second pass over the same XML, this time through typed classes, to total
                    // time per activity for each day.
                    var serializer = new XmlSerializer(typeof(Report));

                    var reader = new StringReader(dataString);

                    var r = serializer.Deserialize(reader) as Report;

                    reader.Close();

                    // A null result ends construction with ActivityItems still empty.
                    if (r == null)
                        return;



                    // Each VU's Activities are flattened into one sequence of days.
                    foreach (var reportVuActivitiesActivity in
                        r.VU.SelectMany(reportVu => reportVu.Activities))
                    {
                        DateTime activityDateTime;
                        // Skips null days, days with no daily data, and days whose TimeReal does
                        // not parse as dd/MM/yyyy HH:mm:ss.
                        if (reportVuActivitiesActivity == null
                            || reportVuActivitiesActivity.VuActivityDailyData == null
                            || 
                            !DateTime.TryParseExact(reportVuActivitiesActivity.TimeReal, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out activityDateTime))
                            continue;

                        // Days outside the widened range minDate..maxDate are dropped, so the
                        // weekly loop only sees days it can bucket.
                        if (activityDateTime < minDate || activityDateTime > maxDate)
                            continue;

                        // One item is made per day and dated by its TimeReal; all of the day's
                        // daily-data blocks add into it.
                        var item = new ActivityItem(activityDateTime);
                        foreach (var reportVuActivitiesActivityVuActivityDailyData in reportVuActivitiesActivity.VuActivityDailyData)
                        {
                            // Each change runs until the next one in the same daily block, the
                            // last one until midnight. A block without changes adds nothing.
                            for (var i = 0; i < (reportVuActivitiesActivityVuActivityDailyData.ActivityChangeInfo?.Length ?? 0); i++)
                            {
                                var beginInterval = reportVuActivitiesActivityVuActivityDailyData.ActivityChangeInfo[i];

                                int activity, slot;
                                TimeSpan time;
                                // An entry whose activity, slot or time does not parse is skipped.
                                // The slot is parsed but plays no part in the totals, so time from
                                // every slot adds into the same daily item.
                                if (!int.TryParse(beginInterval.Activity, out activity)
                                    || !int.TryParse(beginInterval.Slot, out slot)
                                    || !TimeSpan.TryParse(beginInterval.Time, out time))
                                    continue;

                                // The entry ends at the next entry's time, or at 24:00 if it is
                                // the last entry. If the next entry's time fails to parse, this
                                // entry is skipped.
                                var time2 = TimeSpan.FromDays(1);
                                if (i < reportVuActivitiesActivityVuActivityDailyData.ActivityChangeInfo.Length - 1
                                    && !TimeSpan.TryParse(reportVuActivitiesActivityVuActivityDailyData.ActivityChangeInfo[i + 1].Time, out time2))
                                    continue;
                                // A next time of 00:00 is read as the end of the day, except for
                                // the first entry. There it stays 00:00, so a first change at
                                // 00:00 followed by another at 00:00 adds nothing.
                                if (i != 0 && time2 == TimeSpan.Zero)
                                {
                                    time2 = TimeSpan.FromDays(1);
                                }

                                // Example: with changes to rest at 00:00, driving at 08:00 and
                                // rest at 12:00, rest gets 8h, driving gets 4h, then rest gets 12h
                                // more, for 20h of rest in total. Activity codes other than these
                                // four add nothing.
                                switch (activity)
                                {
                                    case (int)Activities.Rest:
                                        item.RestTime += time2 - time;
                                        break;
                                    case (int)Activities.Ready:
                                        item.ReadyTime += time2 - time;
                                        break;
                                    case (int)Activities.Work:
                                        item.WorkTime += time2 - time;
                                        break;
                                    case (int)Activities.Driving:
                                        item.DrivingTime += time2 - time;
                                        break;
                                }
                            }
                        }

                        activityItems.Add(item);
                    }

                }

                // Buckets the daily items into 7-day weeks, starting at minDate (itself a week
                // start) and stopping before maxDate.
                var currentDate = minDate;

                while (currentDate < maxDate)
                {
                    var weekActivityItems =
                        activityItems.Where(a => a.Date >= currentDate && a.Date < currentDate.AddDays(7)).ToList();
                    // Weeks with no daily item are left out, even if they hold flagged intervals.
                    if (weekActivityItems.Count > 0)
                    {
                        var totalActivityItem = new ActivityItem(currentDate);
                        foreach (var activityItem in weekActivityItems)
                        {
                            totalActivityItem.RestTime += activityItem.RestTime;
                            totalActivityItem.ReadyTime += activityItem.ReadyTime;
                            totalActivityItem.WorkTime += activityItem.WorkTime;
                            totalActivityItem.DrivingTime += activityItem.DrivingTime;
                        }

                        // Counts the flagged intervals whose Date falls within this week.
                        totalActivityItem.DisturbancesCount =
                            categoryIntervals.Count(d => d.Date >= currentDate && d.Date < currentDate.AddDays(7));

                        this.ActivityItems.Add(totalActivityItem);
                    }

                    currentDate = currentDate.AddDays(7);
                }
            }
            catch (Exception exc)
            {
                // Any failure is only logged, including an XML load error or a bad slot number.
                // Items are added only in the weekly loop, so a failure before it leaves
                // ActivityItems empty.
                Trace.WriteLine("ShortDeviceReportForWeeks " + exc);
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the constructor can add weekly
        /// totals to this collection; each item is dated at its week's start.
        /// </summary>
        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems { get; set; } =
            new ObservableCollection<ActivityItem>();

        [DataMember]
        public int DeviceId { get; set; }

        /// <summary>
        /// The requested range as passed in; the weekly buckets use the widened week range instead.
        /// </summary>
        [DataMember]
        public DateTime TimeFrom { get; set; }

        [DataMember]
        public DateTime TimeTo { get; set; }
    }
}
