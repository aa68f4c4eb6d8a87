using System.Runtime.Serialization;

namespace Selriren.Base.Server
{
    /// <summary>
    /// A row of a view sent to the clients; its id is the database key of the entity shown.
    /// </summary>
    [DataContract]
    public class Row
    {
        public Row(int id)
        {
            Id = id;
        }

        [DataMember]
        public int Id { get; set; }
    }
}
