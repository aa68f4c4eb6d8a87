/*
 * Describes one stored data entry as a data contract: every property is marked DataMember, so all
 * seven are serialized, and the constructor copies its arguments into them unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace TachoDataService
{
    [DataContract]
    public class TachoFileInfo
    {

        /// <summary>
        /// Upload and loading dates are nullable, so either may be absent; From and To are not
        /// checked against each other.
        /// </summary>
        public TachoFileInfo(int dataId, DateTime from, DateTime to, int size, DateTime? uploadDate, DateTime? loadingDate, string vehicle)
        {
            DataId = dataId;
            From = from;
            To = to;
            Size = size;
            UploadDate = uploadDate;
            LoadingDate = loadingDate;
            Vehicle = vehicle;
        }

        [DataMember]
        public DateTime? LoadingDate { get; set; }
        [DataMember]
        public string Vehicle { get; set; }
        [DataMember]
        public int DataId { get; set; }
        [DataMember]
        public DateTime From { get; set; }
        [DataMember]
        public DateTime To { get; set; }
        [DataMember]
        public int Size { get; set; }
        [DataMember]
        public DateTime? UploadDate { get; set; }
    }
}
