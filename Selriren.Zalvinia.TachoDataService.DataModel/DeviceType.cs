/*
 * One device type row: its id, Name and Description.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    
public partial class DeviceType
{

    public int DeviceTypeId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

}

}
