/*
 * Serves every client call from one shared object, because the behaviour asks for a single
 * instance and lets calls run in parallel, and the same object also backs the terminals and the
 * data layer through the Service base. Operator, device, card, device type and enterprise writes
 * each create a short-lived treater, give it this object and dispose it when the call ends. View
 * getters build a view and register it with the base together with the client's previous view id.
 * Report getters build a new report object from the id and period on every call, and file lists
 * and single files are read straight from a fresh context here. Calls can overlap, so anything
 * kept on this object is shared by all of them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.Card.Server;
using Selriren.Zalvinia.CardReport.Server;
using Selriren.Zalvinia.Device.Server;
using Selriren.Zalvinia.DeviceReport.Server;
using Selriren.Zalvinia.Enterprise.Server;
using Selriren.Zalvinia.Operator.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;
using drv2;

namespace TachoDataService
{
    /// <summary>
    /// The tachograph data service: one object shared by the WCF host, the terminals and the data
    /// layer. Each operation hands on to the class that does its work.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TachoDataService : Service, ITachoDataService
    {
        /// <summary>
        /// Each read opens and closes a new connection, so the answer reflects the database at that
        /// moment. Any exception becomes false after its message is traced, which lets Program log
        /// the state at start instead of failing.
        /// </summary>
        public override bool DbAvailable
        {
            get
            {
                try
                {
                    using (var db = new TachoDataEntities())
                    {
                        db.Database.Connection.Open();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DbAvailable: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// The open operator views show the sessions.
        /// </summary>
        protected override void OnSessionsChanged()
        {
            // OfType picks only the operator views among the registered ones, so other views get
            // no session changes.
            foreach (var view in Views.OfType<OperatorView>())
            {
                SendViewChanges(view, view.GetSessionChanges());
            }
        }

        /// <summary>
        /// Returns the view it was given, so each Get...View member can register and return in one
        /// expression, and the view is registered before the client receives it.
        /// </summary>
        private T Register<T>(T view, Guid? oldViewId) where T : IView
        {
            RegisterView(view, oldViewId);
            return view;
        }

        #region Данные терминала

        /// <summary>
        /// Stores a vehicle unit download (it begins with a transfer's 0x76) as device data and any
        /// other file as card data.
        /// </summary>
        public AddCardDataResult UploadData(byte[] data, int? enterpriseId)
        {
            // The length test keeps data[0] from throwing on an empty array. An empty buffer
            // therefore goes to the card path, as does any buffer whose first byte is not 0x76.
            if (data.Length > 0 && data[0] == 0x76)
            {
                DeviceDataReport.AddDeviceData(data, enterpriseId, this);
                // The device path returns only the XML, made by parsing the same bytes a second
                // time. ParseBuffer gives an empty string when nothing in them can be read.
                return new AddCardDataResult { XmlData = DriverHelper.ParseBuffer(data, data.Length) };
            }
            return CardDataReport.AddCardData(data, enterpriseId, this);
        }

        #endregion
        #region Сопроводительная информация

        public byte[] GetHelp() => ReadDocument("Help.html");

        public byte[] GetAbout() => ReadDocument("About.html");

        /// <summary>
        /// The document is read from the application's base directory on each call. A missing file
        /// makes File.ReadAllBytes throw, and the call fails.
        /// </summary>
        private static byte[] ReadDocument(string name)
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }

        #endregion
        #region Операторы

        public OperatorView GetOperatorView(Guid? oldViewId) => Register(new OperatorView(this), oldViewId);

        public bool AddNewOperator(string login, string name, string description, string password, int[] enterpriseIds,
            int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image)
        {
            // A new OperatorDataTreater serves each operator call. Its checks read the caller's
            // login from the current WCF operation context, so these members only work inside a
            // service operation.
            using (var treater = new OperatorDataTreater(this))
            {
                return treater.AddNewOperator(login, name, description, password, enterpriseIds, operatorStatusId, operatorRoleId, telephone, email, image);
            }
        }

        public bool DeleteOperator(int operatorId)
        {
            using (var treater = new OperatorDataTreater(this))
            {
                return treater.DeleteOperator(operatorId);
            }
        }

        public bool UpdateOperator(int operatorId, string login, string name, string description, string password, int[] enterpriseIds,
            int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image)
        {
            using (var treater = new OperatorDataTreater(this))
            {
                return treater.UpdateOperator(operatorId, login, name, description, password, enterpriseIds, operatorStatusId, operatorRoleId, telephone, email, image);
            }
        }

        public byte[] GetOperatorImage(int? operatorId)
        {
            using (var treater = new OperatorDataTreater(this))
            {
                return treater.GetOperatorImage(operatorId);
            }
        }

        public OperatorRow GetOperatorInfo(int? operatorId)
        {
            using (var treater = new OperatorDataTreater(this))
            {
                return treater.GetOperatorInfo(operatorId);
            }
        }

        #endregion
        #region Устройства

        /// <summary>
        /// The view is built from the enterprise id the client asks for and is registered like the
        /// others.
        /// </summary>
        public DeviceView GetDeviceView(int? enterpriseId, Guid? oldViewId) => Register(new DeviceView(enterpriseId), oldViewId);

        public DeviceResult AddDevice(string deviceNumber, string deviceDescription, int deviceTypeId, string ownerTelephone, string ownerEmail,
            DateTime? loadingDate, int? enterpriseId, string id)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                return treater.AddDevice(deviceNumber, deviceDescription, deviceTypeId, ownerTelephone, ownerEmail, loadingDate, enterpriseId, id);
            }
        }

        public DeviceResult UpdateDevice(int deviceId, string deviceNumber, int deviceTypeId, string deviceDescription, int? addEnerpriseRight,
            int? removeEnerpriseRight, string ownerTelephone, string ownerEmail, DateTime? loadingDate, string id)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                return treater.UpdateDevice(deviceId, deviceNumber, deviceDescription, deviceTypeId, addEnerpriseRight, removeEnerpriseRight,
                    ownerTelephone, ownerEmail, loadingDate, id);
            }
        }

        public bool DeleteDevice(int deviceId)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                return treater.DeleteDevice(deviceId);
            }
        }

        /// <summary>
        /// Unlike UploadData, this neither checks the first byte nor returns the parsed XML, so the
        /// caller must know it holds device data.
        /// </summary>
        public void AddDeviceData(byte[] data, int? enterpriseId)
        {
            DeviceDataReport.AddDeviceData(data, enterpriseId, this);
        }

        #endregion
        #region Карты

        /// <summary>
        /// Built from the enterprise id and registered in the same way as the device view.
        /// </summary>
        public CardView GetCardView(int? enterpriseId, Guid? oldViewId) => Register(new CardView(enterpriseId), oldViewId);

        public CardResult AddCard(string cardNumber, string cardDescription, string holderTelephone, string holderEmail, DateTime? loadingDate, int? enterpriseId)
        {
            using (var treater = new CardDataTreater(this))
            {
                return treater.AddCard(cardNumber, cardDescription, holderTelephone, holderEmail, loadingDate, enterpriseId);
            }
        }

        public CardResult UpdateCard(int cardId, string cardNumber, string cardDescription, int? addEnterpriseRight, int? removeEnterpriseRight,
            string holderTelephone, string holderEmail, DateTime? loadingDate)
        {
            using (var treater = new CardDataTreater(this))
            {
                return treater.UpdateCard(cardId, cardNumber, cardDescription, addEnterpriseRight, removeEnterpriseRight, holderTelephone, holderEmail, loadingDate);
            }
        }

        public bool DeleteCard(int cardId)
        {
            using (var treater = new CardDataTreater(this))
            {
                return treater.DeleteCard(cardId);
            }
        }

        /// <summary>
        /// Goes straight to card storage without the first-byte test that UploadData makes.
        /// </summary>
        public AddCardDataResult AddCardData(byte[] data, int? enterpriseId)
        {
            return CardDataReport.AddCardData(data, enterpriseId, this);
        }

        #endregion
        #region Типы устройств

        /// <summary>
        /// Device type writes below go through DeviceDataTreater, the same class that handles
        /// devices.
        /// </summary>
        public DeviceTypeView GetDeviceTypeView(Guid? oldViewId) => Register(new DeviceTypeView(), oldViewId);

        /// <summary>
        /// Returns nothing, so the client gets no sign of whether the type was stored.
        /// </summary>
        public void AddDeviceType(string name, string description)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                treater.AddDeviceType(name, description);
            }
        }

        public void UpdateDeviceType(int deviceTypeId, string name, string description)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                treater.UpdateDeviceType(deviceTypeId, name, description);
            }
        }

        public bool DeleteDeviceType(int deviceTypeId)
        {
            using (var treater = new DeviceDataTreater(this))
            {
                return treater.DeleteDeviceType(deviceTypeId);
            }
        }

        #endregion
        #region Предприятия

        /// <summary>
        /// This view is chosen by operator id rather than enterprise id.
        /// </summary>
        public EnterpriseView GetEnterpriseView(int? operatorId, Guid? oldViewId) => Register(new EnterpriseView(operatorId), oldViewId);

        public void AddEnterprise(string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId)
        {
            // Enterprise add and update return nothing; only delete reports a result.
            using (var treater = new EnterpriseDataTreater(this))
            {
                treater.AddEnterprise(name, description, address, telephone, email, cardNumber, taxpayerId);
            }
        }

        public void UpdateEnterprise(int id, string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId)
        {
            using (var treater = new EnterpriseDataTreater(this))
            {
                treater.UpdateEnterprise(id, name, description, address, telephone, email, cardNumber, taxpayerId);
            }
        }

        public bool DeleteEnterprise(int id)
        {
            using (var treater = new EnterpriseDataTreater(this))
            {
                return treater.DeleteEnterprise(id);
            }
        }

        #endregion
        #region Отчеты с блоков контроля

        /// <summary>
        /// This report and GetDeviceDataReportFiltered differ only in the last constructor
        /// argument, false here and true there. Each call builds the report anew.
        /// </summary>
        public DeviceDataReport GetDeviceDataReport(int deviceId, DateTime timeFrom, DateTime timeTo) => new DeviceDataReport(deviceId, timeFrom, timeTo, false);

        public ShortDeviceReportForDays GetShortDeviceReportForDays(int deviceId, DateTime timeFrom, DateTime timeTo) => new ShortDeviceReportForDays(deviceId, timeFrom, timeTo);

        /// <summary>
        /// The first day of the week comes first, ahead of the device id and the period.
        /// </summary>
        public ShortDeviceReportForWeeks GetShortDeviceReportForWeeks(DayOfWeek firstDayOfWeek, int deviceId, DateTime timeFrom, DateTime timeTo) =>
            new ShortDeviceReportForWeeks(firstDayOfWeek, deviceId, timeFrom, timeTo);

        public ShortDeviceReportForMonths GetShortDeviceReportForMonths(int deviceId, DateTime timeFrom, DateTime timeTo) => new ShortDeviceReportForMonths(deviceId, timeFrom, timeTo);

        public DeviceDataReport GetDeviceDataReportFiltered(int deviceId, DateTime timeFrom, DateTime timeTo) => new DeviceDataReport(deviceId, timeFrom, timeTo, true);

        /// <summary>
        /// Both file getters hand the device id and period to DeviceDataReport, one for the stored
        /// files and one for their XML.
        /// </summary>
        public FileItem[] GetDeviceDataFiles(int deviceId, DateTime timeFrom, DateTime timeTo) => DeviceDataReport.GetFiles(deviceId, timeFrom, timeTo);

        public FileItem[] GetDeviceXmlFiles(int deviceId, DateTime timeFrom, DateTime timeTo) => DeviceDataReport.GetXmlFiles(deviceId, timeFrom, timeTo);

        public TachoFileInfo[] GetDeviceFileList(int deviceId)
        {
            using (var db = new TachoDataEntities())
            {
                // ToList runs the query ordered by DateFrom, and the TachoFileInfo objects are
                // then built in memory, because LINQ to Entities cannot translate a constructor
                // with arguments. A missing date becomes DateTime.MinValue, and the loading date
                // is always null for device files. Each row's whole Data is loaded just to take
                // its length.
                return db.DeviceDatas.Where(d => d.DeviceDeviceId == deviceId).OrderBy(d => d.DateFrom).ToList()
                    .Select(d => new TachoFileInfo(d.DeviceDataId, d.DateFrom ?? DateTime.MinValue, d.DateTo ?? DateTime.MinValue, d.Data.Length,
                        d.UploadDate, null, d.DeviceSet.VehicleNumber))
                    .ToArray();
            }
        }

        public FileItem GetDeviceFile(int deviceDataId)
        {
            using (var db = new TachoDataEntities())
            {
                var d = db.DeviceDatas.Find(deviceDataId);
                // The name is the device number, a space, DateFrom as dd.MM.yyyy, " - ", DateTo in
                // the same form, and ".ddd". A null date leaves its place in the name empty.
                return d == null ? null : new FileItem
                {
                    FileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.ddd", d.DeviceSet.DeviceNumber, d.DateFrom, d.DateTo),
                    FileData = d.Data
                };
            }
        }

        public string GetDeviceFileXml(int deviceDataId)
        {
            using (var db = new TachoDataEntities())
            {
                var d = db.DeviceDatas.Find(deviceDataId);
                // Null means no row has that id. An empty string means the row exists but its
                // bytes could not be parsed.
                return d == null ? null : DriverHelper.ParseBuffer(d.Data, d.Data.Length);
            }
        }

        /// <summary>
        /// DeviceDataReport computes the driver work for the device and period.
        /// </summary>
        public ReportDriverWork[] GetDriverWork(int deviceId, DateTime begin, DateTime end)
        {
            return DeviceDataReport.GetDriverWork(deviceId, begin, end);
        }

        #endregion
        #region Отчеты с карт

        public CardDataReport GetCardDataReport(int cardId, DateTime timeFrom, DateTime timeTo) => new CardDataReport(cardId, timeFrom, timeTo, false);

        public ShortCardReportForDays GetShortCardReportForDays(int cardId, DateTime timeFrom, DateTime timeTo) => new ShortCardReportForDays(cardId, timeFrom, timeTo);

        public ShortCardReportForWeeks GetShortCardReportForWeeks(DayOfWeek firstDayOfWeek, int cardId, DateTime timeFrom, DateTime timeTo) =>
            new ShortCardReportForWeeks(firstDayOfWeek, cardId, timeFrom, timeTo);

        public ShortCardReportForMonths GetShortCardReportForMonths(int cardId, DateTime timeFrom, DateTime timeTo) => new ShortCardReportForMonths(cardId, timeFrom, timeTo);

        /// <summary>
        /// Differs from GetCardDataReport only in the true flag passed to the constructor.
        /// </summary>
        public CardDataReport GetCardDataReportFiltered(int cardId, DateTime timeFrom, DateTime timeTo) => new CardDataReport(cardId, timeFrom, timeTo, true);

        public FileItem[] GetCardDataFiles(int cardId, DateTime timeFrom, DateTime timeTo) => CardDataReport.GetFiles(cardId, timeFrom, timeTo);

        public FileItem[] GetCardXmlFiles(int cardId, DateTime timeFrom, DateTime timeTo) => CardDataReport.GetXmlFiles(cardId, timeFrom, timeTo);

        public TachoFileInfo[] GetCardFileList(int cardId)
        {
            using (var db = new TachoDataEntities())
            {
                // Runs in the same way as the device list, but passes the dates and the loading
                // date as stored. The vehicle number is null when the card data has no linked
                // device.
                return db.CardDatas.Where(c => c.CardCardId == cardId).OrderBy(c => c.DateFrom).ToList()
                    .Select(c => new TachoFileInfo(c.CardDataId, c.DateFrom, c.DateTo, c.Data.Length, c.UploadDate, c.LoadingDate, c.DeviceSet?.VehicleNumber))
                    .ToArray();
            }
        }

        public FileItem GetCardFile(int cardDataId)
        {
            using (var db = new TachoDataEntities())
            {
                var c = db.CardDatas.Find(cardDataId);
                // Uses the same file name pattern as device files, with the card number in front.
                return c == null ? null : new FileItem
                {
                    FileName = string.Format("{0} {1:dd.MM.yyyy} - {2:dd.MM.yyyy}.ddd", c.CardSet.CardNumber, c.DateFrom, c.DateTo),
                    FileData = c.Data
                };
            }
        }

        public string GetCardFileXml(int cardDataId)
        {
            using (var db = new TachoDataEntities())
            {
                var c = db.CardDatas.Find(cardDataId);
                // As with device files, null means no such row and an empty string means
                // unreadable data.
                return c == null ? null : DriverHelper.ParseBuffer(c.Data, c.Data.Length);
            }
        }

        public CardVehiclesUsedElement GetVehicleUsed(int cardId, DateTime begin, DateTime end)
        {
            // CardDataReport collects the vehicles the card was used in during the period.
            return CardDataReport.GetVehicleUsed(cardId, begin, end);
        }

        #endregion
    }
}
