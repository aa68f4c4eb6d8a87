/*
 * Entity for one card, holding its number, holder contact data and expiry, plus the activity,
 * event, enterprise and card data rows linked to it.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    using System.Collections.Generic;
    
public partial class CardSet
{

    /// <summary>
    /// Every navigation collection starts as an empty HashSet. This lets code add related rows to a
    /// new card without null checks.
    /// </summary>
    public CardSet()
    {

        this.Activity_Data = new HashSet<Activity_Data>();

        this.Event_Data = new HashSet<Event_Data>();

        this.Enterprise = new HashSet<Enterprise>();

        this.CardDatas = new HashSet<CardDatas>();

    }


    public int CardId { get; set; }

    public string CardNumber { get; set; }

    public string Description { get; set; }

    public string CardHolderName { get; set; }

    /// <summary>
    /// Nullable, so a card may be stored with no known expiry.
    /// </summary>
    public Nullable<System.DateTime> ExpiryDate { get; set; }

    public string CardHolderTelephone { get; set; }

    public string CardHolderEmail { get; set; }

    public Nullable<System.DateTime> LoadingDate { get; set; }

    public Nullable<System.DateTime> UploadDate { get; set; }



    public virtual ICollection<Activity_Data> Activity_Data { get; set; }

    public virtual ICollection<Event_Data> Event_Data { get; set; }

    /// <summary>
    /// Enterprise also holds a CardSet collection, so cards and enterprises link many to many.
    /// </summary>
    public virtual ICollection<Enterprise> Enterprise { get; set; }

    public virtual ICollection<CardDatas> CardDatas { get; set; }

}

}
