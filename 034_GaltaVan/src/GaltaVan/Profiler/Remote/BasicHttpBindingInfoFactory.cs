using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GaltaVan.Profiler.Remote
{
    /// <summary>
    /// Builds bindings that reach a profiling agent over HTTP at the given server and port (the
    /// agent's default port without one).
    /// </summary>
    public class BasicHttpBindingInfoFactory : IBindingInfoFactory
    {
        /// <summary>
        /// Used whenever no port is given.
        /// </summary>
        private const int DefaultServerPort = 35650;

        public BindingInfo CreateBindingInfo(string serverName, int? serverPort, RemoteProfilingCredentials credentials = null)
        {
            // The trailing slash makes service names resolve below the base address.
            var baseUri = new UriBuilder(Uri.UriSchemeHttp, serverName, serverPort ?? DefaultServerPort, "/").Uri;
            return new BasicHttpBindingInfo(baseUri, credentials);
        }
    }

    /// <summary>
    /// Each binding is built on first use and then reused for every factory and host.
    /// </summary>
    internal class BasicHttpBindingInfo : BindingInfo
    {
        private Binding binding;
        private Binding duplexBinding;
        private Binding streamBinding;

        internal BasicHttpBindingInfo(Uri baseUri, RemoteProfilingCredentials credentials)
            : base(baseUri, credentials, null)
        {
        }

        public override Binding Binding
        {
            // Buffered transfer holds each message whole in memory.
            get { return this.binding ?? (this.binding = this.CreateBinding(TransferMode.Buffered)); }
        }

        /// <summary>
        /// Plain HTTP has no callbacks, so the duplex contracts use a dual HTTP binding.
        /// </summary>
        public override Binding DuplexBinding
        {
            get
            {
                if (this.duplexBinding == null)
                {
                    // Security is None here, so the credentials type does not affect the duplex
                    // binding.
                    var dualBinding = new WSDualHttpBinding(WSDualHttpSecurityMode.None)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                    };
                    this.duplexBinding = dualBinding;
                }

                return this.duplexBinding;
            }
        }

        public override Binding StreamBinding
        {
            // Streamed transfer lets large downloads flow without being held whole in memory.
            get { return this.streamBinding ?? (this.streamBinding = this.CreateBinding(TransferMode.Streamed)); }
        }

        protected override ChannelFactory<TService> CreateFactory<TService>(string serviceName, CreateFactoryDelegate<ChannelFactory<TService>> createDelegate)
        {
            // A relative Uri resolves against BaseUri, and the trailing slash keeps the base path.
            ChannelFactory<TService> factory = createDelegate(new EndpointAddress(new Uri(this.BaseUri, serviceName)));
            // Only user-name credentials are set on the factory. Windows credentials come from the
            // binding's client credential type.
            if (this.Credentials != null && this.Credentials.Type == RemoteCredentialsType.UserName)
            {
                factory.Credentials.UserName.UserName = this.Credentials.UserName;
                factory.Credentials.UserName.Password = this.Credentials.Password;
            }

            return factory;
        }

        protected override ServiceHost CreateHost<TService, TContract>(string serviceName, Binding binding)
        {
            var host = new ServiceHost(typeof(TService), this.BaseUri);
            // serviceName is a relative address below BaseUri, matching the address CreateFactory
            // builds.
            host.AddServiceEndpoint(typeof(TContract), binding, serviceName);
            return host;
        }

        protected override ServiceHost CreateHost<TContract>(object service, string serviceName, Binding binding)
        {
            var host = new ServiceHost(service, this.BaseUri);
            host.AddServiceEndpoint(typeof(TContract), binding, serviceName);
            return host;
        }

        private BasicHttpBinding CreateBinding(TransferMode transferMode)
        {
            // int.MaxValue lifts the WCF default limit on received message size, so large replies
            // are not rejected.
            var httpBinding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                TransferMode = transferMode,
            };

            // A null Credentials is treated as None, which leaves the binding's default security.
            switch (this.Credentials != null ? this.Credentials.Type : RemoteCredentialsType.None)
            {
                case RemoteCredentialsType.Windows:
                    // TransportCredentialOnly authenticates at the HTTP level over the plain http
                    // scheme of the base address.
                    httpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                    httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                    break;
                case RemoteCredentialsType.UserName:
                    // Basic authentication sends the user name and password that CreateFactory
                    // puts on the factory.
                    httpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                    httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                    break;
            }

            return httpBinding;
        }
    }
}
