/*
 * Packages one card's details and the enterprises linked to it into a serializable data-contract
 * row. The card id goes to the base Row, the remaining constructor arguments are copied into
 * properties, and each enterprise data model is converted into an EnterpriseRow held in a list
 * owned by the row.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Selriren.Base.Server;
using Selriren.Zalvinia.Enterprise.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Card.Server
{
    [DataContract]
    public class CardRow : Row
    {
        /// <summary>
        /// Created once per instance and never reassigned, so the Enterprises getter always returns
        /// this same list.
        /// </summary>
        private readonly List<EnterpriseRow> _enterprises = new List<EnterpriseRow>();

        public CardRow(int cardId, string cardNumber, string description, string cardHolderName, DateTime? expiryDate,
            IEnumerable<TachoDataService.DataModel.Enterprise> enterprises, bool enterpriseRight, string cardHolderTelphone,
            string cardHolderEmail, DateTime? loadingDate, DateTime? uploadingDate)
            : base(cardId)
        {
            CardNumber = cardNumber;
            Description = description;
            CardHolderName = cardHolderName;
            ExpiryDate = expiryDate;
            EnterpriseRight = enterpriseRight;
            CardHolderTelphone = cardHolderTelphone;
            CardHolderEmail = cardHolderEmail;
            LoadingDate = loadingDate;
            UploadingDate = uploadingDate;

            // A null sequence is allowed and simply leaves Enterprises empty.
            if (enterprises != null)
            {
                foreach (var e in enterprises)
                {
                    // Rows are added in the order the source yields them, each built with a
                    // constant false for the sixth argument whatever the source enterprise holds.
                    Enterprises.Add(new EnterpriseRow(e.EnterpriseId, e.Name, e.Description, e.Address, e.Telephone, false, e.Email, e.CardNumber, e.TaxpayerId));
                }
            }
        }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string CardHolderName { get; set; }

        [DataMember]
        public DateTime? ExpiryDate { get; set; }

        [DataMember]
        public bool EnterpriseRight { get; set; }

        [DataMember]
        public string CardHolderTelphone { get; set; }

        [DataMember]
        public string CardHolderEmail { get; set; }

        [DataMember]
        public DateTime? LoadingDate { get; set; }

        [DataMember]
        public DateTime? UploadingDate { get; set; }

        /// <summary>
        /// There is no setter, so callers can add or remove items but cannot swap in another list.
        /// </summary>
        [DataMember]
        public List<EnterpriseRow> Enterprises { get { return _enterprises; } }
    }
}
