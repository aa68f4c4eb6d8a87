using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Device.Server
{
    /// <summary>
    /// Represents the class which provides access to DeviceType's Dataservice database for the result from the query for several data rows.
    /// </summary>
    [DataContract]
    public class DeviceTypeView : IView
    {
        private readonly List<DeviceTypeRow> _deviceTypes = new List<DeviceTypeRow>();

        /// <summary>
        /// Loads every device type without company filtering. When no operator matches the caller,
        /// ViewOperatorId stays zero, but the list is still filled.
        /// </summary>
        public DeviceTypeView()
        {
            ViewId = Guid.NewGuid();

            using (var context = new TachoDataEntities())
            {
                var currentOperator = context.OperatorSet.FirstOrDefault(opRow => opRow.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);

                if (currentOperator != null)
                {
                    ViewOperatorId = currentOperator.OperatorId;
                }
                foreach (var devType in context.DeviceType)
                {
                    _deviceTypes.Add(new DeviceTypeRow(devType.DeviceTypeId, devType.Name, devType.Description));
                }
            }
        }

        /// <summary>
        /// Gets a list of Device types.
        /// </summary>
        [DataMember]
        public List<DeviceTypeRow> DeviceTypes
        {
            get
            {
                return _deviceTypes;
            }
        }

        /// <summary>
        /// Gets and sets a field ViewId which is a guid.
        /// </summary>
        [DataMember]
        public Guid ViewId { get; set; }

        /// <summary>
        /// Gets an identifier of the operator.
        /// </summary>
        public int ViewOperatorId { get; }

        /// <summary>
        /// Represents a hook for the methods that are called during the update of database.
        /// </summary>
        /// <param name="dbEntityEntry">Represents an entity's boundary data.</param>
        public void AddChanges(DbEntityEntry dbEntityEntry)
        {

        }

        /// <summary>
        /// Method producing a new View when the method AddChanges of Selriren.Base.Server.ViewManager class is executed.
        /// </summary>
        /// <param name="savedChangesEventArgs">Arguments of the event argument. These are data not yet saved in the database.</param>
        /// <returns></returns>
        public ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs)
        {
            using (var context = new TachoDataEntities())
            {
                var addedRows = new List<Row>();
                // Added types are stored in the cached list and also reported. Modified and deleted
                // types are reported and replaced in, or removed from, that list.
                foreach (var deviceTypeRow in savedChangesEventArgs.AddedRows.Select(r => r.Entity).OfType<DeviceType>().Select(deviceType => new DeviceTypeRow(deviceType.DeviceTypeId, deviceType.Name, deviceType.Description)))
                {
                    addedRows.Add(deviceTypeRow);
                    _deviceTypes.Add(deviceTypeRow);
                }

                // Modified types are re-read with Find so the notification carries the saved
                // values. If Find returns null, building the row throws.
                var modifiedRows = savedChangesEventArgs.ModifiedRows.Select(r => r.Entity).OfType<DeviceType>().Select(modRow => context.DeviceType.Find(modRow.DeviceTypeId)).Select(deviceType => new DeviceTypeRow(deviceType.DeviceTypeId, deviceType.Name, deviceType.Description)).Cast<Row>().ToList();

                var deletedRows = savedChangesEventArgs.DeletedRows.Select(r => r.Entity).OfType<DeviceType>().Select(deviceType => new DeviceTypeRow(deviceType.DeviceTypeId, deviceType.Name, deviceType.Description)).Cast<Row>().ToList();
                _deviceTypes.RemoveAll(t => modifiedRows.Concat(deletedRows).Any(r => r.Id == t.Id));
                _deviceTypes.AddRange(modifiedRows.OfType<DeviceTypeRow>());

                return new ViewChangedEventArgs(ViewId, addedRows, modifiedRows, deletedRows);
            }
        }
    }
}
