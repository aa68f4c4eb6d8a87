/*
 * One operator status row: id, Name and Description, which GetOperatorInfo copies into its
 * OperatorRow.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    
public partial class OperatorStatus
{

    public int OperatorStatusId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

}

}
