using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.Enterprise.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Device.Server
{
    /// <summary>
    /// Represents the class which provides access to Device Dataservice's database for the result from the query for several data rows.
    /// </summary>
    [DataContract]
    public class DeviceView : IView
    {
        private readonly List<DeviceRow> _devices = new List<DeviceRow>();
        private readonly int? _enterpriseId;

        /// <summary>
        /// Builds the view for the operator whose login matches the WCF caller's identity. If no
        /// operator matches, the view stays empty and ViewOperatorId keeps its default of zero.
        /// </summary>
        public DeviceView(int? enterpriseId)
        {
            _enterpriseId = enterpriseId;

            // The type view is built before the operator lookup, so it is filled even when the
            // device list stays empty.
            DeviceTypeView = new DeviceTypeView();

            ViewId = Guid.NewGuid();

            using (var context = new TachoDataEntities())
            {
                // The first operator whose login equals the caller's primary identity name becomes
                // the view's operator; this needs a current WCF operation context.
                var currentOperator = context.OperatorSet.FirstOrDefault(opRow => opRow.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);

                if (currentOperator == null)
                {
                    return;
                }

                ViewOperatorId = currentOperator.OperatorId;

                // Every device is loaded first, ordered by device number, and rows outside the
                // operator's companies are removed afterwards. The kept rows stay in device-number
                // order.
                foreach (var device in context.DeviceSet.OrderBy(d => d.DeviceNumber))
                {
                    // EnterpriseRight is true only when one of the device's enterprises has the id
                    // given to the constructor. A null enterprise id never matches a real
                    // enterprise id, so it yields false.
                    _devices.Add(new DeviceRow(device.DeviceId, device.DeviceNumber, device.Description, device.Enterprise.Any(opRow => _enterpriseId == opRow.EnterpriseId), device.DeviceTypeId, device.ManufactureName, device.VehicleNumber, device.DateNextService, device.DeviceOwnerTelephone, device.DeviceOwnerEmail, device.LoadingDate, device.Enterprise, device.UploadDate, device.Id));
                }

                // Only the operator with this exact login keeps the full device list; every other
                // operator is filtered by the devices of their own enterprises.
                if (currentOperator.Login != "admini$trator")
                {
                    // The doomed rows are collected with ToList before removal, because removing
                    // from _devices while enumerating it would throw.
                    foreach (var dev in _devices.Where(deviceRow => !currentOperator.Enterprise.SelectMany(e => e.DeviceSet).Select(d => d.DeviceId).Contains(deviceRow.Id)).ToList())
                    {
                        _devices.Remove(dev);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of Devices.
        /// </summary>
        [DataMember]
        private List<DeviceRow> Devices
        {
            get
            {
                return _devices;
            }
        }

        /// <summary>
        /// Gets and setsDeviceTypeView which is a field in DeviceView.
        /// </summary>
        [DataMember]
        public DeviceTypeView DeviceTypeView { get; set; }

        /// <summary>
        /// Gets and sets a field ViewId with Guid as value.
        /// </summary>
        [DataMember]
        public Guid ViewId { get; set; }

        /// <summary>
        /// Method producing a new View when the method AddChanges of Selriren.Base.Server.ViewManager class is executed.
        /// </summary>
        /// <param name="savedChangesEventArgs">Arguments of the event argument. These are data not yet saved in the database.</param>
        /// <returns></returns>
        public ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs)
        {
            using (var context = new TachoDataEntities())
            {
                // The operator is looked up again by the id stored at construction, since this
                // call may not run inside the original caller's operation context. A missing
                // operator yields null instead of an empty change set.
                var currentOperator = context.OperatorSet.FirstOrDefault(o => o.OperatorId == ViewOperatorId);

                if (currentOperator == null)
                {
                    return null;
                }

                var addedRows = new List<Row>();
                // Added devices are appended to _devices before the visibility filter below runs,
                // which takes the rows it drops out of _devices again.
                foreach (var deviceRow in savedChangesEventArgs.AddedRows.Select(r => r.Entity).OfType<DeviceSet>().Select(deviceSet => new DeviceRow(deviceSet.DeviceId, deviceSet.DeviceNumber, deviceSet.Description, context.DeviceSet.Find(deviceSet.DeviceId).Enterprise.Any(opRow => _enterpriseId == opRow.EnterpriseId), deviceSet.DeviceTypeId, deviceSet.ManufactureName, deviceSet.VehicleNumber, deviceSet.DateNextService, deviceSet.DeviceOwnerTelephone, deviceSet.DeviceOwnerEmail, deviceSet.LoadingDate, context.DeviceSet.Find(deviceSet.DeviceId).Enterprise, deviceSet.UploadDate, deviceSet.Id)))
                {
                    _devices.Add(deviceRow);
                    addedRows.Add(deviceRow);
                }

                // Modified devices are re-read from the database so the row carries the stored
                // values and enterprises, not those of the entity in the event.
                var modifiedRows = savedChangesEventArgs.ModifiedRows.Select(r => r.Entity).OfType<DeviceSet>().Select(modRow => context.DeviceSet.Find(modRow.DeviceId)).Select(device => new DeviceRow(device.DeviceId, device.DeviceNumber, device.Description, device.Enterprise.Any(opRow => _enterpriseId == opRow.EnterpriseId), device.DeviceTypeId, device.ManufactureName, device.VehicleNumber, device.DateNextService, device.DeviceOwnerTelephone, device.DeviceOwnerEmail, device.LoadingDate, context.DeviceSet.Find(device.DeviceId).Enterprise, device.UploadDate, device.Id)).Cast<Row>().ToList();

                // Deleted devices are built from the entity in the event with no enterprise list,
                // because the database row no longer exists. They are taken out of _devices.
                var deletedRows = savedChangesEventArgs.DeletedRows.Select(r => r.Entity).OfType<DeviceSet>().Select(deviceSet => new DeviceRow(deviceSet.DeviceId, deviceSet.DeviceNumber, deviceSet.Description, deviceSet.Enterprise.Any(opRow => _enterpriseId == opRow.EnterpriseId), deviceSet.DeviceTypeId, deviceSet.ManufactureName, deviceSet.VehicleNumber, deviceSet.DateNextService, deviceSet.DeviceOwnerTelephone, deviceSet.DeviceOwnerEmail, deviceSet.LoadingDate, null, deviceSet.UploadDate, deviceSet.Id)).Cast<Row>().ToList();
                _devices.RemoveAll(d => deletedRows.Any(r => r.Id == d.Id));

                // A newly added DeviceDatas entry is reported as a change to its parent device,
                // carrying the data's upload date.
                modifiedRows.AddRange(savedChangesEventArgs.AddedRows.Select(r => r.Entity).OfType<DeviceDatas>().Select(deviceData => new DeviceRow(deviceData.DeviceDeviceId, deviceData.DeviceSet.DeviceNumber, deviceData.DeviceSet.Description, deviceData.DeviceSet.Enterprise.Any(opRow => _enterpriseId == opRow.EnterpriseId), deviceData.DeviceSet.DeviceTypeId, deviceData.DeviceSet.ManufactureName, deviceData.DeviceSet.VehicleNumber, deviceData.DeviceSet.DateNextService, deviceData.DeviceSet.DeviceOwnerTelephone, deviceData.DeviceSet.DeviceOwnerEmail, deviceData.DeviceSet.LoadingDate, context.DeviceSet.Find(deviceData.DeviceSet.DeviceId).Enterprise, deviceData.UploadDate, deviceData.DeviceSet.Id)));

                // Deleted rows are not filtered, so every operator receives every device deletion.
                if (currentOperator.Login != "admini$trator")
                {
                    // ToList materialises the query before any removal from modifiedRows. It runs
                    // on this thread: the operator's enterprises load lazily from one context.
                    foreach (var mod in modifiedRows.OfType<DeviceRow>().Where(deviceRow => !currentOperator.Enterprise.SelectMany(e => e.DeviceSet).Select(d => d.DeviceId).Contains(deviceRow.Id)).ToList())
                    {
                        modifiedRows.Remove(mod);
                    }
                    foreach (var add in addedRows.OfType<DeviceRow>().Where(deviceRow => !currentOperator.Enterprise.SelectMany(e => e.DeviceSet).Select(d => d.DeviceId).Contains(deviceRow.Id)).ToList())
                    {
                        addedRows.Remove(add);
                        _devices.Remove(add);
                    }
                }

                // Device type changes from the same save are merged into this view's notification
                // under this view's id.
                var result = DeviceTypeView.OnDataChanged(savedChangesEventArgs);
                addedRows.AddRange(result.AddedRows);
                modifiedRows.AddRange(result.ModifiedRows);
                deletedRows.AddRange(result.DeletedRows);
                return new ViewChangedEventArgs(ViewId, addedRows, modifiedRows, deletedRows);
            }
        }

        /// <summary>
        /// Represents a hook for the methods that are called during the update of database.
        /// </summary>
        /// <param name="dbEntityEntry">Represents an entity's boundary data.</param>
        public void AddChanges(DbEntityEntry dbEntityEntry)
        {

        }

        /// <summary>
        /// Gets an identifier of the operator.
        /// </summary>
        public int ViewOperatorId { get; }
    }
}
