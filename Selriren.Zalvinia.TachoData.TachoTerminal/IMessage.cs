/*
 * A decoded message from a device, carrying the sender's identity.
 */
namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public interface IMessage
	{
		IDeviceInfo DeviceInfo { get; }
	}
}
