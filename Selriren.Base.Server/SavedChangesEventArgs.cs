using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;

namespace Selriren.Base.Server
{
    /// <summary>
    /// The entries of one successful save, captured before the save made them unchanged.
    /// </summary>
    public class SavedChangesEventArgs : EventArgs
    {
        public SavedChangesEventArgs(List<DbEntityEntry> addedRows, List<DbEntityEntry> modifiedRows, List<DbEntityEntry> deletedRows)
        {
            AddedRows = addedRows;
            ModifiedRows = modifiedRows;
            DeletedRows = deletedRows;
        }

        public List<DbEntityEntry> AddedRows { get; }

        public List<DbEntityEntry> ModifiedRows { get; }

        public List<DbEntityEntry> DeletedRows { get; }
    }
}
