/*
 * Registers ClearTcpBinding and its configuration element for binding extension sections.
 */
using System.ServiceModel.Configuration;

namespace Selriren.Base.Wcf.Binding
{
    public class ClearTcpCollectionElement : StandardBindingCollectionElement<ClearTcpBinding, ClearTcpBindingElement>
    {
    }
}
