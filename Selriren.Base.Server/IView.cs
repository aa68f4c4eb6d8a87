using System;
using System.Data.Entity.Infrastructure;

namespace Selriren.Base.Server
{
    /// <summary>
    /// A list that a client has open; after each save the service asks it what changed.
    /// </summary>
    public interface IView
    {
        Guid ViewId { get; set; }
        int ViewOperatorId { get; }
        void AddChanges(DbEntityEntry dbEntityEntry);
        ViewChangedEventArgs OnDataChanged(SavedChangesEventArgs savedChangesEventArgs);
    }
}
