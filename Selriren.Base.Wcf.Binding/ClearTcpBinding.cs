/*
 * Assembles a net.tcp stack of GZip-compressed binary SOAP 1.2 encoding, username-over-transport
 * security, and the capability-advertising TCP transport.
 */
using System.ServiceModel.Channels;

namespace Selriren.Base.Wcf.Binding
{
    public class ClearTcpBinding : CustomBinding
    {
        /// <summary>
        /// 1048576000 is 1000 × 1048576 bytes (1000 MiB); it applies unless
        /// SetMaxReceivedMessageSize runs before the elements are built.
        /// </summary>
        private long _maxReceivedMessageSize = 1048576000;

        public void SetMaxReceivedMessageSize(long value)
        {
            _maxReceivedMessageSize = value;
        }

        public override BindingElementCollection CreateBindingElements()
        {
            // Order matters: encoder first, security next, transport last.
            return new BindingElementCollection
            {
                new BinaryMessageEncodingBindingElement
                {
                    MessageVersion = MessageVersion.Soap12WSAddressing10,
                    CompressionFormat = CompressionFormat.GZip
                },
                SecurityBindingElement.CreateUserNameOverTransportBindingElement(),
                new AutoSecuredTcpTransportElement
                {
                    MaxReceivedMessageSize = _maxReceivedMessageSize
                }
            };
        }

        public override string Scheme => "net.tcp";
    }
}
