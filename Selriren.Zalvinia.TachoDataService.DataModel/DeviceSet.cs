/*
 * Entity for one device with its vehicle, service date, manufacturer and owner contact, plus its
 * device type and the rows linked to it.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    using System.Collections.Generic;
    
public partial class DeviceSet
{

    /// <summary>
    /// Starts the five collections empty so a new device can take related rows at once without null
    /// checks.
    /// </summary>
    public DeviceSet()
    {

        this.Activity_Data = new HashSet<Activity_Data>();

        this.CardDatas = new HashSet<CardDatas>();

        this.DeviceDatas = new HashSet<DeviceDatas>();

        this.Event_Data = new HashSet<Event_Data>();

        this.Enterprise = new HashSet<Enterprise>();

    }


    public int DeviceId { get; set; }

    public string DeviceNumber { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// A non-nullable int, so every device carries a type id; the DeviceType navigation property
    /// resolves that id to the linked type.
    /// </summary>
    public int DeviceTypeId { get; set; }

    public string VehicleNumber { get; set; }

    public Nullable<System.DateTime> DateNextService { get; set; }

    public string ManufactureName { get; set; }

    public string DeviceOwnerTelephone { get; set; }

    public string DeviceOwnerEmail { get; set; }

    public Nullable<System.DateTime> LoadingDate { get; set; }

    public Nullable<System.DateTime> UploadDate { get; set; }

    /// <summary>
    /// A string property separate from the integer DeviceId, so the two must not be mixed up.
    /// </summary>
    public System.String Id { get; set; }



    public virtual ICollection<Activity_Data> Activity_Data { get; set; }

    public virtual ICollection<CardDatas> CardDatas { get; set; }

    public virtual ICollection<DeviceDatas> DeviceDatas { get; set; }

    public virtual DeviceType DeviceType { get; set; }

    public virtual ICollection<Event_Data> Event_Data { get; set; }

    /// <summary>
    /// Mirrors the DeviceSet collection on Enterprise, so devices and enterprises link many to
    /// many.
    /// </summary>
    public virtual ICollection<Enterprise> Enterprise { get; set; }

}

}
