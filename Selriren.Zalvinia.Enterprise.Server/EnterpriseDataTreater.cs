/*
 * Creates, updates and deletes enterprise records for the caller of the current WCF operation.
 * Each method reads the caller's login from the operation's security context and stops early when
 * that login is "demo". Otherwise it opens a TachoDataEntities context built from the stored
 * Service and finds the operator with that login. It goes on only if the operator's role is named
 * "Administrator", and commits with one SaveChanges before the context is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Enterprise.Server
{
    public class EnterpriseDataTreater : IDisposable
    {
        /// <summary>
        /// The Service handed to every TachoDataEntities context opened here; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly Service _server;

        /// <summary>
        /// Empty because each operation opens and disposes its own context, so nothing outlives a
        /// call.
        /// </summary>
        public void Dispose()
        {
        }

        public EnterpriseDataTreater(Service server)
        {
            _server = server;
        }

        /// <summary>
        /// Delete Enterprise.
        /// </summary>
        /// <param name="id">Enterprise id.</param>
        public bool DeleteEnterprise(int id)
        {
            // The "demo" login is refused before any database access, so DeleteEnterprise returns
            // false.
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return false;
            }
            using (var db = new TachoDataEntities(_server))
            {
                var login = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
                // FirstOrDefault yields null for a login with no operator row, which ends the call
                // with false.
                var op = db.OperatorSet.FirstOrDefault(o => o.Login == login);
                if (op == null)
                {
                    return false;
                }
                // Only the exact role name "Administrator" passes; any other role returns false
                // without touching data.
                if (op.OperatorRole.Name != "Administrator")
                {
                    return false;
                }
                // Find looks the enterprise up by primary key; an unknown id returns false and
                // nothing is saved.
                var enterprise = db.Enterprise.Find(id);
                if (enterprise == null)
                {
                    return false;
                }
                // Clearing the three navigation collections breaks the enterprise's links to
                // operators, cards and devices before Remove, so the delete is not blocked by
                // those relations.
                enterprise.OperatorSet.Clear();
                enterprise.CardSet.Clear();
                enterprise.DeviceSet.Clear();
                db.Enterprise.Remove(enterprise);
                db.SaveChanges();
            }
            // True is reached only after SaveChanges returns; an exception from SaveChanges
            // propagates to the caller instead.
            return true;
        }

        /// <summary>
        /// Returns nothing, so a refused caller and an unknown operator both end silently with no
        /// change.
        /// </summary>
        public void AddEnterprise(string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return;
            }
            using (var db = new TachoDataEntities(_server))
            {
                var login = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
                var op = db.OperatorSet.FirstOrDefault(o => o.Login == login);
                if (op == null)
                {
                    return;
                }
                if (op.OperatorRole.Name != "Administrator")
                {
                    return;
                }
                var enterprise = db.Enterprise.Create();
                enterprise.Name = name;
                enterprise.Description = description;
                enterprise.Address = address;
                enterprise.Telephone = telephone;
                enterprise.Email = email;
                enterprise.CardNumber = cardNumber;
                enterprise.TaxpayerId = taxpayerId;
                db.Enterprise.Add(enterprise);
                // Linking the new enterprise to the creating operator makes it pass that
                // operator's filter in EnterpriseView and Visible.
                op.Enterprise.Add(enterprise);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// All seven fields are overwritten from the arguments, null included; an unknown id or
        /// refused caller returns without change or signal.
        /// </summary>
        public void UpdateEnterprise(int id, string name, string description, string address, string telephone, string email, string cardNumber, string taxpayerId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return;
            }
            using (var db = new TachoDataEntities(_server))
            {
                var login = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name;
                var op = db.OperatorSet.FirstOrDefault(o => o.Login == login);
                if (op == null)
                {
                    return;
                }
                if (op.OperatorRole.Name != "Administrator")
                {
                    return;
                }
                var enterprise = db.Enterprise.Find(id);
                if (enterprise == null)
                {
                    return;
                }
                enterprise.Name = name;
                enterprise.Description = description;
                enterprise.Address = address;
                enterprise.Telephone = telephone;
                enterprise.Email = email;
                enterprise.CardNumber = cardNumber;
                enterprise.TaxpayerId = taxpayerId;
                db.SaveChanges();
            }
        }
    }
}
