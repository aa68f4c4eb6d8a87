/*
 * A receiver bound to one TCP connection, whose socket can be closed separately from Dispose.
 */
using System.Net;
using System.Net.Sockets;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public interface ITcpReceiver : ITerminalReceiver
	{
		IPEndPoint EndPoint { get; }
		TcpClient Client { get; }
		void CloseClient();
	}
}
