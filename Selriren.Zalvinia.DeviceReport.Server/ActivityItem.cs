/*
 * Holds one date's serializable activity totals: four durations that start at zero, plus a
 * disturbance count.
 */
using System;
using System.Runtime.Serialization;

namespace Selriren.Zalvinia.DeviceReport.Server
{
	[DataContract]
	public class ActivityItem
	{
		[DataMember]
		public DateTime Date { get; set; }

		[DataMember]
		public TimeSpan RestTime { get; set; }

		[DataMember]
		public TimeSpan ReadyTime { get; set; }

		[DataMember]
		public TimeSpan WorkTime { get; set; }

		[DataMember]
		public TimeSpan DrivingTime { get; set; }

		[DataMember]
		public int DisturbancesCount { get; internal set; }

		public ActivityItem(DateTime date)
		{
			Date = date;

			RestTime = new TimeSpan();
			ReadyTime = new TimeSpan();
			WorkTime = new TimeSpan();
			DrivingTime = new TimeSpan();
		}
	}
}
