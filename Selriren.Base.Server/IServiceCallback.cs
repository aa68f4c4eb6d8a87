using System.ServiceModel;

namespace Selriren.Base.Server
{
    /// <summary>
    /// What a client implements to receive the changes of the views it has open.
    /// </summary>
    public interface IServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnViewChanged(ViewChangedEventArgs e);
    }
}
