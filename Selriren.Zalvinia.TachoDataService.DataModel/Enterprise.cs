/*
 * Entity for one enterprise with its contact and tax data, linked many to many to cards, devices
 * and operators.
 */
namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    using System.Collections.Generic;
    
public partial class Enterprise
{

    /// <summary>
    /// All three collections start empty, so code can add links to a new enterprise without null
    /// checks.
    /// </summary>
    public Enterprise()
    {

        this.CardSet = new HashSet<CardSet>();

        this.DeviceSet = new HashSet<DeviceSet>();

        this.OperatorSet = new HashSet<OperatorSet>();

    }


    public int EnterpriseId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Address { get; set; }

    public string Telephone { get; set; }

    public string Email { get; set; }

    public string CardNumber { get; set; }

    public string TaxpayerId { get; set; }



    public virtual ICollection<CardSet> CardSet { get; set; }

    public virtual ICollection<DeviceSet> DeviceSet { get; set; }

    public virtual ICollection<OperatorSet> OperatorSet { get; set; }

}

}
