/*
 * Creates, updates and deletes card records for the calling service user. Each call opens its own
 * TachoDataEntities context bound to the stored Service and commits with a single SaveChanges.
 * Every method first reads the caller's identity name from the current WCF operation context and
 * refuses the literal demo login. Cards are tied to enterprises through the card's Enterprise
 * collection, and the add paths in AddCard and UpdateCard attach at most one enterprise. Results
 * come back as a bool or as a CardResult that pairs a success flag with a message.
 */
using System;
using Selriren.Base.Server;
using Selriren.Zalvinia.TachoDataService.DataModel;
using System.Linq;
using System.ServiceModel;

namespace Selriren.Zalvinia.Card.Server
{
    public class CardDataTreater : IDisposable
    {
        /// <summary>
        /// Service handed to every TachoDataEntities this class opens; the class holds no other
        /// state, so Dispose has nothing to release.
        /// </summary>
        private readonly Service _server;
        public CardDataTreater( Service server)
        {
            _server = server;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns false for the demo login or an unknown id, and true once the card and its
        /// dependent rows are deleted.
        /// </summary>
        public bool DeleteCard(int cardId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return false;
            }
            using (var context = new TachoDataEntities(_server))
            {
                // Find looks up by primary key, so cardId must be the card's key, not its printed
                // card number.
                var card = context.CardSet.Find(cardId);
                if (card == null)
                {
                    return false;
                }
                // Card data, activity and event rows are removed before the card itself so none
                // are left referring to a deleted card; ToList copies each collection first
                // because removing an entity can change the navigation collection being iterated.
                foreach (var cardData in card.CardDatas.ToList())
                {
                    context.CardDatas.Remove(cardData);
                }
                foreach (var activityData in card.Activity_Data.ToList())
                {
                    context.Activity_Data.Remove(activityData);
                }
                foreach (var eventData in card.Event_Data.ToList())
                {
                    context.Event_Data.Remove(eventData);
                }
                // Clearing the navigation collections detaches the card from its events,
                // activities and enterprises; for Enterprise this drops the link rows, not the
                // enterprises themselves.
                card.Event_Data.Clear();
                card.Activity_Data.Clear();
                card.Enterprise.Clear();
                card.Enterprise.Clear();
                context.CardSet.Remove(card);
                // One SaveChanges commits all the removals together.
                context.SaveChanges();
            }
            return true;
        }


        /// <summary>
        /// Every field is assigned unconditionally, so a null telephone, email or loading date
        /// overwrites the stored value with null; enterprise links change only when the matching
        /// optional id is given.
        /// </summary>
        public CardResult UpdateCard(int cardId, string cardNumber, string cardDescription, 
            int? addEnterpriseRight, int? removeEnterpriseRight, string holderTelephone, string holderEmail, DateTime? loadingDate)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return new CardResult {Reason = Resources.OperationNotAvailableForDemo, Result = false};
            }
            using (var context = new TachoDataEntities(_server))
            {
                var card = context.CardSet.Find(cardId);
                if (card == null)
                {
                    return new CardResult {Reason = Resources.CardNotFound, Result = false};
                }
                var thisOperator = context.OperatorSet.FirstOrDefault(o => o.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                // Example: renaming card 5 to a number already held by card 8 returns CardExits,
                // while keeping card 5's own number passes because the ids match.
                var thisCard = context.CardSet.FirstOrDefault(c => c.CardNumber == cardNumber);
                if ((thisCard != null) && (card.CardId != thisCard.CardId))
                {
                    return new CardResult {Reason = Resources.CardExits, Result = false};
                }
                card.CardNumber = cardNumber;
                card.Description = cardDescription;
                card.CardHolderTelephone = holderTelephone;
                card.CardHolderEmail = holderEmail;
                card.LoadingDate = loadingDate;
                // Removal runs only when the given enterprise is currently linked, and the
                // following Clear then empties the whole collection, so the card keeps no
                // enterprise link.
                if (removeEnterpriseRight.HasValue && card.Enterprise.Any(op => op.EnterpriseId == removeEnterpriseRight.Value))
                {
                    var enterprise = context.Enterprise.FirstOrDefault(op => op.EnterpriseId == removeEnterpriseRight);
                    if (enterprise != null)
                    {
                        card.Enterprise.Remove(enterprise);
                    }
                    card.Enterprise.Clear();
                }
                // Adding is skipped when the enterprise is already linked; otherwise existing
                // links are cleared first. Example: a card linked to 3 with addEnterpriseRight 7
                // ends linked to {7}, or to none if 7 is not found. With both ids set, removal
                // runs first.
                if (addEnterpriseRight.HasValue && card.Enterprise.All(op => op.EnterpriseId != addEnterpriseRight.Value))
                {
                    card.Enterprise.Clear();
                    var enterprise = context.Enterprise.FirstOrDefault(op => op.EnterpriseId == addEnterpriseRight);
                    if (enterprise != null)
                    {
                        card.Enterprise.Add(enterprise);
                    }
                }
                context.SaveChanges();
            }
            return new CardResult {Result = true, Reason = "Данные обновлены"};
        }

        /// <summary>
        /// Adds a new card, or for a number already stored, grants rights on it when it has no
        /// enterprise yet. An explicit enterpriseId wins; without one the first enterprise of the
        /// calling operator is used; with neither, no link is made.
        /// </summary>
        public CardResult AddCard(string cardNumber, string cardDescription,
         string holderTelephone, string holderEmail, DateTime? loadingDate, int? enterpriseId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
            {
                return new CardResult {Reason = Resources.OperationNotAvailableForDemo, Result = false};
            }
            using (var context = new TachoDataEntities(_server))
            {
                var thisOperator = context.OperatorSet.FirstOrDefault(o => o.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                var thisCard = context.CardSet.FirstOrDefault(c => c.CardNumber == cardNumber);

                if (thisCard != null)
                {
                    // A stored card without any enterprise counts as unclaimed and is given to the
                    // caller's enterprise instead of being reported as a duplicate.
                    if (thisCard.Enterprise.Count == 0)
                    {
                        if ((thisOperator != null) && (!enterpriseId.HasValue))
                        {
                            // The break keeps only the operator's first enterprise; an operator
                            // with none adds nothing but still gets the success result.
                            foreach (var enterprise in thisOperator.Enterprise)
                            {
                                thisCard.Enterprise.Add(enterprise);
                                break;
                            }
                            context.SaveChanges();
                            return new CardResult {Result = true, Reason = Resources.CardExistsGivenRight};
                        }
                        if (enterpriseId.HasValue)
                        {
                            var enterprise = context.Enterprise.Find(enterpriseId.Value);
                            thisCard.Enterprise.Add(enterprise);
                            context.SaveChanges();
                            return new CardResult {Result = true, Reason = Resources.CardExistsGivenRight};
                        }
                    }   
                    // A claimed card that shares an enterprise with the caller reports CardExits;
                    // otherwise only the no-rights message is set and Result keeps its default
                    // false.
                    if (thisOperator != null && thisCard.Enterprise.Intersect(thisOperator.Enterprise).Count() != 0)
                    {
                        return new CardResult { Result = false, Reason = Resources.CardExits };
                    }
                    return new CardResult { Reason = string.Format("Карта уже есть в БД. У вашей организации права на нее отсутствуют.{0}Обратитесь к администратору системы.", Environment.NewLine)};
                }

                // The entity built by Create is persisted only after the Add and SaveChanges
                // below.
                var card = context.CardSet.Create();
                card.CardNumber = cardNumber;
                card.Description = cardDescription;
                card.CardHolderTelephone = holderTelephone;
                card.CardHolderEmail = holderEmail;
                card.LoadingDate = loadingDate;
                if ((thisOperator != null) && (!enterpriseId.HasValue))
                {
                    foreach (var enterprise in thisOperator.Enterprise)
                    {
                        card.Enterprise.Add(enterprise);
                        break;
                    }
                }
                else if (enterpriseId.HasValue)
                {
                    var enterprise = context.Enterprise.Find(enterpriseId.Value);
                    card.Enterprise.Add(enterprise);
                }
                context.CardSet.Add(card);
                context.SaveChanges();
            }
            return new CardResult {Result = true, Reason = "Карта добавлена в БД"};
        }
    }
}
