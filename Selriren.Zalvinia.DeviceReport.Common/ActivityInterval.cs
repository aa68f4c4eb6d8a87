/*
 * Holds one activity span between begin and end, alongside the slot, activity, inserted, crew and
 * tag values an ActivityChangeInfo carries; every value is set once in the constructor.
 */
using System;

namespace Selriren.Zalvinia.DeviceReport.Common
{
	public class ActivityInterval {
		public ActivityInterval(int slot, Activities activity, int inserted, int crew, DateTime begin, DateTime end,
			string tag) {
			Tag = tag;
			Slot = slot;
			Activity = activity;
			Inserted = inserted;
			Crew = crew;
			Begin = begin;
			End = end;
		}

		public string Tag { get; }

		public int Slot { get; }

		public Activities Activity { get; }

		public int Inserted { get; }

		public int Crew { get; }

		public DateTime Begin { get; }

		public DateTime End { get; }
	}
}
