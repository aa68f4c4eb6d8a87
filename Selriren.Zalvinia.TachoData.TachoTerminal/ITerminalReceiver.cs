/*
 * The receiving end of one connection: it raises OnData for each batch, sends replies and records
 * the last receive time for the idle check.
 */
using System;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public interface ITerminalReceiver : IDisposable
	{
		DateTime LastReceiveTime { get; }
		bool Disposed { get; }
		IDevice Device { get; set; }
		int DeviceId { get; set; }
		object Tag { get; set; }
		bool Send(byte[] data, int length);
		event EventHandler OnData;
	}
}
