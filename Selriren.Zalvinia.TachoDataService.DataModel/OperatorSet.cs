/*
 * One operator row. OperatorValidator matches its Login and Password against callers, and it also
 * holds contact fields, an image, its role and status by id and navigation, and the enterprises it
 * is linked to.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System.Collections.Generic;
    
public partial class OperatorSet
{

    public OperatorSet()
    {

        // Starts as an empty set, so Fill can Clear and Add on a new operator without a null
        // check.
        this.Enterprise = new HashSet<Enterprise>();

    }


    public int OperatorId { get; set; }

    public string Login { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Password { get; set; }

    public int OperatorStatusId { get; set; }

    public int OperatorRoleId { get; set; }

    public string Telephone { get; set; }

    public string Email { get; set; }

    public byte[] Image { get; set; }



    /// <summary>
    /// Enterprise also holds an OperatorSet collection, so operators and enterprises link
    /// many-to-many.
    /// </summary>
    public virtual ICollection<Enterprise> Enterprise { get; set; }

    public virtual OperatorStatus OperatorStatus { get; set; }

    public virtual OperatorRole OperatorRole { get; set; }

}

}
