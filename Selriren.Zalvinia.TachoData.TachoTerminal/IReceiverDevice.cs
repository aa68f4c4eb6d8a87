/*
 * A device that may replace the generic receiver after the first batch.
 */
namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
    public interface IReceiverDevice:IDevice
    {
        ITerminalReceiver GetReceiver(byte[] data, ITerminalReceiver oldReceiver,string protocol);
    }
}
