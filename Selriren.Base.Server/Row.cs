using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Selriren.Base.Server
{
    /// <summary>
    /// A row of a view sent to the clients; its id is the database key of the entity shown. The
    /// rows of every kind travel as Row in the views' change events.
    /// </summary>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public class Row
    {
        private static IEnumerable<Type> GetKnownTypes()
        {
            return typeof(Row).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Row)));
        }

        public Row(int id)
        {
            Id = id;
        }

        [DataMember]
        public int Id { get; set; }
    }
}
