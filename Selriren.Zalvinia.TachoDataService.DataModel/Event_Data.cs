/*
 * Entity row for one recorded event interval, tied to its Event through Event_ID. Like an activity
 * row, it can point at a card and a device, but it has no mileage.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    
public partial class Event_Data
{

    public int ID { get; set; }

    public int Event_ID { get; set; }

    public System.DateTime Begin_Time { get; set; }

    public System.DateTime End_Time { get; set; }

    /// <summary>
    /// Both ids are nullable, so an event row may lack a card, a device, or both.
    /// </summary>
    public Nullable<int> Card_ID { get; set; }

    public Nullable<int> Device_ID { get; set; }



    public virtual CardSet CardSet { get; set; }

    public virtual DeviceSet DeviceSet { get; set; }

    public virtual Event Event { get; set; }

}

}
