using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Selriren.Base.Server;
using Selriren.Zalvinia.Enterprise.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Device.Server
{
    /// <summary>
    /// Represents the class that provides access to Device-table and Device DataService's database for Device related transactions.
    /// </summary>
    [DataContract]
    public class DeviceRow : Row
    {
        /// <summary>
        /// Builds one serialisable device row. The base row id is the numeric database key, while
        /// DeviceId carries the string identifier.
        /// </summary>
        public DeviceRow(int deviceId, string deviceNumber, string description, bool enterpriseRight,
            int deviceTypeId, string manufactureName, string vehicleNumber, DateTime? dateNextService,
            string deviceOwnerTelephone, string deviceOwnerEmail, DateTime? loadingDate,
            IEnumerable<TachoDataService.DataModel.Enterprise> enterprises, DateTime? uploadDate, string id) : base(deviceId)
        {
            DeviceNumber = deviceNumber;
            Description = description;
            EnterpriseRight = enterpriseRight;
            DeviceTypeId = deviceTypeId;
            ManufactureName = manufactureName;
            VehicleNumber = vehicleNumber;
            DateNextService = dateNextService;
            DeviceOwnerTelephone = deviceOwnerTelephone;
            DeviceOwnerEmail = deviceOwnerEmail;
            LoadingDate = loadingDate;
            UploadDate = uploadDate;
            DeviceId = id;

            // Each row opens its own database context to load its device type, so building many
            // rows costs one lookup per row. If no device type matches, DeviceType stays null.
            using (var context = new TachoDataEntities())
            {
                var dType = context.DeviceType.Find(deviceTypeId);
                if (dType != null)
                {
                    DeviceType = new DeviceTypeRow(dType.DeviceTypeId, dType.Name, dType.Description);
                }
            }

            // A null enterprises argument, as for deleted devices, leaves Enterprises empty rather
            // than null.
            if (enterprises != null)
            {
                foreach (var enterprise in enterprises)
                {
                    // The enterprise right flag is always false for the nested enterprise rows.
                    Enterprises.Add(new EnterpriseRow(enterprise.EnterpriseId, enterprise.Name, enterprise.Description, enterprise.Address, enterprise.Telephone, false, enterprise.Email, enterprise.CardNumber, enterprise.TaxpayerId));
                }
            }
        }

        /// <summary>
        /// Gets a list of enterprises.
        /// </summary>
        [DataMember]
        public List<EnterpriseRow> Enterprises { get; } = new List<EnterpriseRow>();

        /// <summary>
        /// Gets and sets or returns the device number of the device.
        /// </summary>
        [DataMember]
        public string DeviceNumber { get; set; }

        /// <summary>
        /// Gets and sets the description of the device.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets and sets a boolean value which checks that the user has right on the device enterprise; gets true if the user has any enterprise defined privileges.
        /// </summary>
        [DataMember]
        public bool EnterpriseRight { get; set; }

        /// <summary>
        /// Gets and sets the Device type using device type Id.
        /// </summary>
        [DataMember]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Gets and sets the device manufacture's name.
        /// </summary>
        [DataMember]
        public string ManufactureName { get; set; }

        /// <summary>
        /// Gets and sets the device vehicle number.
        /// </summary>
        [DataMember]
        public string VehicleNumber { get; set; }

        /// <summary>
        /// Gets and sets the next service date of the device.
        /// </summary>
        [DataMember]
        public DateTime? DateNextService { get; set; }

        /// <summary>
        /// Gets and sets the device owner telephone, which is printed while loading.
        /// </summary>
        [DataMember]
        public string DeviceOwnerTelephone { get; set; }

        /// <summary>
        /// Gets and sets the device owner email, which is printed while loading.
        /// </summary>
        [DataMember]
        public string DeviceOwnerEmail { get; set; }

        /// <summary>
        /// Gets and sets the device loading date, which is printed while loading.
        /// </summary>
        [DataMember]
        public DateTime? LoadingDate { get; set; }

        /// <summary>
        /// Gets and sets the upload date of the device.
        /// </summary>
        [DataMember]
        public DateTime? UploadDate { get; set; }

        /// <summary>
        /// Gets and sets the type of the device.
        /// </summary>
        [DataMember]
        public DeviceTypeRow DeviceType { get; set; }

        /// <summary>
        /// Gets and sets the device Id of the Device.
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }
    }
}
