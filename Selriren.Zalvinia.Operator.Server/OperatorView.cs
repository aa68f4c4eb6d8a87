/*
 * Builds and maintains one client's snapshot of operators, roles and statuses, with the caller
 * taken from the WCF security context. The constructor loads all roles and statuses and every
 * operator with its enterprises, role, status and live sessions. It then cuts the list down to the
 * caller's own row unless the caller's login is "admini$trator". OnDataChanged turns saved entity
 * changes into added, modified and deleted rows and updates Operators in place, while
 * GetSessionChanges refreshes only the session texts. Both read the shared Service.Sessions and
 * tag their results with ViewId.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel;
using System.Text;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Operator.Server
{
    [DataContract]
    public class OperatorView : IView
    {
        /// <summary>
        /// Kept only for its Sessions list, which is read again on every change check.
        /// </summary>
        private readonly Service _service;

        /// <summary>
        /// A new Guid is created for each instance and passed in every ViewChangedEventArgs that
        /// this view returns.
        /// </summary>
        [DataMember]
        public Guid ViewId { get; set; } = Guid.NewGuid();

        [DataMember]
        public List<OperatorRow> Operators { get; } = new List<OperatorRow>();

        [DataMember]
        public List<OperatorRoleRow> OperatorRoles { get; } = new List<OperatorRoleRow>();

        [DataMember]
        public List<OperatorStatusRow> OperatorStatuses { get; } = new List<OperatorStatusRow>();

        public OperatorView(Service service)
        {
            _service = service;

            // A single context serves the whole load, so the Enterprise, OperatorStatus and
            // OperatorRole navigations used below are read while it is open.
            using (var db = new TachoDataEntities())
            {
                foreach (var roleRow in db.OperatorRole)
                {
                    OperatorRoles.Add(new OperatorRoleRow(roleRow.OperatorRoleId, roleRow.Name, roleRow.Description));
                }

                foreach (var statusRow in db.OperatorStatus)
                {
                    OperatorStatuses.Add(new OperatorStatusRow(statusRow.OperatorStatusId, statusRow.Name,
                        statusRow.Description));
                }

                // The caller's identity comes from OperationContext.Current, so this constructor
                // must run inside a service operation.
                var currentOperator =
                    db.OperatorSet.FirstOrDefault(opRow =>
                        opRow.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                if (currentOperator != null)
                {
                    ViewOperatorId = currentOperator.OperatorId;
                }

                // Construction fails with a SecurityException when no operator has the caller's
                // login, so no view is built for an unknown caller.
                if (
                    db.OperatorSet.Where(
                        op => op.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name)
                        .Select(op => op.OperatorId)
                        .ToArray()
                        .Length == 0)
                {
                    throw new SecurityException("User not found in database.");
                }

                // One read of the session list serves all operators in this loop.
                var sessions = service.Sessions;
                
                // The ordering by Name sets the order of Operators as the clients receive it.
                foreach (var set in db.OperatorSet.OrderBy(o => o.Name))
                {
                    var sb = new StringBuilder();
                    foreach (
                        var session in
                            sessions.Where(
                                s => s.Login == set.Login))
                    {
                        // For two sessions, the text becomes "addr1 time1, addr2 time2, ", and the
                        // step below drops the final ", ".
                        sb.Append(session.Address);
                        sb.Append(" ");
                        sb.Append(session.Time.ToLocalTime());
                        sb.Append(", ");
                    }

                    if (sb.Length != 0)
                    {
                        sb.Remove(sb.Length - 2, 2);
                    }

                    // Status and role fields are read through the operator's navigations; an
                    // operator without a status or role would fail here.
                    Operators.Add(new OperatorRow(set.OperatorId,
                        set.Login,
                        set.Name,
                        set.Description,
                        set.Password,
                        set.Enterprise.Select(e => e.EnterpriseId).ToArray(),
                        set.Enterprise.Select(e => e.Name).ToArray(),
                        set.OperatorStatus.Name,
                        set.OperatorStatus.OperatorStatusId,
                        set.OperatorRole.Name,
                        set.OperatorRole.OperatorRoleId,
                        set.OperatorRole.Description,
                        set.OperatorStatus.Description,
                        set.Telephone,
                        set.Email,
                        sb.ToString()));
                }


                // For any other login, only the caller's own row stays. ToList copies the rows to
                // drop first, so Operators is not changed while it is being enumerated.
                if (currentOperator != null)
                {
                    if (currentOperator.Login != "admini$trator") //Admini$trator should see the Administrator too
                    {
                        foreach (var operatorRow in
                            Operators.Where(operatorRow => currentOperator.OperatorId != operatorRow.Id).ToList())
                        {
                            Operators.Remove(operatorRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the caller's operator id. OnDataChanged uses it to look up the viewer's login
        /// again.
        /// </summary>
        public int ViewOperatorId { get; }

        /// <summary>
        /// Does nothing with the entry; rows here change only through OnDataChanged and
        /// GetSessionChanges.
        /// </summary>
        public void AddChanges(DbEntityEntry dbEntityEntry)
        {
        }

        /// <summary>
        /// Check for changes to rows that are relevant for the view
        /// </summary>
        public ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs)
        {
            // Each list collects rows to be sent as one ViewChangedEventArgs. A row can be in more
            // than one list only when the same save adds and deletes it.
            var addedRows = new List<Row>();
            var modifiedRows = new List<Row>();
            var deletedRows = new List<Row>();

            using (var db = new TachoDataEntities())
            {
                foreach (var r in savedChangesEventArgs.AddedRows)
                {
                    var s = r.Entity as OperatorSet;
                    // As at construction, only "admini$trator" sees the other operators.
                    if (s != null && db.OperatorSet.Find(ViewOperatorId)?.Login == "admini$trator")
                    {
                        // The entity is read again so that its Enterprise, OperatorRole and
                        // OperatorStatus navigations load through this context. Scalar values come
                        // from the saved entity s, and Sessions starts empty.
                        var set = db.OperatorSet.Find(s.OperatorId);
                        var row = new OperatorRow(s.OperatorId, s.Login, s.Name, s.Description, s.Password,
                            set.Enterprise.Select(e => e.EnterpriseId).ToArray(),
                            set.Enterprise.Select(e => e.Name).ToArray(),
                            db.OperatorStatus.Find(s.OperatorStatusId).Name, s.OperatorStatusId,
                            db.OperatorRole.Find(s.OperatorRoleId).Name, s.OperatorRoleId, set.OperatorRole.Description, 
                            set.OperatorStatus.Description, s.Telephone, s.Email, string.Empty);
                        Operators.Add(row);
                        addedRows.Add(row);
                    }
                }
            }

            // One read of the session list serves all modified operators.
            var sessions = _service.Sessions;
            foreach (var set in savedChangesEventArgs.ModifiedRows.Select(r => r.Entity).OfType<OperatorSet>())
            {
                using (var db = new TachoDataEntities())
                {
					// The operator is reloaded from a fresh context; if it is no longer stored,
					// the change is skipped.
					var stored = db.OperatorSet.Find(set.OperatorId);
                    if (stored == null)
                    {
                        continue;
                    }

                    // Only rows already in this view are updated. A view limited to the caller's
                    // own row therefore ignores changes to other operators.
                    var row = Operators.FirstOrDefault(c => c.Id == set.OperatorId);
                    if (row == null)
                    {
                        continue;
                    }

                    // Names, descriptions, login and password come from the stored entity, while
                    // ids, telephone and email come from the changed entity.
                    row.Name = stored.Name;
                    row.Description = stored.Description;
                    row.Login = stored.Login;
                    row.Password = stored.Password;
                    row.EnterpriseIds = stored.Enterprise.Select(e => e.EnterpriseId).ToArray();
                    row.EnterpriseNames = stored.Enterprise.Select(e => e.Name).ToArray();
                    row.StatusName = stored.OperatorStatus.Name;
                    row.RoleName = stored.OperatorRole.Name;
                    row.StatusDescription = stored.OperatorStatus.Description;
                    row.RoleDescription = stored.OperatorRole.Description;
                    row.OperatorStatusId = set.OperatorStatusId;
                    row.OperatorRoleId = set.OperatorRoleId;
                    row.Telephone = set.Telephone;
                    row.Email = set.Email;
                    var sb = new StringBuilder();
                    foreach (var session in sessions.Where(s => s.Login == row.Login))
                    {
                        sb.Append(session.Address);
                        sb.Append(" ");
                        sb.Append(session.Time.ToLocalTime());
                        sb.Append(", ");
                    }

                    if (sb.Length != 0)
                    {
                        sb.Remove(sb.Length - 2, 2);
                    }

                    // Sessions are overwritten only when some remain. An operator whose sessions
                    // have all ended keeps the old text until GetSessionChanges clears it.
                    if (sb.Length != 0)
                    {
                        row.Sessions = sb.ToString();
                    }

                    modifiedRows.Add(row);
                }
            }

            using (var db = new TachoDataEntities())
            {
                // When an enterprise changes, each row that lists its id gets its enterprise names
                // read again from the database. EnterpriseIds keeps its current values.
                foreach (var enterprise in savedChangesEventArgs.ModifiedRows.Select(r => r.Entity).OfType<TachoDataService.DataModel.Enterprise>())
                {
                    foreach (var r in Operators.Where(o => o.EnterpriseIds.Contains(enterprise.EnterpriseId)))
                    {
                        var set = db.OperatorSet.Find(r.Id);
                        if (set != null)
                        {
                            r.EnterpriseNames = set.Enterprise.Select(e => e.Name).ToArray();
                            // This check stops a row being reported twice when it was also
                            // modified as an operator or belongs to several changed enterprises.
                            if (!modifiedRows.OfType<OperatorRow>().Any(o => o.Id == r.Id))
                            {
                                modifiedRows.Add(r);
                            }
                        }
                    }
                }
            }

            // The deleted entity's last values are copied onto the row before it is reported, so
            // clients receive its final name and login.
            foreach (var set in savedChangesEventArgs.DeletedRows.Select(r => r.Entity).OfType<OperatorSet>())
            {
                var row = Operators.FirstOrDefault(c => c.Id == set.OperatorId);
                if (row != null)
                {
                    row.Name = set.Name;
                    row.Description = set.Description;
                    row.Login = set.Login;
                    row.Password = set.Password;

                    deletedRows.Add(row);
                }
            }

            // Rows are removed only after all deletions are collected; a row not in Operators is
            // still reported but not removed.
            foreach (var row in deletedRows.Where(row => Operators.Contains(row)))
            {
                Operators.Remove((OperatorRow) row);
            }

            // Null means nothing relevant to this view changed, so callers must handle a null
            // result.
            if (addedRows.Count == 0 && modifiedRows.Count == 0 && deletedRows.Count == 0)
            {
                return null;
            }

            return new ViewChangedEventArgs(ViewId, addedRows, modifiedRows, deletedRows);
        }

        /// <summary>
        /// Rebuilds the session text for every row. A row with sessions is reported as modified on
        /// each call, even when its text is unchanged. A row that has lost all its sessions is
        /// cleared and reported once.
        /// </summary>
        public ViewChangedEventArgs GetSessionChanges()
        {
            var addedRows = new List<Row>();
            var modifiedRows = new List<Row>();
            var deletedRows = new List<Row>();

            var sessions = _service.Sessions;
            foreach (var row in Operators)
            {
                var sb = new StringBuilder();
                foreach (var session in sessions.Where(s => s.Login == row.Login))
                {
                    sb.Append(session.Address);
                    sb.Append(" ");
                    sb.Append(session.Time.ToLocalTime());
                    sb.Append(", ");
                }

                if (sb.Length != 0)
                {
                    sb.Remove(sb.Length - 2, 2);
                }

                if (sb.Length != 0)
                {
                    row.Sessions = sb.ToString();
                    modifiedRows.Add(row);
                }
                else if (!String.IsNullOrEmpty(row.Sessions))
                {
                    row.Sessions = String.Empty;
                    modifiedRows.Add(row);
                }
            }

            // Unlike OnDataChanged, this never returns null; the added and deleted lists are
            // always empty.
            return new ViewChangedEventArgs(ViewId, addedRows, modifiedRows, deletedRows);
        }
    }
}
