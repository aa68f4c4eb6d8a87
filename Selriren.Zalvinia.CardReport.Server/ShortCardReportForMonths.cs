/*
 * Builds a per-month summary of activity totals and driving-rule violation counts for one card,
 * with all work done in the constructor. It first gets the card's report XML from CardDataReport
 * and deserializes it into Report objects, which gives per-day rest, ready, work and driving
 * totals for records between timeFrom and timeTo. It then reads the same XML again as an
 * XmlDocument over whole calendar months. From that it builds time-stamped activity changes, then
 * per-day intervals, then merged driving intervals, and flags four driving-time rules as
 * CategoryIntervalServer entries. Finally it sums the daily totals per month, counts that month's
 * flagged entries, and adds one ActivityItem per month to ActivityItems.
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
using Selriren.Zalvinia.CardReport.Common;
using Selriren.Zalvinia.CardReport.Server.ReportClasses;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.CardReport.Server
{
    /// <summary>
    /// Result object whose constructor computes everything; only the four DataMember properties
    /// below are part of the data contract.
    /// </summary>
    [DataContract]
    public class ShortCardReportForMonths
    {
        /// <summary>
        /// Initialized at declaration so ActivityItems is an empty, non-null collection even when
        /// the constructor returns early or catches an exception.
        /// </summary>
        private ObservableCollection<ActivityItem> _activityItems = new ObservableCollection<ActivityItem>();
        public ShortCardReportForMonths(int cardId, DateTime timeFrom, DateTime timeTo)
        {
            CardId = cardId;
            TimeFrom = timeFrom;
            TimeTo = timeTo;
            // Widens the requested range to whole months for the rule checks. timeFrom in
            // mid-month becomes the first of that month.
            DateTime firstDayOfMonth = new DateTime(timeFrom.Year, timeFrom.Month,1);
            // Goes to the first of timeTo's month, adds one month, then steps back a day, which
            // lands on that month's last day at midnight. Comparisons with <= therefore include
            // records stamped exactly at 00:00 on that day.
            DateTime lastDayOfMonth = new DateTime(timeTo.Year, timeTo.Month, 1).AddMonths(1).AddDays(-1);

            try
            {
                var dayItems = new ObservableCollection<ActivityItem>();
                var disturbances = new CategoryIntervalCollectionServer();
                using (new TachoDataEntities())
                {
                    // If no XML comes back, the constructor returns with ActivityItems still
                    // empty.
                    var cardDataReport = new CardDataReport(cardId, timeFrom, timeTo, false);
                    if (String.IsNullOrEmpty(cardDataReport.XmlData)) return;

                    var xmlSerializer = new XmlSerializer(typeof(ReportClasses.Report));
                    var stringReader = new StringReader(cardDataReport.XmlData);
                    // The as cast yields null when the root does not deserialize to a Report, and
                    // the next check then ends the constructor early.
                    var r = xmlSerializer.Deserialize(stringReader) as ReportClasses.Report;
                    stringReader.Close();

                    if (r == null) return;

                    // Flattens each card's jagged Driver_Activity_Data into one list of daily
                    // records. Cards with no activity data are skipped so SelectMany does not meet
                    // a null.
                    var driverActivityDataAll = r.Card.Where(report=> report.Driver_Activity_Data!=null).SelectMany(report => report.Driver_Activity_Data).SelectMany(driverActivityData => driverActivityData).ToList();

                    if (r.Report1 != null)
                    {
                        // Daily records from the cards of nested Report1 reports are appended to
                        // the same list.
                        var nestedRecords = r.Report1.SelectMany(report => report.Card).Where(report => report.Driver_Activity_Data != null).SelectMany(report => report.Driver_Activity_Data).SelectMany(driverActivityData => driverActivityData).ToArray();
                        driverActivityDataAll.AddRange(nestedRecords);
                    }


                    // Dates already handled. A second daily record for the same date, for example
                    // one coming from a nested report, is skipped, so the first one found wins.
                    var driverActivityItems= new List<DateTime>();
                    foreach (var driverActivityData in driverActivityDataAll)
                    {
                        DateTime recordDate;
                        // A record counts only if it has change entries, its date parses in the
                        // exact "dd/MM/yyyy HH:mm:ss" form, and it falls within timeFrom..timeTo
                        // inclusive. These are the requested bounds, not the widened month bounds.
                        if (driverActivityData.activityChangeInfo != null && DateTime.TryParseExact(driverActivityData.activityRecordDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out recordDate) && recordDate >= timeFrom && recordDate <= timeTo)
                        {
                            if (driverActivityItems.Contains(recordDate)) continue;
                            else driverActivityItems.Add(recordDate);

                            var activityItem = new ActivityItem(recordDate);
                            // Each change lasts until the time of the next change. The last change
                            // of the day lasts until 24:00.
                            for (int i = 0; i < driverActivityData.activityChangeInfo.Length; i++)
                            {
                                if (i < driverActivityData.activityChangeInfo.Length - 1)
                                {
                                    var h1 = driverActivityData.activityChangeInfo[i];

                                    int activity1, slot1;
                                    TimeSpan timeCurr;
                                    // A change whose activity, slot or time does not parse is
                                    // skipped and adds no duration. The following change is still
                                    // measured from its own time.
                                    if (!int.TryParse(h1.Activity, out activity1) ||
                                        !int.TryParse(h1.Slot, out slot1) ||
                                        !TimeSpan.TryParse(h1.Time, out timeCurr))
                                        continue;

                                    h1 = driverActivityData.activityChangeInfo[i + 1];

                                    TimeSpan timeNext;
                                    if (!TimeSpan.TryParse(h1.Time, out timeNext)) continue;
                                    // A next time of 00:00 after the first entry is read as
                                    // midnight at the end of the day. A change at 23:30 followed
                                    // by 00:00 then adds 30 minutes instead of a negative 23.5
                                    // hours.
                                    if (i != 0 && timeNext == TimeSpan.Zero) timeNext = TimeSpan.FromDays(1);
                                    // Activity codes other than the four listed values add no time
                                    // to any total.
                                    switch (activity1)
                                    {
                                        case (int)Activities.Rest:
                                            activityItem.RestTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Ready:
                                            activityItem.ReadyTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Work:
                                            activityItem.WorkTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Driving:
                                            activityItem.DrivingTime += timeNext - timeCurr;
                                            break;
                                    }
                                }
                                else
                                {
                                    var h1 = driverActivityData.activityChangeInfo[i];

                                    int activity1, slot1;
                                    TimeSpan timeCurr;
                                    if (!int.TryParse(h1.Activity, out activity1) ||
                                        !int.TryParse(h1.Slot, out slot1) ||
                                        !TimeSpan.TryParse(h1.Time, out timeCurr))
                                        continue;
                                    

                                    // The final change runs to the end of the day, so driving from
                                    // 22:15 adds 1:45.
                                    var timeNext = TimeSpan.FromDays(1);

                                    switch (activity1)
                                    {
                                        case (int)Activities.Rest:
                                            activityItem.RestTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Ready:
                                            activityItem.ReadyTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Work:
                                            activityItem.WorkTime += timeNext - timeCurr;
                                            break;

                                        case (int)Activities.Driving:
                                            activityItem.DrivingTime += timeNext - timeCurr;
                                            break;
                                    }

                                }
                            }
                            // One ActivityItem per accepted date. These become the monthly totals
                            // at the end.
                            dayItems.Add(activityItem);
                        }
                    }
               
                    var reportXml = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the document.
                    reportXml.XmlResolver = null;
                    reportXml.LoadXml(cardDataReport.XmlData);

                    // Формирует список отчетов "Report"
                    var listOfReports = reportXml.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "Report").Select(listReport => new {listReport}).ToList();  

                    // Формирует лист "Карт"
                    var listOfCards = listOfReports.SelectMany(t => t.listReport.ChildNodes.Cast<XmlNode>(), (t, listCard) => new {t.listReport, listCard}).Where(a => a.listCard.Name == "Card").Select(a => a.listCard).ToList();

                    // Формирует лист "DriverActivity"
                    var driverActivity = listOfCards.SelectMany(t => t.ChildNodes.Cast<XmlNode>(), (t, childNode) => new {t.ChildNodes, childNode}).Where(a => a.childNode.Name == "Driver_Activity_Data").Select(a => a.childNode).ToList();

                    // Формирует лист "CardDriverActivity"
                    var cardDriverActivity = driverActivity.SelectMany(t => t.ChildNodes.Cast<XmlNode>(), (t, childNode) => new {t.ChildNodes, childNode}).Where(a => a.childNode.Name == "CardDriverActivity").Select(a => a.childNode).ToList();

                    // Формирует лист "ActivityDailyRecord"
                    var activityDailyRecord = cardDriverActivity.SelectMany(t => t.ChildNodes.Cast<XmlNode>(), (t, childNode) => new {t.ChildNodes, childNode}).Where(a => a.childNode.Name == "ActivityDailyRecord").Select(a => a.childNode).ToList();

                    // Keys are full timestamps (record date plus change time), so changes are
                    // ordered chronologically across days. A timestamp that is already present is
                    // not added again.
                    var activityChange = new SortedList<DateTime, ActivityChangeInfo>();
                    foreach (var node in activityDailyRecord)
                    {
                        var activityRecordDateNode = node.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "activityRecordDate");
                        DateTime activityRecordDate;
                        // This path filters by the widened month bounds, so rule checks see whole
                        // months even when totals cover a shorter range.
                        if (activityRecordDateNode != null && DateTime.TryParseExact(activityRecordDateNode.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out activityRecordDate) && activityRecordDate >= firstDayOfMonth && activityRecordDate <= lastDayOfMonth)
                        {
                            foreach (var xNode in node.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "activityChangeInfo"))
                            {
                                var timeNode = xNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Time");
                                var slotNode = xNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Slot");
                                var activityNode = xNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Activity");
                                var insertedNode = xNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Inserted");
                                var crewNode = xNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Crew");
                                TimeSpan time;
                                // A change is used only when all five child elements exist and
                                // Time parses. Otherwise it is ignored.
                                if (timeNode != null && slotNode != null && activityNode != null && insertedNode != null && crewNode != null && TimeSpan.TryParse(timeNode.InnerText, out time))
                                {
                                    var d = activityRecordDate.Add(time);
                                    // Only the first change at a given timestamp is kept.
                                    if (!activityChange.ContainsKey(d))
                                        activityChange.Add(d, new ActivityChangeInfo(slotNode, activityNode, insertedNode, crewNode, string.Empty));
                                    else if (time == TimeSpan.FromSeconds(0))
                                    {
                                        // A later duplicate at 00:00 is stored at 23:59:59 of the
                                        // same date, the date plus one day minus one second, if
                                        // that slot is still free. Any other duplicate is dropped.
                                        var nextDay = activityRecordDate.Add(time).AddDays(1);
                                        nextDay = nextDay.AddSeconds(-1);
                                        if (!activityChange.ContainsKey(nextDay))
                                            activityChange.Add(nextDay, new ActivityChangeInfo(slotNode, activityNode, insertedNode, crewNode, string.Empty));
                                    }
                                }
                            }
                        }
                    }

                    // All activity intervals for the month span in day and time order. Each
                    // interval lies within a single day.
                    var list = new List<ActivityInterval>();
                    // Every day up to and including the last day of the final month.
                    for (var curDate = firstDayOfMonth; curDate <= lastDayOfMonth; curDate = curDate.AddDays(1))
                    {
                        // Selects one day's changes, still sorted. Each change becomes an interval
                        // ending at the next change.
                        var activityChangeInfo = new SortedList<DateTime, ActivityChangeInfo>(activityChange.Where(a => a.Key.Date == curDate.Date).ToDictionary(a => a.Key, a => a.Value));
                        for (int i = 0; i < activityChangeInfo.Count; i++)
                        {
                            if (i < activityChangeInfo.Count - 1) {
                                list.Add(new ActivityInterval(activityChangeInfo.Values[i].Slot, activityChangeInfo.Values[i].Activity, activityChangeInfo.Values[i].Inserted, activityChangeInfo.Values[i].Crew, activityChangeInfo.Keys[i], activityChangeInfo.Keys[i + 1], activityChangeInfo.Values[i].Tag));
                            }
                            else {
                                // The day's last change ends at 23:59:59 of its date, so no
                                // interval crosses midnight.
                                list.Add(new ActivityInterval(activityChangeInfo.Values[i].Slot, activityChangeInfo.Values[i].Activity, activityChangeInfo.Values[i].Inserted, activityChangeInfo.Values[i].Crew, activityChangeInfo.Keys[i], activityChangeInfo.Keys[i].Date.AddDays(1).AddSeconds(-1), activityChangeInfo.Values[i].Tag));
                            }
                        }
                    }

                    // Merged copies of the driving intervals. New objects are created so that
                    // extending End below leaves the raw list untouched for the daily and two-week
                    // checks.
                    var intervals = new List<ActivityInterval>();
                    foreach (var ai in list.Where(ai => ai.Activity == Activities.Driving))
                    {
                        if (intervals.Count == 0) intervals.Add(new ActivityInterval(ai.Slot, ai.Activity, ai.Inserted, ai.Crew, ai.Begin, ai.End, ai.Tag));
                        else
                        {
                            // A driving interval that starts less than 15 minutes after the last
                            // merged end on the same date extends that interval. With 08:00–10:00
                            // and then 10:10–11:00 the result is 08:00–11:00, while a start at
                            // 10:20 opens a new merged interval.
                            if ((ai.Begin - intervals.Last().End) < TimeSpan.FromMinutes(15) && ai.Begin.Date == intervals.Last().End.Date)
                            {
                                intervals.Last().End = ai.End;
                                continue;
                            }
                            intervals.Add(new ActivityInterval(ai.Slot, ai.Activity, ai.Inserted, ai.Crew, ai.Begin, ai.End, ai.Tag));
                        }
                    }

                    for (var curDate = firstDayOfMonth; curDate <= lastDayOfMonth; curDate = curDate.AddDays(1))
                    {
                        var sum = TimeSpan.Zero;
                        var continuousDrivingTime = TimeSpan.Zero;
                        // Merged driving intervals that start or end on the current day.
                        var a = intervals.Where(ai => ai.Activity == Activities.Driving && (ai.Begin.Date == curDate.Date || ai.End.Date == curDate.Date)).ToArray();
                        for (var i = 0; i < a.Length; i++)
                        {
                            var begin1 = a[i].Begin < curDate.Date ? curDate.Date : a[i].Begin;
                            var end1 = a[i].End > curDate.Date.AddDays(1) ? curDate.Date.AddDays(1) : a[i].End;
                            // If the day's first merged interval alone is longer than four hours,
                            // that interval is flagged and the four-hour check ends for the day.
                            if (end1 - begin1 > TimeSpan.FromHours(4) && i == 0)
                            {
                                var item = new CategoryIntervalServer(curDate);
                                item.Start = (begin1 < curDate.Date ? curDate.Date : begin1).TimeOfDay.ToString();
                                item.End = end1.TimeOfDay.ToString();
                                item.ToolTipText = "Первый период непрерывного управления автомобилем более 4-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, пункт 19)";
                                item.ResourceName = "DisturbanceRectStyle";
                                disturbances.Add(item);
                                break;
                            }
                            // Otherwise clipped durations are added up until the next interval
                            // starts more than 15 minutes after the current clipped start.
                            continuousDrivingTime += end1 - begin1;
                            if (i < a.Length - 1)
                            {
                                if (a[i + 1].Begin - begin1 > TimeSpan.FromMinutes(15)) break;
                            }
                            // When the running total passes four hours, the current interval is
                            // flagged. At most one first-period entry is produced per day.
                            if (continuousDrivingTime > TimeSpan.FromHours(4))
                            {
                                var item = new CategoryIntervalServer(curDate);
                                item.Start = begin1.TimeOfDay.ToString();
                                item.End = end1.TimeOfDay.ToString();
                                item.ToolTipText = "Первый период непрерывного управления автомобилем более 4-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, пункт 19)";
                                item.ResourceName = "DisturbanceRectStyle";
                                disturbances.Add(item);
                                break;
                            }
                        }

                        // Daily nine-hour check. It uses the unmerged intervals and sums their
                        // clipped durations in order. Every interval at which the running total is
                        // above nine hours is flagged, so one day can produce several entries.
                        foreach (var ai in list.Where(ai => ai.Activity == Activities.Driving && (ai.Begin.Date == curDate.Date || ai.End.Date == curDate.Date)))
                        {
                            var begin1 = ai.Begin < curDate.Date ? curDate.Date : ai.Begin;
                            var end1 = ai.End > curDate.Date.AddDays(1) ? curDate.Date.AddDays(1) : ai.End;
                            if (ai.Activity == Activities.Driving)
                            {
                                if (begin1.Date == curDate.Date || end1.Date == curDate.Date)
                                {
                                    sum += end1 - begin1;
                                    if (sum > TimeSpan.FromHours(9))
                                    {
                                        var item = new CategoryIntervalServer(curDate);
                                        item.Start = begin1.TimeOfDay.ToString();
                                        item.End = end1.TimeOfDay.ToString();
                                        item.ToolTipText = "Время управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15)";
                                        item.ResourceName = "DisturbanceRectStyle";
                                        disturbances.Add(item);
                                    }
                                }
                            }
                        }


                        // Two-hour check over the day's merged intervals. The first interval
                        // longer than two hours is allowed, and each later one is flagged. With
                        // merged lengths 2:30, 1:00 and 2:15, only the 2:15 interval is flagged.
                        var firstOver2Hours = true;
                        foreach (var ai in a.Where(ai =>
                                {
                                    if (ai.Activity == Activities.Driving)
                                    {
                                        if ((ai.Begin.Date == curDate.Date || ai.End.Date == curDate.Date))
                                        {
                                            return true;
                                        }
                                        return false;
                                    }
                                    return false;
                                }))
                        {
                            var begin1 = ai.Begin < curDate.Date ? curDate.Date : ai.Begin;
                            var end1 = ai.End > curDate.Date.AddDays(1) ? curDate.Date.AddDays(1) : ai.End;
                            if (ai.Activity == Activities.Driving && (end1 - begin1 > TimeSpan.FromHours(2)) && (begin1.Date == curDate.Date || end1.Date == curDate.Date))
                            {
                                if(firstOver2Hours)
                                {
                                    firstOver2Hours = false;
                                }
                                else
                                {
                                    var item = new CategoryIntervalServer(curDate);
                                    item.Start = begin1.TimeOfDay.ToString();
                                    item.End = end1.TimeOfDay.ToString();
                                    item.ToolTipText = "Время непрерывного управления автомобилем более 2-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 19)";
                                    item.ResourceName = "DisturbanceRectStyle";
                                    disturbances.Add(item);
                                }
                            }
                        }
                    }
                    // Two-week check for each day. It sums unmerged driving durations in list
                    // order, which is chronological. Intervals that started before firstDayOfMonth
                    // are not in the list, so the window never reaches before the month span.
                    for (var curDate = firstDayOfMonth; curDate <= lastDayOfMonth; curDate = curDate.AddDays(1))
                    {
                        var sum = TimeSpan.Zero;

                        // The window covers the current date and the 13 dates before it, 14
                        // calendar days (two weeks) in all, counting intervals by their start date.
                        var twoWeeksIntervals = list.Where(ai => ai.Activity == Activities.Driving && (ai.Begin.Date >= curDate.Date.AddDays(-13) && ai.Begin.Date <= curDate.Date)).ToList();
                        foreach (var ai in twoWeeksIntervals)
                        {
                            sum += ai.End - ai.Begin;
                            // Only an interval starting on the current day can be flagged, and
                            // only the first one that pushes the sum past 90 hours. If the
                            // previous 13 days hold 88 hours and the day has 1:30 then 1:00 of
                            // driving, the 1:00 interval brings the sum to 90:30 and is flagged.
                            if (sum > TimeSpan.FromHours(90) && ai.Begin.Date == curDate.Date)
                            {
                                var item = new CategoryIntervalServer(curDate);
                                item.Start = ai.Begin.TimeOfDay.ToString();
                                item.End = ai.End.TimeOfDay.ToString();
                                item.ToolTipText = "Продолжительность управления автомобилем за две недели подряд более 90 часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 17)";
                                item.ResourceName = "DisturbanceRectStyle";
                                disturbances.Add(item);
                                break;
                            }
                        }
                    }
                }

                // One step per calendar month from the first month while the month start is before
                // lastDayOfMonth. Months with no daily items add no entry.
                for (var currentDate = firstDayOfMonth; currentDate < lastDayOfMonth; currentDate = currentDate.AddMonths(1))
                {
                    // Daily totals exist only for dates within timeFrom..timeTo, so a partly
                    // covered month sums only those days.
                    var dayInfos = dayItems.Where(a => a.Date >= currentDate && a.Date < currentDate.AddMonths(1)).ToList();
                    if (dayInfos.Count > 0)
                    {
                        var item = new ActivityItem(currentDate);
                        foreach (var dayInfo in dayInfos)
                        {
                            item.RestTime += dayInfo.RestTime;
                            item.ReadyTime += dayInfo.ReadyTime;
                            item.WorkTime += dayInfo.WorkTime;
                            item.DrivingTime += dayInfo.DrivingTime;
                        }
                        // Counts every flagged entry whose Date falls in the month, across all
                        // four rules. These entries cover the whole month, not just the requested
                        // range.
                        item.DisturbancesCount = disturbances.Count(d => d.Date >= currentDate && d.Date < currentDate.AddMonths(1));
                        ActivityItems.Add(item);
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception is only traced. ActivityItems keeps whatever months were added
                // before the failure, possibly none.
                Trace.WriteLine("ShortCardReportForWeeks " + err);
            }
        }

        /// <summary>
        /// Identifier of the card, as passed to the constructor.
        /// </summary>
        [DataMember]
        public int CardId { get; set; }

        /// <summary>
        /// Start of the range as passed in, not widened to a whole month.
        /// </summary>
        [DataMember]
        public DateTime TimeFrom { get; set; }

        /// <summary>
        /// End of the range as passed in, not widened to a whole month.
        /// </summary>
        [DataMember]
        public DateTime TimeTo { get; set; }

        /// <summary>
        /// Monthly results in month order. The setter replaces the whole collection, for example
        /// during deserialization.
        /// </summary>
        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems { get { return _activityItems; } set { _activityItems = value; }}

       
    }
}
