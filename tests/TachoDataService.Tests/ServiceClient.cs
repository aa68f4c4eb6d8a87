/*
 * Client side of the tacho data service's WCF contract for the tests. Data contracts mirror the
 * service's names and namespaces so DataContractSerializer maps replies onto classes with settable
 * members. ITachoClient declares the operations, and IClientCallback takes the view-change notices
 * the service pushes back. ServiceClient opens a duplex net.tcp channel with binary encoding and
 * user-name credentials. It queues each callback in Changes and aborts channel and factory on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Selriren.Zalvinia.Card.Server;
using Selriren.Zalvinia.CardReport.Server;
using Selriren.Zalvinia.Device.Server;
using Selriren.Zalvinia.DeviceReport.Server;
using Stubs.UserNameSecurity;
using drv2;

namespace TachoDataService.Tests
{
    // The client's side of the contract, as a client made from the service's metadata has it: the
    // views and rows with settable members (the service's own classes have get-only lists).
    internal static class Ns
    {
        /// <summary>
        /// XML namespaces of the service's data contracts. Each type below must carry the same name
        /// and namespace as the service's type, or the serializer will not match them.
        /// </summary>
        public const string Base = "http://schemas.datacontract.org/2004/07/Selriren.Base.Server";
        public const string Card = "http://schemas.datacontract.org/2004/07/Selriren.Zalvinia.Card.Server";
        public const string Device = "http://schemas.datacontract.org/2004/07/Selriren.Zalvinia.Device.Server";
        public const string Enterprise = "http://schemas.datacontract.org/2004/07/Selriren.Zalvinia.Enterprise.Server";
        public const string Operator = "http://schemas.datacontract.org/2004/07/Selriren.Zalvinia.Operator.Server";
    }

    /// <summary>
    /// Base of all rows. The known types let a List&lt;RowData&gt; in ViewChanges carry any derived
    /// row, which the serializer resolves by its contract name.
    /// </summary>
    [DataContract(Name = "Row", Namespace = Ns.Base)]
    [KnownType(typeof(CardRowData)), KnownType(typeof(DeviceRowData)), KnownType(typeof(DeviceTypeRowData)),
     KnownType(typeof(EnterpriseRowData)), KnownType(typeof(OperatorRowData))]
    public class RowData
    {
        /// <summary>
        /// The row's id, shared by all kinds of rows.
        /// </summary>
        [DataMember] public int Id { get; set; }
    }

    /// <summary>
    /// Carried inside card and device rows as their enterprises.
    /// </summary>
    [DataContract(Name = "EnterpriseRow", Namespace = Ns.Enterprise)]
    public class EnterpriseRowData : RowData
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public bool OperatorRight { get; set; }
    }

    [DataContract(Name = "CardRow", Namespace = Ns.Card)]
    public class CardRowData : RowData
    {
        [DataMember] public string CardHolderName { get; set; }
        [DataMember] public string CardNumber { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool EnterpriseRight { get; set; }
        /// <summary>
        /// Settable list, unlike the service's own get-only lists, so the serializer can fill it.
        /// </summary>
        [DataMember] public List<EnterpriseRowData> Enterprises { get; set; }
        [DataMember] public DateTime? ExpiryDate { get; set; }
    }

    [DataContract(Name = "DeviceTypeRow", Namespace = Ns.Device)]
    public class DeviceTypeRowData : RowData
    {
        [DataMember] public string Description { get; set; }
        [DataMember] public string Name { get; set; }
    }

    /// <summary>
    /// Holds its device type as a nested row, not by id.
    /// </summary>
    [DataContract(Name = "DeviceRow", Namespace = Ns.Device)]
    public class DeviceRowData : RowData
    {
        [DataMember] public DateTime? DateNextService { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DeviceNumber { get; set; }
        [DataMember] public DeviceTypeRowData DeviceType { get; set; }
        [DataMember] public bool EnterpriseRight { get; set; }
        [DataMember] public List<EnterpriseRowData> Enterprises { get; set; }
        [DataMember] public string ManufactureName { get; set; }
        [DataMember] public string VehicleNumber { get; set; }
    }

    [DataContract(Name = "OperatorRow", Namespace = Ns.Operator)]
    public class OperatorRowData : RowData
    {
        /// <summary>
        /// Ids and names of the operator's enterprises as two arrays.
        /// </summary>
        [DataMember] public int[] EnterpriseIds { get; set; }
        [DataMember] public string[] EnterpriseNames { get; set; }
        [DataMember] public string Login { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Part of the contract, so an operator row can carry it on the wire.
        /// </summary>
        [DataMember] public string Password { get; set; }
        [DataMember] public string RoleName { get; set; }
        [DataMember] public string Sessions { get; set; }
    }

    /// <summary>
    /// Named ViewChangedEventArgs on the wire; sent through IClientCallback.OnViewChanged.
    /// </summary>
    [DataContract(Name = "ViewChangedEventArgs", Namespace = Ns.Base)]
    public class ViewChanges
    {
        /// <summary>
        /// Rows of any RowData subtype, resolved through RowData's known types.
        /// </summary>
        [DataMember] public List<RowData> AddedRows { get; set; }
        [DataMember] public List<RowData> DeletedRows { get; set; }
        [DataMember] public List<RowData> ModifiedRows { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    /// <summary>
    /// ViewId names the view whose later changes arrive as ViewChanges with the same ViewId.
    /// </summary>
    [DataContract(Name = "CardView", Namespace = Ns.Card)]
    public class CardViewData
    {
        [DataMember] public List<CardRowData> Cards { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    [DataContract(Name = "DeviceTypeView", Namespace = Ns.Device)]
    public class DeviceTypeViewData
    {
        [DataMember] public List<DeviceTypeRowData> DeviceTypes { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    [DataContract(Name = "DeviceView", Namespace = Ns.Device)]
    public class DeviceViewData
    {
        /// <summary>
        /// The device view carries its device types as a nested view.
        /// </summary>
        [DataMember] public DeviceTypeViewData DeviceTypeView { get; set; }
        [DataMember] public List<DeviceRowData> Devices { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    [DataContract(Name = "EnterpriseView", Namespace = Ns.Enterprise)]
    public class EnterpriseViewData
    {
        [DataMember] public List<EnterpriseRowData> Enterprises { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    [DataContract(Name = "OperatorView", Namespace = Ns.Operator)]
    public class OperatorViewData
    {
        [DataMember] public List<OperatorRowData> Operators { get; set; }
        [DataMember] public Guid ViewId { get; set; }
    }

    /// <summary>
    /// Maps the service's AddCardDataResult; both UploadData and AddCardData return it.
    /// </summary>
    [DataContract(Name = "AddCardDataResult", Namespace = "http://schemas.datacontract.org/2004/07/Selriren.Zalvinia.CardReport.Server")]
    public class UploadResult
    {
        [DataMember] public string CardHolderName { get; set; }
        [DataMember] public string CardNumber { get; set; }
        [DataMember] public string XmlData { get; set; }
    }

    /// <summary>
    /// Callback contract named on ITachoClient; its operations are one-way, so the service does not
    /// wait for a reply.
    /// </summary>
    public interface IClientCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnViewChanged(ViewChanges e);
    }

    /// <summary>
    /// Name is set to the service's contract name, so the default action of each call matches the
    /// service's operations.
    /// </summary>
    [ServiceContract(Name = "ITachoDataService", CallbackContract = typeof(IClientCallback))]
    public interface ITachoClient
    {
        /// <summary>
        /// Takes the raw download bytes and an optional enterprise id; the tests pass null.
        /// </summary>
        [OperationContract] UploadResult UploadData(byte[] data, int? enterpriseId);
        [OperationContract] byte[] GetHelp();
        [OperationContract] byte[] GetAbout();
        [OperationContract] OperatorViewData GetOperatorView(Guid? oldViewId);
        [OperationContract] bool AddNewOperator(string login, string name, string description, string password, int[] enterpriseIds, int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image);
        [OperationContract] bool DeleteOperator(int operatorId);
        [OperationContract] bool UpdateOperator(int operatorId, string login, string name, string description, string password, int[] enterpriseIds, int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image);
        [OperationContract] byte[] GetOperatorImage(int? operatorId);
        [OperationContract] OperatorRowData GetOperatorInfo(int? operatorId);
        [OperationContract] DeviceViewData GetDeviceView(int? enterpriseId, Guid? oldViewId);
        [OperationContract] DeviceResult AddDevice(string deviceNumber, string deviceDescription, int deviceTypeId, string ownerTelephone, string ownerEmail, DateTime? loadingDate, int? enterpriseId, string id);
        [OperationContract] DeviceResult UpdateDevice(int deviceId, string deviceNumber, int deviceTypeId, string deviceDescription, int? addEnerpriseRight, int? removeEnerpriseRight, string ownerTelephone, string ownerEmail, DateTime? loadingDate, string id);
        [OperationContract] bool DeleteDevice(int deviceId);
        [OperationContract] void AddDeviceData(byte[] data, int? enterpriseId);
        [OperationContract] CardViewData GetCardView(int? enterpriseId, Guid? oldViewId);
        [OperationContract] CardResult AddCard(string cardNumber, string cardDescription, string holderTelephone, string holderEmail, DateTime? loadingDate, int? enterpriseId);
        [OperationContract] CardResult UpdateCard(int cardId, string cardNumber, string cardDescription, int? addEnterpriseRight, int? removeEnterpriseRight, string holderTelephone, string holderEmail, DateTime? loadingDate);
        [OperationContract] bool DeleteCard(int cardId);
        [OperationContract] UploadResult AddCardData(byte[] data, int? enterpriseId);
        [OperationContract] DeviceTypeViewData GetDeviceTypeView(Guid? oldViewId);
        [OperationContract] void AddDeviceType(string name, string description);
        [OperationContract] void UpdateDeviceType(int deviceTypeId, string name, string description);
        [OperationContract] bool DeleteDeviceType(int deviceTypeId);
        [OperationContract] EnterpriseViewData GetEnterpriseView(int? operatorId, Guid? oldViewId);
        [OperationContract] void AddEnterprise(string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId);
        [OperationContract] void UpdateEnterprise(int id, string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId);
        [OperationContract] bool DeleteEnterprise(int id);
        [OperationContract] DeviceDataReport GetDeviceDataReport(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortDeviceReportForDays GetShortDeviceReportForDays(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortDeviceReportForWeeks GetShortDeviceReportForWeeks(DayOfWeek firstDayOfWeek, int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortDeviceReportForMonths GetShortDeviceReportForMonths(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] DeviceDataReport GetDeviceDataReportFiltered(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] FileItem[] GetDeviceDataFiles(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] FileItem[] GetDeviceXmlFiles(int deviceId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] TachoFileInfo[] GetDeviceFileList(int deviceId);
        [OperationContract] FileItem GetDeviceFile(int deviceDataId);
        [OperationContract] string GetDeviceFileXml(int deviceDataId);
        /// <summary>
        /// Returns one entry per day of the period, each with its card records.
        /// </summary>
        [OperationContract] ReportDriverWork[] GetDriverWork(int deviceId, DateTime begin, DateTime end);
        [OperationContract] CardDataReport GetCardDataReport(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortCardReportForDays GetShortCardReportForDays(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortCardReportForWeeks GetShortCardReportForWeeks(DayOfWeek firstDayOfWeek, int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] ShortCardReportForMonths GetShortCardReportForMonths(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] CardDataReport GetCardDataReportFiltered(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] FileItem[] GetCardDataFiles(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] FileItem[] GetCardXmlFiles(int cardId, DateTime timeFrom, DateTime timeTo);
        [OperationContract] TachoFileInfo[] GetCardFileList(int cardId);
        [OperationContract] FileItem GetCardFile(int cardDataId);
        [OperationContract] string GetCardFileXml(int cardDataId);
        /// <summary>
        /// Returns the card's vehicle records in the period.
        /// </summary>
        [OperationContract] CardVehiclesUsedElement GetVehicleUsed(int cardId, DateTime begin, DateTime end);
    }

    /// <summary>
    /// A logged-in client of the service hosted by the tests; it keeps the view changes it is sent.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public sealed class ServiceClient : IClientCallback, IDisposable
    {
        /// <summary>
        /// Endpoint the test host must listen on; every client is made for it.
        /// </summary>
        public const string Address = "net.tcp://localhost:17100/TachoDataService";

        /// <summary>
        /// Kept so Dispose can abort it along with the channel.
        /// </summary>
        private readonly DuplexChannelFactory<ITachoClient> _factory;

        /// <summary>
        /// Builds a fresh factory and channel per client, logged in with the given user name and
        /// password.
        /// </summary>
        public ServiceClient(string login, string password)
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            // Raised from the much smaller defaults, so large uploads and XML reports fit in one
            // message.
            encoding.ReaderQuotas.MaxArrayLength = 100000000;
            encoding.ReaderQuotas.MaxStringContentLength = 100000000;
            // Binary encoding over TCP; the transport's message size limit is raised to the same
            // bound.
            var binding = new CustomBinding(encoding, new TcpTransportBindingElement { MaxReceivedMessageSize = 100000000 });
            // InstanceContext(this) makes this object the receiver of the service's callbacks on
            // this channel.
            _factory = new DuplexChannelFactory<ITachoClient>(new InstanceContext(this), binding, new EndpointAddress(Address));
            _factory.Credentials.UserName.UserName = login;
            _factory.Credentials.UserName.Password = password;
            // Added before CreateChannel, since endpoint behaviors are applied when the channel is
            // built.
            _factory.Endpoint.Behaviors.Add(new UserNameHeaderBehavior());
            // The channel is not opened here; WCF opens it on the first call.
            Service = _factory.CreateChannel();
        }

        /// <summary>
        /// Proxy for all operations; tests call it directly.
        /// </summary>
        public ITachoClient Service { get; }

        /// <summary>
        /// Thread-safe queue of received view changes; a test can wait on it with Take or TryTake
        /// with a timeout.
        /// </summary>
        public BlockingCollection<ViewChanges> Changes { get; } = new BlockingCollection<ViewChanges>();

        /// <summary>
        /// With ConcurrencyMode.Multiple and no synchronization context, calls may arrive on pool
        /// threads, even at once; BlockingCollection.Add is safe for that.
        /// </summary>
        public void OnViewChanged(ViewChanges e)
        {
            Changes.Add(e);
        }

        /// <summary>
        /// Aborts rather than closes, so pending calls and callbacks are dropped without waiting.
        /// </summary>
        public void Dispose()
        {
            // Close() of a duplex channel hangs under Mono.
            ((IClientChannel)Service).Abort();
            // The factory is aborted after its channel.
            _factory.Abort();
        }
    }
}
