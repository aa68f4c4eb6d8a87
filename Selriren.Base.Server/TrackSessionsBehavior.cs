/*
 * Wraps the invoker of every operation the host dispatches, so that each incoming call first has
 * Service.TrackSession run on the service instance. ApplyDispatchBehavior walks each channel
 * dispatcher, its endpoints and their operations, and swaps each invoker for a SessionInvoker that
 * holds the one it replaced. TrackSessionsElement lets the behaviour be switched on from
 * configuration. An instance that is not a Service is passed straight to the inner invoker, with
 * no tracking.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Selriren.Base.Server
{
    /// <summary>
    /// A service behaviour (config element &lt;trackSessions /&gt;): every call first hands the
    /// caller's session to Service.TrackSession, after the login has set the caller's identity.
    /// </summary>
    public sealed class TrackSessionsBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        // The replaced invoker is kept inside the wrapper, so the operation itself
                        // still runs exactly as before.
                        operation.Invoker = new SessionInvoker(operation.Invoker);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        private class SessionInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;

            public SessionInvoker(IOperationInvoker inner)
            {
                _inner = inner;
            }

            public bool IsSynchronous => _inner.IsSynchronous;

            public object[] AllocateInputs() => _inner.AllocateInputs();

            /// <summary>
            /// Tracking runs before the inner call, so the session is already recorded even when
            /// the operation throws.
            /// </summary>
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                (instance as Service)?.TrackSession();
                return _inner.Invoke(instance, inputs, out outputs);
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                (instance as Service)?.TrackSession();
                return _inner.InvokeBegin(instance, inputs, callback, state);
            }

            /// <summary>
            /// This only finishes a call that InvokeBegin has already tracked, so it does not track
            /// again.
            /// </summary>
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                return _inner.InvokeEnd(instance, out outputs, result);
            }
        }
    }

    /// <summary>
    /// Configuration element that creates the behaviour when the service's configuration names it.
    /// </summary>
    public class TrackSessionsElement : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(TrackSessionsBehavior);

        protected override object CreateBehavior() => new TrackSessionsBehavior();
    }
}
