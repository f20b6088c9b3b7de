/*
 * Builds named-pipe connection settings for the profiler's remote services. The factory turns a
 * server name into a net.pipe base address and wraps it in a NamedPipeBindingInfo. That object
 * lazily creates one NetNamedPipeBinding and uses it for both plain and duplex traffic. Its
 * overrides resolve each service name against the base address, either to build a client channel
 * factory with any configured behaviors or to host a service endpoint.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace GaltaVan.Profiler.Remote
{
    public class NamedPipeBindingInfoFactory : IBindingInfoFactory
    {
        public NamedPipeBindingInfoFactory()
        {
        }


        #region IBindingInfoFactory Members

        public BindingInfo CreateBindingInfo(string serverName,
                                             int? serverPort,
                                             RemoteProfilingCredentials credentials = null)
        {
            Uri baseUri = new Uri("net.pipe://" + serverName + "/");
            return new NamedPipeBindingInfo(baseUri, credentials);
        }
        #endregion
    }

    internal class NamedPipeBindingInfo : BindingInfo
    {
        private Binding binding;

        internal NamedPipeBindingInfo(Uri baseUri, RemoteProfilingCredentials credentials)
            : base(baseUri, null, null)
        {
        }

        public override Binding Binding
        {
            get
            {
                // The binding is built on first access and the same instance is returned on every
                // later access.
                if (this.binding == null)
                    this.binding = this.CreateBinding();

                return this.binding;
            }
        }

        public override Binding DuplexBinding
        {
            // Duplex callers get the same binding object, since named-pipe bindings support duplex
            // contracts.
            get { return this.Binding; }
        }

        public override Binding StreamBinding
        {
            get { throw new NotImplementedException(); }
        }

        protected override ChannelFactory<TService> CreateFactory<TService>(
            string serviceName,
            CreateFactoryDelegate<ChannelFactory<TService>> createDelegate)
        {
            EndpointAddress endpointAddress =
                new EndpointAddress(new Uri(this.BaseUri, serviceName));

            ChannelFactory<TService> factory = createDelegate(endpointAddress);

            // Behaviors are added to the factory's endpoint after the delegate creates it, so each
            // factory gets the configured behaviors.
            if (this.Behaviors != null)
            {
                foreach (var behavior in this.Behaviors)
                {
                    factory.Endpoint.Behaviors.Add(behavior);
                }
            }

            return factory;
        }

        protected override ServiceHost CreateHost<TService, TContract>(
            string serviceName,
            Binding binding)
        {
            ServiceHost host = new ServiceHost(typeof(TService), this.BaseUri);

            this.AddServiceEndpoint<TContract>(serviceName, binding, host);

            return host;
        }

        protected override ServiceHost CreateHost<TContract>(
            object service,
            string serviceName,
            Binding binding)
        {
            // Hosts the supplied object instead of creating instances from a service type.
            ServiceHost host = new ServiceHost(service, this.BaseUri);

            this.AddServiceEndpoint<TContract>(serviceName, binding, host);

            return host;
        }

        private NetNamedPipeBinding CreateBinding()
        {
            // Maximum timeouts keep idle connections open. Both size limits are 0x40000 (262,144
            // bytes), and larger messages are rejected. Buffered transfer needs the buffer size to
            // match the received-message size. Security mode None sends messages without transport
            // protection.
            var binding = new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                MaxBufferSize = 0x40000,
                MaxReceivedMessageSize = 0x40000,
                Security = { Mode = NetNamedPipeSecurityMode.None },
            };
            return binding;
        }


        private void AddServiceEndpoint<TContract>(string serviceName, Binding binding, ServiceHost host)
        {
            if (this.Credentials != null && this.Credentials.Type == RemoteCredentialsType.UserName)
            {
                throw new NotImplementedException();
            }
            else
            {
                // The service name is used as a relative address under the host's base address.
                host.AddServiceEndpoint(typeof(TContract), binding, serviceName);
            }
        }
    }
}
