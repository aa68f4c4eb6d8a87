/*
 * Builds a per-day summary of one driver card's activity over a time range and flags driving-time
 * breaches for each day. The constructor does all the work: it fetches the card report XML once
 * and reads its activity changes into a time-ordered list. Those changes become per-day intervals
 * and merged driving stretches, and four breach checks run day by day, each breach recorded
 * through AddDisturbance. The same XML is then deserialized through XmlSerializer to total rest,
 * ready, work and driving time per daily record, and each day's breach count is attached. Results
 * are exposed through data-contract properties; an exception is only traced and leaves whatever
 * items were already added.
 */
namespace Selriren.Zalvinia.CardReport.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    using Selriren.Zalvinia.CardReport.Common;
    using Selriren.Zalvinia.CardReport.Server.ReportClasses;
    using Selriren.Zalvinia.DeviceReport.Server;
    using Selriren.Zalvinia.TachoDataService.DataModel;

    using Report = Selriren.Zalvinia.CardReport.Server.ReportClasses.Report;

    [DataContract]
    public class ShortCardReportForDays
    {
        /// <summary>
        /// Resource name given to every breach interval that AddDisturbance creates.
        /// </summary>
        private const string DisturbanceResourceName = "DisturbanceRectStyle";

        /// <summary>
        /// Tooltip texts, one per breach kind, attached to the intervals the daily checks add.
        /// </summary>
        private const string ContinuousDrivingOver4HoursToolTip = "Первый период непрерывного управления автомобилем более 4-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, пункт 19)";

        private const string DailyDrivingOver9HoursToolTip = "Время управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15)";

        private const string ContinuousDrivingOver2HoursToolTip = "Время непрерывного управления автомобилем более 2-х часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 19)";

        private const string TwoWeeksDrivingOver90HoursToolTip = "Продолжительность управления автомобилем за две недели подряд более 90 часов \r\n\r\n(Приказ Минтранса России от 24.12.2013 № 15, Пункт 17)";

        private int _cardId;

        private DateTime _timeFrom;

        private DateTime _timeTo;

        /// <summary>
        /// Filled only by the constructor's second pass, one item per in-range daily record; it
        /// stays empty if the deserialized report is null or an exception is thrown before any item
        /// is added.
        /// </summary>
        private ObservableCollection<ActivityItem> _activityItems = new ObservableCollection<ActivityItem>();

        public ShortCardReportForDays(int cardId, DateTime timeFrom, DateTime timeTo)
        {
            _cardId = cardId;
            _timeFrom = timeFrom;
            _timeTo = timeTo;
            // Everything below runs inside one try, so a failure anywhere only reaches the trace
            // in the catch, and the caller gets an object with the range set and possibly partial
            // ActivityItems instead of an exception.
            try {
            var disturbances = new CategoryIntervalCollectionServer();
            // An entity context is opened for the duration of the work and disposed at the end;
            // nothing here references it directly.
            using (new TachoDataEntities()) {
                // XmlData of this report is read twice below, once as a DOM for the breach checks
                // and once through XmlSerializer for the daily totals.
                var cardDataReport = new CardDataReport(cardId, timeFrom, timeTo, false);

                var xmlDocument = new XmlDocument();
                // With a null resolver, LoadXml does not fetch external DTDs or entities
                // referenced by the XML.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(cardDataReport.XmlData);
                // Walks Report, Card, Driver_Activity_Data, CardDriverActivity and
                // ActivityDailyRecord by element name, keeping only matching children at each
                // level, so records from all cards and activity blocks end up in one flat list.
                var dailyRecords = xmlDocument.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "Report").ToList()
                    .SelectMany(listReport => listReport.ChildNodes.Cast<XmlNode>(), (listReport, listCard) => new { listReport, listCard })
                    .Where(a => a.listCard.Name == "Card").Select(a => a.listCard).ToList().SelectMany(
                        xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(),
                        (xmlNode, driverActivity) => new { xmlNode, driverActivity }).Where(
                            a => a.driverActivity.Name == "Driver_Activity_Data").Select(a => a.driverActivity).ToList().SelectMany(
                                xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(),
                                (xmlNode, childNode) => new { xmlNode, childNode }).Where(
                                    a => a.childNode.Name == "CardDriverActivity").Select(a => a.childNode).ToList().SelectMany(
                                        xmlNode => xmlNode.ChildNodes.Cast<XmlNode>(),
                                        (xmlNode, childNode) => new { xmlNode, childNode }).Where(
                                            a => a.childNode.Name == "ActivityDailyRecord").Select(a => a.childNode).ToList();

                // Keyed by absolute change time, so iterating it yields changes in chronological
                // order across all days; when two changes fall on the same instant the first one
                // read is kept and later ones are dropped.
                var events = new SortedList<DateTime, ActivityChangeInfo>();
                foreach (var xmlNode in dailyRecords)
                {
                    var e = xmlNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "activityRecordDate");
                    if (e != null)
                    {
                        DateTime date;
                        // A date that fails this exact pattern skips the whole record. The range
                        // test is inclusive at both ends and compares the record date against the
                        // raw bounds, so a record dated at midnight is excluded when _timeFrom has
                        // a later time of day on that date.
                        if (DateTime.TryParseExact(e.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                        {
                            // дата внутря нужного диапазона?
                            if (!(date < _timeFrom || date > _timeTo))
                            {
                                // перебираем подразделы
                                foreach (var subsection in xmlNode.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "activityChangeInfo"))
                                {
                                    // извлекаем параметры
                                    var time = subsection.ChildNodes.OfType<XmlElement>().FirstOrDefault(e1 => e1.Name == "Time");
                                    var slot = subsection.ChildNodes.OfType<XmlElement>().FirstOrDefault(e1 => e1.Name == "Slot");
                                    var activity = subsection.ChildNodes.OfType<XmlElement>().FirstOrDefault(e1 => e1.Name == "Activity");
                                    var inserted = subsection.ChildNodes.OfType<XmlElement>().FirstOrDefault(e1 => e1.Name == "Inserted");
                                    var crew = subsection.ChildNodes.OfType<XmlElement>().FirstOrDefault(e1 => e1.Name == "Crew");

                                    TimeSpan t;
                                    // A change is used only if all five child elements exist and
                                    // Time parses as a TimeSpan; its absolute time is the record
                                    // date plus that offset, e.g. a record at midnight with Time
                                    // 06:30:00 gives 06:30 on that day.
                                    if (time != null && slot != null && activity != null && inserted != null && crew != null
                                        && TimeSpan.TryParse(time.InnerText, out t))
                                    {
                                        var changeTime = date.Add(t);
                                        if (!events.ContainsKey(changeTime))
                                        {
                                            events.Add(changeTime, new ActivityChangeInfo(slot, activity, inserted, crew, string.Empty));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var activityIntervals = new List<ActivityInterval>();
                var dateFrom = _timeFrom.Date;
                // Builds intervals one calendar day at a time: each change lasts until the next
                // change on the same day and the day's last change is closed at 23:59:59, so no
                // interval crosses midnight. Example: changes at 00:00 rest, 07:00 driving and
                // 11:00 rest give 00:00–07:00, 07:00–11:00 and 11:00–23:59:59.
                while (dateFrom < _timeTo)
                {
                    // Only changes dated on this day are taken; a day with none contributes no
                    // intervals.
                    var key_values = new SortedList<DateTime, ActivityChangeInfo>(events.Where(a => a.Key.Date == dateFrom.Date).ToDictionary(a => a.Key, pair => pair.Value));

                    for (var i = 0; i < key_values.Count; i++)
                    {
                        if (i < key_values.Count - 1)
                        {
                            activityIntervals.Add(new ActivityInterval(key_values.Values[i].Slot, key_values.Values[i].Activity, key_values.Values[i].Inserted, key_values.Values[i].Crew, key_values.Keys[i], key_values.Keys[i + 1], key_values.Values[i].Tag));
                        }
                        else
                        {
                            activityIntervals.Add(new ActivityInterval(key_values.Values[i].Slot, key_values.Values[i].Activity, key_values.Values[i].Inserted, key_values.Values[i].Crew, key_values.Keys[i], key_values.Keys[i].Date.AddDays(1).AddSeconds(-1), key_values.Values[i].Tag));
                        }
                    }

                    dateFrom = dateFrom.AddDays(1);
                }

                // Merges consecutive driving intervals into stretches: an interval starting less
                // than 15 minutes after the current stretch ends, on the same date, extends it,
                // otherwise it starts a new stretch. E.g. 08:00–09:00 and 09:10–10:30 become one
                // stretch 08:00–10:30. New objects are made, so extending End leaves
                // activityIntervals unchanged.
                var drivingStretches = new List<ActivityInterval>();
                var drivingIntervals = activityIntervals.Where(activityInterval => activityInterval.Activity == Activities.Driving);
                foreach (var activityInterval in drivingIntervals)
                {
                    if (drivingStretches.Count == 0)
                    {
                        drivingStretches.Add(new ActivityInterval(activityInterval.Slot, activityInterval.Activity, activityInterval.Inserted, activityInterval.Crew, activityInterval.Begin, activityInterval.End, activityInterval.Tag));
                    }
                    else
                    {
                        // A negative difference, from an interval that begins before the stretch
                        // ends, also counts as under 15 minutes and merges.
                        if (activityInterval.Begin - drivingStretches.Last().End < TimeSpan.FromMinutes(15) && activityInterval.Begin.Date == drivingStretches.Last().End.Date)
                        {
                            drivingStretches.Last().End = activityInterval.End;
                        }
                        else
                        {
                            drivingStretches.Add(new ActivityInterval(activityInterval.Slot, activityInterval.Activity, activityInterval.Inserted, activityInterval.Crew, activityInterval.Begin, activityInterval.End, activityInterval.Tag));
                        }
                    }
                }

                // Checks each day of the period for breaches. Each breach is added to disturbances
                // under that day's date.
                var checkedDay = _timeFrom.Date;
                while (checkedDay < _timeTo)
                {
                    var beginTime = checkedDay;
                    var dailyDrivingTime = TimeSpan.Zero;
                    var continuousDrivingTime = TimeSpan.Zero;

                    // Stretches touching this day; since intervals never cross midnight and
                    // merging requires the same date, these lie within the day, in time order.
                    var dayStretches = drivingStretches.Where(ai => ai.Activity == Activities.Driving && (ai.Begin.Date == beginTime.Date || ai.End.Date == beginTime.Date)).ToArray();

                    // Continuous-driving check: a first stretch over 4 hours is flagged at once.
                    // Otherwise durations are added up, and the loop stops as soon as the next
                    // stretch starts more than 15 minutes after the current one's start; a running
                    // total over 4 hours is flagged, and at most one such breach is added per day.
                    for (var index = 0; index < dayStretches.Length; index++)
                    {
                        var ai = dayStretches[index];
                        if (
                            ai.Begin >= beginTime.Date &&
                            ai.End <= beginTime.Date.AddDays(1))
                        {
                            // нарушение если УА более 4 часов
                            if (ai.End - ai.Begin > TimeSpan.FromHours(4) && index == 0)
                            {
                                this.AddDisturbance(disturbances, beginTime, dayStretches[index].Begin.Date < beginTime.Date ? beginTime.Date.TimeOfDay.ToString() : dayStretches[index].Begin.TimeOfDay.ToString(), dayStretches[index].End.TimeOfDay.ToString(), ContinuousDrivingOver4HoursToolTip);
                                break;
                            }

                            continuousDrivingTime += ai.End - ai.Begin;

                            if (index < dayStretches.Length - 1)
                            {
                                // если перерыв составил 15 минут                    
                                if (dayStretches[index + 1].Begin - dayStretches[index].Begin > TimeSpan.FromMinutes(15))
                                {
                                    break;
                                }
                            }

                            // управления более 4 часов
                            if (continuousDrivingTime > TimeSpan.FromHours(4))
                            {
                                this.AddDisturbance(disturbances, beginTime, dayStretches[index].Begin.TimeOfDay.ToString(), dayStretches[index].End.TimeOfDay.ToString(), ContinuousDrivingOver4HoursToolTip);
                                break;
                            }
                        }
                    }

                    // Daily-driving check over the unmerged intervals: driving time on the day is
                    // summed in order, and once the total passes 9 hours every further driving
                    // interval of that day is flagged. Example: 5 h, 3 h and 2 h give totals of 5,
                    // 8 and 10 hours, so only the 2-hour interval is flagged.
                    foreach (var ai in activityIntervals)
                    {
                        if (
                            ai.Begin >= beginTime.Date &&
                            ai.End <= beginTime.Date.AddDays(1))
                        {
                            if (ai.Activity == Activities.Driving)
                            {
                                if (!(ai.Begin.Date != beginTime.Date && ai.End.Date != beginTime.Date))
                                {
                                    dailyDrivingTime += ai.End - ai.Begin;

                                    if (dailyDrivingTime > TimeSpan.FromHours(9))
                                    {
                                        this.AddDisturbance(disturbances, beginTime, ai.Begin.TimeOfDay.ToString(), ai.End.TimeOfDay.ToString(), DailyDrivingOver9HoursToolTip);
                                    }
                                }
                            }
                        }
                    }

                    // Over-2-hours check: the first stretch on the day longer than 2 hours is
                    // allowed and each later one is flagged. Example: stretches of 2.5 h and 3 h
                    // flag only the 3-hour one.
                    var firstOver2Hours = true;
                    foreach (var ai in dayStretches)
                    {
                        if (
                            ai.Begin >=
                            beginTime.Date &&
                            ai.End <= beginTime.Date.AddDays(1))
                        {
                            if (ai.Activity == Activities.Driving)
                            {
                                if (ai.End - ai.Begin > TimeSpan.FromHours(2))
                                {
                                    if (!(ai.Begin.Date != beginTime.Date && ai.End.Date != beginTime.Date))
                                    {
                                        if (firstOver2Hours)
                                        {
                                            firstOver2Hours = false;
                                        }
                                        else
                                        {
                                            this.AddDisturbance(disturbances, beginTime, ai.Begin.TimeOfDay.ToString(), ai.End.TimeOfDay.ToString(), ContinuousDrivingOver2HoursToolTip);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    var twoWeeksDrivingTime = TimeSpan.Zero;

                    // The window covers driving that begins from 13 days before the checked day up
                    // to and including that day, which is 14 calendar dates (two weeks). Intervals
                    // are summed in the order of activityIntervals.
                    foreach (var ai in activityIntervals.Where(ai => ai.Activity == Activities.Driving && ai.Begin.Date <= beginTime.Date && ai.Begin.Date >= beginTime.Date.AddDays(-13)))
                    {
                        twoWeeksDrivingTime += ai.End - ai.Begin;

                        // Because events were limited to the report range, days before _timeFrom
                        // add nothing to this sum. If the limit is crossed on an earlier day,
                        // summing goes on until an interval beginning on the checked day is
                        // reached; that interval is flagged and the loop ends, so at most one such
                        // breach is added per day.
                        if (twoWeeksDrivingTime > TimeSpan.FromHours(90))
                        {
                            if (ai.Begin.Date == beginTime.Date)
                            {
                                this.AddDisturbance(disturbances, beginTime, ai.Begin.TimeOfDay.ToString(), ai.End.TimeOfDay.ToString(), TwoWeeksDrivingOver90HoursToolTip);
                                break;
                            }
                        }
                    }

                    checkedDay = checkedDay.AddDays(1);
                }

                // Second pass over the same XML, deserialized into the Report classes; a null
                // result returns with ActivityItems empty and the breaches found above discarded.
                var serializer = new XmlSerializer(typeof(Report));
                var sr = new StringReader(cardDataReport.XmlData);
                var report = serializer.Deserialize(sr) as Report;
                sr.Close();
                if (report == null)
                {
                    return;
                }

                // Flattens the cards that have activity data into their daily records; cards whose
                // Driver_Activity_Data is null are skipped.
                foreach (var dailyRecord in report.Card.Where(a => a.Driver_Activity_Data != null).SelectMany(a => a.Driver_Activity_Data).SelectMany(driverActivityData => driverActivityData))
                {
                    DateTime date;
                    // Unlike the first pass, the date is parsed with DateTimeStyles.None and
                    // filtered against the constructor arguments, which hold the same values as
                    // the fields.
                    if (!DateTime.TryParseExact(dailyRecord.activityRecordDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        continue;
                    }

                    if (date < timeFrom || date > timeTo)
                    {
                        continue;
                    }

                    var activityItem = new ActivityItem(date);

                    // Each change lasts until the next change's Time; a next Time of 00:00 after
                    // the first change is taken as 24:00, and the last change runs to 24:00.
                    // Example: rest at 00:00, driving at 06:00 and rest at 10:30 give rest 6 h +
                    // 13.5 h = 19.5 h and driving 4.5 h. A change whose Activity, Slot or Time
                    // fails to parse, or whose next Time fails to parse, is skipped and its span
                    // is not counted.
                    for (var i = 0; i < (dailyRecord.activityChangeInfo?.Length ?? 0); i++)
                    {
                        if (i < dailyRecord.activityChangeInfo.Length - 1)
                        {
                            var r = dailyRecord.activityChangeInfo[i];
                            int activity, slot;
                            TimeSpan time;
                            if (!int.TryParse(r.Activity, out activity) || !int.TryParse(r.Slot, out slot) || !TimeSpan.TryParse(r.Time, out time))
                            {
                                continue;
                            }

                            r = dailyRecord.activityChangeInfo[i + 1];
                            TimeSpan time1;
                            if (!TimeSpan.TryParse(r.Time, out time1))
                            {
                                continue;
                            }

                            if (i != 0 && time1 == TimeSpan.Zero)
                            {
                                time1 = TimeSpan.FromDays(1);
                            }

                            // Activity codes other than the four handled values add to no total.
                            switch (activity)
                            {
                                case (int)Activities.Rest:
                                    activityItem.RestTime += time1 - time;
                                    break;
                                case (int)Activities.Ready:
                                    activityItem.ReadyTime += time1 - time;
                                    break;
                                case (int)Activities.Work:
                                    activityItem.WorkTime += time1 - time;
                                    break;
                                case (int)Activities.Driving:
                                    activityItem.DrivingTime += time1 - time;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            var r = dailyRecord.activityChangeInfo[i];
                            int activity, slot;
                            TimeSpan time;
                            if (!int.TryParse(r.Activity, out activity) || !int.TryParse(r.Slot, out slot) || !TimeSpan.TryParse(r.Time, out time))
                            {
                                continue;
                            }

                            var time1 = TimeSpan.FromDays(1);
                            switch (activity)
                            {
                                case (int)Activities.Rest:
                                    activityItem.RestTime += time1 - time;
                                    break;
                                case (int)Activities.Ready:
                                    activityItem.ReadyTime += time1 - time;
                                    break;
                                case (int)Activities.Work:
                                    activityItem.WorkTime += time1 - time;
                                    break;
                                case (int)Activities.Driving:
                                    activityItem.DrivingTime += time1 - time;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // Counts the breaches whose Date lies in this record's day, from date
                    // inclusive to date plus one day exclusive.
                    activityItem.DisturbancesCount = disturbances.Count(d => d.Date >= date && d.Date < date.AddDays(1));

                    _activityItems.Add(activityItem);
                }
            }
            }
            catch (Exception exc)
            {
                // The exception is written to the trace with the class name as prefix and not
                // rethrown.
                System.Diagnostics.Trace.WriteLine("ShortCardReportForDays " + exc);
            }
        }

        /// <summary>
        /// Data-contract properties: each getter and setter reads or writes its backing field
        /// directly, with no checks.
        /// </summary>
        [DataMember]
        public int CardId
        {
            get
            {
                return _cardId;
            }

            set
            {
                _cardId = value;
            }
        }

        [DataMember]
        public DateTime TimeFrom
        {
            get
            {
                return _timeFrom;
            }

            set
            {
                _timeFrom = value;
            }
        }

        [DataMember]
        public DateTime TimeTo
        {
            get
            {
                return _timeTo;
            }

            set
            {
                _timeTo = value;
            }
        }

        /// <summary>
        /// Setting this replaces the whole collection, dropping the items the constructor built.
        /// </summary>
        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems
        {
            get
            {
                return _activityItems;
            }

            set
            {
                _activityItems = value;
            }
        }

        /// <summary>
        /// Creates one breach interval for the given day, with start and end as time-of-day strings
        /// from TimeSpan.ToString, the tooltip text and the shared resource name, and adds it to
        /// categories.
        /// </summary>
        private void AddDisturbance(CategoryIntervalCollectionServer categories, DateTime date, string start, string end, string toolTipText)
        {
            var interval = new CategoryIntervalServer(date);
            interval.Start = start;
            interval.End = end;
            interval.ToolTipText = toolTipText;
            interval.ResourceName = DisturbanceResourceName;
            categories.Add(interval);
        }
    }
}
