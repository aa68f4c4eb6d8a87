/*
 * Builds a per-operator snapshot of cards for a service client and keeps it current from
 * saved-change notifications. The constructor reads every card once, flags which ones are linked
 * to the chosen enterprise, and drops cards outside the operator's enterprises unless the operator
 * has the exempt login. It stores the operator id so later updates can reload that operator.
 * OnDataChanged turns the added, modified and deleted entries of one save into card rows, updates
 * the held list for added and deleted cards, applies the same filter and returns the rows tagged
 * with this view's id.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Card.Server
{
    [DataContract]
    public class CardView : IView
    {
        /// <summary>
        /// Enterprise each row is checked against for its link flag, both in the constructor and in
        /// OnDataChanged.
        /// </summary>
        private readonly int? _enterpriseId;
        /// <summary>
        /// Rows held by the view, ordered by card number as first loaded; later additions are
        /// appended at the end.
        /// </summary>
        private readonly List<CardRow> _cards = new List<CardRow>();

        public CardView(int? enterpriseId)
        {
            _enterpriseId = enterpriseId;
            ViewId = Guid.NewGuid();
            using (var context = new TachoDataEntities())
            {
                // The caller is matched to an operator by login; without a match the view stays
                // empty and ViewOperatorId keeps 0.
                var currentOperator = context.OperatorSet.FirstOrDefault(opRow => opRow.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                if (currentOperator == null)
                {
                    return;
                }
                ViewOperatorId = currentOperator.OperatorId;

                // Every card is loaded before filtering, so the filter below works on rows already
                // in memory.
                foreach (var card in context.CardSet.OrderBy(c => c.CardNumber))
                {
                    _cards.Add(new CardRow(card.CardId, card.CardNumber, card.Description, card.CardHolderName, 
                        card.ExpiryDate, card.Enterprise, card.Enterprise.Any(e => e.EnterpriseId == _enterpriseId),
                        card.CardHolderTelephone, card.CardHolderEmail, card.LoadingDate, card.UploadDate));
                }

                // Фильтрую карты, доступные оператору
                if (currentOperator.Login != "admini$trator")
                {
                    // A row stays only if its id is among the cards of any of the operator's
                    // enterprises; ToList copies the matches so removing from _cards doesn't alter
                    // the sequence being enumerated. Example: an operator in enterprises with
                    // cards {1,2} and {4} keeps 1, 2 and 4 and drops 3.
                    foreach (var cardRow in _cards.Where(cardRow => !currentOperator
                        .Enterprise
                        .SelectMany(e => e.CardSet, (e, d) => d.CardId)
                        .Contains(cardRow.Id)).ToList())
                    {
                        _cards.Remove(cardRow);
                    }
                }
            }
        }

        [DataMember]
        public Guid ViewId { get; set; }
        /// <summary>
        /// Not serialized; OnDataChanged uses it to reload the operator.
        /// </summary>
        public int ViewOperatorId { get; private set; }

        /// <summary>
        /// Returns null when the stored operator is no longer found; otherwise returns the change
        /// set for this view, whose lists may be empty.
        /// </summary>
        public ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs)
        {
            using (var context = new TachoDataEntities())
            {
                var currentOperator = context.OperatorSet.FirstOrDefault(opRow => opRow.OperatorId == ViewOperatorId);
                if (currentOperator == null)
                {
                    return null;
                }
                var addedRows = new List<Row>();
                // Added cards are re-read with Find so each row reflects the saved state,
                // including enterprise links; each row goes both into the result and into _cards.
                foreach (var row in savedChangesEventArgs.AddedRows
                    .Select(r => r.Entity).OfType<CardSet>()
                    .Select(addedCard => context.CardSet.Find(addedCard.CardId))
                    .Select(card => new CardRow(card.CardId, card.CardNumber, card.Description, card.CardHolderName,
                        card.ExpiryDate, card.Enterprise, card.Enterprise.Any(e => e.EnterpriseId == _enterpriseId),
                        card.CardHolderTelephone, card.CardHolderEmail, card.LoadingDate, card.UploadDate)))
                {
                    addedRows.Add(row);
                    _cards.Add(row);
                }
                // Modified cards are re-read the same way and reported without changing _cards.
                var modifiedRows = savedChangesEventArgs.ModifiedRows
                    .Select(r => r.Entity).OfType<CardSet>()
                    .Select(modRow => context.CardSet.Find(modRow.CardId))
                    .Select(card => new CardRow(card.CardId, card.CardNumber, card.Description, card.CardHolderName,
                        card.ExpiryDate, card.Enterprise, card.Enterprise.Any(e => e.EnterpriseId == _enterpriseId),
                        card.CardHolderTelephone, card.CardHolderEmail, card.LoadingDate, card.UploadDate)).Cast<Row>().ToList();
                // Deleted cards are gone from the store, so their rows are built from the entity
                // objects carried in the event and matched to held rows by id.
                var deletedRows = savedChangesEventArgs.DeletedRows.Select(r => r.Entity).OfType<CardSet>()
                    .Select(card => new CardRow(card.CardId, card.CardNumber, card.Description, card.CardHolderName,
                        card.ExpiryDate, card.Enterprise, card.Enterprise.Any(e => e.EnterpriseId == _enterpriseId),
                        card.CardHolderTelephone, card.CardHolderEmail, card.LoadingDate, card.UploadDate)).Cast<Row>().ToList();
                _cards.RemoveAll(c => deletedRows.Any(d => d.Id == c.Id));
                // Newly added card data counts as a change to its owning card: the row takes the
                // card's fields but the upload date of the card data.
                modifiedRows.AddRange(savedChangesEventArgs.AddedRows.Select(r => r.Entity).OfType<CardDatas>().Select(
                    cardData =>
                        new CardRow(cardData.CardCardId, cardData.CardSet.CardNumber, cardData.CardSet.Description,
                            cardData.CardSet.CardHolderName, cardData.CardSet.ExpiryDate, cardData.CardSet.Enterprise,
                            cardData.CardSet.Enterprise.Any(e => e.EnterpriseId == _enterpriseId),
                            cardData.CardSet.CardHolderTelephone, cardData.CardSet.CardHolderEmail,
                            cardData.CardSet.LoadingDate, cardData.UploadDate)));

                // Same enterprise filter as the constructor, applied to modified and added rows;
                // added rows that are filtered out are also taken back out of _cards. Deleted rows
                // are sent unfiltered.
                if (currentOperator.Login != "admini$trator")
                {
                    foreach (var cardRow in modifiedRows.OfType<CardRow>().Where(cardRow => !currentOperator
                        .Enterprise
                        .SelectMany(e => e.CardSet, (e, d) => d.CardId)
                        .Contains(cardRow.Id)).ToList())
                    {
                        modifiedRows.Remove(cardRow);
                    }

                    foreach (var cardRow in addedRows.OfType<CardRow>().Where(cardRow => !currentOperator
                        .Enterprise
                        .SelectMany(e => e.CardSet, (e, d) => d.CardId)
                        .Contains(cardRow.Id)).ToList())
                    {
                        addedRows.Remove(cardRow);
                        _cards.Remove(cardRow);
                    }
                }
                // ViewId lets the receiver match this change set to the view.
                return new ViewChangedEventArgs(
                    ViewId, addedRows, modifiedRows, deletedRows);
            }
        }

        public void AddChanges(System.Data.Entity.Infrastructure.DbEntityEntry dbEntityEntry)
        {
        }

        /// <summary>
        /// Returns the held list itself, so changes made by OnDataChanged show up here.
        /// </summary>
        [DataMember]
        public List<CardRow> Cards
        {
            get {return _cards;}
        }
    }
}
