/*
 * Builds and maintains a per-client list of enterprise rows. The constructor loads every
 * enterprise ordered by name and marks OperatorRight for the operator passed in. For any caller
 * other than "admini$trator", it then drops enterprises not linked to that caller. Later,
 * OnDataChanged receives each batch of saved changes, patches the list in place, and returns a
 * ViewChangedEventArgs under ViewId listing inserted, updated and deleted rows, or null. Visible
 * opens a fresh context to re-read the view's operator for each added enterprise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Enterprise.Server 
{
    [DataContract]
    public class EnterpriseView : IView
    {
        /// <summary>
        /// Operator whose links set OperatorRight on the initial rows; a null id matches no
        /// operator, so every row then gets false.
        /// </summary>
        private readonly int? _operatorId;
        private readonly List<EnterpriseRow> _enterprises = new List<EnterpriseRow>();
        /// <summary>
        /// A new Guid for each instance; the public setter lets the data contract carry and restore
        /// it.
        /// </summary>
        private Guid _viewId = Guid.NewGuid();

        /// <summary>
        /// Enterprise view.
        /// </summary>
        /// <param name="operatorId">Id of operator displayed enterprise.</param>
        public EnterpriseView(int? operatorId)
        {
            _operatorId = operatorId;
            using (var db = new TachoDataEntities())
            {
                // If no operator matches, ViewOperatorId stays 0, but the check below then throws,
                // so a built view always has it set.
                var currentOperator = db.OperatorSet.FirstOrDefault(opRow => opRow.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                if (currentOperator != null)
                {
                    ViewOperatorId = currentOperator.OperatorId;
                }
                // Construction needs a caller known in OperatorSet; otherwise SecurityException
                // aborts it and no view exists.
                if ((from op in db.OperatorSet where op.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name select op.OperatorId).ToArray().Length == 0)
                {
                    throw new SecurityException("User not found in database.");
                }

                foreach (var enterprise in db.Enterprise.OrderBy(e => e.Name))
                {
                    // OperatorRight reflects the constructor's operatorId, which may differ from
                    // the caller whose login decides visibility.
                    _enterprises.Add(new EnterpriseRow(enterprise.EnterpriseId, enterprise.Name, enterprise.Description, enterprise.Address, enterprise.Telephone, enterprise.OperatorSet.Any(o => o.OperatorId == _operatorId), enterprise.Email, enterprise.CardNumber, enterprise.TaxpayerId));
                }

                // Example: a caller linked to enterprises 2 and 5 with loaded rows 1, 2, 5 and 7
                // keeps only 2 and 5. ToList snapshots the rows to drop so Remove does not alter
                // the sequence being enumerated.
                if (currentOperator != null && currentOperator.Login != "admini$trator")
                {
                    foreach (var enterpriseRow in _enterprises.Where(enterpriseRow => !currentOperator.Enterprise.Select(e => e.EnterpriseId).Contains(enterpriseRow.Id)).ToList())
                    {
                        _enterprises.Remove(enterpriseRow);
                    }
                }
            }
        }

        [DataMember]
        public List<EnterpriseRow> Enterprises
        {
            get { return _enterprises; }
        }

        [DataMember]
        public Guid ViewId { get { return _viewId; } set { _viewId = value; } }

        /// <summary>
        /// Set from the caller in the constructor; Visible uses it to decide whether newly added
        /// enterprises join this view.
        /// </summary>
        public int ViewOperatorId { get; private set; }

        /// <summary>
        /// Intentionally empty; this view reacts only to completed saves through OnDataChanged.
        /// </summary>
        public void AddChanges(DbEntityEntry dbEntityEntry)
        {
            //nothing
        }

        /// <summary>
        /// Check if data changed and id so produce event.
        /// </summary>
        /// <param name="savedChangesEventArgs">Database access arguments.</param>
        /// <returns>Event or null if no change.</returns>
        public ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs)
        {
            var inserted = new List<Row>();
            var updated = new List<Row>();
            var deleted = new List<Row>();

            foreach (var row in savedChangesEventArgs.AddedRows)
            {
                var enterprise = row.Entity as Zalvinia.TachoDataService.DataModel.Enterprise;
                // Each added enterprise costs one Visible call, which opens its own database
                // context.
                if (enterprise != null && Visible(enterprise.EnterpriseId))
                {
                    // Added companies are appended with OperatorRight false; the per-operator filter
                    // of the construction applies to them too.
                    var enterpriseRow = new EnterpriseRow(enterprise.EnterpriseId, enterprise.Name, enterprise.Description, enterprise.Address, enterprise.Telephone, false, enterprise.Email, enterprise.CardNumber, enterprise.TaxpayerId);
                    Enterprises.Add(enterpriseRow);
                    inserted.Add(enterpriseRow);
                }
            }

            // Only rows already in the list are refreshed; modified enterprises that were filtered
            // out stay absent, and OperatorRight is not recomputed.
            foreach (var enterprise in savedChangesEventArgs.ModifiedRows.Select(r => r.Entity).OfType<Zalvinia.TachoDataService.DataModel.Enterprise>())
            {
                var enterpriseRow = Enterprises.FirstOrDefault(c => c.Id == enterprise.EnterpriseId);
                if (enterpriseRow != null)
                {
                    enterpriseRow.Name = enterprise.Name;
                    enterpriseRow.Description = enterprise.Description;
                    enterpriseRow.Address = enterprise.Address;
                    enterpriseRow.Telephone = enterprise.Telephone;
                    enterpriseRow.Email = enterprise.Email;
                    enterpriseRow.CardNumber = enterprise.CardNumber;
                    enterpriseRow.TaxpayerId = enterprise.TaxpayerId;
                    updated.Add(enterpriseRow);
                }
            }

            foreach (var enterprise in savedChangesEventArgs.DeletedRows.Select(r => r.Entity).OfType<Zalvinia.TachoDataService.DataModel.Enterprise>())
            {
                // A deleted company leaves Enterprises; its row carries the last values and is
                // reported as deleted.
                var enterpriseRow = Enterprises.FirstOrDefault(c => c.Id == enterprise.EnterpriseId);
                if (enterpriseRow != null)
                {
                    Enterprises.Remove(enterpriseRow);
                    enterpriseRow.Name = enterprise.Name;
                    enterpriseRow.Description = enterprise.Description;
                    enterpriseRow.Address = enterprise.Address;
                    enterpriseRow.Telephone = enterprise.Telephone;
                    enterpriseRow.Email = enterprise.Email;
                    enterpriseRow.CardNumber = enterprise.CardNumber;
                    enterpriseRow.TaxpayerId = enterprise.TaxpayerId;
                    deleted.Add(enterpriseRow);
                }
            }

            // Null signals that the batch touched nothing in this view, so no event needs to be
            // sent.
            if (inserted.Count == 0 && updated.Count == 0 && deleted.Count == 0)
                return null;
            return new ViewChangedEventArgs(_viewId, inserted, updated, deleted);
        }

        /// <summary>
        /// Whether the view's operator sees the company: "admini$trator" sees all, the others the
        /// companies linked to them.
        /// </summary>
        private bool Visible(int enterpriseId)
        {
            using (var db = new TachoDataEntities())
            {
                var currentOperator = db.OperatorSet.Find(ViewOperatorId);
                // Visible when the operator row no longer exists, when its login is
                // "admini$trator", or when it links to the enterprise. For example, a deleted
                // operator makes every added enterprise visible.
                return currentOperator == null || currentOperator.Login == "admini$trator" || currentOperator.Enterprise.Any(e => e.EnterpriseId == enterpriseId);
            }
        }
    }

    /// <summary>
    /// Serializable row keyed by the enterprise id through Row; the properties are settable so
    /// OnDataChanged can update rows in place.
    /// </summary>
    [DataContract]
    public class EnterpriseRow : Row
    {
        public EnterpriseRow(int enterpriseId, string name, string description, string address, string telephone, bool operatorRight, string email, string cardNumber, string taxpayerId)
            : base(enterpriseId)
        {
            Name = name;
            Description = description;
            Address = address;
            Telephone = telephone;
            OperatorRight = operatorRight;
            Email = email;
            CardNumber = cardNumber;
            TaxpayerId = taxpayerId;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        /// <summary>
        /// True when the operator given to EnterpriseView is linked to this enterprise; rows added
        /// later always carry false.
        /// </summary>
        [DataMember]
        public bool OperatorRight { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string TaxpayerId { get; set; }
    }
}
