using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selriren.Base.Server
{
    /// <summary>
    /// The service object shared by the host, the terminals and the data layer. It keeps the
    /// connected operators and the views their clients have open, and sends each view's changes
    /// to its client after every save.
    /// </summary>
    public abstract class Service
    {
        private readonly Dictionary<string, SessionInfo> _sessions = new Dictionary<string, SessionInfo>();
        private readonly Dictionary<Guid, RegisteredView> _views = new Dictionary<Guid, RegisteredView>();

        private class RegisteredView
        {
            public IView View;
            public IServiceCallback Callback;
            public string SessionId;
        }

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
                    return _sessions.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// The views registered now.
        /// </summary>
        protected IEnumerable<IView> Views
        {
            get
            {
                lock (_views)
                {
                    return _views.Values.Select(v => v.View).ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the calling client's session, once, when its first call comes in; it is dropped
        /// with the client's views when the client's channel closes.
        /// </summary>
        public void TrackSession()
        {
            var context = OperationContext.Current;
            var sessionId = context?.SessionId;
            if (sessionId == null || context.ServiceSecurityContext == null)
            {
                return;
            }
            var remote = context.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name)
                ? context.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty
                : null;
            lock (_sessions)
            {
                if (_sessions.ContainsKey(sessionId))
                {
                    return;
                }
                _sessions.Add(sessionId, new SessionInfo(context.ServiceSecurityContext.PrimaryIdentity.Name,
                    remote == null ? string.Empty : remote.Address + ":" + remote.Port, DateTime.UtcNow));
            }
            EventHandler closed = (sender, e) => EndSession(sessionId);
            context.Channel.Closed += closed;
            context.Channel.Faulted += closed;
            OnSessionsChanged();
        }

        private void EndSession(string sessionId)
        {
            lock (_sessions)
            {
                if (!_sessions.Remove(sessionId))
                {
                    return;
                }
            }
            lock (_views)
            {
                foreach (var view in _views.Where(v => v.Value.SessionId == sessionId).ToList())
                {
                    _views.Remove(view.Key);
                }
            }
            OnSessionsChanged();
        }

        /// <summary>
        /// Called when an operator's session starts or ends.
        /// </summary>
        protected virtual void OnSessionsChanged()
        {
        }

        /// <summary>
        /// Registers a view just built for the calling client, in place of its old one.
        /// </summary>
        public void RegisterView(IView view, Guid? oldViewId)
        {
            var context = OperationContext.Current;
            lock (_views)
            {
                if (oldViewId.HasValue)
                {
                    _views.Remove(oldViewId.Value);
                }
                _views[view.ViewId] = new RegisteredView
                {
                    View = view,
                    Callback = context.GetCallbackChannel<IServiceCallback>(),
                    SessionId = context.SessionId
                };
            }
        }

        /// <summary>
        /// Sends a view's changes to the client that has it open; a client that cannot be reached
        /// loses the view.
        /// </summary>
        protected void SendViewChanges(IView view, ViewChangedEventArgs changes)
        {
            RegisteredView registered;
            lock (_views)
            {
                if (!_views.TryGetValue(view.ViewId, out registered))
                {
                    return;
                }
            }
            try
            {
                registered.Callback.OnViewChanged(changes);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SendViewChanges: " + ex.Message);
                lock (_views)
                {
                    _views.Remove(view.ViewId);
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
        /// Called by the data context after a successful save, with the entries it saved: every
        /// registered view that shows one of them sends its changes to its client.
        /// </summary>
        public virtual void OnSavedChanges(object sender, SavedChangesEventArgs e)
        {
            foreach (var view in Views)
            {
                ViewChangedEventArgs changes;
                try
                {
                    changes = view.OnDataChanged(e);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("OnSavedChanges: " + view.GetType().Name + ": " + ex.Message);
                    continue;
                }
                if (changes != null)
                {
                    SendViewChanges(view, changes);
                }
            }
        }
    }
}
