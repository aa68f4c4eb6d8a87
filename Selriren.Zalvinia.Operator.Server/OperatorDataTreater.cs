/*
 * Adds, changes, deletes and reads operator rows for the WCF caller, whose login comes from the
 * current operation's security context, so every method must run inside a service operation. Each
 * method opens its own TachoDataEntities and disposes it before returning. Writes first pass
 * IsAdministrator, then copy the arguments onto the row through Fill and report whether
 * SaveChanges wrote anything. Reads go through Find, which picks either the caller or another
 * operator. GetOperatorInfo also joins the live sessions that the Service keeps for the operator's
 * login.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Operator.Server
{
    /// <summary>
    /// Operator writes for the calling WCF user; like the enterprise writes, they are refused to
    /// "demo" and to operators whose role is not "Administrator".
    /// </summary>
    public class OperatorDataTreater : IDisposable
    {
        /// <summary>
        /// Passed to the contexts that do writes and read for the live sessions. The contexts that
        /// do reads here are opened without it.
        /// </summary>
        private readonly Service _server;

        public OperatorDataTreater(Service server)
        {
            _server = server;
        }

        /// <summary>
        /// Holds nothing to release. It exists so that callers can wrap each call in a using block.
        /// </summary>
        public void Dispose()
        {
        }

        private static bool IsAdministrator(TachoDataEntities db)
        {
            // The login is taken from the authenticated WCF identity, which only exists while a
            // service operation is running.
            var login = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
            // "demo" is refused before the lookup, so even a row with the Administrator role does
            // not let it in. A login with no row gives false through the null test below.
            if (login == "demo")
            {
                return false;
            }
            var op = db.OperatorSet.FirstOrDefault(o => o.Login == login);
            return op != null && op.OperatorRole.Name == "Administrator";
        }

        /// <summary>
        /// The operator with the id, or the calling one when the id is null. As in OperatorView,
        /// only "admini$trator" sees the other operators.
        /// </summary>
        private static OperatorSet Find(TachoDataEntities db, int? operatorId)
        {
            var login = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
            var caller = db.OperatorSet.FirstOrDefault(o => o.Login == login);
            // Example with the caller's id 5: a null id or 5 gives the caller's row, and 7 gives
            // row 7 only to "admini$trator", null to anyone else. With no row for the caller, a
            // null id gives null and any other id goes on to the login test.
            if (!operatorId.HasValue || caller?.OperatorId == operatorId)
            {
                return caller;
            }
            return login == "admini$trator" ? db.OperatorSet.Find(operatorId.Value) : null;
        }

        /// <summary>
        /// Overwrites every field with the arguments, nulls included. The one exception is
        /// Password, which keeps its stored value when none is given.
        /// </summary>
        private static void Fill(TachoDataEntities db, OperatorSet op, string login, string name, string description, string password,
            int[] enterpriseIds, int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image)
        {
            op.Login = login;
            op.Name = name;
            op.Description = description;
            // The clients do not get the stored password: none given keeps it.
            op.Password = password ?? op.Password;
            op.OperatorStatusId = operatorStatusId;
            op.OperatorRoleId = operatorRoleId;
            op.Telephone = telephone;
            op.Email = email;
            op.Image = image;
            // Clearing first makes enterpriseIds the whole set of links. Enterprises left out lose
            // their link, ids with no row are skipped, and a null array leaves the operator with
            // no enterprises.
            op.Enterprise.Clear();
            foreach (var id in enterpriseIds ?? new int[0])
            {
                var enterprise = db.Enterprise.Find(id);
                if (enterprise != null)
                {
                    op.Enterprise.Add(enterprise);
                }
            }
        }

        /// <summary>
        /// False when the login is taken, or the caller may not add operators.
        /// </summary>
        public bool AddNewOperator(string login, string name, string description, string password, int[] enterpriseIds,
            int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image)
        {
            using (var db = new TachoDataEntities(_server))
            {
                // Both refusals give the same false, so the client cannot tell which one applied.
                if (!IsAdministrator(db) || db.OperatorSet.Any(o => o.Login == login))
                {
                    return false;
                }
                // Nothing reaches the database until SaveChanges. The count it returns includes
                // the link rows that Fill adds.
                var op = db.OperatorSet.Create();
                Fill(db, op, login, name, description, password, enterpriseIds, operatorStatusId, operatorRoleId, telephone, email, image);
                db.OperatorSet.Add(op);
                return db.SaveChanges() > 0;
            }
        }

        public bool UpdateOperator(int operatorId, string login, string name, string description, string password, int[] enterpriseIds,
            int operatorStatusId, int operatorRoleId, string telephone, string email, byte[] image)
        {
            using (var db = new TachoDataEntities(_server))
            {
                var op = db.OperatorSet.Find(operatorId);
                // The duplicate test skips the row being updated, so keeping the same login
                // passes. It fails only when another operator already has the new login.
                if (!IsAdministrator(db) || op == null || db.OperatorSet.Any(o => o.Login == login && o.OperatorId != operatorId))
                {
                    return false;
                }
                Fill(db, op, login, name, description, password, enterpriseIds, operatorStatusId, operatorRoleId, telephone, email, image);
                return db.SaveChanges() > 0;
            }
        }

        public bool DeleteOperator(int operatorId)
        {
            using (var db = new TachoDataEntities(_server))
            {
                var op = db.OperatorSet.Find(operatorId);
                if (!IsAdministrator(db) || op == null)
                {
                    return false;
                }
                // Clearing the links first lets their join rows go in the same SaveChanges as the
                // operator row.
                op.Enterprise.Clear();
                db.OperatorSet.Remove(op);
                return db.SaveChanges() > 0;
            }
        }

        public byte[] GetOperatorImage(int? operatorId)
        {
            using (var db = new TachoDataEntities())
            {
                return Find(db, operatorId)?.Image;
            }
        }

        public OperatorRow GetOperatorInfo(int? operatorId)
        {
            using (var db = new TachoDataEntities())
            {
                var op = Find(db, operatorId);
                if (op == null)
                {
                    return null;
                }
                // Each session with the same login becomes its Address, a space and its Time in
                // local time, and these are joined by ", ". The text is empty when there are none.
                var sessions = string.Join(", ", _server.Sessions.Where(s => s.Login == op.Login)
                    .Select(s => s.Address + " " + s.Time.ToLocalTime()));
                return new OperatorRow(op.OperatorId, op.Login, op.Name, op.Description, op.Password,
                    op.Enterprise.Select(e => e.EnterpriseId).ToArray(), op.Enterprise.Select(e => e.Name).ToArray(),
                    op.OperatorStatus.Name, op.OperatorStatusId, op.OperatorRole.Name, op.OperatorRoleId,
                    op.OperatorRole.Description, op.OperatorStatus.Description, op.Telephone, op.Email, sessions);
            }
        }
    }
}
