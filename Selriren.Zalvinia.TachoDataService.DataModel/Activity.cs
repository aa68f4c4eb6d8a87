/*
 * Holds one Activity row: an integer ID and its Name.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    
public partial class Activity
{

    public int ID { get; set; }

    public string Name { get; set; }

}

}
