using System;
using System.Collections.Generic;

namespace Selriren.Base.Server
{
    /// <summary>
    /// The service object shared by the host, the terminals and the data layer.
    /// </summary>
    public abstract class Service
    {
        private readonly List<SessionInfo> _sessions = new List<SessionInfo>();

        /// <summary>
        /// Whether the database can be opened.
        /// </summary>
        public abstract bool DbAvailable { get; }

        /// <summary>
        /// The operators connected now.
        /// </summary>
        public IEnumerable<SessionInfo> Sessions
        {
            get
            {
                lock (_sessions)
                {
                    return _sessions.ToArray();
                }
            }
        }

        /// <summary>
        /// Called by the data context before it saves.
        /// </summary>
        public virtual void OnSavingChanges(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called by the data context after a successful save, with the entries it saved.
        /// </summary>
        public virtual void OnSavedChanges(object sender, SavedChangesEventArgs e)
        {
        }
    }
}
