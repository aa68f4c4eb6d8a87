/*
 * Entity row for one recorded activity interval with an optional mileage, tied to its Activity
 * through Activity_ID.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    
public partial class Activity_Data
{

    public int ID { get; set; }

    public int Activity_ID { get; set; }

    public System.DateTime Begin_Time { get; set; }

    public System.DateTime End_Time { get; set; }

    public Nullable<int> Mileage { get; set; }

    public virtual Activity Activity { get; set; }

    /// <summary>
    /// Card_ID and Device_ID are both nullable, so a row may point at a card, a device, both or
    /// neither.
    /// </summary>
    public Nullable<int> Card_ID { get; set; }

    public Nullable<int> Device_ID { get; set; }



    public virtual CardSet CardSet { get; set; }

    public virtual DeviceSet DeviceSet { get; set; }

}

}
