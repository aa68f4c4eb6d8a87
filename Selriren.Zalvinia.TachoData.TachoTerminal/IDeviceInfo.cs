/*
 * Identity fields of one device; TcpTerminal overwrites EndPoint and treats a negative DeviceId as
 * unknown.
 */
using System.Net;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public interface IDeviceInfo
	{
		int DeviceId { get; set; }
		IPEndPoint EndPoint { get; set; }
		string PhoneNumber { get; set; }
		int DeviceNumber { get; set; }
		long Imei { get; set; }
		string ControllerType { get; set; }

	}
}
