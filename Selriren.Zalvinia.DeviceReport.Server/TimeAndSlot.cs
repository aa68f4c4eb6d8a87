using System;

namespace Selriren.Zalvinia.DeviceReport.Server
{
	/// <summary>
	/// The key of one activity change: its time and the slot (0 driver, 1 co-driver) it belongs to.
	/// Keys with the same time and slot are equal.
	/// </summary>
	public struct TimeAndSlot
	{
		private readonly int _slot;

		public TimeAndSlot(DateTime time, int slot)
		{
			Time = time;
			_slot = slot;
		}

		public DateTime Time { get; }
	}
}
