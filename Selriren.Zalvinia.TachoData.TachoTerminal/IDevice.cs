/*
 * A protocol plug-in that claims raw bytes with SupportData, then decodes batches into messages.
 */
using System.Collections.Generic;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
    public interface IDevice
    {
        TerminalManager Manager { get; set; }
        bool SupportData(byte[] data);
        List<IMessage> OnData(ReceiveDataEventArgs e);
    }
}
