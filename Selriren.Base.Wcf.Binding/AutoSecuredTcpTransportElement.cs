using System.ServiceModel.Channels;
using System.Xml;

namespace Selriren.Base.Wcf.Binding
{
    /// <summary>
    ///     security="None" but set the <see cref="ISecurityCapabilities" /> to let WCF know that
    ///     client credential + transport can be supported on level 1.
    /// </summary>
    public class AutoSecuredTcpTransportElement : TcpTransportBindingElement, ITransportTokenAssertionProvider
    {
        public override T GetProperty<T>(BindingContext context)
        {
            // Only the security-capabilities query is answered here, with a new object each call;
            // every other property query falls through to the plain TCP transport.
            if (typeof (T) == typeof (ISecurityCapabilities))
                return (T) (object) new AutoSecuredTcpSecurityCapabilities();
            return base.GetProperty<T>(context);
        }

        public XmlElement GetTransportTokenAssertion()
        {
            return null;
        }
    }
}
