/*
 * Carries one operator role as a serializable row: the id goes to the base Row, and the name and
 * description are sent as data members.
 */
using System.Runtime.Serialization;
using Selriren.Base.Server;

namespace Selriren.Zalvinia.Operator.Server
{
    [DataContract]
    public class OperatorRoleRow : Row
    {
        public OperatorRoleRow(int id, string name, string description) : base(id)
        {
            Name = name;
            Description = description;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
