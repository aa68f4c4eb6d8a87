// STAND-IN: the WCF user-name message security that Mono does not implement
// (SecurityBindingElement.CreateUserNameOverTransportBindingElement, Message security with
// UserName). The client side puts the login and password of its ClientCredentials into a
// WS-Security UsernameToken header; the service side checks them with the host's configured
// UserNamePasswordValidator and gives the operation the login as its
// ServiceSecurityContext.PrimaryIdentity. Nothing is encrypted: use it on a trusted network.
// It also fills in two things Mono's net.tcp transport leaves out: it closes the operation's
// channel (OperationContext.Channel) when the client's session ends, so that the channel's Closed
// event tells the service, and it gives each message the client's address
// (RemoteEndpointMessageProperty).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IdentityModel.Policy;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Xml;

namespace Stubs.UserNameSecurity
{
    /// <summary>
    /// The client behaviour adds a Security header holding the plain login and password to every
    /// request. The service behaviour wraps each operation's invoker so that, before every call, it
    /// reads that header, runs the validator, sets the security context and the client's address,
    /// and ties the service channel to the transport's end. Unlike WCF, which checks the token in
    /// its security channel before dispatch, the check here runs inside the invoker, so dispatch
    /// message inspectors see a call before its login is checked.
    /// </summary>
    internal static class UsernameToken
    {
        public const string HeaderName = "Security";
        public const string Namespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    }

    /// <summary>
    /// Client side: add to the endpoint's behaviours; set ClientCredentials.UserName.
    /// </summary>
    public class UserNameHeaderBehavior : IEndpointBehavior, IClientMessageInspector
    {
        private ClientCredentials _credentials;

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            _credentials = endpoint.Behaviors.Find<ClientCredentials>();
            clientRuntime.MessageInspectors.Add(this);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(new TokenHeader(_credentials.UserName.UserName, _credentials.UserName.Password));
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        private class TokenHeader : MessageHeader
        {
            private readonly string _userName;
            private readonly string _password;

            public TokenHeader(string userName, string password)
            {
                _userName = userName;
                _password = password;
            }

            public override string Name => UsernameToken.HeaderName;

            public override string Namespace => UsernameToken.Namespace;

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                writer.WriteStartElement("UsernameToken", UsernameToken.Namespace);
                writer.WriteElementString("Username", UsernameToken.Namespace, _userName);
                writer.WriteElementString("Password", UsernameToken.Namespace, _password);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Service side: checks every call's UsernameToken with the host's validator
    /// (serviceCredentials/userNameAuthentication) before the operation runs.
    /// </summary>
    public class UserNameLoginBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // The custom validator is used whenever one is set, whatever
            // UserNamePasswordValidationMode says; WCF uses it only in Custom mode and otherwise
            // checks Windows accounts.
            var validator = serviceHostBase.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator ?? ConfiguredValidator(serviceHostBase);
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        operation.Invoker = new LoginInvoker(operation.Invoker, validator);
                    }
                }
            }
        }

        /// <summary>
        /// Mono does not apply serviceCredentials/userNameAuthentication from the .config: the
        /// validator type is read from the service's behaviour configuration here.
        /// </summary>
        private static UserNamePasswordValidator ConfiguredValidator(ServiceHostBase host)
        {
            var services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            var behaviors = (BehaviorsSection)ConfigurationManager.GetSection("system.serviceModel/behaviors");
            foreach (ServiceElement service in services.Services)
            {
                if (service.Name != host.Description.ServiceType.FullName)
                {
                    continue;
                }
                foreach (var element in behaviors.ServiceBehaviors[service.BehaviorConfiguration].OfType<ServiceCredentialsElement>())
                {
                    var type = Type.GetType(element.UserNameAuthentication.CustomUserNamePasswordValidatorType, true);
                    return (UserNamePasswordValidator)Activator.CreateInstance(type);
                }
            }
            // With no validator type configured, the behaviour throws here while the host opens,
            // whereas WCF falls back to its default Windows account check.
            throw new ConfigurationErrorsException("No userNameAuthentication customUserNamePasswordValidatorType for " + host.Description.ServiceType.FullName);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        private class LoginInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;
            private readonly UserNamePasswordValidator _validator;

            public LoginInvoker(IOperationInvoker inner, UserNamePasswordValidator validator)
            {
                _inner = inner;
                _validator = validator;
            }

            public bool IsSynchronous => _inner.IsSynchronous;

            public object[] AllocateInputs() => _inner.AllocateInputs();

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                Login();
                return _inner.Invoke(instance, inputs, out outputs);
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                Login();
                return _inner.InvokeBegin(instance, inputs, callback, state);
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                return _inner.InvokeEnd(instance, out outputs, result);
            }

            private void Login()
            {
                var context = OperationContext.Current;
                string userName = null, password = null;
                var index = context.IncomingMessageHeaders.FindHeader(UsernameToken.HeaderName, UsernameToken.Namespace);
                if (index >= 0)
                {
                    var reader = context.IncomingMessageHeaders.GetReaderAtHeader(index);
                    reader.ReadStartElement(UsernameToken.HeaderName, UsernameToken.Namespace);
                    reader.ReadStartElement("UsernameToken", UsernameToken.Namespace);
                    userName = reader.ReadElementString("Username", UsernameToken.Namespace);
                    password = reader.ReadElementString("Password", UsernameToken.Namespace);
                }
                try
                {
                    if (userName == null)
                    {
                        throw new FaultException("No user name.");
                    }
                    _validator.Validate(userName, password);
                }
                catch (Exception ex)
                {
                    // Mono sends a reply only for a fault wrapped like this.
                    throw new TargetInvocationException(ex as FaultException ?? new FaultException(ex.Message));
                }

                // No authorization policies are given, so unlike WCF the AuthorizationContext
                // holds no claim for the user; only PrimaryIdentity, set next, names the login.
                var securityContext = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new List<IAuthorizationPolicy>()));
                // Mono's ServiceSecurityContext keeps its identity in this field and has no way to set it.
                typeof(ServiceSecurityContext).GetField("primary_identity", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(securityContext, new GenericIdentity(userName));
                context.IncomingMessageProperties.Security = new SecurityMessageProperty { ServiceSecurityContext = securityContext };

                var transport = Transport(context.Channel);
                var remote = (transport?.GetType().GetField("client", NonPublicField)?.GetValue(transport) as TcpClient)?.Client.RemoteEndPoint as IPEndPoint;
                if (remote != null && !context.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
                {
                    context.IncomingMessageProperties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(remote.Address.ToString(), remote.Port));
                }
                CloseWithSession(context.Channel, transport);
            }

            private const BindingFlags NonPublicField = BindingFlags.NonPublic | BindingFlags.Instance;

            /// <summary>
            /// Mono's service channel is a proxy over a runtime channel over the transport channel.
            /// </summary>
            private static ICommunicationObject Transport(IContextChannel channel)
            {
                var proxy = RemotingServices.GetRealProxy(channel);
                var runtimeChannel = proxy?.GetType().GetField("channel", NonPublicField)?.GetValue(proxy);
                return runtimeChannel?.GetType().BaseType?.GetField("channel", NonPublicField)?.GetValue(runtimeChannel) as ICommunicationObject;
            }

            private static readonly HashSet<ICommunicationObject> Watched = new HashSet<ICommunicationObject>();

            /// <summary>
            /// Mono's service channel keeps its state when its transport channel closes: abort it then.
            /// </summary>
            private static void CloseWithSession(IContextChannel channel, ICommunicationObject transport)
            {
                lock (Watched)
                {
                    if (transport == null || !Watched.Add(transport))
                    {
                        return;
                    }
                }
                EventHandler ended = (sender, e) =>
                {
                    lock (Watched)
                    {
                        Watched.Remove(transport);
                    }
                    channel.Abort();
                };
                transport.Closed += ended;
                transport.Faulted += ended;
            }
        }
    }

    /// <summary>
    /// The config element &lt;userNameLogin /&gt; of a service behaviour.
    /// </summary>
    public class UserNameLoginElement : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(UserNameLoginBehavior);

        protected override object CreateBehavior() => new UserNameLoginBehavior();
    }
}
