/*
 * One role row. A Name of "Administrator" lets an operator change operators.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    
public partial class OperatorRole
{

    public int OperatorRoleId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

}

}
