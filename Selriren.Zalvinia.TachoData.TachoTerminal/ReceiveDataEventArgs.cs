/*
 * The input handed to IDevice.OnData: one received batch, the terminal's configured protocol name
 * and the receiver's Tag.
 */
using System;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class ReceiveDataEventArgs : EventArgs
	{
		public Byte[] Data { get; set; }

		public string Protocol { get; set; }

		public object Tag { get; set; }

		public ReceiveDataEventArgs(byte[] data, string protocol, object tag)
		{
			Data = data;
			Protocol = protocol;
			Tag = tag;
		}
	}
}
