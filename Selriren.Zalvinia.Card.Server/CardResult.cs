/*
 * Carries an operation's success flag and explanatory message back to service clients.
 */
using System.Runtime.Serialization;

namespace Selriren.Zalvinia.Card.Server
{
    [DataContract]
    public class CardResult
    {
        [ DataMember]
        public bool Result { get; set; }
        [DataMember]
        public string Reason { get; set; }
    }
}
