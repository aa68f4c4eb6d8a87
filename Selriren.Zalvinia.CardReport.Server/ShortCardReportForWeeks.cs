/*
 * Builds a weekly summary of a driver card's activities and counts rule breaches per week, doing
 * all the work in the constructor. The card's XML report is read twice: once deserialized into
 * Report objects to total rest, ready, work and driving time for each daily record between
 * timeFrom and timeTo, and once walked as an XmlDocument to collect timestamped activity changes
 * over the range widened to whole weeks. The changes become per-day intervals, driving intervals
 * are merged into stretches, and each day is checked against limits of 4 hours of continuous
 * driving, 9 hours of daily driving, repeated stretches over 2 hours and 90 hours over fourteen
 * days. The daily totals and flagged intervals are then grouped into seven-day buckets starting on
 * the chosen first day of the week and stored in ActivityItems; any exception is only traced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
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
    /// The type is a data contract, so only the members marked DataMember below (the card id, the
    /// time range and the weekly items) are serialized; the intermediate lists built in the
    /// constructor are not kept.
    /// </summary>
    [DataContract]
    public class ShortCardReportForWeeks
    {
        /// <summary>
        /// The constructor computes the whole report; there is no separate build step, so a new
        /// instance is needed for each card and range.
        /// </summary>
        public ShortCardReportForWeeks(DayOfWeek firstDayOfWeek, int cardId, DateTime timeFrom, DateTime timeTo)
        {
            // The inputs are stored first so that CardId, TimeFrom and TimeTo are set even when
            // the report turns out empty and the constructor returns early.
            _cardId = cardId;
            _timeFrom = timeFrom;
            _timeTo = timeTo;

            // firstDate is cut to midnight, while lastDate keeps timeTo's time of day; both bound
            // the week-aligned range used for the rule checks and the weekly buckets.
            DateTime firstDate = timeFrom.Date;
            DateTime lastDate = timeTo;
            // The start moves back to the midnight of the nearest earlier first day of the week,
            // or of its own day if it already is one.
            DayOfWeek dayOfWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(firstDate);
            while (dayOfWeek != firstDayOfWeek)
            {
                firstDate = firstDate.AddDays(-1);
                dayOfWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(firstDate);
            }
            // The do-while always moves at least one day, so lastDate lands on the next first day
            // of the week strictly after timeTo. With Monday as the first day and timeTo on a
            // Wednesday at 15:00, lastDate becomes the following Monday at 15:00; if timeTo
            // already is a Monday at 15:00, it becomes the Monday a week later.
            do
            {
                lastDate = lastDate.AddDays(1);
                dayOfWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(lastDate);
            } while (dayOfWeek != firstDayOfWeek);

            try
            {
                var activityItems = new List<ActivityItem>();
                var intervals = new CategoryIntervalCollectionServer();
                using (new TachoDataEntities())
                {
                    // data.XmlData holds the card report as XML text; it is parsed here into
                    // Report objects and again further down as an XmlDocument.
                    var data = new CardDataReport(cardId, timeFrom, timeTo, false);

                    var serializer = new XmlSerializer(typeof(Report));
                    StringReader strReader = new StringReader(data.XmlData);
                    var report = serializer.Deserialize(strReader) as Report;
                    strReader.Close();

                    // A report that does not deserialize as Report leaves ActivityItems empty,
                    // with only the three range properties set.
                    if (report == null)
                        return;

                    // Flattens every card's Driver_Activity_Data into its daily records; cards
                    // without activity data are skipped by the Where so SelectMany does not meet a
                    // null.
                    foreach (ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecord driverActivityDataItem in
                    report.Card.Where(report1 => report1.Driver_Activity_Data != null)
                        .SelectMany(report1 => report1.Driver_Activity_Data)
                        .SelectMany(driverActivityData => driverActivityData))
                    {
                        DateTime date;
                        // Records whose date does not match the exact day/month/year format are
                        // silently skipped.
                        if (
                            DateTime.TryParseExact(driverActivityDataItem.activityRecordDate, @"dd/MM/yyyy HH:mm:ss",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out date))
                        {
                            // Only records dated within the original timeFrom..timeTo (inclusive)
                            // feed the daily totals, not the week-widened range; a record stamped
                            // at midnight of timeFrom's day is excluded when timeFrom falls later
                            // that day.
                            if ((date >= timeFrom) && (date <= timeTo))
                            {
                                var activity = new ActivityItem(date);

                                // A null activityChangeInfo array gives zero iterations, yet the
                                // record is still added below as a day with all totals at zero.
                                for (int i = 0; i < (driverActivityDataItem.activityChangeInfo?.Length ?? 0); i++)
                                {
                                    // Every entry except the last lasts until the next entry's
                                    // time; the last one is handled in the else branch.
                                    if (i < driverActivityDataItem.activityChangeInfo.Length - 1)
                                    {
                                        int currentActivity;
                                        int currentSlot;
                                        TimeSpan currentTime;
                                        TimeSpan nextTime;

                                        ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecordActivityChangeInfo info = driverActivityDataItem.activityChangeInfo[i];
                                        // Activity, Slot and Time must all parse; otherwise the
                                        // entry contributes no time at all.
                                        if (!int.TryParse(info.Activity, out currentActivity) || !int.TryParse(info.Slot, out currentSlot) || !TimeSpan.TryParse(info.Time, out currentTime))
                                            // чтобы не было исключения
                                            continue;

                                        info = driverActivityDataItem.activityChangeInfo[i + 1];
                                        // If the following entry's time does not parse, the
                                        // current entry adds nothing.
                                        if (TimeSpan.TryParse(info.Time, out nextTime))
                                        {
                                            // A later entry at 00:00 means midnight at the end of
                                            // the day, so it is read as 24:00. For example a
                                            // Driving entry at 22:00 followed by 00:00 adds 2
                                            // hours rather than a negative 22 hours.
                                            if (i != 0 && nextTime == TimeSpan.Zero)    // кроме первого интервала
                                                nextTime = TimeSpan.FromDays(1);

                                            // Activity codes other than the four handled here are
                                            // ignored and add to no total.
                                            switch (currentActivity)
                                            {
                                                case (int)Activities.Rest:
                                                    activity.RestTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Ready:
                                                    activity.ReadyTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Work:
                                                    activity.WorkTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Driving:
                                                    activity.DrivingTime += (nextTime - currentTime);
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ReportCardDriver_Activity_DataCardDriverActivityActivityDailyRecordActivityChangeInfo info = driverActivityDataItem.activityChangeInfo[i];

                                        int currentActivity;
                                        int currentSlot;
                                        TimeSpan currentTime;

                                        if (int.TryParse(info.Activity, out currentActivity) && int.TryParse(info.Slot, out currentSlot) && TimeSpan.TryParse(info.Time, out currentTime))
                                        {
                                            // The last entry of the day runs until 24:00; an entry
                                            // at 18:00 Rest adds 6 hours of rest.
                                            TimeSpan nextTime = TimeSpan.FromDays(1);
                                            switch (currentActivity)
                                            {
                                                case (int)Activities.Rest:
                                                    activity.RestTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Ready:
                                                    activity.ReadyTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Work:
                                                    activity.WorkTime += (nextTime - currentTime);
                                                    break;
                                                case (int)Activities.Driving:
                                                    activity.DrivingTime += (nextTime - currentTime);
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // One item is added per daily record, so records for the same date
                                // from different cards are both kept and both summed into the week
                                // later.
                                activityItems.Add(activity);
                            }
                        }
                    }

                    // извлекаем только какие-то интервалы
                    var xmlDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the report text.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(data.XmlData);
                    
                    // Selects the ActivityDailyRecord elements reached through Report, Card,
                    // Driver_Activity_Data and CardDriverActivity, matching the element names
                    // exactly.
                    List<XmlNode> nodes = (from XmlNode x in xmlDoc.ChildNodes
                                             where x.Name == "Report"
                                             from XmlNode childNode in x.ChildNodes
                                             where childNode.Name == "Card"
                                             from XmlNode driverActivity in childNode.ChildNodes
                                             where driverActivity.Name == "Driver_Activity_Data"
                                             from XmlNode node in driverActivity.ChildNodes
                                             where node.Name == "CardDriverActivity"
                                             from XmlNode node2 in node.ChildNodes
                                             where node2.Name == "ActivityDailyRecord"
                                             select node2).ToList();

                    // Keys are absolute timestamps (record date plus the change's time of day), so
                    // the list holds all changes of the whole range in chronological order.
                    var activityChangeInfoByTime = new SortedList<DateTime, ActivityChangeInfo>();

                    foreach (XmlNode xmlNode in nodes)
                    {
                        // Records without an activityRecordDate element are skipped.
                        XmlNode dateTimeNode = xmlNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "activityRecordDate");
                        if (dateTimeNode != null)
                        {
                            DateTime date;
                            if (DateTime.TryParseExact(dateTimeNode.InnerText, @"dd/MM/yyyy HH:mm:ss",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.AdjustToUniversal
                                                                , out date))
                            {
                                // Here the week-widened range firstDate..lastDate is used, unlike
                                // the daily totals above.
                                if ((date >= firstDate) && (date <= lastDate))
                                {
                                    foreach (var interval in xmlNode.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "activityChangeInfo"))
                                    {
                                        XmlElement eTime = interval.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Time");
                                        XmlElement eSlot = interval.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Slot");
                                        XmlElement eActivity = interval.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Activity");
                                        XmlElement eInserted = interval.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Inserted");
                                        XmlElement eCrew = interval.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Crew");

                                        // A change is used only when all five child elements are
                                        // present.
                                        if ((eTime != null) && (eSlot != null) && (eActivity != null) && (eInserted != null) && (eCrew != null))
                                        {
                                            TimeSpan timeSpan;

                                            if (TimeSpan.TryParse(eTime.InnerText, out timeSpan))
                                            {
                                                DateTime dt = date.Add(timeSpan);
                                                // For equal timestamps the first change wins. A
                                                // second change at 00:00 of a day D is instead
                                                // stored at 23:59:59 of D, and is dropped if that
                                                // key is also taken; duplicates at any other time
                                                // are dropped.
                                                if (!activityChangeInfoByTime.ContainsKey(dt))
                                                {
                                                    activityChangeInfoByTime.Add(dt, new ActivityChangeInfo(eSlot, eActivity, eInserted, eCrew, String.Empty));
                                                }
                                                else
                                                {
                                                    if (timeSpan == TimeSpan.FromSeconds(0.0))
                                                    {
                                                        DateTime dt2 = date.Add(timeSpan);
                                                        dt2 = dt2.AddDays(1);
                                                        var dt3 = dt2.AddSeconds(-1);
                                                        if (!activityChangeInfoByTime.ContainsKey(dt3))
                                                        {
                                                            activityChangeInfoByTime.Add(dt3, new ActivityChangeInfo(eSlot, eActivity, eInserted, eCrew, String.Empty));

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }



                    //////////////////////////////////////////////////
                    var activityChangeInfoIntervals = new List<ActivityInterval>();
                    // Intervals are built only for days from timeFrom's date up to timeTo, even
                    // though changes were collected for the whole widened range.
                    DateTime curDate = _timeFrom.Date;
                    while (curDate < _timeTo)
                    {
                        // Copies the changes of one calendar day into their own sorted list, so
                        // intervals never join entries of two different days.
                        var activityChangeList = new SortedList<DateTime, ActivityChangeInfo>(
                            activityChangeInfoByTime.Where(a => a.Key.Date == curDate.Date)
                                .ToDictionary(a => a.Key, pair => pair.Value));

                        // Each change lasts until the next change of the same day, and the last
                        // one ends at 23:59:59. Changes at 08:00 Driving and 10:00 Rest give
                        // Driving 08:00 to 10:00 and Rest 10:00 to 23:59:59.
                        for (int i = 0; i < activityChangeList.Count; i++)
                        {
                            if (i < activityChangeList.Count - 1)
                                activityChangeInfoIntervals.Add(new ActivityInterval(activityChangeList.Values[i].Slot, activityChangeList.Values[i].Activity,
                                    activityChangeList.Values[i].Inserted, activityChangeList.Values[i].Crew, activityChangeList.Keys[i],
                                    activityChangeList.Keys[i + 1], activityChangeList.Values[i].Tag));
                            else
                                activityChangeInfoIntervals.Add(new ActivityInterval
                                    (activityChangeList.Values[i].Slot, activityChangeList.Values[i].Activity,
                                        activityChangeList.Values[i].Inserted, activityChangeList.Values[i].Crew, activityChangeList.Keys[i],
                                        (activityChangeList.Keys[i].Date).AddDays(1).AddSeconds(-1), activityChangeList.Values[i].Tag));
                        }

                        // Days are handled in order and each day's changes are sorted, so the
                        // interval list stays chronological.
                        curDate = curDate.AddDays(1);
                    }

                    //////////////////////////////////////////////////
                    var drivingStretches = new List<ActivityInterval>();
                    // Driving intervals are merged into stretches: one beginning less than 15
                    // minutes after the previous stretch ends on the same date extends it. Driving
                    // 08:00 to 09:30, a rest until 09:40, then driving 09:40 to 11:00 become one
                    // stretch 08:00 to 11:00.
                    foreach (ActivityInterval activityInterval in activityChangeInfoIntervals.Where(activityInterval => activityInterval.Activity == Activities.Driving))
                    {
                        // Each stretch starts as a new ActivityInterval, so extending its End does
                        // not change the intervals in activityChangeInfoIntervals, which the
                        // 9-hour and 90-hour checks still use.
                        if (drivingStretches.Count == 0)
                            drivingStretches.Add(new ActivityInterval(activityInterval.Slot, activityInterval.Activity, activityInterval.Inserted, activityInterval.Crew, activityInterval.Begin, activityInterval.End, activityInterval.Tag));
                        else
                        {
                            if (((activityInterval.Begin - drivingStretches.Last().End) < TimeSpan.FromMinutes(15)) &&
                                (activityInterval.Begin.Date == drivingStretches.Last().End.Date))
                                drivingStretches.Last().End = activityInterval.End;
                            else
                                drivingStretches.Add(new ActivityInterval(activityInterval.Slot, activityInterval.Activity, activityInterval.Inserted, activityInterval.Crew, activityInterval.Begin, activityInterval.End, activityInterval.Tag));
                        }
                    }

                    //////////////////////////////////////////////////
                    curDate = firstDate;
                    // The rule checks run for every day of the week-widened range; days outside
                    // timeFrom..timeTo have no intervals and add no flags.
                    while (curDate < lastDate)
                    {
                        // The first total sums unmerged driving intervals for the 9-hour check;
                        // the second sums merged stretches for the 4-hour check.
                        TimeSpan activitiesTimeSpanPerDay = TimeSpan.Zero; // меньше 11 часов в сутки
                        TimeSpan activitiesTimeSpanWithRests = TimeSpan.Zero; // больше 4 часов в сутки и перерывом более 15 минут

                        // Stretches that begin or end on the current date, in chronological order.
                        ActivityInterval[] curDateIntervals = drivingStretches.Where(ai => (ai.Activity == Activities.Driving) &&
                            ((ai.Begin.Date == curDate.Date) || (ai.End.Date == curDate.Date))).ToArray();

                        for (int i = 0; i < curDateIntervals.Length; i++)
                        {
                            // Only stretches lying wholly inside the current day are checked for
                            // the 4-hour rule.
                            if ((curDateIntervals[i].Begin >= curDate.Date) && (curDateIntervals[i].End <= curDate.Date.AddDays(1)))
                            {
                                // If the day's first stretch exceeds 4 hours it is flagged and the
                                // 4-hour check ends for that day, so this check flags at most once
                                // per day.
                                if ((curDateIntervals[i].End - curDateIntervals[i].Begin > TimeSpan.FromHours(4)) && (i == 0)) // первый интервал
                                {
                                    intervals.Add(new CategoryIntervalServer(
                                        curDate
                                        )
                                    {
                                        Start = curDateIntervals[i].Begin < curDate.Date
                                            ? (curDate.Date.TimeOfDay).ToString()
                                            : (curDateIntervals[i].Begin.TimeOfDay).ToString(),
                                        End = curDateIntervals[i].End.TimeOfDay.ToString(),
                                        ToolTipText = "Первый период непрерывного управления автомобилем более 4-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, пункт 19)",
                                        ResourceName = "DisturbanceRectStyle"
                                    }
                                                );
                                    break;
                                }

                                // Adds the current stretch to the running total of driving for the
                                // 4-hour check.
                                activitiesTimeSpanWithRests += curDateIntervals[i].End - curDateIntervals[i].Begin;

                                // The check stops at the first stretch whose successor starts more
                                // than 15 minutes after this stretch's start. Stretches 08:00 to
                                // 11:00 and 12:00 to 14:00 give a total of 3 hours, the next one
                                // starts 4 hours later, so the loop ends without a flag.
                                if ((i < curDateIntervals.Length - 1) && (curDateIntervals[i + 1].Begin - curDateIntervals[i].Begin > TimeSpan.FromMinutes(15)))
                                // если перерыв был достаточной длины то сбрасываем накопившееся,
                                // так как до перерыва не успели затратить норму и данный интервал уже не нарушение
                                {
                                    break;
                                }

                                // Flags only the stretch that pushes the running total past 4
                                // hours, then stops for the day.
                                if (activitiesTimeSpanWithRests > TimeSpan.FromHours(4))
                                {
                                    intervals.Add(new CategoryIntervalServer(
                                        curDate
                                        )
                                    {
                                        Start = curDateIntervals[i].Begin.TimeOfDay.ToString(),
                                        End = curDateIntervals[i].End.TimeOfDay.ToString(),
                                        ToolTipText = "Первый период непрерывного управления автомобилем более 4-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, пункт 19)",
                                        ResourceName = "DisturbanceRectStyle"
                                    }
                                                );
                                    break;
                                }

                            }
                        }

                        // 3. Продолжительность ежедневной работы (смены)
                        // Время управления автомобилем в течение периода ежедневной работы (смены) не должно превышать 9 часов
                        foreach (var activityInterval1 in activityChangeInfoIntervals)
                        {
                            // The 9-hour check uses the unmerged intervals that lie wholly inside
                            // the current day.
                            if ((activityInterval1.Begin >= curDate.Date) && (activityInterval1.End <= curDate.Date.AddDays(1)))
                            {
                                if (activityInterval1.Activity == Activities.Driving)
                                {
                                    if ((activityInterval1.Begin.Date == curDate.Date) || (activityInterval1.End.Date == curDate.Date))
                                    {
                                        activitiesTimeSpanPerDay += (activityInterval1.End - activityInterval1.Begin);
                                        // Once the day's total passes 9 hours, that interval and
                                        // every later driving interval of the day are flagged.
                                        // Intervals of 4, 3 and 2.5 hours reach 9.5 hours at the
                                        // third, which is flagged.
                                        if (activitiesTimeSpanPerDay > TimeSpan.FromHours(9))
                                        {
                                            // перешагнули  9 часов - выдаем предупреждение
                                            intervals.Add(new CategoryIntervalServer(
                                                curDate
                                                )
                                            {
                                                Start = activityInterval1.Begin.TimeOfDay.ToString(),
                                                End = activityInterval1.End.TimeOfDay.ToString(),
                                                ToolTipText = "Время управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                                ResourceName = "DisturbanceRectStyle"
                                            }
                                                        );
                                        }
                                    }
                                }
                            }
                        }

                        // использутеся для определения позволяет ли дальнейшее продолжение управление транспортным средством непрерывно в течение более чем 2-х часов не нарушать регламент
                        bool firstOver2Hours = true;
                        // The day's first stretch longer than 2 hours is allowed and each later
                        // one is flagged. Stretches of 2.5, 1 and 3 hours flag only the 3-hour
                        // one.
                        foreach (var interval in curDateIntervals)
                        {
                            if ((interval.Begin >= curDate.Date) && (interval.End <= curDate.Date.AddDays(1)))
                            {
                                if ((interval.Activity == Activities.Driving) && ((interval.Begin.Date == curDate.Date) || (interval.End.Date == curDate.Date)))
                                {

                                    // время непрерывного управления более 2-х часов
                                    if ((interval.End - interval.Begin) > TimeSpan.FromHours(2))
                                    {
                                        if (firstOver2Hours)
                                            firstOver2Hours = false;
                                        else
                                            intervals.Add(new CategoryIntervalServer(
                                                curDate
                                                )
                                            {
                                                Start = interval.Begin.TimeOfDay.ToString(),
                                                End = interval.End.TimeOfDay.ToString(),
                                                ToolTipText = "Время непрерывного управления автомобилем более 2-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 19)",
                                                ResourceName = "DisturbanceRectStyle"
                                            }
                                                        );
                                    }
                                }
                            }
                        }

                        // 1. Продолжительность управления автомобилем за две недели подряд
                        // И Н Т Е Р В А Л    Н Е    Д О Л Ж Е Н    П Р Е В Ы Ш А Т Ь    9 0    Ч А С О В
                        // 2. Продолжительность управления автомобилем
                        // За 4 месяца подряд 
                        // операции не должно превышать 360 часов в промежутке между любыми двумя указанными календарными месяцами. //Данный пункт не проверяем – избыточная информация
                        TimeSpan twoWeeksDrivingTime = TimeSpan.Zero;
                        // The window covers the current date and the thirteen days before it,
                        // fourteen dates (two weeks) in all, and uses the unmerged driving intervals.
                        var currentActivityInterval = activityChangeInfoIntervals.Where(
                            ai => ((ai.Activity == Activities.Driving) &&
                                (ai.Begin.Date <= curDate.Date) && (ai.Begin.Date >= (curDate.Date).AddDays(-13))));
                        // The sum runs in chronological order over unmerged driving intervals;
                        // only intervals inside timeFrom..timeTo exist, so earlier days outside
                        // the range add nothing.
                        foreach (var activityInterval1 in currentActivityInterval)
                        {
                            // ищем 14-ти суточный промежуток, в котором время управления автомобилем непрерывно 
                            // больше 90 часов
                            twoWeeksDrivingTime += activityInterval1.End - activityInterval1.Begin;
                            // Past 90 hours only an interval starting on the current date is
                            // flagged; an earlier one that crosses the limit is passed over, and
                            // the first later interval on the current date is flagged, so each day
                            // gets at most one such flag.
                            if (twoWeeksDrivingTime > TimeSpan.FromHours(90))
                            {
                                if (activityInterval1.Begin.Date == curDate.Date)
                                {
                                    intervals.Add(new CategoryIntervalServer(
                                    curDate
                                    )
                                    {
                                        Start = activityInterval1.Begin.TimeOfDay.ToString(),
                                        End = activityInterval1.End.TimeOfDay.ToString(),
                                        ToolTipText = "Продолжительность управления автомобилем за две недели подряд более 90 часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 17)",
                                        ResourceName = "DisturbanceRectStyle"
                                    }
                                                );
                                    break;

                                }
                            }

                        }
                        // Moving a day also moves the fourteen-day window by one day.
                        curDate = curDate.AddDays(1);
                    }

                }

                // Weekly buckets start at firstDate and step by seven days, so each starts at
                // midnight of the chosen first day of the week.
                DateTime currentDate = firstDate;
                while (currentDate < lastDate)
                {
                    // A bucket covers its start inclusive up to seven days later exclusive; weeks
                    // without any daily record produce no item, even if they have flags.
                    var list = activityItems.Where(a => (a.Date >= currentDate) && (a.Date < currentDate.AddDays(7))).ToList();
                    if (list.Count > 0)
                    {
                        var activityItem = new ActivityItem(currentDate);
                        foreach (ActivityItem item in list)
                        {
                            activityItem.RestTime += item.RestTime;
                            activityItem.ReadyTime += item.ReadyTime;
                            activityItem.WorkTime += item.WorkTime;
                            activityItem.DrivingTime += item.DrivingTime;
                        }
                        // Counts flagged intervals of all four checks whose Date falls in the
                        // week, so one day can add several.
                        activityItem.DisturbancesCount = intervals.Count(d => (d.Date >= currentDate) && (d.Date < currentDate.AddDays(7)));

                        _activityItems.Add(activityItem);
                    }
                    currentDate = currentDate.AddDays(7);
                }
            }
            catch (Exception e)
            {
                // On any exception only the message is traced; weeks are added only in the last
                // loop, so a failure before it leaves ActivityItems empty.
                Trace.WriteLine(@"ShortCardReportForWeeks " + e);
            }
        }

        // идентификатор карты
        private int _cardId;

        /// <summary>
        /// Serialized card identifier; set by the constructor and settable afterwards.
        /// </summary>
        [DataMember]
        public int CardId
        {
            get { return _cardId; }
            set { _cardId = value; }
        }

        // время начала
        private DateTime _timeFrom;

        /// <summary>
        /// Serialized start of the requested range, as passed in and not aligned to a week.
        /// </summary>
        [DataMember]
        public DateTime TimeFrom
        {
            get { return _timeFrom; }
            set { _timeFrom = value; }
        }

        // время завершения
        private DateTime _timeTo;
        /// <summary>
        /// Serialized end of the requested range, as passed in and not widened to a whole week.
        /// </summary>
        [DataMember]
        public DateTime TimeTo
        {
            get { return _timeTo; }
            set { _timeTo = value; }
        }

        // активости в недельном разрезе
        private ObservableCollection<ActivityItem> _activityItems = new ObservableCollection<ActivityItem>();
        /// <summary>
        /// One item per week that has daily records, dated at the week's start, with summed times
        /// and the week's count of flagged intervals.
        /// </summary>
        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems
        {
            get { return _activityItems; }
            set { _activityItems = value; }
        }
    }
}
