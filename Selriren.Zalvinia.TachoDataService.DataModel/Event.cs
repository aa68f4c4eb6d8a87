/*
 * Holds one Event row: an integer ID and its Name.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    
public partial class Event
{

    public int ID { get; set; }

    public string Name { get; set; }

}

}
