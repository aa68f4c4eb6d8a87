using System.Net.Security;
using System.ServiceModel.Channels;

namespace Selriren.Base.Wcf.Binding
{
    /// <summary>
    ///     Claims that the transport signs, encrypts and authenticates the server, so that a
    ///     user name over transport is allowed on a TCP transport without its own security.
    /// </summary>
    public class AutoSecuredTcpSecurityCapabilities : ISecurityCapabilities
    {
        public ProtectionLevel SupportedRequestProtectionLevel => ProtectionLevel.EncryptAndSign;

        public ProtectionLevel SupportedResponseProtectionLevel => ProtectionLevel.EncryptAndSign;

        public bool SupportsClientAuthentication => false;

        public bool SupportsClientWindowsIdentity => false;

        public bool SupportsServerAuthentication => true;
    }
}
