/*
 * Entity holding one raw byte block for the DateFrom to DateTo span, together with its upload and
 * loading times.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System;
    
public partial class CardDatas
{

    public int CardDataId { get; set; }

    public System.DateTime DateFrom { get; set; }

    public System.DateTime DateTo { get; set; }

    public byte[] Data { get; set; }

    /// <summary>
    /// CardCardId is a plain int and cannot be null, so every block is tied to a card. DeviceId is
    /// nullable, so the device may be left out.
    /// </summary>
    public int CardCardId { get; set; }

    public virtual DeviceSet DeviceSet { get; set; }

    public Nullable<System.DateTime> UploadDate { get; set; }

    public Nullable<System.DateTime> LoadingDate { get; set; }

    public Nullable<int> DeviceId { get; set; }

    public virtual CardSet CardSet { get; set; }

}

}
