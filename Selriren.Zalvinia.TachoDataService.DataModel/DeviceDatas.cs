namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    
public partial class DeviceDatas
{

    public int DeviceDataId { get; set; }

    /// <summary>
    /// Raw download of the vehicle unit covering the DateFrom to DateTo period.
    /// </summary>
    public byte[] Data { get; set; }

    public Nullable<System.DateTime> DateFrom { get; set; }

    public Nullable<System.DateTime> DateTo { get; set; }

    public System.DateTime UploadDate { get; set; }

    public int DeviceDeviceId { get; set; }



    public virtual DeviceSet DeviceSet { get; set; }

}

}
