/*
 * Holds one operator as a serializable row for the view's clients. The operator id becomes the
 * base Row id, and the other fields flatten the operator's enterprises, status and role into plain
 * values. OperatorView builds these rows from the database. It later overwrites their properties
 * in place when changes are saved or sessions change, so a row object keeps its identity for its
 * whole life in the view.
 */
using System.Runtime.Serialization;
using Selriren.Base.Server;

namespace Selriren.Zalvinia.Operator.Server
{
    [DataContract]
    public class OperatorRow : Row
    {
        /// <summary>
        /// Arguments are positional and mix ids with texts. The role description comes before the
        /// status description, so swapping them still compiles but puts each description under the
        /// other label.
        /// </summary>
        public OperatorRow(int operatorId, string login, string name, string description, string password,
            int[] enterpriseIds, string[] enterpriseNames, string statusName, int operatorStatusId, string roleName,
            int operatorRoleId, string roleDescription, string statusDescription, string telephone,
            string email, string sessions) : base(operatorId)
        {
            Login = login;
            Name = name;
            Description = description;
            Password = password;
            EnterpriseIds = enterpriseIds;
            EnterpriseNames = enterpriseNames;
            StatusName = statusName;
            OperatorStatusId = operatorStatusId;
            RoleName = roleName;
            OperatorRoleId = operatorRoleId;
            RoleDescription = roleDescription;
            StatusDescription = statusDescription;
            Telephone = telephone;
            Email = email;
            Sessions = sessions;
        }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Kept on the service: the stored password is not sent to the clients.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Parallel to EnterpriseNames: OperatorView fills both from the same enterprise sequence,
        /// so the id and the name at one index belong together.
        /// </summary>
        [DataMember]
        public int[] EnterpriseIds { get; set; }

        [DataMember]
        public string[] EnterpriseNames { get; set; }

        [DataMember]
        public string StatusName { get; set; }

        [DataMember]
        public int OperatorStatusId { get; set; }

        [DataMember]
        public string RoleName { get; set; }

        [DataMember]
        public int OperatorRoleId { get; set; }

        [DataMember]
        public string RoleDescription { get; set; }

        [DataMember]
        public string StatusDescription { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Lists each live session as its address, a space and its local time, with sessions joined
        /// by ", ". It is empty when the operator has no session.
        /// </summary>
        [DataMember]
        public string Sessions { get; set; }
    }
}
