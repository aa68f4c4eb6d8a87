/*
 * A batch raised by TcpReceiver: the sender's endpoint and the bytes gathered.
 */
using System;
using System.Net;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class TcpOnDataEventArgs : EventArgs
	{
		public IPEndPoint Address { get; set; }
		public byte[] Data { get; set; }
	}
}
