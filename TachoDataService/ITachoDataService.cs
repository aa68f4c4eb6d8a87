/*
 * Declares the WCF service contract through which clients upload tachograph terminal data, manage
 * operators, devices, cards, device types and enterprises, and request device and card reports and
 * stored files. It names IServiceCallback as its callback contract, so the service can call back
 * into connected clients over a duplex channel. It extends IService, and operations marked new
 * hide same-signature members inherited through it while publishing them here as operations. Only
 * members carrying OperationContract are exposed, and none sets IsOneWay, so even the void
 * operations are request-reply.
 */
using Selriren.Base.Server;
using Selriren.Zalvinia.Card.Server;
using Selriren.Zalvinia.CardReport.Server;
using Selriren.Zalvinia.Device.Server;
using Selriren.Zalvinia.DeviceReport.Server;
using Selriren.Zalvinia.Enterprise.Server;
using Selriren.Zalvinia.Operator.Server;
using drv2;
using System;
using System.ServiceModel;

namespace TachoDataService
{
    /// <summary>
    /// Because of CallbackContract, this contract needs a binding that supports duplex
    /// communication, and clients must supply an implementation of IServiceCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IServiceCallback))]
    public interface ITachoDataService : IService
    {
        #region Данные терминала

        /// <summary>
        /// Returns the same AddCardDataResult type as AddCardData further down.
        /// </summary>
        [OperationContract]
        AddCardDataResult UploadData(Byte[] data, Int32? enterpriseId);

        #endregion
        #region Сопроводительная информация

        [OperationContract]
        Byte[] GetHelp();

        [OperationContract]
        Byte[] GetAbout();

        #endregion

        #region Операторы

        [OperationContract]
        OperatorView GetOperatorView(Guid? oldViewId);

        /// <summary>
        /// Takes the same parameters, in the same order, that UpdateOperator takes after its
        /// leading operatorId. Keep the two lists in step, since renaming or reordering operation
        /// parameters changes the published contract.
        /// </summary>
        [OperationContract]
        Boolean AddNewOperator(String login, String name, String description, String password, Int32[] enterpriseIds, Int32 operatorStatusId, Int32 operatorRoleId, 
                               String telephone, String email, Byte[] image);

        [OperationContract]
        Boolean DeleteOperator(Int32 operatorId);

        [OperationContract]
        Boolean UpdateOperator(Int32 operatorId, String login, String name, String description, String password, Int32[] enterpriseIds, Int32 operatorStatusId, Int32 operatorRoleId, 
                               String telephone, String email, Byte[] image);

        [OperationContract]
        Byte[] GetOperatorImage(Int32? operatorId);

        [OperationContract]
        OperatorRow GetOperatorInfo(Int32? operatorId);

        #endregion
        #region Устройства

        [OperationContract]
        DeviceView GetDeviceView(Int32? enterpriseId, Guid? oldViewId);

        /// <summary>
        /// Takes the description before deviceTypeId, while UpdateDevice takes deviceTypeId first.
        /// Positional callers must follow each signature separately.
        /// </summary>
        [OperationContract]
        DeviceResult AddDevice(String deviceNumber, String deviceDescription, Int32 deviceTypeId, String ownerTelephone, String ownerEmail, DateTime? loadingDate, Int32? enterpriseId, String id);

        /// <summary>
        /// Enterprise rights are passed as two separate nullable ids, one to add and one to remove,
        /// rather than as a full list as in UpdateOperator.
        /// </summary>
        [OperationContract]
        DeviceResult UpdateDevice(Int32 deviceId, String deviceNumber, Int32 deviceTypeId, String deviceDescription, Int32? addEnerpriseRight, Int32? removeEnerpriseRight, String ownerTelephone, String ownerEmail, DateTime? loadingDate, String id);

        [OperationContract]
        Boolean DeleteDevice(Int32 deviceId);

        /// <summary>
        /// The new modifier hides the inherited AddDeviceData. This operation returns nothing,
        /// unlike AddCardData, so a caller sees a problem only if a fault comes back.
        /// </summary>
        [OperationContract]
        new void AddDeviceData(Byte[] data, Int32? enterpriseId);

        #endregion
        #region Карты

        [OperationContract]
        CardView GetCardView(Int32? enterpriseId, Guid? oldViewId);

        [OperationContract]
        CardResult AddCard(String cardNumber, String cardDescription, String holderTelephone, String holderEmail, DateTime? loadingDate, Int32? enterpriseId);

        [OperationContract]
        CardResult UpdateCard(Int32 cardId, String cardNumber, String cardDescription, Int32? addEnterpriseRight, Int32? removeEnterpriseRight, String holderTelephone, String holderEmail, DateTime? loadingDate);

        [OperationContract]
        Boolean DeleteCard(Int32 cardId);

        /// <summary>
        /// Redeclared with new over the inherited member so that it is published with
        /// OperationContract on this contract.
        /// </summary>
        [OperationContract]
        new AddCardDataResult AddCardData(Byte[] data, Int32? enterpriseId);

        #endregion

        #region Типы устройств

        [OperationContract]
        DeviceTypeView GetDeviceTypeView(Guid? oldViewId);

        [OperationContract]
        void AddDeviceType(String name, String description);

        [OperationContract]
        void UpdateDeviceType(Int32 deviceTypeId, String name, String description);

        [OperationContract]
        Boolean DeleteDeviceType(Int32 deviceTypeId);

        #endregion
        #region Предприятия

        /// <summary>
        /// Scoped by an optional operator id, whereas the device and card views are scoped by an
        /// optional enterprise id.
        /// </summary>
        [OperationContract]
        EnterpriseView GetEnterpriseView(Int32? operatorId, Guid? oldViewId);

        [OperationContract]
        void AddEnterprise(String name, String description, String address, String telephone, String email, String cardNumber, String taxpayerId);

        [OperationContract]
        void UpdateEnterprise(Int32 id, String name, String description, String address, String telephone, String email, String cardNumber, String taxpayerId);

        [OperationContract]
        Boolean DeleteEnterprise(Int32 id);

        #endregion
        #region Отчеты с блоков контроля

        [OperationContract]
        DeviceDataReport GetDeviceDataReport(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        new ShortDeviceReportForDays GetShortDeviceReportForDays(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        /// <summary>
        /// firstDayOfWeek comes before the device id here, unlike the daily and monthly variants,
        /// which start with the id.
        /// </summary>
        [OperationContract]
        new ShortDeviceReportForWeeks GetShortDeviceReportForWeeks(DayOfWeek firstDayOfWeek, Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        new ShortDeviceReportForMonths GetShortDeviceReportForMonths(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        DeviceDataReport GetDeviceDataReportFiltered(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        /// <summary>
        /// Range queries return file contents as FileItem arrays, while GetDeviceFileList returns
        /// TachoFileInfo entries for the whole device without a time range.
        /// </summary>
        [OperationContract]
        FileItem[] GetDeviceDataFiles(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        FileItem[] GetDeviceXmlFiles(Int32 deviceId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        TachoFileInfo[] GetDeviceFileList(Int32 deviceId);

        /// <summary>
        /// Takes a device data record id, not the device id that the list and range operations
        /// above take.
        /// </summary>
        [OperationContract]
        FileItem GetDeviceFile(Int32 deviceDataId);

        [OperationContract]
        String GetDeviceFileXml(Int32 deviceDataId);

        [OperationContract]
        ReportDriverWork[] GetDriverWork(Int32 deviceId, DateTime begin, DateTime end);

        #endregion
        #region Отчеты с карт

        [OperationContract]
        CardDataReport GetCardDataReport(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        new ShortCardReportForDays GetShortCardReportForDays(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        /// <summary>
        /// Same argument order as the device weekly report: the week start day first, then the card
        /// id and the range.
        /// </summary>
        [OperationContract]
        new ShortCardReportForWeeks GetShortCardReportForWeeks(DayOfWeek firstDayOfWeek, Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        new ShortCardReportForMonths GetShortCardReportForMonths(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        CardDataReport GetCardDataReportFiltered(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        FileItem[] GetCardDataFiles(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        FileItem[] GetCardXmlFiles(Int32 cardId, DateTime timeFrom, DateTime timeTo);

        [OperationContract]
        TachoFileInfo[] GetCardFileList(Int32 cardId);

        /// <summary>
        /// Like GetDeviceFile, this takes a card data record id rather than the card id.
        /// </summary>
        [OperationContract]
        FileItem GetCardFile(Int32 cardDataId);

        [OperationContract]
        String GetCardFileXml(Int32 cardDataId);

        /// <summary>
        /// Takes begin and end instead of timeFrom and timeTo, matching GetDriverWork on the device
        /// side.
        /// </summary>
        [OperationContract]
        CardVehiclesUsedElement GetVehicleUsed(Int32 cardId, DateTime begin, DateTime end);

        #endregion
    }
}
