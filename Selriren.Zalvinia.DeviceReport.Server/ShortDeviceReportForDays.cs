/*
 * Builds a per-day summary of one device's recorded activity data over a time window, and does all
 * of it inside the constructor. Stored binary files that overlap the window are read from the
 * database and merged into one XML report. That report is then read twice. The first pass walks it
 * as an XmlDocument to build time-ordered activity intervals per slot and flag driving-time
 * limits. The second pass reads it as a deserialized Report to total rest, ready, work and driving
 * time; each total goes into ActivityItems with the number of flagged intervals for that day. Any
 * exception ends the build and is written to the trace output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using DeviceDatas = Selriren.Zalvinia.TachoDataService.DataModel.DeviceDatas;

namespace Selriren.Zalvinia.DeviceReport.Server
{
    /// <summary>
    /// Data contract that carries the window, the device and the per-day items. Only members marked
    /// DataMember are serialized, and the constructor fills all of them.
    /// </summary>
    [DataContract]
    public class ShortDeviceReportForDays
    {
        /// <summary>
        /// Initialized before the constructor body runs, so it is empty rather than null when the
        /// constructor returns early or catches an exception.
        /// </summary>
        [DataMember]
        public ObservableCollection<ActivityItem> ActivityItems { get; set; } = new ObservableCollection<ActivityItem>();

        /// <summary>
        /// All loading and computing happens on construction; there is no separate load call. The
        /// timeFrom and timeTo values bound both the database query and which entries become items.
        /// </summary>
        public ShortDeviceReportForDays(int deviceId, DateTime timeFrom, DateTime timeTo)
        {
            DeviceId = deviceId;
            TimeFrom = timeFrom;
            TimeTo = timeTo;

            // Every failure below ends in the catch at the bottom, including database errors, XML
            // parse errors, int.Parse errors and deserialization errors.
            try
            {
                using (var db = new TachoDataEntities())
                {

                    // Overlap test: a record is taken when it starts before the window ends and
                    // ends after it starts. A record touching the window only at an edge is
                    // skipped; for a window 08:00–18:00, a record 18:00–20:00 is excluded because
                    // its DateFrom is not before timeTo.
                    IQueryable<DeviceDatas> datas = from dd in db.DeviceDatas 
                        where dd.DeviceDeviceId == deviceId && dd.DateFrom < timeTo && dd.DateTo > timeFrom
                        select dd;

                    var dddFiles = new List<byte[]>();

                    foreach (DeviceDatas data in datas)
                    {
                        dddFiles.Add(data.Data);
                    }

                    // The merge also gets the window bounds. A null result means there is nothing
                    // to report, and ActivityItems stays empty.
                    string xmlData = DriverHelper.MergeDeviceDddFiles(dddFiles, timeFrom, timeTo);
                    if (xmlData == null)
                    {
                        return;
                    }

                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlData);

                    // Walks down from the top-level Report elements through VU and Activities to
                    // every Activity node, flattening all VUs into one list. Only direct children
                    // with exactly these names are followed.
                    List<XmlNode> listReports = xmlDoc.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "Report").ToList();
                    List<XmlNode> listVUs = (from listReport in listReports from XmlNode vuNode in listReport.ChildNodes where vuNode.Name == "VU" select vuNode).ToList();
                    List<XmlNode> listActivities = (from vuNode in listVUs from XmlNode activities in vuNode.ChildNodes where activities.Name == "Activities" select activities).ToList();
                    List<XmlNode> activityNodes = (from activitiesNode in listActivities from XmlNode childNode in activitiesNode.ChildNodes where childNode.Name == "Activity" select childNode).ToList();
                
                    // Keyed by absolute change time and slot, so a change with the same time and
                    // slot is kept once and the first one seen wins.
                    var activityChangeInfos = new Dictionary<TimeAndSlot, ActivityChangeInfo>();
                    foreach (XmlNode xmlNode in activityNodes)
                    {
                        // Holds the card insertion and withdrawal records of this Activity node;
                        // they are used to name the driver whose card covered a change time.
                        XmlNode vuCardIWData = xmlNode.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "VuCardIWData");
                        XmlElement vuActivityDailyData = xmlNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "VuActivityDailyData");
                        if (vuActivityDailyData != null)
                        {
                            XmlElement timeReal = xmlNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "TimeReal");
                            DateTime timeBegin;
                            // TimeReal is the base time of the daily record, and each change's
                            // Time is an offset from it. A record with no readable TimeReal is
                            // skipped whole.
                            if (timeReal == null ||
                                !DateTime.TryParseExact(timeReal.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out timeBegin))
                            {
                                continue;
                            }

                            foreach (var activityChangeInfo in vuActivityDailyData.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "ActivityChangeInfo"))
                            {
                                XmlElement time =
                                    activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Time");
                                XmlElement slot =
                                    activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Slot");
                                XmlElement activity =
                                    activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Activity");
                                XmlElement inserted =
                                    activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Inserted");
                                XmlElement crew =
                                    activityChangeInfo.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Crew");
                                TimeSpan ts;
                                // A change missing any of the five child elements, or with an
                                // unreadable Time offset, is skipped. Slot is not checked here, so
                                // a non-numeric Slot makes int.Parse below throw into the outer
                                // catch.
                                if (time == null || slot == null || activity == null || inserted == null || crew == null || !TimeSpan.TryParse(time.InnerText, out ts))
                                {
                                    continue;
                                }

                                // Example: a TimeReal at 00:00:00 and a Time of 07:30 give a
                                // change at 07:30 of that day.
                                DateTime timeTmp = timeBegin.Add(ts);

                                var timeAndSlot = new TimeAndSlot(timeTmp, int.Parse(slot.InnerText));

                                // On the first change at this time and slot, the driver is looked
                                // up and the change is stored. A later duplicate falls through to
                                // the zero-offset case below.
                                if (!activityChangeInfos.ContainsKey(timeAndSlot))
                                {
                                    // Stays empty when no card record covers the change time or
                                    // none carries both name parts.
                                    string driverName = string.Empty;
                                    // Ищем карту
                                    if (vuCardIWData != null)

                                    {
                                        // The first card record that passes sets the name, as
                                        // surname then first names, each trimmed. A record passes
                                        // when its insertion-to-withdrawal range includes the
                                        // change time at both ends and it has both surname and
                                        // first names. Records with missing or unreadable times
                                        // are passed over.
                                        foreach (XmlNode card in vuCardIWData.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "VuCardIWRecord"))
                                        {
                                            XmlNode cardInsertionTime = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardInsertionTime");
                                            XmlNode cardWithdrawalTime = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardWithdrawalTime");
                                            DateTime dateBegin;
                                            DateTime dateEnd;
                                            if (cardWithdrawalTime == null || cardInsertionTime == null ||
                                                !DateTime.TryParseExact(cardInsertionTime.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateBegin) ||
                                                !DateTime.TryParseExact(cardWithdrawalTime.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateEnd)
                                                || !(timeTmp >= dateBegin) || !(timeTmp <= dateEnd))
                                            {
                                                continue;
                                            }
                                            XmlNode driverCardHolderIdentification = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                            if (driverCardHolderIdentification != null)
                                            {
                                                XmlNode driverSurname = driverCardHolderIdentification.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderSurname");
                                                XmlNode driverFirstName = driverCardHolderIdentification.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderFirstNames");
                                                if (driverFirstName != null && driverSurname != null)
                                                {
                                                    driverName = $"{driverSurname.InnerText.Trim()} {driverFirstName.InnerText.Trim()}";
                                                    break;
                                                }
                                            }
                                            
                                        }
                                    }
                                    activityChangeInfos.Add(timeAndSlot, new ActivityChangeInfo(slot, activity, inserted, crew, driverName));
                                    continue;
                                }
                                // A duplicate at offset zero is kept by moving it to one second
                                // before the midnight that ends its daily record. Example: a
                                // TimeReal of 00:00:00 and a Time of 00:00 collide, so the entry
                                // is re-keyed at 23:59:59 of the same day. Duplicates with any
                                // other offset are dropped.
                                if (ts == TimeSpan.Zero)
                                {
                                    timeTmp = timeBegin.Add(ts);
                                    timeTmp = timeTmp.AddDays(1);
                                    timeTmp = timeTmp.AddSeconds(-1);
                                    // Same card lookup as above, but matched against the shifted
                                    // time.
                                    string driverName = string.Empty;
                                    // Ищем карту
                                    if (vuCardIWData != null)

                                    {
                                        foreach (XmlNode card in vuCardIWData.ChildNodes.OfType<XmlNode>().Where(x => x.Name == "VuCardIWRecord"))
                                        {
                                            XmlNode cardInsertionTime = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardInsertionTime");
                                            XmlNode cardWithdrawalTime = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "cardWithdrawalTime");
                                            DateTime dateBegin;
                                            DateTime dateEnd;
                                            if (cardWithdrawalTime == null || cardInsertionTime == null ||
                                                !DateTime.TryParseExact(cardInsertionTime.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateBegin) ||
                                                !DateTime.TryParseExact(cardWithdrawalTime.InnerText, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateEnd)
                                                || !(timeTmp >= dateBegin) || !(timeTmp <= dateEnd))
                                            {
                                                continue;
                                            }
                                            XmlNode driverCardHolderIdentification = card.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "CardHolderName");
                                            if (driverCardHolderIdentification != null)
                                            {
                                                XmlNode driverSurname = driverCardHolderIdentification.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderSurname");
                                                XmlNode driverFirstName = driverCardHolderIdentification.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == "holderFirstNames");
                                                if (driverFirstName != null && driverSurname != null)
                                                {
                                                    driverName = $"{driverSurname.InnerText.Trim()} {driverFirstName.InnerText.Trim()}";
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    timeAndSlot = new TimeAndSlot(timeTmp, int.Parse(slot.InnerText));
                                    // If a change is already stored at 23:59:59 for this slot, the
                                    // earlier entry is kept.
                                    if (!activityChangeInfos.ContainsKey(timeAndSlot))
                                    {
                                        activityChangeInfos.Add(timeAndSlot, new ActivityChangeInfo(slot, activity, inserted, crew, driverName));
                                    }
                                }
                            }
                        }
                    }

                    var activityIntervals = new List<ActivityInterval>();
                    // The entries in order of slot, then time.
                    var entries = activityChangeInfos.OrderBy(a => a.Value.Slot).ThenBy(a => a.Key.Time).ToArray();
                    ActivityChangeInfo[] infos = entries.Select(a => a.Value).ToArray();
                    TimeAndSlot[] keys = entries.Select(a => a.Key).ToArray();
                    // Each entry becomes an interval running from its own time to the time of the
                    // next entry of its slot. Index i matches in both arrays. The last entry of a
                    // slot runs to the midnight after it. With no entry the list stays empty.
                    for (int i = 0; i < keys.Length; i++)
                    {
                        // Example for one slot with changes at 06:00, 10:00 and 15:00: the
                        // intervals are 06:00–10:00, 10:00–15:00 and 15:00–midnight. Checking
                        // infos[i + 1].Slot keeps the next slot's first entry from closing this
                        // slot's last one.
                        activityIntervals.Add(
                            new ActivityInterval(
                                infos[i].Slot,
                                infos[i].Activity,
                                infos[i].Inserted,
                                infos[i].Crew,
                                keys[i].Time, i < keys.Length - 1 && infos[i + 1].Slot == infos[i].Slot ? keys[i + 1].Time : keys[i].Time.Date.AddDays(1), infos[i].Tag));
                    }

                    // Collects flagged intervals. Each has its day, a start and end as time-of-day
                    // strings, a tooltip and a style resource name.
                    var disturbances = new CategoryIntervalCollectionServer();
                    // Нарушение выполнения водителем перерывов в соответствии с частью 11 статьи 20 Федерального закона
                    // время непрерывного управления автомобилем не должно превышать 4 часов.
                    // Время ежедневной работы (смены) не должно превышать 9 часов.

                    for (DateTime currDateTime = TimeFrom.Date; currDateTime < TimeTo; currDateTime = currDateTime.AddDays(1))
                    {
                        // Both running totals restart for each day. Days run from the date of
                        // TimeFrom while they are before TimeTo, so a TimeTo exactly at midnight
                        // does not add that day.
                        TimeSpan timeSpanWork = TimeSpan.Zero;
                        TimeSpan timeSpanCoDriverWork = TimeSpan.Zero;
                        foreach (var activityInterval in activityIntervals)

                        {
                            // Continuous-driving check, applied to both slots. A single driving
                            // interval strictly longer than 4 hours is flagged on the day it
                            // begins. Example: 08:00–12:30 is flagged, 08:00–12:00 is not. An
                            // interval that runs to midnight shows its End as 00:00:00.
                            if (activityInterval.Activity == Activities.Driving && activityInterval.End - activityInterval.Begin > TimeSpan.FromHours(4))
                            {
                                DateTime dt = activityInterval.Begin;
                                if (dt.Date == currDateTime.Date)
                                {
                                    disturbances.Add(new CategoryIntervalServer(currDateTime)
                                    {
                                        Start = activityInterval.Begin.TimeOfDay.ToString(),
                                        End = activityInterval.End.TimeOfDay.ToString(),
                                        ToolTipText = "Время непрерывного управления автомобилем более 4-х часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                        ResourceName = "DisturbanceRectStyle"
                                    }
                                    );
                                }

                            }

                            // Running daily driving total for slot 0, counted on the day each
                            // interval begins. Intervals are time-ordered within a slot, so once
                            // the total passes 9 hours, that interval and every later driving
                            // interval of slot 0 that day are flagged. Example: drives of 4 h, 3 h
                            // and 2.5 h sum to 4, 7 and 9.5 hours, so only the third is flagged.
                            if (activityInterval.Activity == Activities.Driving)
                            {
                                DateTime dt = activityInterval.Begin;
                                if ((dt.Date == currDateTime.Date) && (activityInterval.Slot == 0))

                                {
                                    timeSpanWork += activityInterval.End - activityInterval.Begin;
                                    if (timeSpanWork > TimeSpan.FromHours(9))
                                    {
                                        disturbances.Add(new CategoryIntervalServer(currDateTime)
                                        {
                                            Start = activityInterval.Begin.TimeOfDay.ToString(),
                                            End = activityInterval.End.TimeOfDay.ToString(),
                                            ToolTipText = "Водитель 1:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                            ResourceName = "DisturbanceRectStyle"
                                        }
                                        );
                                    }
                                }
                            }

                            // Same running total for slot 1, kept separate from slot 0.
                            if (activityInterval.Activity == Activities.Driving)
                            {
                                DateTime dt = activityInterval.Begin;
                                if ((dt.Date == currDateTime.Date) && (activityInterval.Slot == 1))
                                {
                                    timeSpanCoDriverWork += activityInterval.End - activityInterval.Begin;
                                    if (timeSpanCoDriverWork > TimeSpan.FromHours(9))
                                    {
                                        disturbances.Add(new CategoryIntervalServer(currDateTime)
                                        {
                                            Start = activityInterval.Begin.TimeOfDay.ToString(),
                                            End = activityInterval.End.TimeOfDay.ToString(),
                                            ToolTipText = "Водитель 2:\r\nВремя управления автомобилем в течение периода ежедневной работы (смены) более 9-ти часов \r\n(Приказ Минтранса России от 24.12.2013 № 15)",
                                            ResourceName = "DisturbanceRectStyle"
                                        }
                                        );
                                    }
                                }
                            }


                        }
                    }

                    // Second pass over the same merged XML, this time through the Report classes.
                    // A null result leaves ActivityItems empty, since nothing has been added yet.
                    var serializer = new XmlSerializer(typeof(ReportClasses.Report));
                    var stringReader = new StringReader(xmlData);
                    var rep = serializer.Deserialize(stringReader) as ReportClasses.Report;
                    stringReader.Close();
                    if (rep == null)
                    {
                        return;
                    }

                    // Этапы работы: 1.Вождение 2.Другая работа 3.Доступность 4.Перерывы
                    foreach (ReportVUActivitiesActivity activity in rep.VU.SelectMany(reportVu => reportVu.Activities))
                    {
                        // Activity entries with no daily data give no item.
                        if (activity == null || activity.VuActivityDailyData == null)
                        {
                            continue;
                        }
                        DateTime date;
                        // Parsed without AdjustToUniversal, unlike the first pass. The window test
                        // is inclusive at both ends, so a TimeReal equal to timeFrom or timeTo
                        // still yields an item.
                        if (!DateTime.TryParseExact(activity.TimeReal, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            continue;
                        }
                        if (date < timeFrom || date > timeTo)
                        {
                            continue;
                        }
                        // One item per Activity entry in the window. Its totals cover every daily
                        // data block it holds, across both slots.
                        var activityItem = new ActivityItem(date);
                        foreach (ReportVUActivitiesActivityVuActivityDailyData data in activity.VuActivityDailyData)
                        {
                            // The last change of a day runs to midnight. A day without changes
                            // adds nothing.
                            for (int i = 0; i < (data.ActivityChangeInfo?.Length ?? 0); i++)
                            {
                                // An unreadable activity, slot or time skips just this change. The
                                // slot is only validated, so both slots add to the same totals.
                                ReportVUActivitiesActivityVuActivityDailyDataActivityChangeInfo info = data.ActivityChangeInfo[i];
                                int activityId;
                                int slot;
                                TimeSpan timeBegin;
                                if (!int.TryParse(info.Activity, out activityId) || !int.TryParse(info.Slot, out slot) || !TimeSpan.TryParse(info.Time, out timeBegin))
                                {
                                    continue;
                                }
                                // Each change lasts until the next change's time, or for the last
                                // change until midnight (one day). If the next change's time is
                                // unreadable, this change is skipped.
                                TimeSpan timeEnd = TimeSpan.FromDays(1);
                                if (i < data.ActivityChangeInfo.Length - 1 && !TimeSpan.TryParse(data.ActivityChangeInfo[i + 1].Time, out timeEnd))
                                {
                                    continue;
                                }
                                // After the first change, a next time of 00:00:00 is read as the
                                // midnight that ends the day; for the first change it stays zero.
                                // Example: with changes at 00:00, 22:00 and 00:00, the 22:00
                                // change lasts 2 hours.
                                if (i != 0 && timeEnd == TimeSpan.Zero)
                                {
                                    timeEnd = TimeSpan.FromDays(1);
                                }
                                // Example: changes at 00:00 rest, 08:00 driving and 12:00 work add
                                // 8 h rest, 4 h driving and 12 h work. Activity ids outside these
                                // four cases add nothing.
                                switch (activityId)
                                {
                                    case (int)Activities.Rest:
                                        activityItem.RestTime += (timeEnd - timeBegin);
                                        break;
                                    case (int)Activities.Ready:
                                        activityItem.ReadyTime += (timeEnd - timeBegin);
                                        break;
                                    case (int)Activities.Work:
                                        activityItem.WorkTime += (timeEnd - timeBegin);
                                        break;
                                    case (int)Activities.Driving:
                                        activityItem.DrivingTime += (timeEnd - timeBegin);
                                        break;
                                }
                            }
                        }

                        // Counts flagged intervals whose Date falls in the 24 hours starting at
                        // this entry's TimeReal. When TimeReal is at midnight, that is exactly its
                        // day.
                        activityItem.DisturbancesCount = disturbances.Count(d => d.Date >= date && d.Date < date.AddDays(1));

                        // Items keep the order in which the report lists VUs and their activities;
                        // they are not sorted.
                        ActivityItems.Add(activityItem);
                    }
                }

            }
            catch (Exception ex)
            { 
                // Only the exception text reaches the trace. The constructor still returns
                // normally, and ActivityItems may be partial or empty.
                System.Diagnostics.Trace.WriteLine("ShortDeviceReportForDays " + ex);
            }
        }

        /// <summary>
        /// Set from the constructor argument before any query runs.
        /// </summary>
        [DataMember]
        public int DeviceId { get; set; }

        /// <summary>
        /// TimeFrom's date is where the day loop for flagged intervals starts.
        /// </summary>
        [DataMember]
        public DateTime TimeFrom { get; set; }

        /// <summary>
        /// Upper bound of the window. The day loop stops before it, and Activity entries with a
        /// TimeReal after it get no item.
        /// </summary>
        [DataMember]
        public DateTime TimeTo { get; set; }
    }
}
