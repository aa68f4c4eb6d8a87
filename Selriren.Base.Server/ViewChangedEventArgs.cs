using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Selriren.Base.Server
{
    /// <summary>
    /// The rows of one view that a save added, changed or deleted, sent to the view's client.
    /// </summary>
    [DataContract]
    public class ViewChangedEventArgs : EventArgs
    {
        public ViewChangedEventArgs(Guid viewId, List<Row> addedRows, List<Row> modifiedRows, List<Row> deletedRows)
        {
            ViewId = viewId;
            AddedRows = addedRows;
            ModifiedRows = modifiedRows;
            DeletedRows = deletedRows;
        }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public List<Row> AddedRows { get; set; }

        [DataMember]
        public List<Row> ModifiedRows { get; set; }

        [DataMember]
        public List<Row> DeletedRows { get; set; }
    }
}
